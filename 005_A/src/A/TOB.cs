/*
 * Supplies DOB's per-registration change notifications through a WEF object, keyed by the shared
 * memory name rather than the file path. The first named registration gets a port value from
 * WEF.FG. Each registration passes its name to WEF.LG and stores the handle it returns in
 * _subscriptions. One background thread receives messages and runs the callback for the handle
 * each message carries. When EM asks for a flush, XM posts to the name through WEF.BG.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;

namespace A
{
    internal sealed class TOB : DOB
    {
        protected override BEF CM()
        {
            return new WEF();
        }

        internal override void PM()
        {
            // _subscriptions exists before base.PM returns, so later registrations can use it.
            this._subscriptions = new Dictionary<int, Subscription>();
            base.PM();
        }

        private sealed class Subscription
        {
            internal int? Token;
        }

        protected override object WM()
        {
            return new Subscription();
        }

        private uint _port;

        private Dictionary<int, Subscription> _subscriptions;

        private Thread _thread;

        protected override void YM(object state, string filePath, string name)
        {
            Subscription c = (Subscription)state;
            // Registrations without a name, such as SharedMutex, get no subscription.
            if (name != null)
            {
                var isRunning = _thread != null;
                if (!isRunning)
                {
                    uint cookie;
                    // A nonzero result from WEF.FG is treated as failure.
                    if (WEF.FG(WEF.GG(), (uint)MKB.NM(4204), out cookie) != 0)
                    {
                        throw new InvalidOperationException("Argh!?");
                    }
                    this._port = cookie;
                }
                int handle;
                // Every subscription uses the single _port set up by the first one.
                var errnum = WEF.LG(name, ref this._port, 0, out handle);
                if (errnum != 0)
                {
                    throw new InvalidOperationException("Error during creating fileshare = " + errnum.ToString());
                }
                this._subscriptions.Add(handle, c);
                c.Token = new int?(handle);
				if (!isRunning)
                {
                    _thread = new Thread(this.ReceiveNotifications)
                    {
                        IsBackground = true,
                        Name = "Device Notification"
                    };
                    _thread.Start();
                }
            }
        }
        protected override void IM(object state)
        {
            Subscription c = (Subscription)state;
            if (c.Token != null)
            {
                int h = (int)c.Token;
                if (WEF.TG(h) != 0)
                {
                    throw new InvalidOperationException("Argh!?");
                }
                c.Token = default(int?);
                var v = this._subscriptions.Remove(h);
            }
        }

        protected override void XM(FileStream fs, string filePath, string name)
        {
            uint erri = WEF.BG(name);
        }

        /// <summary>
        /// Receives one message at a time on _port. A result of 0 means elem holds a message whose
        /// OM.ZM is a subscription handle, which is looked up under FN. Other results are ignored,
        /// and the loop never exits.
        /// </summary>
        private unsafe void ReceiveNotifications()
        {
            uint fileShare = _port;
            int msgSize = Marshal.SizeOf(typeof(WEF.AEF));
            for (; ; )
            {
                WEF.AEF elem = default(WEF.AEF);
                int num = WEF.DG(IntPtr.Zero, MKB.NM(4216), 0u, (uint)msgSize, fileShare, 1u, 0u, (IntPtr)(void*)(&elem), 1000u);
                if (num == 0)
                {
                    int v = elem.OM.ZM;
                    Subscription lobj;
                    object thisLock;
                    Monitor.Enter(thisLock = FN);
                    try
                    {
                        if (this._subscriptions.TryGetValue(v, out lobj))
                        {
                            this.ON(lobj);
                        }
                    }
                    finally
                    {
                        Monitor.Exit(thisLock);
                    }
                }
            }
        }
    }
}
