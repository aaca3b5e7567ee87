/*
 * The static constructor scans four XHW candidates and stops at the first one visited whose KA
 * reports true. That candidate is stored in II and prepared with EA, and its UF method then runs
 * on a named background thread. If no candidate qualifies, II stays unset and no thread is
 * started.
 */
using System.Threading;

namespace HidSharp.Platform.OSX
{
    sealed class KOW
    {
        static readonly Thread AI;

        public static readonly XHW II;

        static KOW()
        {
            XHW.II = PAO.FI(1056) != 0;
            XHW[] array = new XHW[PAO.FI(1060)];
            array[PAO.FI(1064)] = new HIO();
            array[PAO.FI(1068)] = new EBW();
            array[PAO.FI(1072)] = new DHW();
            array[PAO.FI(1076)] = new OBW();
            for (int e = PAO.FI(1080); e < array.Length; e += PAO.FI(1092))
            {
                XHW b = array[e];
                if (b.get_KA())
                {
                    ManualResetEvent c = new ManualResetEvent(PAO.FI(1084) != 0);
                    II = b;
                    II.EA();
                    Thread d = new Thread(II.UF);
                    d.IsBackground = PAO.FI(1088) != 0;
                    d.Name = YAO.AI(3911);
                    AI = d;
                    AI.Start((object)c);
                    // Blocks the type's initialization until the new thread signals the event it
                    // was passed, so II is ready before any caller uses it.
                    bool k = c.WaitOne();
                    return;
                }
            }
        }
    }
}
