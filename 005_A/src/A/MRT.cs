/*
 * Picks the first available backend from a fixed list of four during type initialisation. It calls
 * the backend's GY() once, then runs its GY(object) on a background thread.
 */
using System.Threading;

namespace A
{
	internal sealed class MRT
	{
		public static readonly BST YY;
		static readonly System.Threading.Thread eventLoopThread;

		static MRT()
		{
			BST.gq = CUT.YY(1056) != 0;

			foreach (BST candidate in new BST[] { new XIT(), new WGT(), new GST(), new NBT() })
			{
				// Only the first candidate that reports availability is used; if none does, YY
				// stays null.
				if (candidate.get_BY())
				{
					ManualResetEvent initialized = new ManualResetEvent(false);
					YY = candidate;
					YY.GY();
					var thread = new System.Threading.Thread(new ParameterizedThreadStart(YY.GY));
					thread.IsBackground = true;
					thread.Name = PUT.YY(3911);
					eventLoopThread = thread;
					eventLoopThread.Start(initialized);
					// Blocks the static constructor until the thread signals the event it was
					// given.
					initialized.WaitOne();
					break;
				}
			}
		}
	}
}
