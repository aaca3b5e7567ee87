using System;
using System.Threading;

namespace A
{
    internal abstract class GHK : VHK
    {
        int state;
        int closing;
        int users;

        internal abstract void VL();

        protected GHK(LHK device) : base(device)
        {
        }

        #region State management

        /// <summary>
        /// Resets to the open state with no users counted.
        /// </summary>
        internal void ZL()
        {
            state = (int)HLK.YHK;
            users = 0;
        }

        /// <summary>
        /// Only the first caller switches closing from 0 to 1; later callers return at once. The
        /// first returns false while the state is still open.
        /// </summary>
        internal bool aeh()
        {
            int value;

            {
                if (Interlocked.CompareExchange(ref closing, 1, 0) != 0)
                {
                    return closing == 1;
                }

                value = state;
                if (value == (int)HLK.YHK)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a user only when the count is already nonzero; once it reaches zero, no new user
        /// can enter. The compare-exchange retries if another thread changed the count.
        /// </summary>
        internal bool JL()
        {
            int value;
            int check;

            do
            {
                value = users;
                if (value == 0)
                {
                    return false;
                }

                check = Interlocked.CompareExchange(ref users, value + 1, value);
            }
            while (value != check);

            return true;
        }

        /// <summary>
        /// Throws when closing has begun or no user slot could be taken.
        /// </summary>
        internal void aej()
        {
            if (closing != 0 || !JL())
            {
                throw aei();
            }
        }

        /// <summary>
        /// The last user out finishes a close that was requested while the device was busy.
        /// </summary>
        internal void CL()
        {
            if (Interlocked.Decrement(ref users) == 0)
            {
                if (state != 0)
                {
                    // The device has been closed while we were using it.
                    // So now that no one is using it, finish the close.
                    VL();
                    HL();
                }
            }
        }

        static Exception aei()
        {
            return FGK.DL();
        }
        #endregion
    }
}
