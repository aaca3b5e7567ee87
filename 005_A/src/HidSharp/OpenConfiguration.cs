/*
 * Holds per-open options as a map from option to value. Options never set fall back to their
 * default values. Setting an option to null removes it, so a stored value is never null. Clone
 * copies the map, so later changes to either configuration do not affect the other; the option
 * values themselves are shared.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace HidSharp {
    public sealed partial class OpenConfiguration : ICloneable {
        private readonly Dictionary<OpenOption, object> _options;

        public OpenConfiguration () {
            this._options = new Dictionary<OpenOption, object>();
        }

        private OpenConfiguration (Dictionary<OpenOption, object> options) {
            this._options = new Dictionary<OpenOption, object>(options);
        }

        public OpenConfiguration Clone () {
            return new OpenConfiguration(_options);
        }

        object ICloneable.Clone () {
            return Clone();
        }

        public object GetOption (OpenOption option) {
            if (option == null)
                throw new ArgumentNullException("s");

            object value;
            if (!_options.TryGetValue(option, out value))
                return option.DefaultValue;
            return value;
        }

        public IEnumerable<OpenOption> GetOptionsInUse () {
            // This is the dictionary's live key view, so later SetOption calls change what it
            // enumerates.
            return _options.Keys;
        }

        public bool IsOptionSet (OpenOption option) {
            if (option == null)
                throw new ArgumentNullException("s");
            // True only for options given a non-null value. An option whose stored value equals
            // its default still counts as set.
            return _options.ContainsKey(option);
        }

        public void SetOption (OpenOption option, object value) {
            if (option == null)
                throw new ArgumentNullException("s");
            if (value != null) {
                _options[option] = value;
            } else
                _options.Remove(option);
        }
    }
}
