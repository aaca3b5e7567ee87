/*
 * A device object that keeps a path string set by the CE factory and returns it from both IT and
 * RT. HT ignores its config and builds a YBL bound to this device.
 */
using A;
using System;

namespace A
{
    sealed class ECA : SUA
    {
        string JB;

        public ECA()
            : base()
        {
        }

        protected override PUA HT(BXA config)
        {
            return new YBL(this);
        }

        internal static ECA CE(string path)
        {
            var device = new ECA();
            // Only CE sets JB, so an instance made with the public constructor returns null from
            // IT and RT.
            device.JB = path;
            return device;
        }

        public override string IT()
        {
            return JB;
        }

        public override bool LT(Guid guid)
        {
            // A match in the base type settles the answer; otherwise only XXA.AB is recognized.
            if (base.LT(guid)) return ATL.EB(912) != 0;
            return guid == XXA.AB;
        }

        public override string RT { get { return JB; } }
    }
}
