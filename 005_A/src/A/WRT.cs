/*
 * Holds a root OST and a current pointer into the tree. It also holds a stack of QVT-to-LDT
 * dictionaries, whose last entry is the active scope, and a list of WET/uint pairs. The
 * constructor creates the containers once, and YY() clears and reseeds them in place. Lookups read
 * only the active scope.
 */
using System.Collections.Generic;

namespace A
{
	internal sealed class WRT
	{
		public WRT()
		{
			set_PY(new OST());
			set_Stack(new List<IDictionary<QVT, LDT>>());
			set_Pairs(new List<KeyValuePair<WET, uint>>());
			// Reset must run after the containers exist, because it clears and seeds them.
			YY();
		}

		public void YY()
		{
			// Points current back at root; root is emptied and its PY set to a CUT value instead
			// of being replaced.
			set_YY(get_PY());
			get_PY().get_YY().Clear();
			get_PY().set_PY((YWT)CUT.YY(1096));
			get_Stack().Clear();
			// Seeds one empty scope so that get_Top has a dictionary to return after a reset.
			get_Stack().Add(new Dictionary<QVT, LDT>());
			get_Pairs().Clear();
		}

		public LDT YY(QVT key)
		{
			LDT item;
			// Looks only in the top scope; a missing key leaves item at its default, null.
			get_Top().TryGetValue(key, out item);
			return item;
		}

		public uint afd(QVT key)
		{
			var item = YY(key);
			// A missing key and a stored value of zero both give 0; afe tells the two apart.
			return item == null ? 0 : item.get_YY();
		}

		public bool afe(QVT key)
		{
			return get_Top().ContainsKey(key);
		}

		OST current;
		[System.Runtime.CompilerServices.SpecialName]
		public OST get_YY()
		{
			return current;
		}
		[System.Runtime.CompilerServices.SpecialName]
		public void set_YY(OST value)
		{
			current = value;
		}

		OST root;
		[System.Runtime.CompilerServices.SpecialName]
		public OST get_PY()
		{
			return root;
		}
		[System.Runtime.CompilerServices.SpecialName]
		private void set_PY(OST value)
		{
			root = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public IDictionary<QVT, LDT> get_Top()
		{
			// The last element is the active scope; the index is -1 if the stack has been emptied
			// through get_Stack.
			return get_Stack()[get_Stack().Count - 1];
		}

		System.Collections.Generic.IList<IDictionary<QVT, LDT>> stack;
		[System.Runtime.CompilerServices.SpecialName]
		public System.Collections.Generic.IList<IDictionary<QVT, LDT>> get_Stack()
		{
			return stack;
		}
		[System.Runtime.CompilerServices.SpecialName]
		private void set_Stack(System.Collections.Generic.IList<IDictionary<QVT, LDT>> value)
		{
			stack = value;
		}

		System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<WET, uint>> pairs;
		[System.Runtime.CompilerServices.SpecialName]
		public System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<WET, uint>> get_Pairs()
		{
			return pairs;
		}
		[System.Runtime.CompilerServices.SpecialName]
		private void set_Pairs(System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<WET, uint>> value)
		{
			pairs = value;
		}
	}
}
