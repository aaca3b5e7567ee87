/*
 * Base for items that report an ItemKind, whose name also serves as their string form.
 */
namespace A
{
	public abstract class TypedItem
	{
		public abstract ItemKind Kind
		{
			get;
		}

		public override string ToString()
		{
			return this.Kind.ToString();
		}
	}
}
