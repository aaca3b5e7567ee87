/*
 * The static constructor picks a platform once, at type initialization. The first of four KGA
 * candidates whose PT is true becomes QB and gets OT called. QB's KT then starts on a named thread
 * that receives a ManualResetEvent, and the constructor waits on that event before returning. If
 * no candidate passes, QB and BB stay null.
 */
using A;
using System.Linq;
using System.Threading;

namespace A
{
    sealed class NCA
    {
        public static readonly KGA QB;
        static readonly Thread BB;

        static NCA()
        {
            foreach (var candidate in new KGA[]{new LBL(),new VWA(),new FGA(),new KWA()}
                .Where(platform => platform.PT))
            {
                var readyEvent = new ManualResetEvent(ATL.EB(940) != 0);
                QB = candidate;
                QB.OT();
                BB = new Thread(QB.KT);
                BB.IsBackground = ATL.EB(944) != 0;
                BB.Name = RTL.BB(3340);
                BB.Start(readyEvent);
                readyEvent.WaitOne();
                break;
            }
        }
    }
}
