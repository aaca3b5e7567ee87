/*
 * Chooses, once per process, the first of four manager implementations whose LH is true, exposes
 * it as ZH and calls its IH(). It then starts a named background thread running IH with a
 * ManualResetEvent, and the static constructor blocks with no timeout until that event is set. If
 * no manager qualifies, ZH stays null.
 */
using System.Threading;

namespace A
{
    internal sealed class QVP
    {
        public static readonly DKP ZH;

        private static readonly Thread managerThread;

        static QVP()
        {
            DKP[] array = new DKP[]
            {
                new UYO(),
                new EHO(),
                new BKP(),
                new LHO()
            };
            foreach (DKP manager in array)
            {
                if (manager.LH)
                {
                    ManualResetEvent manualResetEvent = new ManualResetEvent(false);
                    QVP.ZH = manager;
                    QVP.ZH.IH();
                    Thread thread = new Thread(new ParameterizedThreadStart(QVP.ZH.IH));
                    thread.IsBackground = true;
                    thread.Name = CDO.ZH(3297);
                    QVP.managerThread = thread;
                    QVP.managerThread.Start(manualResetEvent);
                    bool flag = manualResetEvent.WaitOne();
                    return;
                }
            }
        }
    }
}
