/*
 * Provides a cross-process mutex kept in a 28-byte shared record: three Int32 values for last-seen
 * time, instance count and lock time, then the owner's 16-byte Guid. Every operation goes through
 * Update, which reads the record under the manager's file lock, clears stale parts, applies one
 * transition and writes the result. Each instance registers a heartbeat that rewrites the record
 * about once a second. The rewrite keeps LastSeenTime fresh and, for the owner, LockTime too. A
 * record or lock left unrefreshed for 5000 ticks counts as abandoned.
 */
using System;
using System.Threading;

namespace HidSharp
{
    partial class PosixEventManager
    {
        sealed class PosixSystemMutex : SystemMutex
        {
            bool _createdNew;
            /// <summary>
            /// Random per instance; it names this instance as the lock owner in the shared record.
            /// </summary>
            Guid _id;
            PosixEventManager _manager;
            object _callbackHandle;

            public PosixSystemMutex(PosixEventManager manager, string name)
                : base(name)
            {
                if (manager == null)
                    throw new ArgumentNullException();

                _id = Guid.NewGuid();
                _manager = manager;
                // Joins the record first, which also sets CreatedNew, then registers the
                // heartbeat; a null path and name set up no platform notification.
                Update(Increment);
                _manager.AddCallback(Heartbeat, out _callbackHandle, null, null);
            }

            public override void Dispose()
            {
                // A null callback handle marks an instance that is already disposed, so a second
                // Dispose does nothing.
                if (_callbackHandle == null)
                    return;
                _manager.RemoveCallback(ref _callbackHandle);
                Update(Decrement);
            }

            private void Heartbeat()
            {
                Update(Touch);
            }

            protected override bool TryLock(int timeout)
            {
                int startTime = _manager.GetTime();

                do
                {
                    bool acquired = false;
                    // When another instance owns the lock, nothing is written this round; when
                    // this instance owns it, the call throws, since this mutex does not nest.
                    Update((MutexState state) =>
                    {
                        if (state.Owner != Guid.Empty)
                        {
                            if (state.Owner == _id)
                                throw new InvalidOperationException(@"Attempted reentry or multi-threaded access.");
                            return null;
                        }

                        MutexState newState = state;
                        newState.Owner = _id;
                        acquired = true;
                        return newState;
                    });

                    if (acquired)
                        return true;

                    Thread.Sleep(1);
                }
                while (unchecked((uint)(_manager.GetTime() - startTime)) <= (uint)timeout);

                return false;
            }

            protected override void Unlock()
            {
                Update(Release);
            }

            void UpdateSharedMemory(Func<byte[], bool> callback)
            {
                // The prefix and the 28-byte size pick the segment and lock file this mutex shares
                // with other processes.
                _manager.UpdateSharedMemory(@"Release", Name, 28, callback);
            }

            void Update(Func<MutexState, MutexState?> update)
            {
                UpdateSharedMemory(bytes =>
                {
                    int time = _manager.GetTime();

                    MutexState state = new MutexState()
                    {
                        LastSeenTime = BitConverter.ToInt32(bytes, 0),
                        InstanceCount = BitConverter.ToInt32(bytes, 4),
                        LockTime = BitConverter.ToInt32(bytes, 8),
                    };
                    byte[] ownerBytes = new byte[16];
                    Array.Copy(bytes, 12, ownerBytes, 0, ownerBytes.Length);
                    state.Owner = new Guid(ownerBytes);

                    // A count of zero or less means no live instance, so the record is treated as
                    // empty.
                    if (state.InstanceCount <= 0)
                        state = new MutexState();

                    // A record not refreshed within 5000 ticks in either direction is discarded,
                    // while LastSeenTime 0 marks a fresh record and is exempt. Example: last seen
                    // 1000 and now 7000 give 6000, so the state is reset.
                    int elapsed = time - state.LastSeenTime;
                    if (state.LastSeenTime != 0)
                        if (elapsed >= 5000 || elapsed <= -5000)
                            state = new MutexState();

                    int lockElapsed = time - state.LockTime;
                    // A lock whose LockTime is 5000 ticks or more old is dropped, which frees the
                    // mutex for others and keeps the instance count.
                    if (state.Owner != Guid.Empty || state.LockTime != 0)
                        if (lockElapsed >= 5000 || lockElapsed < -5000)
                        {
                            state.Owner = Guid.Empty;
                            state.LockTime = 0;
                        }

                    // A null result from the transition leaves the record untouched.
                    var newStateOrNull = update(state);
                    if (newStateOrNull == null)
                        return false;

                    MutexState newState = newStateOrNull.Value;
                    // Every write refreshes LastSeenTime, and the owner's writes also refresh
                    // LockTime, which is how the heartbeat keeps a held lock alive.
                    newState.LastSeenTime = time;
                    if (newState.Owner == _id)
                        newState.LockTime = time;
                    Array.Copy(BitConverter.GetBytes(newState.LastSeenTime), 0, bytes, 0, 4);
                    Array.Copy(BitConverter.GetBytes(newState.InstanceCount), 0, bytes, 4, 4);
                    Array.Copy(BitConverter.GetBytes(newState.LockTime), 0, bytes, 8, 4);
                    Array.Copy(newState.Owner.ToByteArray(), 0, bytes, 12, 16);
                    return true;
                });
            }

            public override bool CreatedNew
            {
                get
                {
                    return _createdNew;
                }
            }

            MutexState? Increment(MutexState state)
            {
                // After the stale checks, a count of zero means this is the first live instance.
                if (state.InstanceCount == 0)
                    _createdNew = true;
                MutexState newState = state;
                newState.InstanceCount += 1;
                return newState;
            }

            MutexState? Decrement(MutexState state)
            {
                MutexState newState = state;
                // Disposing while holding the lock releases it as well.
                if (newState.Owner == _id)
                    newState.Owner = Guid.Empty;
                newState.InstanceCount -= 1;
                return newState;
            }

            MutexState? Touch(MutexState state)
            {
                // Changes nothing itself, but returning the state still makes Update write fresh
                // timestamps.
                MutexState newState = state;
                return newState;
            }

            MutexState? Release(MutexState state)
            {
                if (state.Owner == Guid.Empty)
                    throw new InvalidOperationException(@"Attempted to release the device without a corresponding acquire.");
                if (state.Owner != _id)
                    throw new InvalidOperationException(@"There is another instance holding the device lock.");

                MutexState newState = state;
                newState.Owner = Guid.Empty;
                return newState;
            }

            struct MutexState
            {
                public int LastSeenTime;
                public int InstanceCount;
                public int LockTime;
                public Guid Owner;
            }
        }
    }
}
