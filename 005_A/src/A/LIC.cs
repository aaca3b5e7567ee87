/*
 * Describes a device identified only by a path string, built through the LS factory. TT opens it
 * as an NSW over this instance, and PT widens the base GUID check by also accepting EUC.get_EY().
 */
using System;

namespace A
{
    internal sealed class LIC : ULC
    {
        private string _path;

        protected override JIC TT(OBC options)
        {
            return new NSW(this);
        }

        internal static LIC LS(string path)
        {
            return new LIC
            {
                _path = path
            };
        }

        public override string VT()
        {
            return _path;
        }

        public override bool PT(Guid guid)
        {
            if (!base.PT(guid))
            {
                // Only reached when the base rejects the GUID.
                return guid == EUC.get_EY();
            }
            // When the base accepts the GUID, the fixed flag from ZVW.TY(908) is returned.
            return ZVW.TY(908) != 0;
        }

        public override string QT
        {
            get
            {
                return _path;
            }
        }
    }
}
