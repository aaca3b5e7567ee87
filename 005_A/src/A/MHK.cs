using System;
using System.Runtime.InteropServices;

namespace A
{
    [Guid("0C263D05-0D58-4c6c-AEA7-EB9E0C5338A2"), ComVisible(true)]
    public abstract class MHK : UHK
    {
        #region Constructor

        protected MHK(JKK device) : base(device)
        {
            ReadTimeout = 100;
            WriteTimeout = 100;
        }

        #endregion

        #region Stream members

        public override void Flush()
        {
        }

        #endregion

        #region Custom operations

        public abstract void GL(byte[] buffer, int offset, int count);

        public abstract void TL(byte[] buffer, int offset, int count);

        /// <summary>
        /// Writes the specified bytes.
        /// </summary>
        public void GL(byte[] buffer)
        {
            PFK.DL<byte[]>(FFK.DL, buffer, NEK.DL(3144));

            GL(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Reads into a buffer sized by the device and returns the bytes that were read.
        /// </summary>
        public byte[] ZL()
        {
            // The buffer starts at the size reported by the device and is trimmed to the count
            // actually read.
            byte[] result = new byte[Device.FL()];
            int count = ZL(result);
            Array.Resize(ref result, count);
            return result;
        }

        /// <summary>
        /// Reads into the specified buffer.
        /// </summary>
        public int ZL(byte[] buffer)
        {
            PFK.DL<byte[]>(FFK.DL, buffer, NEK.DL(3144));

            return Read(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes the specified bytes.
        /// </summary>
        public void TL(byte[] buffer)
        {
            PFK.DL<byte[]>(FFK.DL, buffer, NEK.DL(3144));

            TL(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Writes the specified bytes.
        /// </summary>
        public void aek(byte[] buffer)
        {
            PFK.DL<byte[]>(FFK.DL, buffer, NEK.DL(3144));

            Write(buffer, 0, buffer.Length);
        }

        #endregion

        #region Properties

        public new JKK Device
        {
            get
            {
                return (JKK)base.Device;
            }
        }

        #endregion
    }
}
