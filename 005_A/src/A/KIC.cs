/*
 * Picks the first TBC in a fixed candidate array whose get_FT reports true and publishes it as JY.
 * It calls WT on the candidate, then starts a background thread running its AT method. The static
 * constructor blocks on a ManualResetEvent handed to that thread, so the first use of KIC waits
 * until AT signals. If no candidate qualifies, JY stays null and no thread is started.
 */
using System.Threading;

namespace A
{
    internal sealed class KIC
    {
        public static readonly TBC JY;

        private static readonly Thread _backendThread;

        static KIC()
        {
            TBC[] candidates = new TBC[ZVW.TY(912)];
            candidates[ZVW.TY(916)] = new HSW();
            candidates[ZVW.TY(920)] = new IGC();
            candidates[ZVW.TY(924)] = new SBC();
            candidates[ZVW.TY(928)] = new FGC();
            // Candidates are tried in array order, and the loop ends at the first match.
            for (int i = ZVW.TY(932); i < candidates.Length; i += ZVW.TY(944))
            {
                TBC candidate = candidates[i];
                if (candidate.get_FT())
                {
                    // The initial state of the event comes from ZVW.TY(936); if that state is
                    // unset, WaitOne below returns only once AT sets the event.
                    ManualResetEvent readyEvent = new ManualResetEvent(ZVW.TY(936) != 0);
                    JY = candidate;
                    // WT runs on the calling thread before the worker starts.
                    JY.WT();
                    Thread thread = new Thread(new ParameterizedThreadStart(JY.AT));
                    thread.IsBackground = (ZVW.TY(940) != 0);
                    thread.Name = PVW.YY(3297);
                    _backendThread = thread;
                    _backendThread.Start((object)readyEvent);
                    readyEvent.WaitOne();
                    return;
                }
            }
        }
    }
}
