/*
 * Abstract base on EDU whose handle methods each delegate to one counter field; closing runs the
 * subclass's CloseCore, then VT.
 */
namespace A
{
    internal abstract class MDU : EDU
    {
        /// <summary>
        /// Shared by all five handle methods below.
        /// </summary>
        private IDU _handleCounter;

        internal abstract void CloseCore();

        internal MDU(IXY owner, LCY info) : base(owner, info)
        {
        }

        internal void OpenHandle()
        {
            _handleCounter.TF();
        }

        internal bool TryAcquireHandle()
        {
            return _handleCounter.BF();
        }

        internal bool CheckHandle()
        {
            return _handleCounter.DF();
        }

        internal void ReleaseHandle()
        {
            _handleCounter.NF();
        }

        internal void CloseHandle()
        {
            // CloseCore and VT run only when AF returns true, with CloseCore first.
            if (_handleCounter.AF())
            {
                CloseCore();
                VT();
            }
        }
    }
}
