/*
 * An access-denied exception that carries the HID device it concerns, so code catching it as
 * UnauthorizedAccessException can still tell which device failed.
 */
using System;

using System.Diagnostics; 

using System.Runtime.CompilerServices;

using HidSharp;

namespace HidAccess; 

internal sealed class HidDeviceAccessException : UnauthorizedAccessException, IDeviceHolder
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Device device;

	/// <summary>
	/// The device is set only here through the private setter, so it stays fixed after
	/// construction.
	/// </summary>
	public HidDeviceAccessException(Device device, string message)
		: base(message)
	{
		Device = device;
	}

	public Device Device
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return device;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set
		{
			device = value;
		}
	}
}
