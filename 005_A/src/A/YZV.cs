/*
 * YCV subclass whose three overrides each return a new object array sized by a constant, with a
 * fixed CD name and a constant QD flag.
 */
namespace A
{
    internal sealed class YZV : YCV
    {
        public YZV()
        {
        }
        protected override object[] GD()
        {
            return new object[YUV.DF(4488)];
        }
        protected override object[] FD()
        {
            return new object[YUV.DF(4492)];
        }
        protected override object[] DD()
        {
            return new object[YUV.DF(4496)];
        }
        public override string CD
        {
            get { return LUV.FF(8710); }
        }
        public override bool QD
        {
            get { return YUV.DF(4500) != 0; }
        }
    }
}
