namespace A
{
    public sealed class XGP
    {
        private UGP _context;
        public XGP() { }
        /// <summary>
        /// A message is always validated; it reaches the receiver only when one has been set.
        /// </summary>
        public void NN(CGP index, string message)
        {
            YUP template = IUP.ON(YUP.FN, message);
            ZAP.MN(message);

            // The field is read once so a concurrent DN(null) cannot clear it between the check
            // and the call.
            UGP context = _context;
            if (context != null) { WSP.NN(context, index, message); }
        }

        public void ON(string message) { NN((CGP)DSP.ON(6844), message); }

        public void MN(string message) { NN((CGP)DSP.ON(6848), message); }

        public void DN(UGP context)
        {
            _context = context;
        }
    }
}
