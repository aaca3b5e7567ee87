/*
 * Picks the first of four JFV implementations whose AQ is true, stores it in BE, calls its OQ,
 * then runs its TQ on a background thread and blocks until that thread sets the ready event. If
 * none qualifies, BE stays null and no thread starts.
 */
using System.Threading;

namespace A
{
    internal sealed class FGV
    {
        public static readonly JFV BE;

        private static readonly Thread enumerationThread;

        static FGV()
        {
            foreach (JFV manager in new JFV[]
            {
            new DJP(),
            new FEP(),
            new KFV(),
            new PEP()
            })
            {
                if (manager.AQ)
                {
                    ManualResetEvent readyEvent = new ManualResetEvent(false);
                    FGV.BE = manager;
                    FGV.BE.OQ();
                    Thread thread = new Thread(new ParameterizedThreadStart(FGV.BE.TQ));
                    thread.IsBackground = true;
                    thread.Name = "HidSharp Enumeration";
                    FGV.enumerationThread = thread;
                    FGV.enumerationThread.Start(readyEvent);
                    // If TQ never sets the event, this static constructor never returns.
                    readyEvent.WaitOne();
                    break;
                }
            }
        }
    }
}
