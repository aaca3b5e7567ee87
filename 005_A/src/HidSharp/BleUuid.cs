/*
 * Wraps a Guid as a UUID value that can be built from a Guid, a decimal string or a short integer
 * id. Integer ids are embedded into a fixed Guid pattern, and IsShortUuid recognises that pattern
 * so ToShortUuid and ToString can give back the short form. Equality and hashing rest entirely on
 * the wrapped Guid.
 */
using System;
using System.Globalization;

namespace HidSharp
{
    public struct BleUuid : IEquatable<BleUuid>
    {
        private Guid _guid;

        public BleUuid(int id)
        {
           // Assigning default first fully initialises the struct, which the language requires
           // before an instance method such as Initialize can be called from the constructor.
           this = default(BleUuid);
           Initialize(id);
        }

        public BleUuid(Guid id)
        {
          this = default(BleUuid);
          Initialize(id);
        }

        public BleUuid(string id)
        {
            this = default(BleUuid);
            Initialize(id);
        }

        private void Initialize(int id)
        {
            // The id fills the first 32-bit field; the two 16-bit fields are zero and the last
            // eight bytes are a fixed tail that IsShortUuid tests for.
            _guid = new Guid(id, 0, 0, 0x40, 0xa0, 0xaa, 0xaa, 0xb, 0xb, 0xb, 0xb);
        }

        private void Initialize(Guid id)
        {
            _guid = id;
        }

        private void Initialize(string id)
        {
            uint uintId;
            // NumberStyles.None accepts only plain decimal digits, so "180" becomes short id 180,
            // while a signed, spaced or hex-style string goes on to Guid parsing.
            if (UInt32.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out uintId))
            {
                Initialize((int)uintId);
                return;
            }

            // A string that is not a valid Guid makes the Guid constructor throw.
            Initialize(new Guid(id));
        }

        public override bool Equals(object other)
        {
            if (other is BleUuid)
            {
                return this == (BleUuid)other;
            }
            return false;
        }

        public bool Equals(BleUuid other)
        {
            return _guid.Equals(other._guid);
        }

        public override int GetHashCode()
        {
            return _guid.GetHashCode();
        }

        public static implicit operator BleUuid(Guid guid)
        {
            return new BleUuid(guid);
        }

        public static implicit operator Guid(BleUuid uuid)
        {
            return uuid.ToGuid();
        }

        public int ToShortUuid()
        {
            if (!this.IsShortUuid)
            {
                throw new InvalidOperationException();
            }

            var bytes = _guid.ToByteArray();
            // Guid.ToByteArray stores the first field little-endian, so bytes 0 to 3 rebuild the
            // id.
            return (ushort)(bytes[0] | (bytes[1] << 8) | (bytes[2] << 16) | (bytes[3] << 24));
        }

        /// <summary>
        /// Guid.ToByteArray gives its first three fields in little-endian order; reversing them
        /// yields the order in which the Guid's text form shows them.
        /// </summary>
        private static void SwapByteOrder(byte[] bytes)
        {
            var b1 = bytes[0]; bytes[0] = bytes[3]; bytes[3] = b1;
            var b2 = bytes[1]; bytes[1] = bytes[2]; bytes[2] = b2;
            var b3 = bytes[4]; bytes[4] = bytes[5]; bytes[5] = b3;
            var b4 = bytes[6]; bytes[6] = bytes[7]; bytes[7] = b4;
        }

        public byte[] ToByteArray()
        {
            var bytes = _guid.ToByteArray();
            SwapByteOrder(bytes);
            return bytes;
        }

        public Guid ToGuid()
        {
            return _guid;
        }

        public override string ToString()
        {
            if (!this.IsShortUuid)
            {
                return ToGuid().ToString("B", CultureInfo.InvariantCulture);
            }
            else
            {
                // Short ids print as six decimal digits, so 42 gives "000042".
                return ToShortUuid().ToString("000000", CultureInfo.InvariantCulture);
            }
        }

        public bool IsShortUuid
        {
            get
            {
                var bytes = _guid.ToByteArray();
                // This matches exactly the byte layout that Initialize(int) produces, whatever the
                // id.
                return bytes[4] == 0 && bytes[5] == 0 && bytes[6] == 0 && bytes[7] == 0
                    && bytes[8] == 0x40 && bytes[9] == 0xa0 && bytes[10] == 0xaa && bytes[11] == 0xaa
                    && bytes[12] == 0xb && bytes[13] == 0xb && bytes[14] == 0xb && bytes[15] == 0xb;
            }
        }

        public static bool operator ==(BleUuid d1, BleUuid d2)
        {
            return d1.Equals(d2);
        }

        public static bool operator !=(BleUuid d1, BleUuid d2)
        {
            return !d1.Equals(d2);
        }
    }
}
