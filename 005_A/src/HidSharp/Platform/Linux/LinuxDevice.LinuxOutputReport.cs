/*
 * Flushes buffered writes on the device handle between AcquireOrFail and a Release that runs in
 * finally.
 */
namespace HidSharp.Platform.Linux
{
    partial class LinuxDevice
    {
        public override void Flush()
        {
            AcquireOrFail();
            try
            {
                NativeMethods.FlushFileBuffers(_handle);
            }
            finally
            {
                Release();
            }
        }
    }
}
