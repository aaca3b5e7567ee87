/*
 * Defines the abstract base for a Bluetooth LE service, where subclasses supply the characteristic
 * list, the owning device and the UUID. The base class derives lookup by UUID from that list.
 * GetCharacteristicOrNull and HasCharacteristic both route through the virtual
 * TryGetCharacteristic, which scans GetCharacteristics one entry at a time.
 */
namespace HidSharp.Experimental
{
    public abstract class BleService
    {
        public abstract BleCharacteristic[] GetCharacteristics();

        public abstract BleDevice Device
        {
            get;
        }

        public abstract BleUuid Uuid
        {
            get;
        }

        protected BleService()
        {
        }

        public override string ToString()
        {
            return Uuid.ToString();
        }

        public BleCharacteristic GetCharacteristicOrNull(BleUuid uuid)
        {
            BleCharacteristic characteristic;
            if (!TryGetCharacteristic(uuid, out characteristic))
            {
                return null;
            }
            return characteristic;
        }

        public virtual bool HasCharacteristic(BleUuid uuid)
        {
            BleCharacteristic characteristic;
            return TryGetCharacteristic(uuid, out characteristic);
        }

        /// <summary>
        /// Returns the first characteristic whose UUID matches under BleUuid.AreEqual, so with
        /// duplicate UUIDs later entries are never reached. On no match the out value is null and
        /// the result is false.
        /// </summary>
        public virtual bool TryGetCharacteristic(BleUuid uuid, out BleCharacteristic characteristic)
        {
            foreach (BleCharacteristic candidate in GetCharacteristics())
            {
                if (BleUuid.AreEqual(candidate.Uuid, uuid))
                {
                    characteristic = candidate;
                    return true;
                }
            }

            characteristic = null;
            return false;
        }
    }
}
