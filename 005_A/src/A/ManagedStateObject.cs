/*
 * Abstract base whose lifecycle methods each forward to a private VSS field, with Complete adding
 * a subclass hook gated on that field.
 */
namespace A
{
	internal abstract class ManagedStateObject : ISS
	{
		private VSS _state;

		internal ManagedStateObject(QXL s, BOL @as): base(s, @as)
		{
		}

		internal void Begin()
		{
			this._state.ZG();
		}

		internal bool TryAcquire()
		{
			return this._state.afq();
		}

		internal bool IsActive()
		{
			return this._state.GG();
		}

		internal void Release()
		{
			this._state.afs();
		}

		internal void Complete()
		{
			if (this._state.RG())
			{
				this.OnCompleted();
			}
		}

		/// <summary>
		/// Subclasses supply this; Complete runs it only when RG returns true.
		/// </summary>
		internal abstract void OnCompleted();
	}
}
