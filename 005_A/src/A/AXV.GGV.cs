/*
 * Wraps one device path: YS builds an instance holding it, OQ and TQ both return it, UQ opens an
 * RJP bound to this instance without using the config, and ZQ also accepts IHV.OE on top of the
 * base match.
 */
using System;

namespace A
{
    internal sealed class GGV : HXV
    {
        private string devicePath;

        public GGV()
        {
        }

        protected override QGV UQ(NFV config)
        {
            return new RJP(this);
        }

        internal static GGV YS(string path)
        {
            return new GGV
            {
                devicePath = path
            };
        }

        public override string OQ()
        {
            return this.devicePath;
        }

        public override bool ZQ(Guid guid)
        {
            return base.ZQ(guid) || guid == IHV.OE;
        }

        public override string TQ
        {
            get
            {
                return this.devicePath;
            }
        }
    }
}
