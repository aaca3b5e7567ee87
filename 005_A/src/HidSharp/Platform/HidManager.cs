using System.Collections.Generic;
using System.Threading;

namespace HidSharp.Platform
{
    /// <summary>
    /// A platform backend. HidSelector picks the first whose <see cref="IsSupported"/> is true, in
    /// the order of its list, and runs it on the manager thread.
    /// </summary>
    abstract class HidManager
    {
        internal virtual void InitializeManager()
        {
        }

        /// <summary>
        /// Body of the manager thread; signals <paramref name="readyEvent"/> once the manager can
        /// list devices.
        /// </summary>
        internal void RunManager(object readyEvent)
        {
            ((ManualResetEvent)readyEvent).Set();
        }

        public abstract IEnumerable<HidDevice> GetHidDevices();

        public abstract bool IsSupported { get; }
    }

    /// <summary>
    /// The fallback: lists no devices.
    /// </summary>
    sealed class UnsupportedHidManager : HidManager
    {
        public override IEnumerable<HidDevice> GetHidDevices()
        {
            return new HidDevice[0];
        }

        public override bool IsSupported
        {
            get { return true; }
        }
    }

    /// <summary>
    /// The Windows backend stays out of this build (see README), so this entry reports unsupported.
    /// </summary>
    sealed class WinHidManager : HidManager
    {
        public override IEnumerable<HidDevice> GetHidDevices()
        {
            return new HidDevice[0];
        }

        public override bool IsSupported
        {
            get { return false; }
        }
    }

    /// <summary>
    /// The macOS backend stays out of this build (see README), so this entry reports unsupported.
    /// </summary>
    sealed class MacHidManager : HidManager
    {
        public override IEnumerable<HidDevice> GetHidDevices()
        {
            return new HidDevice[0];
        }

        public override bool IsSupported
        {
            get { return false; }
        }
    }
}
