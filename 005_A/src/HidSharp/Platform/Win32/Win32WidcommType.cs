namespace HidSharp.Platform.Win32
{
	/// <summary>
	/// Type with no members beyond a public constructor.
	/// </summary>
	internal sealed class Win32WidcommType
	{
		public Win32WidcommType()
		{
		}
	}
}
