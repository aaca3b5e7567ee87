/*
 * Holds per-open settings keyed by OpenOption, falling back to each option's DefaultValue when a
 * key is absent. Setting a value to null removes the entry. For example,
 * SetOption(OpenOption.Priority, null) followed by GetOption(OpenOption.Priority) returns that
 * option's default, and IsOptionSet returns false. Clone copies the dictionary, so the two
 * configurations' entries change independently, while the stored value objects are shared.
 */
using System;
using System.Collections.Generic;

namespace A
{
	public sealed class OpenConfiguration : ICloneable
	{
		private Dictionary<OpenOption, object> _options;

		public OpenConfiguration()
		{
			this._options = new Dictionary<OpenOption, object>();
		}

		private OpenConfiguration(Dictionary<OpenOption, object> options)
		{
			this._options = new Dictionary<OpenOption, object>(options);
		}

		public OpenConfiguration Clone()
		{
			return new OpenConfiguration(_options);
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public object GetOption(OpenOption option)
		{
			Throw.If.Null(option, PUT.YY(5337));
			object value;
			if (!this._options.TryGetValue(option, out value))
			{
				return option.DefaultValue;
			}
			return value;
		}

		public IEnumerable<OpenOption> GetOptionsList()
		{
			return this._options.Keys;
		}

		public bool IsOptionSet(OpenOption option)
		{
			Throw.If.Null(option, PUT.YY(5337));
			return this._options.ContainsKey(option);
		}

		public void SetOption(OpenOption option, object value)
		{
			Throw.If.Null(option, PUT.YY(5337));
			if (value != null)
			{
				this._options[option] = value;
			}
			else
			{
				this._options.Remove(option);
			}
		}
	}
}
