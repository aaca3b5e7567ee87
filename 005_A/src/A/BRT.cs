/*
 * Represents a device that is enumerated through WDT calls. A factory creates it with a system
 * name, a path and a manufacturer. Every interface listing or lookup first rebuilds the interfaces
 * array under a lock, through a WDT callback that wraps each found entry in an LZT. Opening a
 * stream reads the chosen interface from the attributes and walks WDT entries under the path until
 * one yields a descriptor string. That string initialises a new JIT stream, which is closed again
 * if initialisation throws.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;

namespace A
{
	internal sealed class BRT : HRT
	{
		public BRT()
		{
		}

		/// <summary>
		/// Builds an instance with its own lock object, which the interface refresh in TP() locks
		/// on.
		/// </summary>
		internal static BRT TP(string name, string path, string manufacturer)
		{
			BRT r;
			BRT d = (new BRT()
			{
				fileSystemName = name,
				path = path,
				manufacturer = manufacturer,
				syncRoot = new object()
			});
			r = d;
			return r;
		}

		/// <summary>
		/// Passes the system name and the callback to WDT.YY; the refresh passes TP(IntPtr) here,
		/// so the callback receives a handle.
		/// </summary>
		internal bool TP(Func<IntPtr, bool> op)
		{
			return WDT.YY(fileSystemName, op);
		}

		/// <summary>
		/// Reads the interface stored under KVT.get_WY(), where HRT.TP(JZT, PVT) puts it; the cast
		/// throws if the stored value is some other type.
		/// </summary>
		private LZT TP(PVT attributes)
		{
			return (LZT)attributes.PY(KVT.get_WY());
		}

		protected override string MY(PVT attributes)
		{
			var selection = TP(attributes);
			// Rejects a missing interface, or one that belongs to another device, before any WDT
			// call is made.
			if (selection == null) { throw BVT.YY(this, PUT.YY(4092)); }
			if (selection.get_TY() != this) { throw BVT.YY(this, PUT.YY(4145)); }

			uint leftOver;
			// Two nested lookups, first on the path and then on its result; a nonzero status from
			// either skips the search and reaches the final throw.
			if (WDT.YY(out leftOver, path, CUT.YY(1368)) == 0)
			{
				if (WDT.YY(out leftOver, leftOver, CUT.YY(1372)) == 0)
				{
					// Visits sibling entries through WDT.CY, opening each one with the interface's
					// endpoint address and searching two nested levels until a descriptor comes
					// back.
					do
					{
						string entry;
						if (WDT.YY(leftOver, out entry) == 0)
						{
							WDT.BGT session = WDT.YY(PET.PY(selection.get_KY()), entry, IntPtr.Zero, (WDT.FGT)CUT.YY(1376));
							if (session.get_YY())
							{
								try
								{
									WDT.PJT io = new WDT.PJT();
									// The size field is set to the marshalled size of the struct
									// before it is passed by ref.
									io.YY = Marshal.SizeOf(io);
									int i = CUT.YY(1380);
									while (WDT.YY(session, i, ref io))
									{
										WDT.CJT buf = new WDT.CJT();
										buf.YY = Marshal.SizeOf(buf);
										int i2 = CUT.YY(1384);
										while (WDT.YY(session, ref io, PET.PY(selection.get_KY()), i2, ref buf))
										{
											string reportDescriptor;
											if (WDT.YY(session, ref buf, out reportDescriptor))
											{
												// Returning from inside the try still runs the
												// finally, so the session is closed.
												return reportDescriptor;
											}
											i2 += CUT.YY(1388);
										}
										i += CUT.YY(1392);
									}
								}
								finally
								{
									// Closes the session whether the search returns, runs out of
									// entries or throws.
									WDT.YY(session);
								}
							}
						}
					} while (WDT.CY(out leftOver, leftOver, CUT.YY(1396)) == 0);
				}
			}
			// Reached when no entry yields a descriptor; the message includes the requested
			// endpoint address.
			throw BVT.YY(this, string.Format(PUT.YY(4220), selection.get_KY()));
		}

		protected override EZT PY(PVT attributes)
		{
			// The descriptor is resolved before the stream exists, so a failed lookup leaves
			// nothing to close.
			string descriptor = this.MY(attributes);
			var stream = new JIT(this, TP(attributes));
			try
			{
				stream.OY(descriptor);
			}
			catch
			{
				// Closes the partly set-up stream before rethrowing, so the caller never receives
				// it.
				stream.Close();
				throw;
			}
			return stream;
		}

		/// <summary>
		/// Rebuilds the interfaces array on every call; the lock keeps concurrent refreshes from
		/// overlapping.
		/// </summary>
		private void TP()
		{
			lock (syncRoot)
			{
				if (!TP(TP))
				{
					throw BVT.YY(this, PUT.YY(4273));
				}
			}
		}

		object syncRoot;
		public override JZT[] YP()
		{
			TP();
			// Returns a copy so that callers cannot change the cached array.
			return (JZT[])interfaces.Clone();
		}

		public override bool PP(PET endpointAddress)
		{
			TP();
			foreach (var current in interfaces)
			{
				if (PET.PY(current.get_KY(), endpointAddress))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Refreshes first, then scans the cached array directly instead of going through YP(),
		/// which would refresh and copy again.
		/// </summary>
		public override bool CP(PET endpointAddress, out JZT r)
		{
			TP();
			foreach (var current in interfaces)
			{
				if (PET.PY(current.get_KY(), endpointAddress))
				{
					r = current;
					return true;
				}
			}
			r = null;
			return false;
		}

		public override string CY()
		{
			return manufacturer;
		}

		public override string TY()
		{
			return KY;
		}

		public override bool SY(Guid ds)
		{
			return base.SY(ds) || ds == OVT.get_YY();
		}

		string fileSystemName;
		public override string KY
		{
			get
			{
				return fileSystemName;
			}
		}

		string path;
		string manufacturer;

		LZT[] interfaces;
		/// <summary>
		/// A null result from WDT.ahs returns without touching interfaces, so the previous array
		/// stays in place.
		/// </summary>
		private bool TP(IntPtr handle)
		{
			var found = WDT.ahs(handle);
			if (found == null)
			{
				return CUT.YY(1436) != 0;
			}

			var list = new List<LZT>();
			for (int i = CUT.YY(1440); i < found.Length; i += CUT.YY(1444))
			{
				LZT item = new LZT(this, found[i]);
				list.Add(item);
			}
			// The list replaces the array in a single assignment.
			interfaces = list.ToArray();
			return CUT.YY(1448) != 0;
		}
	}
}
