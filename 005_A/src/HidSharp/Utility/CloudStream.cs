using System;
using System.Text;
using System.Threading;

namespace HidSharp.Utility
{
    sealed partial class CloudStream
    {
        public event EventHandler Connected;

        private PGR _Device;
        private string _BaseUrl;
        private object _SyncRoot;
        private Thread _Thread;
        private ManualResetEvent _StartedEvent;
        private Exception _StartException;
        private AutoResetEvent _StopEvent;
        private FQR _Kind;
        private bool _Enabled;
        private bool _Stopping;
        private int _Attempts;
        private int _Delay;

        /// <summary>
        /// Stops any running worker first, so at most one thread is ever owned by this instance.
        /// </summary>
        public void Start()
        {
            Stop();

            Thread thread;

            lock (_SyncRoot)
            {
                _StopEvent = new AutoResetEvent(LMR.FX(320) != 0);
                _StartedEvent = new ManualResetEvent(LMR.FX(324) != 0);
                _StartException = null;

                thread = new Thread(Run);
                thread.IsBackground = LMR.FX(328) != 0;
                thread.Name = GMR.FX(1445);

                _Thread = thread;
                thread.Start();

                try
                {
                    // Blocks until the worker signals that startup finished; if it recorded an
                    // exception, the thread is joined and the exception rethrown on the caller.
                    _StartedEvent.WaitOne();
                    if (_StartException != null) { thread.Join(); throw _StartException; }
                }
                finally
                {
                    // The start handshake objects are cleared on every path, so a later Start
                    // begins with fresh ones.
                    _StartedEvent = null;
                    _StartException = null;
                }
            }
        }

        public void Stop()
        {
            // Stop reads the fields without the lock and waits for the thread to exit, so it must
            // not be called from the worker thread itself or it would join itself.
            Thread thread = _Thread;
            if (thread != null)
            {
                AutoResetEvent stopEvent = _StopEvent;
                if (stopEvent != null)
                {
                    stopEvent.Set();
                }
                thread.Join();
            }
        }

        static void DisposeAndClear<T>(ref T value) where T : class, IDisposable
        {
            if (value != null) { value.Dispose(); value = null; }
        }

        static string Encode(string value)
        {
            string result;

            result = GMR.FX(2155);
            // The value is sent as UTF-8 bytes in Base64 between a fixed prefix and suffix.
            result += Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            result += GMR.FX(2192);
            return result;
        }

        private string GetUrl(string s)
        {
            return _BaseUrl + s;
        }

        private string GetUrl(FQR kind)
        {
            return GetUrl(GMR.FX(2199) + ((int)kind).ToString());
        }

        private string GetDefaultUrl()
        {
            return GetUrl(GMR.FX(2222));
        }

        void RaiseConnected(object state)
        {
            // The handler is copied to a local first so an unsubscribe on another thread cannot
            // null it between the check and the call.
            EventHandler handler = Connected;
            if (handler != null) { handler(this, EventArgs.Empty); }
        }
    }
}
