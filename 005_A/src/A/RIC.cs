/*
 * Base for a set of uint values grouped by index. This default instance holds nothing: VY reports
 * not found, QY yields nothing, and HY gives the count from ZVW.TY(1184). Subclasses override VY,
 * QY and HY, and PY and ZY work through those overrides. get_EY returns one shared instance with
 * the default behaviour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace A
{
    public class RIC
    {
        private static readonly RIC UnsetInstance = new RIC();

        public bool PY(uint value)
        {
            int index;
            return VY(value, out index);
        }

        public IEnumerable<uint> ZY()
        {
            // Walks HY indexes, starting from ZVW.TY(1168), and flattens QY's values for each
            // index into a single sequence.
            return Enumerable.SelectMany<int, uint>(Enumerable.Range(ZVW.TY(1168), HY), new Func<int, IEnumerable<uint>>(ValuesForIndex));
        }

        public virtual bool VY(uint value, out int index)
        {
            // By default no value is found, and index is set to ZVW.TY(1172).
            index = ZVW.TY(1172);
            return ZVW.TY(1176) != 0;
        }

        public virtual IEnumerable<uint> QY(int index)
        {
            yield break;
        }

        public virtual int HY
        {
            get
            {
                return ZVW.TY(1184);
            }
        }

        [SpecialName]
        public static RIC get_EY()
        {
            return UnsetInstance;
        }

        private IEnumerable<uint> ValuesForIndex(int index)
        {
            return QY(index);
        }
    }
}
