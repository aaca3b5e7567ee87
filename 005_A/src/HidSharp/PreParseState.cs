/*
 * A State whose layout is read afresh from the wrapped parser entry's Reader each time.
 */
namespace HidSharp
{
    internal sealed class PreParseState : HidSharp.State
    {
        internal ReportParser.Entry _item;

        public PreParseState(ReportParser.Entry item)
        {
            _item = item;
        }

        public override StateLayout Layout
        {
            get
            {
                return _item.Reader.GetLayout();
            }
        }
    }
}
