/*
 * COM-visible abstract base for devices that list their interfaces through YP. It narrows the base
 * open calls to return JBT. Opening through a chosen interface stores that interface in the
 * attributes under KVT.get_WY() before opening. Endpoint lookups return the first interface in
 * YP() whose address matches.
 */
using System.Runtime.InteropServices;
using System.ComponentModel;
using System;

namespace A
{
	[ComVisible(true), Guid("A7AEE7B8-893D-41B6-84F7-6BDA4EE3AA3F")]
	public abstract class HRT : YZT
	{
		public abstract JZT[] YP();

		protected HRT()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public new JBT TP()
		{
			return (JBT)base.TP();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public new JBT TP(PVT attributes)
		{
			return (JBT)base.TP(attributes);
		}

		public JBT TP(JZT interfaceBeingUsed)
		{
			return TP(interfaceBeingUsed, new PVT());
		}

		public JBT TP(JZT interfaceBeingUsed, PVT attributes)
		{
			var check = LFT.YY(LFT.YY(JFT.get_YY(), interfaceBeingUsed), attributes);
			attributes = attributes.PY();
			// Subclasses such as BRT read the interface back from this key when they open a
			// stream.
			attributes.PY(KVT.get_WY(), interfaceBeingUsed);
			return TP(attributes);
		}

		public JZT TP(PET endpointAddress)
		{
			JZT r;
			// Turns a failed search into a null result instead of throwing.
			if (!CP(endpointAddress, out r)) { return null; }
			return r;
		}

		public virtual bool PP(PET endpointAddress)
		{
			JZT r;
			return CP(endpointAddress, out r);
		}

		public virtual bool CP(PET endpointAddress, out JZT r)
		{
			// Calls YP() once and returns the first match in its order.
			foreach (JZT currentR in YP())
			{
				if (PET.PY(currentR.get_KY(), endpointAddress))
				{
					r = currentR;
					return true;
				}
			}

			r = null;
			return false;
		}

		public override bool SY(Guid ds)
		{
			return base.SY(ds) || ds == OVT.get_TY();
		}

		public override string ToString()
		{
			// Starts from a fixed fallback text and keeps it if CY() throws, so ToString does not
			// pass that exception on.
			string r = PUT.YY(4045);
			try
			{
				r = this.CY();
			}
			catch { }
			return r;
		}
	}
}
