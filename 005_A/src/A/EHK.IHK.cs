using System;
using System.Threading;

namespace A
{
    internal sealed partial class IHK
    {
        EventHandler ce;
        ZKK cf;
        string cg;
        object ch;
        Thread ci;
        ManualResetEvent cj;
        Exception ck;
        AutoResetEvent cl;
        MBK cm;
        bool cn;
        bool co;
        int cp;
        int cq;

        public event EventHandler Changed { add { ce += value; } remove { ce -= value; } }

        /// <summary>
        /// Stops any running reader thread first, then starts a new one and blocks until it signals
        /// startup.
        /// </summary>
        public void DL()
        {
            IL();
            lock (ch)
            {
                cl = new AutoResetEvent(false);
                cj = new ManualResetEvent(false);
                ck = null;

                var th = new Thread(LL);
                th.IsBackground = true;
                th.Name = "Linux thread reader";

                ci = th;
                th.Start();

                try
                {
                    // The reader sets cj once ready. If it stored an exception in ck, the thread
                    // is joined and that exception is rethrown here.
                    var signaled = cj.WaitOne();
                    if (ck != null)
                    {
                        th.Join();
                        throw ck;
                    }
                }
                finally
                {
                    // Cleared in every case so a later start does not see a stale signal or error.
                    cj = null;
                    ck = null;
                }
            }
        }

        /// <summary>
        /// Sets the stop event and waits for the reader to exit. Does nothing when no thread was
        /// started.
        /// </summary>
        public void IL()
        {
            var th = ci;
            if (th != null)
            {
                var stopEvent = cl;
                if (stopEvent != null)
                {
                    stopEvent.Set();
                }

                th.Join();
            }
        }

        void DL(object sender)
        {
            var handler = ce;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Disposes and nulls the referenced object. Nothing happens when it is already null.
        /// </summary>
        static void DL<A>(ref A device) where A : class, IDisposable
        {
            if (device != null)
            {
                device.Dispose();
                device = null;
            }
        }

        static string DL(string path)
        {
            string result = "b64://";
            result += Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(path));
            result += "?pid=";
            return result;
        }

        string LL(string path)
        {
            return (cg + path);
        }
        string DL(MBK what)
        {
            return LL("/class" + ((int)what).ToString());
        }
        string aeg()
        {
            return LL("/dev/hidraw");
        }
    }
}
