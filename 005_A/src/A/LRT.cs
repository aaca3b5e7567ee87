/*
 * An empty internal sealed class with no members.
 */
namespace A
{
	internal sealed class LRT
	{
	}
}
