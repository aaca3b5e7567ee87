namespace A {
	/// <summary>
	/// Holds one shared XKJ built once from a constant.
	/// </summary>
	internal static class TVJ {
		public static readonly XKJ NS = new XKJ(BPJ.TS(5444));
	}
}
