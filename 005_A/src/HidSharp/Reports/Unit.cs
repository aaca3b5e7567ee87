using System;

namespace HidSharp.Reports
{
	/// <summary>
	/// Packs several unit exponents and a measurement system into a single uint, one nibble for
	/// each.
	/// </summary>
	public struct Unit : IEquatable<Unit>
	{
		uint _rawValue;

		public Unit(uint value)
			: this()
		{
			_rawValue = value;
		}

		public override bool Equals(object obj)
		{
			return obj is Unit ? Equals((Unit)obj) : LMR.FX(1108) != 0;
		}

		public bool Equals(Unit other)
		{
			return RawValue == other.RawValue;
		}

		public override int GetHashCode()
		{
			return _rawValue.GetHashCode();
		}

		/// <summary>
		/// Each kind selects a 4-bit field by shifting its index left, so the kind's numeric value
		/// fixes which nibble is read.
		/// </summary>
		uint GetNibble(UnitKind kind)
		{
			var shift = (int)kind;
			return (RawValue >> (shift << LMR.FX(1112) & LMR.FX(1116))) & (uint)LMR.FX(1120);
		}

		public int GetExponent(UnitKind kind)
		{
			return DecodeExponent(GetNibble(kind));
		}

		/// <summary>
		/// Decodes a nibble as a 4-bit signed value: small values stay as they are and high values
		/// wrap below zero.
		/// </summary>
		public static int DecodeExponent(uint value)
		{
			if (value > (uint)LMR.FX(1124)) throw new ArgumentOutOfRangeException(GMR.FX(3934), GMR.FX(3945));
			return value < (uint)LMR.FX(1128) ? (int)value : ((int)value - LMR.FX(1132));
		}

		/// <summary>
		/// Clears the target nibble before ORing in the new value, so bits left from an earlier
		/// value do not survive.
		/// </summary>
		void SetNibble(UnitKind kind, uint value)
		{
			var shift = (int)kind;
			RawValue &= ~(uint)(LMR.FX(1136) << (shift << LMR.FX(1140) & LMR.FX(1144)));
			RawValue |= ((value & (uint)LMR.FX(1148)) << (shift << LMR.FX(1152) & LMR.FX(1156)));
		}

		/// <summary>
		/// Inverse of DecodeExponent; values outside the representable range throw instead of being
		/// truncated.
		/// </summary>
		public static uint EncodeExponent(int value)
		{
			if (value < LMR.FX(1160) || value > LMR.FX(1164)) throw new ArgumentOutOfRangeException(GMR.FX(3934), GMR.FX(3992));
			return value >= LMR.FX(1168) ? (uint)value : (uint)(value + LMR.FX(1172));
		}

		public void SetExponent(UnitKind kind, int value)
		{
			SetNibble(kind, EncodeExponent(value));
		}

		public UnitSystem MeasurementSystem { get { return (UnitSystem)GetNibble((UnitKind)LMR.FX(1176)); } set { SetNibble((UnitKind)LMR.FX(1180), (uint)value); } }
		public int LengthExponent { get { return GetExponent((UnitKind)LMR.FX(1184)); } set { SetExponent((UnitKind)LMR.FX(1188), value); } }

		public LengthUnit LengthUnit
		{
			get
			{
				// The unit depends only on the measurement system nibble; unrecognised systems
				// fall to the default case.
				switch ((int)MeasurementSystem - LMR.FX(1192))
				{
					case 0: return (LengthUnit)LMR.FX(1196);
					case 1: return (LengthUnit)LMR.FX(1200);
					case 2: return (LengthUnit)LMR.FX(1204);
					case 3: return (LengthUnit)LMR.FX(1208);
					default: return (LengthUnit)LMR.FX(1212);
				}
			}
		}

		public int MassExponent { get { return GetExponent((UnitKind)LMR.FX(1216)); } set { SetExponent((UnitKind)LMR.FX(1220), value); } }

		public MassUnit MassUnit
		{
			get
			{
				switch ((int)MeasurementSystem - LMR.FX(1224))
				{
					case 0: case 1: return (MassUnit)LMR.FX(1228);
					case 2: case 3: return (MassUnit)LMR.FX(1232);
					default: return (MassUnit)LMR.FX(1236);
				}
			}
		}

		public int TimeExponent { get { return GetExponent((UnitKind)LMR.FX(1240)); } set { SetExponent((UnitKind)LMR.FX(1244), value); } }
		public TimeUnit TimeUnit { get { return MeasurementSystem == 0 ? (TimeUnit)LMR.FX(1248) : (TimeUnit)LMR.FX(1252); } }
		public int TemperatureExponent { get { return GetExponent((UnitKind)LMR.FX(1256)); } set { SetExponent((UnitKind)LMR.FX(1260), value); } }

		public TemperatureUnit TemperatureUnit
		{
			get
			{
				switch ((int)MeasurementSystem - LMR.FX(1264))
				{
					case 0: case 1: return (TemperatureUnit)LMR.FX(1268);
					case 2: case 3: return (TemperatureUnit)LMR.FX(1272);
					default: return (TemperatureUnit)LMR.FX(1276);
				}
			}
		}

		public int CurrentExponent { get { return GetExponent((UnitKind)LMR.FX(1280)); } set { SetExponent((UnitKind)LMR.FX(1284), value); } }

		public CurrentUnit CurrentUnit
		{
			get
			{
				return MeasurementSystem == 0 ? (CurrentUnit)LMR.FX(1288) : (CurrentUnit)LMR.FX(1292);
			}
		}

		public int LuminousIntensityExponent { get { return GetExponent((UnitKind)LMR.FX(1296)); } set { SetExponent((UnitKind)LMR.FX(1300), value); } }
		public LuminousIntensityUnit LuminousIntensityUnit { get { return MeasurementSystem == 0 ? (LuminousIntensityUnit)LMR.FX(1304) : (LuminousIntensityUnit)LMR.FX(1308); } }

		/// <summary>
		/// Equality and hashing both use this raw value, so two units are equal exactly when every
		/// nibble matches.
		/// </summary>
		public uint RawValue { get { return _rawValue; } set { _rawValue = value; } }

		public static bool operator ==(Unit value1, Unit value2)
		{
			return value1.Equals(value2);
		}

		public static bool operator !=(Unit value1, Unit value2)
		{
			return value1.Equals(value2) == (LMR.FX(1312) != 0);
		}
	}
}
