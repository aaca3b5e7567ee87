/*
 * Picks the platform HID manager once, in the static constructor. Candidates are probed in order,
 * and the first whose IsSupported is true becomes Instance, is initialized, and then runs
 * RunManager on a background thread. The constructor blocks until that thread signals the ready
 * event.
 */
using System.Threading;

namespace HidSharp.Platform
{
    sealed class HidSelector
    {
        public static readonly HidManager Instance;
        static readonly Thread ManagerThread;

        static HidSelector()
        {
            // List order is priority: a manager is tried only when every earlier one reports
            // unsupported.
            HidManager[] managers = new HidManager[]
            {
                new FT260StandInManager(), // stubs/FT260: only when FXCORE_STANDIN is set
                new WinHidManager(),
                new LinuxHidManager(),
                new MacHidManager(),
                new UnsupportedHidManager()
            };

            foreach (HidManager manager in managers)
            {
                if (manager.IsSupported)
                {
                    var readyEvent = new ManualResetEvent(false);

                    Instance = manager;
                    Instance.InitializeManager();

                    var thread = new Thread(new ParameterizedThreadStart(Instance.RunManager));
                    thread.IsBackground = true;
                    thread.Name = StringTable.Get(3894);
                    ManagerThread = thread;
                    ManagerThread.Start(readyEvent);
                    // WaitOne has no timeout, so type initialization hangs unless RunManager sets
                    // the event it is handed. Instance is therefore usable as soon as the class is
                    // first touched.
                    readyEvent.WaitOne();
                    return;
                }
            }
        }
    }
}
