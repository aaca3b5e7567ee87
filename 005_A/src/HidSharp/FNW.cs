/*
 * Base type for an indexed set of uint values. XI gives the number of indices, GI yields the
 * values at one index, and MI maps a value back to an index. This base is empty. TI concatenates
 * GI over indices 0..XI-1, and DI tests membership through MI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace HidSharp
{
	public class FNW
	{
		private static readonly FNW empty = new FNW();

		public virtual int XI
		{
			get
			{
				return 0;
			}
		}

		public FNW()
		{
		}

		public bool DI(uint value)
		{
			int index;
			return MI(value, out index);
		}

		public IEnumerable<uint> TI()
		{
			return Enumerable.Range(0, XI).SelectMany<int, uint>(GetValuesAt);
		}

		public virtual bool MI(uint value, out int index)
		{
			index = 0;
			return false;
		}

		public virtual IEnumerable<uint> GI(int index)
		{
			yield break;
		}

		public static FNW ZI
		{
			get
			{
				return empty;
			}
		}

		private IEnumerable<uint> GetValuesAt(int index)
		{
			return GI(index);
		}
	}
}
