using System;
using System.Collections.Generic;

namespace A
{
    /// <summary>
    /// A set of option overrides on top of the registered defaults. Clone copies the dictionary, so
    /// changing the clone does not change the original.
    /// </summary>
    public sealed class CSH : ICloneable
    {
        private Dictionary<WSH, object> _overrides;

        public CSH()
        {
            _overrides = new Dictionary<WSH, object>();
        }

        private CSH(Dictionary<WSH, object> overrides)
        {
            // Copy the dictionary so the two instances never share one.
            _overrides = new Dictionary<WSH, object>(overrides);
        }

        public CSH Clone()
        {
            return new CSH(_overrides);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Gets the current value of an option, taking any overrides into account.
        /// </summary>
        /// <param name="mode">A member in <see cref="WSH"/>.</param>
        /// <returns>The value for the mode.</returns>
        public object GetValue(WSH mode)
        {
            GUH.XE<WSH>(DNH.GE, mode, CXI.EE(5337));
            object value;
            if (!_overrides.TryGetValue(mode, out value))
            {
                return mode.DefaultValue;
            }
            return value;
        }

        /// <summary>
        /// Gets the currently-explicitly-set options except the defaults.
        /// </summary>
        public IEnumerable<WSH> GetValues()
        {
            // A live view of the keys; changing this instance while enumerating it throws.
            return _overrides.Keys;
        }

        /// <summary>
        /// Determines whether the override is currently explicitly set.
        /// </summary>
        /// <param name="mode">A member in <see cref="WSH"/>.</param>
        /// <returns>Whether the value is explicitly set to something.</returns>
        public bool IsSet(WSH mode)
        {
            GUH.XE<WSH>(DNH.GE, mode, CXI.EE(5337));
            return _overrides.ContainsKey(mode);
        }

        /// <summary>
        /// Sets an option value. Specify null to reset to the default.
        /// </summary>
        /// <param name="mode">A member in <see cref="WSH"/>.</param>
        /// <param name="value">The value to set the option to.</param>
        public void SetValue(WSH mode, object value)
        {
            GUH.XE<WSH>(DNH.GE, mode, CXI.EE(5337));
            // null is reserved for "use the default", so a null override can never be stored.
            if (value != null)
            {
                _overrides[mode] = value;
            }
            else
            {
                _overrides.Remove(mode);
            }
        }
    }
}
