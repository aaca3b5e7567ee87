namespace A
{
    internal struct WHK
    {
        /// <summary>
        /// Defaults: 8192, 100, DSK.await and 0.
        /// </summary>
        public static readonly WHK cr = new WHK
        {
            cs = 8192,
            ct = 100,
            cu = DSK.await,
            cv = 0,
        };

        public int cs;
        public int ct;
        public DSK cu;
        public int cv;

        /// <summary>
        /// Rejects values below 1. changed is set only when the stored value actually differs and
        /// is never cleared here.
        /// </summary>
        public void DL(int value, object syncRoot, ref bool changed)
        {
            if (value < 1)
            {
                throw new System.NotSupportedException();
            }

            lock (syncRoot)
            {
                if (cs == value)
                {
                    return;
                }

                cs = value;
                changed = true;
            }
        }

        /// <summary>
        /// Accepts 0 through 10000 inclusive; anything else throws NotSupportedException.
        /// </summary>
        public void LL(int value, object syncRoot, ref bool changed)
        {
            if (value < 0 || value > 10000)
            {
                throw new System.NotSupportedException();
            }

            lock (syncRoot)
            {
                if (ct == value)
                {
                    return;
                }

                ct = value;
                changed = true;
            }
        }

        public void DL(DSK value, object syncRoot, ref bool changed)
        {
            lock (syncRoot)
            {
                if (cu == value)
                {
                    return;
                }

                cu = value;
                changed = true;
            }
        }

        public void IL(int value, object syncRoot, ref bool changed)
        {
            if (value < 0 || value > 10000)
            {
                throw new System.NotSupportedException();
            }

            lock (syncRoot)
            {
                if (cv == value)
                {
                    return;
                }

                cv = value;
                changed = true;
            }
        }
    }
}
