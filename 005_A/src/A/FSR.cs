/*
 * Represents a device reached by a path and an ID. The static factory gets a handle once to copy
 * three attribute values, and later property reads go through a lock-guarded, flag-based cache
 * that fetches a handle again and fills only the groups not yet loaded. String properties can be
 * re-read live when the caller's option bits ask for it. One cached group includes a descriptor
 * byte array that the nested HUR struct rebuilds from preparsed data and capability tables,
 * emitting items through TUR, which drops repeated tag values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace A {
	internal sealed partial class FSR : GGR {
		/// <summary>
		/// The lock object guards the loaded-group flags in FX; instances come only from the static
		/// OC factory.
		/// </summary>
		private FSR() {
			jt = new object();
		}

		/// <summary>
		/// Returns null when the handle callback reports failure, so callers must check; on success
		/// jy, jx and jz hold values read once here and never refreshed.
		/// </summary>
		internal static FSR OC(string devicePath, string deviceID) {
			FSR device = new FSR();
			device.ju = devicePath;
			device.jv = deviceID;
			if (!device.OC(new Func<nint, bool>(handle => {
				SHR.YNR attributes = default(SHR.YNR);
				// The struct's size field is filled with its own marshaled size before the query
				// reads into it.
				attributes.FX = Marshal.SizeOf((object)attributes);
				if (!SHR.FX(handle, ref attributes)) {
					return LMR.FX(7480) != 0;
				}
				device.jy = attributes.XX;
				device.jx = attributes.sf;
				device.jz = attributes.CX;
				return LMR.FX(7484) != 0;
			}))) {
				return null;
			}
			return device;
		}

		/// <summary>
		/// All handle-based reads in this class route through here: the stored path and the
		/// callback go to SHR.FX, whose result is returned.
		/// </summary>
		private bool OC(Func<nint, bool> action) {
			return SHR.FX(ju, action);
		}

		/// <summary>
		/// One property group is loaded before the stream is created, so a failed load throws
		/// before any stream exists; if MX fails, the stream is closed and the exception rethrown.
		/// </summary>
		protected override WGR XX(GYR openConfiguration) {
			OC((VUR)LMR.FX(3128));
			HYR stream = new HYR(this);
			try {
				stream.MX(ju);
				return stream;
			} catch {
				stream.Close();
				throw;
			}
		}

		/// <summary>
		/// Loads property groups on demand under the lock, so the check and the flag update act as
		/// one step across threads.
		/// </summary>
		private void OC(VUR requested) {
			lock (jt) {
				// Groups already recorded in FX are masked out; if FX already holds every
				// requested bit, the result is zero and nothing is read.
				requested = (VUR)((int)requested & ~(int)FX);
				if ((int)requested == 0) {
					return;
				}
				if (!OC(new Func<nint, bool>(handle => ReadProperties(handle, requested)))) {
					throw MYR.FX(this, GMR.FX(7822));
				}
				// Bits are added only after ReadProperties succeeds, so a failure leaves them
				// unset and a later call retries.
				FX |= requested;
			}
		}

		/// <summary>
		/// Reads one string into a fixed-size char buffer, passing its length in bytes (chars times
		/// the system character size). On failure value is null, and the result is true only when
		/// the last Win32 error equals a constant.
		/// </summary>
		private bool OC(nint handle, Func<nint, char[], int, bool> getString, out string value) {
			char[] buffer = new char[LMR.FX(3132)];
			if (!getString(handle, buffer, Marshal.SystemDefaultCharSize * buffer.Length)) {
				value = null;
				return Marshal.GetLastWin32Error() == LMR.FX(3136);
			}
			value = SHR.FX(buffer);
			return LMR.FX(3140) != 0;
		}

		/// <summary>
		/// Live read that bypasses the cache: the string is captured inside the handle callback,
		/// and a false result from the callback throws instead of returning a partial value.
		/// </summary>
		private string OC(Func<nint, char[], int, bool> getString) {
			string value = null;
			if (!OC(new Func<nint, bool>(handle => {
				if (!OC(handle, getString, out value)) {
					return LMR.FX(7532) != 0;
				}
				return LMR.FX(7536) != 0;
			}))) {
				throw MYR.FX(this, GMR.FX(7822));
			}
			return value;
		}

		/// <summary>
		/// Ensures the group is cached, then returns either a fresh read when the option bit is set
		/// or the cached CX.
		/// </summary>
		public override string BX(NTR options) {
			OC((VUR)LMR.FX(3144));
			if (((int)options & LMR.FX(3148)) != 0) {
				return OC(new Func<nint, char[], int, bool>(SHR.FX));
			}
			return CX;
		}

		/// <summary>
		/// Same pattern as BX: a fresh read through SHR.XX when the option bit is set, otherwise
		/// the cached jw.
		/// </summary>
		public override string PX(NTR options) {
			OC((VUR)LMR.FX(3152));
			if (((int)options & LMR.FX(3156)) != 0) {
				return OC(new Func<nint, char[], int, bool>(SHR.XX));
			}
			return jw;
		}

		public override string GX(NTR options) {
			OC((VUR)LMR.FX(3160));
			return RX;
		}

		/// <summary>
		/// These counts come from the capability group that ReadProperties fills together with the
		/// descriptor.
		/// </summary>
		public override int ZX() {
			OC((VUR)LMR.FX(3164));
			return ka;
		}

		public override int YX() {
			OC((VUR)LMR.FX(3168));
			return kb;
		}

		public override int UX() {
			OC((VUR)LMR.FX(3172));
			return JX;
		}

		/// <summary>
		/// Throws NotSupportedException when reconstruction left kc null; otherwise returns a
		/// clone, so callers cannot alter the cached array.
		/// </summary>
		public override byte[] SX() {
			OC((VUR)LMR.FX(3176));
			byte[] descriptor = kc;
			if (descriptor == null) {
				throw new NotSupportedException(GMR.FX(7861));
			}
			return (byte[])descriptor.Clone();
		}

		/// <summary>
		/// A found entry is cached in kd. The callback's return value decides whether enumeration
		/// goes on, and found keeps the last entry it was called with. With no entry, falls back to
		/// the base result, which is not cached.
		/// </summary>
		public override UGR VX() {
			if (kd != null) {
				return kd;
			}
			UGR found = null;
			SHR.FX(jv, new SHR.LHR((handle, deviceData, name, index) => {
				found = new DUR(name, index);
				return LMR.FX(7540) != 0;
			}));
			if (found != null) {
				kd = found;
				return found;
			}
			return base.VX();
		}

		/// <summary>
		/// Starts from the node that SHR.FX resolves for jv, moves once to a related node, then
		/// handles each node and steps onward while the step call returns zero. A name is added
		/// only when both the description and the friendly-name lookups succeed. Returns an empty
		/// array if the first lookup fails.
		/// </summary>
		public override string[] DX() {
			uint node;
			string nodeID;
			List<string> names = new List<string>();
			SHR.PHR addName = (infoSet, infoData, interfaceData, interfacePath, interfaceID) => {
				string description;
				if (SHR.FX(infoSet, ref infoData, out description)) {
					string friendlyName;
					if (SHR.XX(infoSet, ref infoData, out friendlyName)) {
						names.Add(string.Concat(GMR.FX(14511), friendlyName));
					}
				}
			};
			if (SHR.FX(jv, out node)) {
				if (SHR.FX(out node, node, LMR.FX(3180)) == 0) {
					int result;
					do {
						if (SHR.FX(node, out nodeID) == 0) {
							SHR.FX(SHR.qu, nodeID, addName);
						}
						result = SHR.CX(out node, node, LMR.FX(3184));
					} while (result == 0);
				}
			}
			return names.ToArray();
		}

		public override string OX() {
			return get_RX();
		}

		/// <summary>
		/// Accepts whatever the base class accepts, plus one extra GUID from CUR.
		/// </summary>
		public override bool LX(Guid guid) {
			if (!base.LX(guid)) {
				return guid == CUR.get_FX();
			}
			return LMR.FX(3188) != 0;
		}

		[SpecialName]
		public override string get_RX() {
			return ju;
		}

		public override int HX {
			get {
				return jx;
			}
		}

		public override int QX {
			get {
				return jy;
			}
		}

		public override int NX {
			get {
				return jz;
			}
		}

		/// <summary>
		/// Fills only the groups whose bits are set in requested and stops at the first failing
		/// read. Fields written by earlier groups in the same call stay written, even though the
		/// caller then records none of the bits.
		/// </summary>
		private bool ReadProperties(nint handle, VUR requested) {
			if (((int)requested & LMR.FX(7488)) != 0) {
				if (!OC(handle, new Func<nint, char[], int, bool>(SHR.FX), out CX)) {
					return LMR.FX(7492) != 0;
				}
			}
			if (((int)requested & LMR.FX(7496)) != 0) {
				if (!OC(handle, new Func<nint, char[], int, bool>(SHR.XX), out jw)) {
					return LMR.FX(7500) != 0;
				}
			}
			if (((int)requested & LMR.FX(7504)) != 0) {
				if (!OC(handle, new Func<nint, char[], int, bool>(SHR.CX), out RX)) {
					return LMR.FX(7508) != 0;
				}
			}
			// NotImplementedException, which HUR throws for layouts it does not handle, leaves kc
			// null so SX can report it as unsupported. Any other exception fails the whole read.
			if (((int)requested & LMR.FX(7512)) != 0) {
				nint preparsed;
				if (!SHR.FX(handle, out preparsed)) {
					return LMR.FX(7516) != 0;
				}
				try {
					SHR.SNR caps;
					int result = SHR.FX(preparsed, out caps);
					if (result != SHR.qx) {
						return LMR.FX(7520) != 0;
					}
					ka = caps.CX;
					kb = caps.OX;
					JX = caps.RX;
					try {
						HUR reconstructor = default(HUR);
						kc = reconstructor.Reconstruct(preparsed, caps);
					} catch (NotImplementedException) {
						kc = null;
					} catch {
						return LMR.FX(7524) != 0;
					}
				} finally {
					// The preparsed data is released in finally on every path, including the early
					// returns.
					SHR.OX(preparsed);
				}
			}
			return LMR.FX(7528) != 0;
		}

		private sealed partial class DUR : UGR {
			public DUR(string name, int index) {
				FX = name;
				ke = index;
			}

			[SpecialName]
			public override string get_FX() {
				return FX;
			}

			public override int XX {
				get {
					return ke;
				}
			}
		}

		private partial struct HUR {
			/// <summary>
			/// Clears the buffer and writes the report ID before each probe, so the set bits seen
			/// afterwards come only from that probe.
			/// </summary>
			private static void ClearReport(byte[] report, byte reportID) {
				Array.Clear(report, LMR.FX(3192), report.Length);
				report[LMR.FX(3196)] = reportID;
			}

			/// <summary>
			/// The byte index and the bit within that byte are both derived from bit through shifts
			/// and masks by constants.
			/// </summary>
			private static bool TestBit(byte[] report, int bit) {
				return (((report[bit >> LMR.FX(3200)] & (LMR.FX(3204) << (bit & LMR.FX(3208) & LMR.FX(3212)))) == LMR.FX(3216)) ? 1 : 0) == LMR.FX(3220);
			}

			/// <summary>
			/// Scans forward until a set bit is found or endBit is reached, and records that
			/// position as the item's offset; endBit itself means no bit was found.
			/// </summary>
			private void FindOffset(byte[] report, QUR item, int endBit) {
				int bit = LMR.FX(3224);
				while (bit < endBit && !TestBit(report, bit + LMR.FX(3232))) {
					bit += LMR.FX(3228);
				}
				item.kp = bit;
			}

			/// <summary>
			/// Writes eight global items with fixed values, the last carrying count; TUR skips any
			/// whose value has not changed.
			/// </summary>
			private void WriteBitFieldItems(int count) {
				kf.FX((JUR)LMR.FX(3236), LMR.FX(3240));
				kf.FX((JUR)LMR.FX(3244), LMR.FX(3248));
				kf.FX((JUR)LMR.FX(3252), LMR.FX(3256));
				kf.FX((JUR)LMR.FX(3260), LMR.FX(3264));
				kf.FX((JUR)LMR.FX(3268), (uint)LMR.FX(3272));
				kf.FX((JUR)LMR.FX(3276), (uint)LMR.FX(3280));
				kf.FX((JUR)LMR.FX(3284), (uint)LMR.FX(3288));
				kf.FX((JUR)LMR.FX(3292), (uint)count);
			}

			/// <summary>
			/// Fills the gap up to targetBit only when it exceeds a constant; a smaller gap writes
			/// nothing and leaves currentBit unchanged. A target behind currentBit throws.
			/// </summary>
			private void WritePadding(PTR mainItem, int targetBit, ref int currentBit) {
				if (currentBit > targetBit) {
					throw new NotImplementedException();
				}
				int padding = targetBit - currentBit;
				if (padding > LMR.FX(3296)) {
					WriteBitFieldItems(padding);
					kf.FX(mainItem, (uint)LMR.FX(3300));
					currentBit += padding;
				}
			}

			/// <summary>
			/// Rebuilds one report type. Items are grouped by report ID, and each item's bit offset
			/// is found by setting its value into a cleared report through a native call and
			/// scanning for the first set bit. Items sharing an offset must match, are sorted by
			/// offset, and are written with collection changes, padding, usages and size items,
			/// then padded to the report's end.
			/// </summary>
			private void WriteReport(SHR.ZNR reportType, PTR mainItem) {
				NUR items = kj[(int)reportType];
				byte[] report = new byte[items.kr];
				IGrouping<byte, QUR>[] reports = items.FX.GroupBy(GetReportID).ToArray();
				for (int i = LMR.FX(3304); i < reports.Length; i += LMR.FX(3452)) {
					IGrouping<byte, QUR> reportGroup = reports[i];
					byte reportID = reportGroup.Key;
					QUR[] reportItems = reportGroup.ToArray();
					if (reportID != 0) {
						kf.FX((JUR)LMR.FX(3308), (uint)reportID);
					}
					// endBit turns the byte length, minus a constant, into bits, and doubles as
					// the marker for an offset that was not found.
					int endBit = (report.Length - LMR.FX(3312)) * LMR.FX(3316);
					for (int j = LMR.FX(3320); j < reportItems.Length; j += LMR.FX(3368)) {
						QUR item = reportItems[j];
						bool isButton = item.FX;
						SHR.WNR caps = item.kq;
						if (caps.XX != 0) {
							throw new NotImplementedException();
						}
						// For a range the count is VX minus SX plus a constant; e.g. SX 4 and VX 7
						// give 3 plus that constant.
						int count = caps.so != 0 ? caps.VX - caps.SX + LMR.FX(3328) : LMR.FX(3324);
						if (isButton) {
							item.XX = count;
							item.CX = LMR.FX(3332);
						} else {
							item.XX = caps.ss;
							item.CX = caps.sr;
						}
						ClearReport(report, reportID);
						// A single value is set when count equals the item's size field, and a
						// usage array when count equals a constant; otherwise the offset stays at
						// endBit.
						if (count == item.XX) {
							SHR.QNR data = default(SHR.QNR);
							data.FX = caps.SX;
							data.sl = (uint)LMR.FX(3336);
							int dataLength = LMR.FX(3340);
							int result = SHR.FX(reportType, ref data, ref dataLength, kg, report, report.Length);
							if (result == SHR.qx) {
								FindOffset(report, item, endBit);
							} else if (result == SHR.ra) {
								item.kp = endBit;
							} else {
								throw new NotImplementedException();
							}
						} else if (count == LMR.FX(3344)) {
							int bitCount = item.XX * item.CX;
							// The buffer size is bitCount rounded by two constants, and every byte
							// is preset to one constant before the call.
							byte[] usages = new byte[(bitCount + LMR.FX(3348)) / LMR.FX(3352)];
							for (int k = LMR.FX(3356); k < usages.Length; k += LMR.FX(3364)) {
								usages[k] = (byte)LMR.FX(3360);
							}
							int result = SHR.FX(reportType, caps.FX, caps.CX, caps.ta, usages, (ushort)usages.Length, kg, report, report.Length);
							if (result == SHR.qx) {
								FindOffset(report, item, endBit);
							} else {
								throw new NotImplementedException();
							}
						} else {
							item.kp = endBit;
						}
					}
					int currentBit = LMR.FX(3372);
					IGrouping<int, QUR>[] offsets = reportGroup
						.Where(item => (item.kp == endBit ? 1 : 0) == LMR.FX(7544))
						.GroupBy(GetBitOffset)
						.OrderBy(GetGroupKey)
						.ToArray();
					for (int k = LMR.FX(3376); k < offsets.Length; k += LMR.FX(3448)) {
						QUR[] sameOffset = offsets[k].ToArray();
						QUR first = sameOffset[LMR.FX(3380)];
						for (int m = LMR.FX(3384); m < sameOffset.Length; m += LMR.FX(3388)) {
							QUR other = sameOffset[m];
							// Only the first item's sizes and range get written, so every item at
							// the same offset must agree on these fields; any difference throws.
							if (other.FX != first.FX || other.kq.JX != first.kq.JX || other.kq.XX != first.kq.XX || other.kq.sq != first.kq.sq || other.kq.so != first.kq.so || other.kq.sp != first.kq.sp || other.XX != first.XX || other.CX != first.CX) {
								throw new NotImplementedException();
							}
						}
						bool firstIsButton = first.FX;
						SHR.WNR firstCaps = first.kq;
						int bitOffset = first.kp;
						int bitLength = first.XX * first.CX;
						// A group starting inside bits already written throws.
						if (currentBit > bitOffset) {
							throw new NotImplementedException();
						}
						// The collection path is switched to the first item's collection before
						// padding, so collection items come before the field's own items.
						EnterCollection(firstCaps.CX);
						WritePadding(mainItem, bitOffset, ref currentBit);
						for (int n = LMR.FX(3392); n < sameOffset.Length; n += LMR.FX(3412)) {
							SHR.WNR usageCaps = sameOffset[n].kq;
							kf.FX((JUR)LMR.FX(3396), (uint)usageCaps.FX);
							uint usageMinimum = usageCaps.ta;
							// A ranged usage writes a minimum/maximum pair of local items; any
							// other usage writes one.
							uint usageMaximum = usageCaps.so != 0 ? usageCaps.GX : usageMinimum;
							if (usageCaps.so != 0) {
								kf.FX((SUR)LMR.FX(3400), usageMinimum);
								kf.FX((SUR)LMR.FX(3404), usageMaximum);
							} else {
								kf.FX((SUR)LMR.FX(3408), usageMinimum);
							}
						}
						if (firstIsButton) {
							WriteBitFieldItems(first.XX);
						} else {
							kf.FX((JUR)LMR.FX(3416), firstCaps.sw);
							kf.FX((JUR)LMR.FX(3420), firstCaps.sx);
							kf.FX((JUR)LMR.FX(3424), firstCaps.sy);
							kf.FX((JUR)LMR.FX(3428), firstCaps.sz);
							kf.FX((JUR)LMR.FX(3432), firstCaps.sv);
							kf.FX((JUR)LMR.FX(3436), firstCaps.su);
							kf.FX((JUR)LMR.FX(3440), (uint)first.CX);
							kf.FX((JUR)LMR.FX(3444), (uint)first.XX);
						}
						// After the main item, currentBit moves by the product of the two size
						// fields; e.g. 8 and 3 advance it by 24.
						kf.FX(mainItem, (uint)firstCaps.sn);
						currentBit += bitLength;
					}
					WritePadding(mainItem, endBit, ref currentBit);
				}
			}

			/// <summary>
			/// A node whose get_FX() is nonzero throws; otherwise the node's two values are
			/// written, then the opening main item with its type.
			/// </summary>
			private void BeginCollection(ushort index) {
				SHR.DNR node = ki[(int)index];
				if (node.get_FX() != 0) {
					throw new NotImplementedException();
				}
				kf.FX((JUR)LMR.FX(3456), (uint)node.XX);
				kf.FX((SUR)LMR.FX(3460), (uint)node.FX);
				kf.FX((PTR)LMR.FX(3464), (uint)node.sh);
			}

			private void EndCollection() {
				kf.FX((PTR)LMR.FX(3468), (uint)LMR.FX(3472));
			}

			/// <summary>
			/// Closes open collections beyond the prefix shared with path, most recently opened
			/// first, then opens the remaining nodes of path in order; an empty path closes them
			/// all.
			/// </summary>
			private void SetCollectionPath(List<ushort> path) {
				int common = Math.Min(kh.Count, path.Count);
				int depth = LMR.FX(3476);
				for (; depth < common; depth += LMR.FX(3480)) {
					if (kh[depth] != path[depth]) {
						break;
					}
				}
				while (kh.Count > depth) {
					EndCollection();
					kh.RemoveAt(kh.Count - LMR.FX(3484));
				}
				for (int i = depth; i < path.Count; i += LMR.FX(3488)) {
					ushort index = path[i];
					kh.Add(index);
					BeginCollection(index);
				}
			}

			/// <summary>
			/// Returns early when the innermost open collection already is index. Otherwise it
			/// collects parents through CX up to node 0 and reverses them into root-first order.
			/// </summary>
			private void EnterCollection(ushort index) {
				List<ushort> current = kh;
				if (current.Count >= LMR.FX(3492)) {
					if (current[current.Count - LMR.FX(3496)] == index) {
						return;
					}
				}
				List<ushort> path = new List<ushort>();
				while (true) {
					path.Add(index);
					if (index == 0) {
						break;
					}
					index = ki[(int)index].CX;
				}
				path.Reverse();
				SetCollectionPath(path);
			}

			/// <summary>
			/// A fetch is skipped when its count is not above a constant, and it throws if the
			/// native call fails or returns fewer entries. Button items come before value items in
			/// the list stored under the report type.
			/// </summary>
			private void ReadCaps(SHR.ZNR reportType, ushort buttonCount, ushort valueCount, ushort reportLength) {
				NUR items = new NUR();
				SHR.WNR[] buttonCaps = new SHR.WNR[(int)buttonCount];
				SHR.WNR[] valueCaps = new SHR.WNR[(int)valueCount];
				ushort count = buttonCount;
				if (count > LMR.FX(3500)) {
					if (SHR.FX(reportType, buttonCaps, ref count, kg) != SHR.qx || count != buttonCount) {
						throw new NotImplementedException();
					}
				}
				count = valueCount;
				if (count > LMR.FX(3504)) {
					if (SHR.XX(reportType, valueCaps, ref count, kg) != SHR.qx || count != valueCount) {
						throw new NotImplementedException();
					}
				}
				items.FX = buttonCaps.Select(ToButtonItem).Concat(valueCaps.Select(ToValueItem)).ToArray();
				items.kr = reportLength;
				kj[(int)reportType] = items;
			}

			/// <summary>
			/// Order matters: node table, then the three capability reads, then the root collection
			/// is opened, the three reports written, and all collections closed before serializing;
			/// kg is kept for WriteReport's native calls.
			/// </summary>
			public byte[] Reconstruct(nint preparsed, SHR.SNR caps) {
				kf = new TUR();
				kg = preparsed;
				ki = new SHR.DNR[(int)caps.JX];
				int nodeCount = ki.Length;
				if (SHR.FX(ki, ref nodeCount, preparsed) != SHR.qx || nodeCount != ki.Length) {
					throw new NotImplementedException();
				}
				kj = new NUR[LMR.FX(3508)];
				ReadCaps((SHR.ZNR)LMR.FX(3512), caps.BX, caps.PX, caps.CX);
				ReadCaps((SHR.ZNR)LMR.FX(3516), caps.LX, caps.ZX, caps.OX);
				ReadCaps((SHR.ZNR)LMR.FX(3520), caps.UX, caps.SX, caps.RX);
				kh = new List<ushort>();
				SetCollectionPath(new List<ushort>
				{
					(ushort)LMR.FX(3524)
				});
				WriteReport((SHR.ZNR)LMR.FX(3528), (PTR)LMR.FX(3532));
				WriteReport((SHR.ZNR)LMR.FX(3536), (PTR)LMR.FX(3540));
				WriteReport((SHR.ZNR)LMR.FX(3544), (PTR)LMR.FX(3548));
				SetCollectionPath(new List<ushort>());
				return kf.FX();
			}

			private static byte GetReportID(QUR item) {
				return item.kq.sm;
			}

			private static int GetBitOffset(QUR item) {
				return item.kp;
			}

			private static int GetGroupKey(IGrouping<int, QUR> group) {
				return group.Key;
			}

			/// <summary>
			/// Button and value items differ only in the FX flag, set from a constant.
			/// </summary>
			private static QUR ToButtonItem(SHR.WNR caps) {
				QUR item = new QUR();
				item.FX = LMR.FX(3552) != 0;
				item.kq = caps;
				return item;
			}

			private static QUR ToValueItem(SHR.WNR caps) {
				QUR item = new QUR();
				item.FX = LMR.FX(3556) != 0;
				item.kq = caps;
				return item;
			}

			private sealed partial class QUR {
			}

			private sealed partial class NUR {
			}
		}

		private sealed partial class TUR {
			/// <summary>
			/// ks holds the last value per JUR tag so the two JUR overloads skip a repeat, while
			/// SUR and PTR items are always appended.
			/// </summary>
			public TUR() {
				ks = new Dictionary<JUR, uint>();
				kt = new List<IHR>();
			}

			/// <summary>
			/// e.g. two calls with the same tag and 8 add one item; then 16 adds a second, and 8
			/// after that adds a third.
			/// </summary>
			public void FX(JUR tag, uint value) {
				uint previous;
				if (ks.TryGetValue(tag, out previous)) {
					if (previous == value) {
						return;
					}
				}
				ks[tag] = value;
				IHR item = new IHR();
				item.set_FX((VZR)LMR.FX(3560));
				item.set_FX(tag);
				item.set_FX(value);
				kt.Add(item);
			}

			/// <summary>
			/// Compares as int but stores the bits as uint, so -1 and 0xFFFFFFFF count as the same
			/// value across both overloads.
			/// </summary>
			public void FX(JUR tag, int value) {
				uint previous;
				if (ks.TryGetValue(tag, out previous)) {
					if ((int)previous == value) {
						return;
					}
				}
				ks[tag] = (uint)value;
				IHR item = new IHR();
				item.set_FX((VZR)LMR.FX(3564));
				item.set_FX(tag);
				item.set_XX(value);
				kt.Add(item);
			}

			public void FX(SUR tag, uint value) {
				IHR item = new IHR();
				item.set_FX((VZR)LMR.FX(3568));
				item.set_FX(tag);
				item.set_FX(value);
				kt.Add(item);
			}

			public void FX(PTR tag, uint value) {
				IHR item = new IHR();
				item.set_FX((VZR)LMR.FX(3572));
				item.set_FX(tag);
				item.set_FX(value);
				kt.Add(item);
			}

			/// <summary>
			/// Passes the collected items to IHR.FX, which fills the byte list that is returned.
			/// </summary>
			public byte[] FX() {
				List<byte> bytes = new List<byte>();
				IHR.FX(kt, bytes);
				return bytes.ToArray();
			}
		}
	}
}
