/*
 * MAV implementation that creates named OS synchronization objects: IF wraps an EventWaitHandle
 * and KF wraps a Mutex. Both build the OS name with GetSystemName, which adds a fixed prefix and
 * replaces an overlong name with a Base64 SHA-256 hash between fixed strings. Both wrappers record
 * whether the object was newly created and ignore exceptions on close. The event wrapper also
 * ignores them on Set and Reset.
 */
using System;
namespace A
{
    internal sealed class ZZV : MAV
    {
        public ZZV()
        {
        }

        static String GetSystemName(String name)
        {
            if (name == null) { throw new ArgumentNullException(); }
            if (name.Length > YUV.DF(4236))
            {
                // A SHA-256 digest is always 32 bytes, which is 44 Base64 characters, so any long
                // name collapses to a bounded, repeatable length.
                name = LUV.FF(8198) + System.Convert.ToBase64String((new System.Security.Cryptography.SHA256Managed()).ComputeHash(System.Text.Encoding.UTF8.GetBytes(name))) + LUV.FF(8233);
            }
            // The prefix is added to short and hashed names alike.
            return LUV.FF(8236) + name;
        }
        internal override void OF()
        {
        }
        public override KAV IF(String name)
        {
            return new SystemEvent(name);
        }
        public override BAV KF(String name)
        {
            return new SystemMutex(name);
        }
        private sealed class SystemEvent : KAV
        {
            bool createdNew;
            System.Threading.EventWaitHandle handle;
            public SystemEvent(String name) : base(name)
            {
                // The initial state and reset mode come from constants. createdNew tells whether
                // this call created the event or opened an existing one with the same name.
                handle = new System.Threading.EventWaitHandle(YUV.DF(4240) != 0, (System.Threading.EventResetMode)YUV.DF(4244), A.ZZV.GetSystemName(name), out createdNew);
            }
            public override void Dispose()
            {
                // Setting handle to null after closing makes a second Dispose do nothing.
                try { if (handle != null) { handle.Close(); handle = null; } } catch { }
            }
            public override void JF()
            {
                // After Dispose, handle is null, so the resulting NullReferenceException is
                // swallowed along with any other failure.
                try { bool _ = handle.Reset(); } catch { }
            }
            public override void TF()
            {
                try { bool _ = handle.Set(); } catch { }
            }
            public override bool CF
            {
                get { return createdNew; }
            }
            public override System.Threading.WaitHandle QF
            {
                // Returns null once disposed.
                get { return handle; }
            }
        }
        private sealed class SystemMutex : BAV
        {
            bool createdNew;
            System.Threading.Mutex mutex;
            public SystemMutex(String name) : base(name)
            {
                // Initial ownership comes from a constant, and createdNew reports whether the
                // named mutex already existed.
                mutex = new System.Threading.Mutex(YUV.DF(4256) != 0, A.ZZV.GetSystemName(name), out createdNew);
            }
            public override void Dispose()
            {
                try { if (mutex != null) { mutex.Close(); mutex = null; } } catch (Exception) { }
            }
            protected override bool CF(int timeout)
            {
                // WaitOne returns false on timeout. An abandoned mutex instead throws
                // AbandonedMutexException, which is not caught here.
                if (!mutex.WaitOne(timeout)) { return YUV.DF(4248) != 0; }
                return YUV.DF(4252) != 0;
            }
            protected override void QF()
            {
                // Release is skipped after Dispose. Otherwise ReleaseMutex throws unless the
                // calling thread holds the mutex.
                if (mutex == null) { return; }
                mutex.ReleaseMutex();
            }
            public override bool VF
            {
                get { return createdNew; }
            }
        }
    }
}
