/*
 * Supplies DOB's per-registration change notifications through a TEF object. The first
 * registration with a file path opens one notification handle, and each such registration adds a
 * watch on its file path. One background thread reads event records and runs the matching callback
 * through ON. Tokens sit in _watches, keyed by the id that TEF.MG returns. YM and IM are reached
 * while holding FN, and the reader thread also takes FN.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;
using System.Security.Cryptography;
using System.Security.Principal;

namespace A
{
    internal sealed class ROB : DOB
    {
        protected override BEF CM()
        {
            return new TEF();
        }

        /// <summary>
        /// _watches exists before base.PM returns, so registrations made afterwards can use it.
        /// </summary>
        internal override void PM()
        {
            this._watches = new Dictionary<int, Watch>();
            base.PM();
        }

		private int _notifyHandle;

        private bool _notifyHandleOpen;

        private Dictionary<int, Watch> _watches;

        private Thread _thread;
		
        private sealed class Watch
        {
            internal int? Handle;
        }

        protected override object WM()
        {
            return new Watch();
        }

        protected override void YM(object state, string filePath, string name)
        {
            Watch c = (Watch)state;
            // Registrations without a file path, such as SharedMutex, get no watch.
            if (filePath != null)
            {
                var isRunning = _thread != null;
				if (!isRunning && !_notifyHandleOpen)
                {
                    _notifyHandle = TEF.OG();
                    if (_notifyHandle < 0)
                    {
                        throw new InvalidOperationException("Kernel tidak mendukung System V IPC.");
                    }
                    _notifyHandleOpen = true;
                }
                int cmdFlg = TEF.MG(_notifyHandle, filePath, 493);
                if (cmdFlg < 0)
                {
                    throw new InvalidOperationException("Error Sistem Operasi = " + DN.LN().ToString());
                }
                this._watches.Add(cmdFlg, c);
                c.Handle = new int?(cmdFlg);
				// Only the first watched registration starts the reader, which keeps reading the
				// handle opened above.
				if (!isRunning)
                {
                    _thread = new Thread(this.ReadNotifications)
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
            Watch c = (Watch)state;
            if (c.Handle != null)
            {
                var handle = (int)c.Handle;
                if (TEF.NG(_notifyHandle, handle) < 0)
                {
                    throw new InvalidOperationException("Error during attaching shared memory.");
                }
                c.Handle = default(int?);
                var v = this._watches.Remove(handle);
            }
        }

        /// <summary>
        /// When EM asks for a flush, passes the file path to TEF.EN through DN.TN.
        /// </summary>
        protected override void XM(FileStream fs, string filePath, string name)
        {
            int v = DN.TN(() => TEF.EN(filePath, IntPtr.Zero));
        }

        /// <summary>
        /// Each read returns packed records: a header of sref bytes followed by msg.GM bytes of
        /// trailing data, so ptr moves past both. Only records with bit 0 of MM set run a callback,
        /// looked up by OM under FN. A negative read result ends the thread.
        /// </summary>
        private unsafe void ReadNotifications()
        {
            int handle = _notifyHandle;
            int sref = Marshal.SizeOf(typeof(TEF.REF));
            int buffSz = sref + sizeof(byte) + sizeof(int);
            byte* unscopedBuff = stackalloc byte[buffSz];
            for (; ; )
            {
                int num = (int)(long)TEF.WN(handle, (IntPtr)unscopedBuff, (UIntPtr)(ulong)buffSz);
                if (num < 0)
                {
                    break;
                }
                for (int ptr = 0; ptr <= num - sref;)
                {
                    TEF.REF msg = (TEF.REF)Marshal.PtrToStructure((IntPtr)(void*)(&unscopedBuff[ptr]), typeof(TEF.REF));
                    // checked makes a GM too large for int throw instead of wrapping.
                    ptr += sref + checked((int)msg.GM);
                    if ((msg.MM & 1) != 0)
                    {
                        Watch c;
                        object thisLock;
                        Monitor.Enter(thisLock = FN);
                        try
                        {
                            if (this._watches.TryGetValue(msg.OM, out c))
                            {
                                this.ON(c);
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
}
