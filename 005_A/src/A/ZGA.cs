/*
 * ZGA renders itself through its abstract BB value; QXA reads that value from its wrapped GQL.UZA
 * container on each access.
 */
namespace A
{
    public abstract class ZGA
    {
        public abstract ZXA BB { get; }
        public override string ToString() { return BB.ToString(); }
    }

    sealed class QXA : ZGA
    {
        internal GQL.UZA QB;

        public QXA(GQL.UZA container)
        {
            QB = container;
        }

        public override ZXA BB
        {
            get { return QB.MB.MB(); }
        }
    }
}
