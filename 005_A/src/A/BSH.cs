/*
 * Gives every BSH a text form equal to its collection path. OSH computes that path on each read
 * from the device it wraps.
 */
namespace A
{
    public abstract class BSH
    {
        protected BSH()
        {
        }

        public abstract CPH CollectionPath { get; }
        public override string ToString()
        {
            return CollectionPath.ToString();
        }
    }

    sealed class OSH : BSH
    {
        internal HGI.TDH device;
        public OSH(HGI.TDH device)
        {
            this.device = device;
        }

        public override CPH CollectionPath
        {
            get { return device.ME.ME(); }
        }
    }
}
