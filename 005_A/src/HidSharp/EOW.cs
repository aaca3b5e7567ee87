/*
 * Holds the working state of a parse pass. It keeps a root node, a current node, a stack of
 * key-to-item dictionaries whose top entry is the active scope, and a list of entry/value pairs.
 * The constructor creates the collections and calls MI, which restores a fresh state. GI, XI and
 * DI read only the top dictionary.
 */
using System.Collections.Generic;
namespace HidSharp
{
	internal sealed class EOW
	{
		private QHW current;

		private QHW root;

		private IList<IDictionary<NLW, ZIO>> itemStack;

		private IList<KeyValuePair<ELW, uint>> entries;

		public EOW()
		{
			ZI = new QHW();
			RI = new List<IDictionary<NLW, ZIO>>();
			CI = new List<KeyValuePair<ELW, uint>>();
			// MI has to run after RI and CI exist, because it pushes the one initial dictionary
			// that JI indexes.
			MI();
		}

		public void MI()
		{
			TI = ZI;
			ZI.ZA.Clear();
			ZI.WA = HQW.Application;
			RI.Clear();
			RI.Add(new Dictionary<NLW, ZIO>());
			CI.Clear();
		}

		public ZIO GI(NLW key)
		{
			ZIO item;
			JI.TryGetValue(key, out item);
			return item;
		}

		public uint XI(NLW key)
		{
			ZIO item = GI(key);
			if (item == null)
			{
				// A key with no item counts as 1, not 0.
				return 1u;
			}
			return item.CI;
		}

		public bool DI(NLW key)
		{
			return JI.ContainsKey(key);
		}

		public QHW TI
		{
			get
			{
				return current;
			}
			set
			{
				current = value;
			}
		}

		public QHW ZI
		{
			get
			{
				return root;
			}
			private set
			{
				root = value;
			}
		}

		public IDictionary<NLW, ZIO> JI
		{
			get
			{
				return RI[RI.Count - 1];
			}
		}

		public IList<IDictionary<NLW, ZIO>> RI
		{
			get
			{
				return itemStack;
			}
			private set
			{
				itemStack = value;
			}
		}

		public IList<KeyValuePair<ELW, uint>> CI
		{
			get
			{
				return entries;
			}
			private set
			{
				entries = value;
			}
		}
	}
}
