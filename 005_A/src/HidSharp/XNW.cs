/*
 * Device identified by a filesystem path and a device instance id, whose services are read again
 * from the native layer on each query. KF, EF and IS first call RefreshServices, which locks
 * syncRoot and rebuilds services through VS and ReadServices. UF finds the filesystem path for the
 * requested service by walking device nodes, starting from the instance id, and enumerating
 * interfaces of the service's class. PA opens a ZAO stream on that path and closes it if opening
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
namespace HidSharp
{
	internal sealed class XNW : GNW
	{
		private string path;

		private string instanceId;

		private string friendlyName;

		private ZOW[] services;

		private object syncRoot;

		public XNW()
		{
		}

		/// <summary>
		/// Only this factory sets the fields, including syncRoot, which RefreshServices locks.
		/// </summary>
		internal static XNW ZS(string path, string instanceId, string friendlyName)
		{
			XNW device = new XNW();
			device.path = path;
			device.instanceId = instanceId;
			device.friendlyName = friendlyName;
			device.syncRoot = new object();
			return device;
		}

		internal bool VS(Func<IntPtr, bool> callback)
		{
			return EUO.YD(path, callback);
		}

		private ZOW GetRequestedService(VHW configuration)
		{
			return (ZOW)configuration.SI(BHW.EI);
		}

		protected override string UF(VHW configuration)
		{
			ZOW service = GetRequestedService(configuration);
			if (service == null)
			{
				throw XLW.II(this, "Unable to get the filesystem path of the device to open it.");
			}
			// Rejects any service whose DI is a different object, so only services listed by this
			// device can be opened.
			if ((object)service.DI != this)
			{
				throw XLW.II(this, "Unable to open the device's filesystem path because it belongs to a different class or device list.");
			}
			uint node;
			// EUO.AM resolves the instance id to a node, and EUO.PS derives the node where the
			// walk starts. Each step counts as successful only when it returns zero.
			if (EUO.AM(out node, instanceId, 3) == 0)
			{
				if (EUO.PS(out node, node, 4096) == 0)
				{
					while (true)
					{
						string nodeId;
						if (EUO.BS(node, out nodeId) == 0)
						{
							EUO.XKW deviceInfoSet = EUO.CG(VLW.FI(service.TI), nodeId, IntPtr.Zero, EUO.MKW.OpenExisting);
							if (deviceInfoSet.FI)
							{
								try
								{
									EUO.VKW deviceInfo;
									deviceInfo = default(EUO.VKW);
									// II is set to the marshalled size of each structure before it
									// is passed to the enumeration calls.
									deviceInfo.II = Marshal.SizeOf(deviceInfo);
									for (int deviceIndex = 0; EUO.OG(deviceInfoSet, deviceIndex, ref deviceInfo); deviceIndex++)
									{
										EUO.YKW interfaceData;
										interfaceData = default(EUO.YKW);
										interfaceData.II = Marshal.SizeOf(interfaceData);
										for (int interfaceIndex = 0; EUO.NG(deviceInfoSet, ref deviceInfo, VLW.FI(service.TI), interfaceIndex, ref interfaceData); interfaceIndex++)
										{
											string devicePath;
											// Returns the first interface whose path can be read,
											// and the finally block still frees the info set.
											if (EUO.LG(deviceInfoSet, ref interfaceData, out devicePath))
											{
												return devicePath;
											}
										}
									}
								}
								finally
								{
									EUO.WG(deviceInfoSet);
								}
							}
						}
						// EUO.UM moves node to the next one in the walk. Any non-zero result ends
						// the walk and falls through to the not-found error.
						int result = EUO.UM(out node, node, 2);
						if (result != 0)
						{
							break;
						}
					}
				}
			}
			throw XLW.II(this, string.Format("Filesystem path for '{0}' not found.", service.TI));
		}

		protected override SOW PA(VHW configuration)
		{
			string fileSystemPath = UF(configuration);
			ZAO stream = new ZAO(this, GetRequestedService(configuration));
			try
			{
				stream.KS(fileSystemPath);
				return stream;
			}
			catch
			{
				// The partly opened stream is closed before rethrowing, so a failed KS does not
				// leave it open.
				stream.Close();
				throw;
			}
		}

		private void RefreshServices()
		{
			lock (syncRoot)
			{
				if (!VS(ReadServices))
				{
					throw XLW.II(this, "enumerating");
				}
			}
		}

		public override TOW[] KF()
		{
			RefreshServices();
			// Returns a clone so callers cannot change the cached array.
			return (TOW[])services.Clone();
		}

		public override bool EF(VLW uuid)
		{
			RefreshServices();
			// Reads the field into a local so the loop works on one array even if a later refresh
			// replaces services.
			ZOW[] current = services;
			for (int i = 0; i < current.Length; i++)
			{
				if (VLW.TI(current[i].TI, uuid))
				{
					return true;
				}
			}
			return false;
		}

		public override bool IS(VLW uuid, out TOW service)
		{
			RefreshServices();
			ZOW[] current = services;
			for (int i = 0; i < current.Length; i++)
			{
				if (VLW.TI(current[i].TI, uuid))
				{
					service = current[i];
					return true;
				}
			}
			service = null;
			return false;
		}

		public override string BA()
		{
			return friendlyName;
		}

		public override string KA()
		{
			return EA;
		}

		public override bool GF(Guid detail)
		{
			if (!base.GF(detail))
			{
				return detail == QLW.DI;
			}
			return true;
		}

		public override string EA
		{
			get
			{
				return path;
			}
		}

		private bool ReadServices(IntPtr handle)
		{
			EUO.WEW[] nativeServices = EUO.JD(handle);
			if (nativeServices == null)
			{
				// Returning false reports failure to VS, the caller that received this method as
				// its callback.
				return false;
			}
			List<ZOW> list = new List<ZOW>();
			EUO.WEW[] items = nativeServices;
			for (int i = 0; i < items.Length; i++)
			{
				EUO.WEW nativeService = items[i];
				ZOW service = new ZOW(this, nativeService);
				list.Add(service);
			}
			// services is replaced as a whole, and only after every entry has been built.
			services = list.ToArray();
			return true;
		}
	}
}
