/*
 * Base mapping between uint values and integer indexes that matches nothing by default; its count
 * comes from a CUT value. Subclasses such as FRT override the lookup, the reverse lookup and the
 * count. TY() flattens the values of every index from 0 to CY-1.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace A
{
	public class VRT
	{
		/// <summary>
		/// Shared default instance, returned by get_TY().
		/// </summary>
		static readonly VRT empty = new VRT();
		[System.Runtime.CompilerServices.SpecialName]
		public static VRT get_TY()
		{
			return empty;
		}

		public bool TY(uint byte0)
		{
			int byte1;
			// Only tests membership and discards the index.
			return YY(byte0, out byte1);
		}

		public IEnumerable<uint> TY()
		{
			// Each index from 0 to CY-1 is expanded through PY, and the results are concatenated
			// in index order.
			return Enumerable.Range(0, CY).SelectMany(TY);
		}

		public virtual bool YY(uint s, out int byte1)
		{
			byte1 = 0;
			return false;
		}

		public virtual IEnumerable<uint> PY(int byte1)
		{
			yield break;
		}

		public virtual int CY
		{
			get
			{
				return CUT.YY(1332);
			}
		}

		IEnumerable<uint> TY(int index)
		{
			return PY(index);
		}
	}
}
