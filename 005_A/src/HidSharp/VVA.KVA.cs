/*
 * Provides a cross-process manual-reset event kept in a 16-byte shared record of four Int32
 * values: last-seen time, instance count, set counter and reset counter. The event is signaled
 * while the two counters differ, and each Update copies that into a local ManualResetEvent. Set
 * and Reset write with notification on, so the manager's Notify hook wakes other instances. Their
 * callback then re-reads the record and refreshes their wait handle, and the same callback also
 * runs as the periodic heartbeat.
 */
using System;
using System.Threading;

namespace HidSharp
{
    partial class PosixEventManager
    {
        sealed class PosixSystemEvent : SystemEvent
        {
            bool _createdNew;
            ManualResetEvent _waitHandle;
            PosixEventManager _manager;
            object _callbackHandle;

            public PosixSystemEvent(PosixEventManager manager, string name)
                : base(name)
            {
                if (manager == null)
                    throw new ArgumentNullException();
                _manager = manager;
                _waitHandle = new ManualResetEvent(false);
                // Joining does not notify, because the signal state does not change.
                Update(Increment, false);

                // The path and name here match what UpdateSharedMemory uses for the Processes
                // prefix and this name, so Notify after Set or Reset reaches this registration in
                // other processes.
                manager.AddCallback(Heartbeat, out _callbackHandle, GetLockFilePath(@"Processes", Name), GetSharedMemoryName(@"Processes", Name));
            }

            public override void Dispose()
            {
                // A null wait handle marks a disposed event; the registration is removed before
                // the count is lowered.
                if (_waitHandle != null)
                {
                    _manager.RemoveCallback(ref _callbackHandle);
                    Update(Decrement, false);
                    _waitHandle.Close();
                    _waitHandle = null;
                }
            }

            /// <summary>
            /// Runs on the one-second heartbeat and whenever another instance notifies; when Touch
            /// skips the write, Update still refreshes the wait handle from the record.
            /// </summary>
            private void Heartbeat()
            {
                Update(Touch, false);
            }

            public override void Reset()
            {
                Update(ResetState, true);
            }

            public override void Set()
            {
                Update(SetState, true);
            }

            void UpdateSharedMemory(Func<byte[], bool> callback)
            {
                _manager.UpdateSharedMemory(@"Processes", Name, 16, callback);
            }

            void Update(Func<EventState, EventState?> update, bool notify = false)
            {
                UpdateSharedMemory(bytes =>
                {
                    int time = _manager.GetTime();

                    EventState state = new EventState()
                    {
                        LastSeenTime = BitConverter.ToInt32(bytes, 0),
                        InstanceCount = BitConverter.ToInt32(bytes, 4),
                        SetCounter = BitConverter.ToInt32(bytes, 8),
                        ResetCounter = BitConverter.ToInt32(bytes, 12),
                    };

                    // An empty or stale record becomes all zeros, which reads as not signaled; a
                    // LastSeenTime of 0 is exempt from the age check.
                    if (state.InstanceCount <= 0)
                        state = new EventState();

                    int elapsed = time - state.LastSeenTime;
                    if (state.LastSeenTime != 0)
                        if (elapsed >= 5000 || elapsed <= -5000)
                            state = new EventState();

                    var newStateOrNull = update(state);
                    if (newStateOrNull == null)
                    {
                        // Nothing is written, but the local wait handle still mirrors the shared
                        // state.
                        SetWaitHandle(state.SetCounter != state.ResetCounter);
                        return false;
                    }

                    EventState newState = newStateOrNull.Value;
                    Array.Copy(BitConverter.GetBytes(newState.LastSeenTime), 0, bytes, 0, 4);
                    Array.Copy(BitConverter.GetBytes(newState.InstanceCount), 0, bytes, 4, 4);
                    Array.Copy(BitConverter.GetBytes(newState.SetCounter), 0, bytes, 8, 4);
                    Array.Copy(BitConverter.GetBytes(newState.ResetCounter), 0, bytes, 12, 4);
                    SetWaitHandle(newState.SetCounter != newState.ResetCounter);

                    // Only Set and Reset pass true, and only a real change gets here, so calls
                    // that change nothing never notify.
                    return notify;
                });
            }

            void SetWaitHandle(bool signaled)
            {
                if (signaled)
                {
                    _waitHandle.Set();
                    return;
                }
                _waitHandle.Reset();
            }

            public override bool CreatedNew
            {
                get
                {
                    return _createdNew;
                }
            }

            public override WaitHandle WaitHandle
            {
                get { return _waitHandle; }
            }

            EventState? Increment(EventState state)
            {
                // The first live instance after the stale checks sets CreatedNew.
                if (state.InstanceCount == 0)
                    _createdNew = true;
                EventState newState = state;
                newState.InstanceCount += 1;
                newState.LastSeenTime = _manager.GetTime();
                return newState;
            }

            /// <summary>
            /// Unlike the other transitions, this one leaves LastSeenTime as read.
            /// </summary>
            static EventState? Decrement(EventState state)
            {
                EventState newState = state;
                newState.InstanceCount -= 1;
                return newState;
            }

            EventState? Touch(EventState state)
            {
                int time = _manager.GetTime();
                // Skips the write if the record was refreshed less than 1000 ticks ago; the
                // unsigned math makes a LastSeenTime in the future count as old. Example: last
                // 10000 and now 10500 give 500, so nothing is written.
                if ((uint)(time - state.LastSeenTime) < 1000u)
                    return null;

                EventState newState = state;
                newState.LastSeenTime = time;
                return newState;
            }

            EventState? ResetState(EventState state)
            {
                // Already reset, so there is no write and no notification.
                if (state.ResetCounter == state.SetCounter)
                    return null;

                EventState newState = state;
                // Matching the counters clears the signal and keeps the set count.
                newState.ResetCounter = newState.SetCounter;
                newState.LastSeenTime = _manager.GetTime();
                return newState;
            }

            EventState? SetState(EventState state)
            {
                // Already signaled, so a second Set changes nothing; otherwise the increment makes
                // the counters differ, as 3 and 3 become 4 and 3.
                if (state.ResetCounter != state.SetCounter)
                    return null;

                EventState newState = state;
                newState.SetCounter += 1;
                newState.LastSeenTime = _manager.GetTime();
                return newState;
            }

            struct EventState
            {
                public int LastSeenTime;
                public int InstanceCount;
                public int SetCounter;
                public int ResetCounter;
            }
        }
    }
}
