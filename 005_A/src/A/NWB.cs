/*
 * Describes an interconnect from three strings handed to the static factory GK: the id serves as
 * G, the name as L and the description as H. K builds a VXB reader for this instance and passes it
 * the id through E before returning it.
 */
namespace A
{
    internal sealed class NWB : XXB
    {
        private string _id;

        private string _name;

        private string _description;

        public NWB()
        {
        }

        protected override MXB K(ZFB options)
        {
            VXB reader = new VXB(this);
            reader.E(G);
            return reader;
        }

        internal static NWB GK(string id, string name, string description)
        {
            NWB interconnect = new NWB();
            interconnect._id = id;
            interconnect._name = name;
            interconnect._description = description;
            return interconnect;
        }

        public override string L()
        {
            return _name;
        }

        public override string H()
        {
            return _description;
        }

        public override string G
        {
            get
            {
                return _id;
            }
        }
    }
}
