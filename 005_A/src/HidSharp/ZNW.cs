/*
 * Empty internal class with no fields and no behavior beyond its default constructor.
 */
namespace HidSharp
{
	internal sealed class ZNW
	{
		public ZNW()
		{
		}
	}
}
