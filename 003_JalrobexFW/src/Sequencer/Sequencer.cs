using System.Collections.Generic;

namespace Jalrobex.FW.Sequencer
{
    internal static class Sequencer
    {
        internal static int CurrentStep { get; private set; } = 0;

        /// <summary>
        /// Keys are step addresses; enumeration order is not step order.
        /// </summary>
        internal static Dictionary<int, Step> Sequences = new(); // dictionary where Int32 is the step address and Step is the command

        internal static void PerformStep()
        {

        }
    }
}
