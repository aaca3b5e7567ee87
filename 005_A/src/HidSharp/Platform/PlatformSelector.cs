using System.Threading;

namespace HidSharp.Platform
{
    /// <summary>
    /// Picks the first platform manager that reports itself usable and runs its worker on a
    /// dedicated thread.
    /// </summary>
    sealed class PlatformSelector
    {
        public static readonly MZR Instance;
        static readonly Thread ManagerThread;

        static PlatformSelector()
        {
            MZR.gq = LMR.FX(1056) != 0;

            foreach (MZR manager in new MZR[]
            {
                new BTR(),
                new SQR(),
                new KZR(),
                new RQR()
            })
            {
                // Only the first manager that qualifies is used; the break stops later ones from
                // replacing Instance.
                if (manager.VX)
                {
                    var readyEvent = new ManualResetEvent(LMR.FX(1084) != 0);
                    Instance = manager;
                    Instance.DX();

                    var thread = new Thread(new ParameterizedThreadStart(Instance.DX));
                    thread.IsBackground = LMR.FX(1088) != 0;
                    thread.Name = GMR.FX(3911);
                    ManagerThread = thread;
                    ManagerThread.Start(readyEvent);
                    // Blocks the static constructor until the worker thread signals the event, so
                    // Instance is ready before anyone uses it.
                    readyEvent.WaitOne();

                    break;
                }
            }
        }
    }
}
