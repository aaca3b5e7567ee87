/*
 * Loads a native library in the static constructor, throwing InvalidOperationException if the
 * library or a symbol is missing. It reads a 32-bit value from that symbol into mq and derives the
 * scale mr from a timing ratio. FX scales the raw value from ahg(); the other members return
 * constants or forward calls to native wrappers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace A {
	internal sealed partial class WVR : LVR {
		static WVR() {
			nint library = VX(GMR.FX(8239), LMR.FX(4024));
			if (library == IntPtr.Zero) {
				throw new InvalidOperationException(GMR.FX(8288));
			}
			nint symbol = VX(library, GMR.FX(8339));
			if (symbol == IntPtr.Zero) {
				throw new InvalidOperationException(GMR.FX(8370));
			}
			mq = (uint)Marshal.ReadInt32(symbol);
			int num = VX(library);
			QVR timing;
			VX(out timing);
			// e.g. fields 125 and 3 give about 41.67 before the constant divides it.
			mr = (double)timing.FX / (double)timing.XX / LMR.ael(4028);
		}

		public static uint VX() {
			return mq;
		}

		public override int FX() {
			// Values beyond the int range come out negative after the uint-to-int cast.
			int result = (int)(uint)(ulong)Math.Round((ulong)ahg() * mr);
			return result;
		}

		[SpecialName]
		public override int get_GX() {
			return LMR.FX(4000);
		}

		public override int YX {
			get {
				return LMR.FX(4004);
			}
		}

		public override int UX {
			get {
				return LMR.FX(4008);
			}
		}

		[SpecialName]
		public override int get_LX() {
			return LMR.FX(4012);
		}

		[SpecialName]
		public override int get_ZX() {
			return LMR.FX(4016);
		}

		public override int SX {
			get {
				return LMR.FX(4020);
			}
		}

		public override int XX(string path, int flags, int mode) {
			return VX(path, flags, mode);
		}

		public override int CX(string path, int flags) {
			return DX(path, flags);
		}

		public override int OX(int fd, int value) {
			return VX(fd, value);
		}

		public override int RX(int fd, long value) {
			return DX(fd, value);
		}

		public override int JX(int fd) {
			return DX(fd);
		}

		public override nint BX(nint address, nuint length, int protection, int flags, int fd, long offset) {
			return VX(address, length, protection, flags, fd, offset);
		}

		public override int PX(nint address, nuint length) {
			return VX(address, length);
		}
	}
}
