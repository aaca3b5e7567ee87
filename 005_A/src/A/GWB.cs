/*
 * Wraps a native service handle as an interconnect item. The static factory GK stores the handle,
 * looks up a name through EXB, and returns null when that lookup or its string conversion fails,
 * so only named instances come out. L reports the stored name, G uses the handle's text form as
 * the identifier, and K builds an EYB reader bound to this instance.
 */
using System;

namespace A
{
    internal sealed class GWB : XXB
    {
        private EXB.LXB _service;

        private string _name;

        public GWB()
        {
        }

        protected override MXB K(ZFB options)
        {
            return new EYB(this);
        }

        internal static GWB GK(EXB.LXB service)
        {
            GWB interconnect = new GWB();
            interconnect._service = service;
            EXB.NXB nameRef = EXB.J(EXB.J(OJN.J(1516), ref service));
            if (!nameRef.get_K())
            {
                return null;
            }
            using (nameRef)
            {
                interconnect._name = EXB.akk(EXB.NXB.K(nameRef), EXB.aj);
                if (interconnect._name == null)
                {
                    return null;
                }
            }

            return interconnect;
        }

        public override string L()
        {
            return _name;
        }

        /// <summary>
        /// When the base check rejects the kind, the result comes from comparing kind with
        /// YFB.get_K(); otherwise a constant is returned.
        /// </summary>
        public override bool T(Guid kind)
        {
            if (!base.T(kind))
            {
                return FKN.J(kind, YFB.get_K());
            }
            return OJN.J(1520) != 0;
        }

        public override string G
        {
            get
            {
                return _service.ToString();
            }
        }
    }
}
