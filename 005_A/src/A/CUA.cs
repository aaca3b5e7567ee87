/*
 * Wraps one native service record and lazily builds its characteristic list, with each
 * characteristic's descriptors, through the owning device. NB takes _syncRoot and, when nothing is
 * cached yet, asks the device's VE to run TryGetCharacteristics with a native handle. A false
 * result from VE becomes an exception from KXA.QB. Callers get a copy of the cached array, so
 * changing that copy does not change the cache.
 */
using System;
using System.Collections.Generic;
namespace A
{
	internal sealed class CUA : UUA
	{
		/// <summary>
		/// Passed by ref to GQL.OS, so the native call can update this record in place.
		/// </summary>
		internal GQL.AZA QB;

		private WYA[] _characteristics;

		private KCA _device;

		private object _syncRoot;

		public override OCA IB
		{
			get
			{
				return this._device;
			}
		}

		public override ZXA RB
		{
			get
			{
				return this.QB.QB.MB();
			}
		}

		public CUA(KCA device, GQL.AZA nativeData)
		{
			this._device = device;
			this.QB = nativeData;
			this._syncRoot = new object();
		}

		public override VYA[] NB()
		{
			object syncRoot = this._syncRoot;
			lock (syncRoot)
			{
				if (this._characteristics == null && !this._device.VE(new Func<IntPtr, bool>(this.TryGetCharacteristics)))
				{
					throw KXA.QB((EUA)this._device, RTL.BB(2552));
				}
			}
			// The clone is taken after the lock is released; in this class _characteristics is
			// assigned only once a full list has been built.
			return (VYA[])this._characteristics.Clone();
		}

		private bool TryGetCharacteristics(IntPtr handle)
		{
			// A null result means the native query failed; the cache stays unset, so the next NB
			// call tries again.
			GQL.LZA[] array = GQL.OS(handle, ref this.QB);
			if (array == null)
			{
				return ATL.EB(584) != 0;
			}
			List<WYA> list = new List<WYA>();
			GQL.LZA[] array2 = array;
			for (int i = ATL.EB(588); i < array2.Length; i += ATL.EB(604))
			{
				GQL.LZA nativeCharacteristic = array2[i];
				WYA item = new WYA(nativeCharacteristic);
				list.Add(item);
				// If descriptors cannot be read for any characteristic, the method returns early
				// and the partly built list is discarded.
				GQL.UZA[] array3 = GQL.KS(handle, ref item.QB);
				if (array3 == null)
				{
					return ATL.EB(592) != 0;
				}
				List<QXA> list2 = new List<QXA>();
				GQL.UZA[] array4 = array3;
				for (int j = ATL.EB(596); j < array4.Length; j += ATL.EB(600))
				{
					GQL.UZA nativeDescriptor = array4[j];
					QXA item2 = new QXA(nativeDescriptor);
					list2.Add(item2);
				}
				item.BB = list2.ToArray();
			}
			this._characteristics = list.ToArray();
			return ATL.EB(608) != 0;
		}
	}
}
