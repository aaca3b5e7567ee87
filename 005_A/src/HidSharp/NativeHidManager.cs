/*
 * Backs device discovery with a native library. HID device paths are listed through a native
 * enumerator, serial device paths come from filtering a path listing by name prefix, and each key
 * becomes a device through the platform device types. Run creates a native context and monitor,
 * then polls the monitor descriptor. Whenever the descriptor reports the watched event, it raises
 * DeviceList.Local changed, and it keeps going until one of the loop's exit tests fires.
 * IsSupported and FriendlyName report whether this backend can run and how it is named, and each
 * native object is released in a finally block in reverse order of creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HidSharp
{
    internal sealed class NativeHidManager : HidManager
    {
        /// <summary>
        /// Cached on first use so that GetSerialDeviceKeys does not build a new delegate for
        /// IsSerialPortName on every call.
        /// </summary>
        private static Func<string, bool> serialPortNameFilter;

        public NativeHidManager()
        {
        }

        protected override EventManager CreateEventManager()
        {
            return new NativeEventManager();
        }

        protected override void Run(Action readyCallback)
        {
            // The context outlives the monitor: it is created first and released in the outer
            // finally, after the monitor's own finally has run.
            IntPtr context = NativeLibrary.Instance.CreateContext();
            RunAssert(PointerCompare.NotEqual(context, IntPtr.Zero), StringTable.Get(6597));

            try
            {
                IntPtr monitor = NativeLibrary.Instance.CreateMonitor(context, StringTable.Get(6648));
                RunAssert(PointerCompare.NotEqual(monitor, IntPtr.Zero), StringTable.Get(6657));

                try
                {
                    var poll = new PollClosure();

                    // Filter, enable and descriptor lookup run in this order, and each one is
                    // followed by a RunAssert on its result before the next starts.
                    int result = NativeLibrary.Instance.AddMonitorFilter(monitor, StringTable.Get(6750), null);
                    RunAssert((result < ConstantTable.Int32(3704) ? 1 : 0) == ConstantTable.Int32(3708), StringTable.Get(6757));

                    result = NativeLibrary.Instance.EnableMonitor(monitor);
                    RunAssert((result < ConstantTable.Int32(3712) ? 1 : 0) == ConstantTable.Int32(3716), StringTable.Get(6887));

                    int handle = NativeLibrary.Instance.GetMonitorHandle(monitor);
                    RunAssert((handle < ConstantTable.Int32(3720) ? 1 : 0) == ConstantTable.Int32(3724), StringTable.Get(6980));

                    // The poll array carries the monitor descriptor and the event mask to wait
                    // for. The closure keeps a reference to this array, so every poll reuses it.
                    poll.Fds = new PosixNative.PollFd[ConstantTable.Int32(3728)];
                    poll.Fds[ConstantTable.Int32(3732)].Fd = handle;
                    poll.Fds[ConstantTable.Int32(3736)].Events = (PosixNative.PollEvents)ConstantTable.Int32(3740);

                    // readyCallback runs only after setup, so whoever waits on it resumes only
                    // once the descriptor is registered for polling.
                    ActionInvoker.Invoke(readyCallback);

                    Func<int> pollOnce = poll.Poll;
                    while (true)
                    {
                        // PosixNative.Retry wraps each poll call, and a result below the table
                        // threshold ends monitoring.
                        result = PosixNative.Retry(pollOnce);
                        if (result < ConstantTable.Int32(3744)) { break; }

                        if (result == ConstantTable.Int32(3748))
                        {
                            if (((short)poll.Fds[ConstantTable.Int32(3752)].ReturnedEvents & ConstantTable.Int32(3756)) != 0) { break; }

                            if (((short)poll.Fds[ConstantTable.Int32(3760)].ReturnedEvents & ConstantTable.Int32(3764)) != 0)
                            {
                                // The received device is released at once without being inspected.
                                // Any such event only prompts DeviceList.Local to raise its change
                                // notification.
                                IntPtr device = NativeLibrary.Instance.ReceiveDevice(monitor);
                                NativeLibrary.Instance.ReleaseDevice(device);
                                DeviceList.Local.RaiseChanged();
                            }
                        }
                    }
                }
                finally { NativeLibrary.Instance.ReleaseMonitor(monitor); }
            }
            finally { NativeLibrary.Instance.ReleaseContext(context); }
        }

        protected override object[] GetHidDeviceKeys()
        {
            // The list is returned even when the context or enumerator cannot be created; in that
            // case no entries are added.
            List<string> paths = StringListFactory.Invoke();

            IntPtr context = NativeLibrary.Instance.CreateContext();
            if (PointerCompare.NotEqual(IntPtr.Zero, context))
            {
                try
                {
                    IntPtr enumerator = NativeLibrary.Instance.CreateEnumerator(context);
                    if (PointerCompare.NotEqual(IntPtr.Zero, enumerator))
                    {
                        try
                        {
                            // Entries are read only when both the filter call and the scan return
                            // zero. Otherwise the list stays as it was.
                            if (NativeLibrary.Instance.AddEnumeratorFilter(enumerator, StringTable.Get(7053)) == 0
                                && NativeLibrary.Instance.ScanDevices(enumerator) == 0)
                            {
                                for (IntPtr entry = NativeLibrary.Instance.GetFirstEntry(enumerator);
                                     PointerCompare.NotEqual(entry, IntPtr.Zero);
                                     entry = NativeLibrary.Instance.GetNextEntry(entry))
                                {
                                    string path = NativeLibrary.Instance.GetEntryName(entry);
                                    // Entries with a null name are skipped instead of added.
                                    if (path != null) { StringListAppender.Invoke(paths, path); }
                                }
                            }
                        }
                        finally { NativeLibrary.Instance.ReleaseEnumerator(enumerator); }
                    }
                }
                finally { NativeLibrary.Instance.ReleaseContext(context); }
            }

            return paths.Cast<object>().ToArray();
        }

        protected override object[] GetSerialDeviceKeys()
        {
            try
            {
                // Any exception while listing or filtering is caught below. The method then
                // returns a new array of table-constant length whose slots are all null.
                string[] paths = PathLister.Invoke(StringTable.Get(7066));
                if (serialPortNameFilter == null) { serialPortNameFilter = IsSerialPortName; }
                return paths.Where(serialPortNameFilter).Cast<object>().ToArray();
            }
            catch { return new object[ConstantTable.Int32(3768)]; }
        }

        protected override bool TryCreateHidDevice(object key, out Device device)
        {
            // key must be a string path; any other key type throws InvalidCastException at the
            // cast.
            device = PlatformHidDevice.TryCreate((string)key);
            return (device == null ? 1 : 0) == ConstantTable.Int32(3772);
        }

        protected override bool TryCreateSerialDevice(object key, out Device device)
        {
            device = PlatformSerialDevice.TryCreate((string)key);
            return ConstantTable.Int32(3776) != 0;
        }

        public override string FriendlyName
        {
            get
            {
                NativeLibrary native = NativeLibrary.Instance;
                string prefix = StringTable.Get(7077);
                // When NativeLibrary.Instance is null, a table string stands in for the library
                // name, so FriendlyName can still be read when the native library is unavailable.
                string libraryName = native == null ? StringTable.Get(7106) : native.LibraryName;
                return TextJoiner.Invoke(prefix, libraryName, StringTable.Get(6394));
            }
        }

        public override bool IsSupported
        {
            get
            {
                // The four native checks run only when the platform id matches. Their exceptions
                // are swallowed, so IsSupported falls through to its final result instead of
                // throwing.
                if ((int)PlatformIdReader.Invoke(OperatingSystemInfo.Current()) == ConstantTable.Int32(3780))
                {
                    try
                    {
                        string systemName; Version release; string machine;
                        if (PosixNative.TryGetSystemInfo(out systemName, out release, out machine)
                            && TextComparer.Invoke(systemName, StringTable.Get(7109))
                            && VersionCompare.AtLeast(release, VersionFactory.Invoke(ConstantTable.Int32(3784), ConstantTable.Int32(3788), ConstantTable.Int32(3792)))
                            && NativeLibrary.Instance != null)
                        {
                            return ConstantTable.Int32(3796) != 0;
                        }
                    }
                    catch (Exception) { }
                }
                return ConstantTable.Int32(3800) != 0;
            }
        }

        /// <summary>
        /// Matches a path that starts with either of two table prefixes. The second prefix is
        /// tested only when the first does not match.
        /// </summary>
        private static bool IsSerialPortName(string path)
        {
            if (!TextPrefix.StartsWith(path, StringTable.Get(7120)))
            {
                return TextPrefix.StartsWith(path, StringTable.Get(7143));
            }
            return ConstantTable.Int32(3804) != 0;
        }

        /// <summary>
        /// Keeps the poll array in a field so that one Func&lt;int&gt; bound to Poll can be created
        /// before the loop. PosixNative.Retry then calls that same delegate repeatedly.
        /// </summary>
        private sealed class PollClosure
        {
            public PosixNative.PollFd[] Fds;

            public PollClosure()
            {
            }

            public int Poll()
            {
                // The count and timeout both come from table constants, and Fds is passed exactly
                // as Run set it up.
                return PosixNative.Poll(Fds, NativeSize.FromInt32(ConstantTable.Int32(5592)), ConstantTable.Int32(5596));
            }
        }
    }
}
