/*
 * Abstract element that wraps an MDR guard, with methods that forward to it, and CompleteIfReady
 * runs completion once it reports ready.
 */
namespace A
{
	internal abstract class GuardedElement : EDR
	{
		private MDR _guard;

		internal GuardedElement(TLR s, EGR area)
			: base(s, area)
		{
		}

		internal void ResetGuard()
		{
			_guard.FX();
		}

		internal bool TryAcquireGuard()
		{
			return _guard.ahj();
		}

		internal bool IsGuardSet()
		{
			return _guard.XX();
		}

		internal void ReleaseGuard()
		{
			_guard.ahl();
		}

		internal void CompleteIfReady()
		{
			if (_guard.CX())
			{
				// The subclass hook runs before the inherited JX call.
				OnCompleted();
				JX();
			}
		}

		internal abstract void OnCompleted();
	}
}
