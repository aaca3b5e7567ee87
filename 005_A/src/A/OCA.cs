/*
 * An abstract base that lists devices through SE and opens SWA streams on them. OE(device, config)
 * checks both arguments through OYA.EB, calls EB on the config, stores the device under MXA.QT and
 * then passes the result to the base OE, casting what comes back. RE searches SE for an id, and YE
 * and IE are thin wrappers over it.
 */
using A;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace A
{
    [ComVisible(true), Guid("A7AEE7B8-893D-41B6-84F7-6BDA4EE3AA3F")]
    public abstract class OCA : EUA
    {
        #region Enumeration

        public abstract UUA[] SE();

        protected OCA()
            : base()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new SWA OE()
        {
            return (SWA)base.OE();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new SWA OE(BXA config)
        {
            return (SWA)base.OE(config);
        }

        public SWA OE(UUA device)
        {
            return OE(device, new BXA());
        }

        public SWA OE(UUA device, BXA config)
        {
            var check = OYA.EB<BXA>(OYA.EB<UUA>(PYA.QB, device), config);
            config = config.EB();
            // The device goes into the config that EB returned, not into the caller's object.
            config.SB(MXA.QT, device);
            return OE(config);
        }
        #endregion

        #region Device Management

        public UUA YE(ZXA id)
        {
            UUA device;
            if (RE(id, out device)) return device; else return null;
        }

        public virtual bool IE(ZXA id)
        {
            UUA _;
            return RE(id, out _);
        }

        public virtual bool RE(ZXA id, out UUA device)
        {
            foreach (var candidate in SE())
            {
                // Ids are compared with ZXA.RB and the first match wins. SE is called again on
                // every lookup.
                if (ZXA.RB(candidate.RB, id)) { device = candidate; return ATL.EB(1208) != 0; }
            }
            device = null; return ATL.EB(1216) != 0;
        }

        #endregion

        public override bool LT(Guid guid)
        {
            // A match in the base type settles the answer; otherwise only XXA.LB is recognized.
            if (base.LT(guid)) return ATL.EB(1220) != 0;
            return guid == XXA.LB;
        }

        public override string ToString()
        {
            var text = RTL.BB(3474);
            // Any exception from ST is swallowed, so ToString falls back to the default text.
            try { text = ST(); } catch { }
            return text;
        }
    }
}
