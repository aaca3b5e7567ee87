using System.IO;

namespace A
{
    internal abstract partial class QHK : MHK
    {
        GBK DL;
        int dl;
        int LL;

        internal abstract void VL();

        #region Constructor

        protected QHK(JKK device) : base(device)
        {
        }

        #endregion

        #region Nested Types

        internal sealed class YHK
        {
            #region Public Fields

            public byte[] DL;
            public bool dm;
            public bool LL;
            public volatile bool dn;
            #endregion
        }

        #endregion

        #region Stream members

        /// <summary>
        /// Timeouts are stored as given, without range checks.
        /// </summary>
        public sealed override int ReadTimeout
        {
            get
            {
                return dl;
            }

            set
            {
                dl = value;
            }
        }

        public sealed override int WriteTimeout
        {
            get
            {
                return LL;
            }

            set
            {
                LL = value;
            }
        }

        #endregion

        #region State management

        internal void ZL()
        {
            DL.DL();
        }

        internal bool ael()
        {
            return DL.agu();
        }

        internal bool JL()
        {
            return DL.LL();
        }

        internal void aem()
        {
            DL.agw();
        }

        /// <summary>
        /// When the last user leaves a stream already marked closed, the close is finished here.
        /// </summary>
        internal void CL()
        {
            if (DL.IL())
            {
                // The device has been closed while we were using it.
                // So now that no one is using it, finish the close.
                VL();
                HL();
            }
        }

        #endregion
    }
}
