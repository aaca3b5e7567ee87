namespace A
{
    using System;

    /// <summary>
    /// Packed unit descriptor. Each unit kind occupies its own bit field in RawValue, selected by
    /// the kind's index.
    /// </summary>
    public struct Unit : IEquatable<Unit>
    {
        private uint _rawValue;
        public Unit(uint rawValue)
        {
            this._rawValue = rawValue;
        }

        /// <summary>
        /// A boxed value of any other type is never equal to this unit.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Unit)
            {
                return XVL.V(ref this, (Unit) obj);
            }
            return NVL.V(0x318) != 0;
        }

        /// <summary>
        /// Equality compares only the packed raw value, consistent with GetHashCode.
        /// </summary>
        public bool Equals(Unit other)
        {
            return (this.RawValue == other.RawValue);
        }

        public override int GetHashCode()
        {
            return this._rawValue.GetHashCode();
        }

        /// <summary>
        /// The shift is the kind index scaled to the field width and then masked. The result is
        /// masked again so only that kind's field is returned.
        /// </summary>
        private uint GetRawExponent(ESH kind)
        {
            int index = (int) kind;
            return ((this.RawValue >> ((index << NVL.V(0x31c)) & NVL.V(0x320))) & (uint) NVL.V(0x324));
        }

        public int GetExponent(ESH kind)
        {
            return DecodeExponent(this.GetRawExponent(kind));
        }

        /// <summary>
        /// Values above the allowed field range throw. Small raw values map to themselves, and
        /// larger ones wrap around into the negative exponents.
        /// </summary>
        public static int DecodeExponent(uint value)
        {
            if (value > (uint) NVL.V(0x328))
            {
                throw new ArgumentOutOfRangeException(YVL.V(0x8e5), YVL.V(0x8f0));
            }
            if (value < (uint) NVL.V(0x32c))
            {
                return (int) value;
            }
            return (((int) value) - NVL.V(0x330));
        }

        /// <summary>
        /// The first step clears the kind's existing field. The second ORs in the new value, masked
        /// to the field width so it cannot spill into neighbouring fields.
        /// </summary>
        private void SetRawExponent(ESH kind, uint value)
        {
            int index = (int) kind;
            this.RawValue = this.RawValue & ~((uint) (NVL.V(0x334) << ((index << NVL.V(0x338)) & NVL.V(0x33c))));
            this.RawValue = this.RawValue | ((value & ((uint) NVL.V(0x340))) << ((index << NVL.V(0x344)) & NVL.V(0x348)));
        }

        /// <summary>
        /// This is the inverse of DecodeExponent. Out-of-range exponents throw rather than being
        /// truncated into the field.
        /// </summary>
        public static uint EncodeExponent(int value)
        {
            if ((value < NVL.V(0x34c)) || (value > NVL.V(0x350)))
            {
                throw new ArgumentOutOfRangeException(YVL.V(0x8e5), YVL.V(0x91f));
            }
            if (value >= NVL.V(0x354))
            {
                return (uint) value;
            }
            return (uint) (value + NVL.V(0x358));
        }

        public void SetExponent(ESH kind, int value)
        {
            this.SetRawExponent(kind, EncodeExponent(value));
        }

        /// <summary>
        /// The unit system occupies one of the same bit fields as the exponents. It is stored raw,
        /// without exponent encoding.
        /// </summary>
        public OUH UnitSystem
        {
            get
            {
                return (OUH) this.GetRawExponent((ESH) NVL.V(0x35c));
            }
            set
            {
                this.SetRawExponent((ESH) NVL.V(0x360), (uint) value);
            }
        }

        public int LengthExponent
        {
            get
            {
                return this.GetExponent((ESH) NVL.V(0x364));
            }
            set
            {
                this.SetExponent((ESH) NVL.V(0x368), value);
            }
        }

        /// <summary>
        /// The unit depends only on the unit system. Systems outside the handled cases fall back to
        /// a default unit.
        /// </summary>
        public DWH LengthUnit
        {
            get
            {
                OUH system = this.UnitSystem;
                switch ((((int) system) - NVL.V(0x36c)))
                {
                    case 0:
                        return (DWH) NVL.V(0x370);

                    case 1:
                        return (DWH) NVL.V(0x374);

                    case 2:
                        return (DWH) NVL.V(0x378);

                    case 3:
                        return (DWH) NVL.V(0x37c);
                }
                return (DWH) NVL.V(0x380);
            }
        }

        public int MassExponent
        {
            get
            {
                return this.GetExponent((ESH) NVL.V(0x384));
            }
            set
            {
                this.SetExponent((ESH) NVL.V(0x388), value);
            }
        }

        /// <summary>
        /// Pairs of unit systems share a mass unit. Any other system gets the fallback.
        /// </summary>
        public RNH MassUnit
        {
            get
            {
                OUH system = this.UnitSystem;
                switch ((((int) system) - NVL.V(0x38c)))
                {
                    case 0:
                    case 1:
                        return (RNH) NVL.V(0x390);

                    case 2:
                    case 3:
                        return (RNH) NVL.V(0x394);
                }
                return (RNH) NVL.V(0x398);
            }
        }

        public int TimeExponent
        {
            get
            {
                return this.GetExponent((ESH) NVL.V(0x39c));
            }
            set
            {
                this.SetExponent((ESH) NVL.V(0x3a0), value);
            }
        }

        /// <summary>
        /// A unit system of zero selects a different time unit from all non-zero systems.
        /// </summary>
        public TWH TimeUnit
        {
            get
            {
                if (this.UnitSystem == 0)
                {
                    return (TWH) NVL.V(0x3a4);
                }
                return (TWH) NVL.V(0x3a8);
            }
        }

        public int TemperatureExponent
        {
            get
            {
                return this.GetExponent((ESH) NVL.V(0x3ac));
            }
            set
            {
                this.SetExponent((ESH) NVL.V(0x3b0), value);
            }
        }

        public FEH TemperatureUnit
        {
            get
            {
                OUH system = this.UnitSystem;
                switch ((((int) system) - NVL.V(0x3b4)))
                {
                    case 0:
                    case 1:
                        return (FEH) NVL.V(0x3b8);

                    case 2:
                    case 3:
                        return (FEH) NVL.V(0x3bc);
                }
                return (FEH) NVL.V(0x3c0);
            }
        }

        public int CurrentExponent
        {
            get
            {
                return this.GetExponent((ESH) NVL.V(0x3c4));
            }
            set
            {
                this.SetExponent((ESH) NVL.V(0x3c8), value);
            }
        }

        /// <summary>
        /// As with time, only a unit system of zero is treated differently.
        /// </summary>
        public WWH CurrentUnit
        {
            get
            {
                if (this.UnitSystem == 0)
                {
                    return (WWH) NVL.V(0x3cc);
                }
                return (WWH) NVL.V(0x3d0);
            }
        }

        public int LuminousIntensityExponent
        {
            get
            {
                return this.GetExponent((ESH) NVL.V(0x3d4));
            }
            set
            {
                this.SetExponent((ESH) NVL.V(0x3d8), value);
            }
        }

        public YNH LuminousIntensityUnit
        {
            get
            {
                if (this.UnitSystem == 0)
                {
                    return (YNH) NVL.V(0x3dc);
                }
                return (YNH) NVL.V(0x3e0);
            }
        }

        public uint RawValue
        {
            get
            {
                return this._rawValue;
            }
            set
            {
                this._rawValue = value;
            }
        }

        /// <summary>
        /// This shares its comparison with Equals, so the operators and Equals always agree.
        /// </summary>
        public static bool operator ==(Unit left, Unit right)
        {
            return XVL.V(ref left, right);
        }

        public static bool operator !=(Unit left, Unit right)
        {
            return ((XVL.V(ref left, right) ? 1 : 0) == NVL.V(0x3e4));
        }
    }
}
