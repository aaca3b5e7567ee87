namespace HidSharp
{
    using System.Collections.Generic;

    /// <summary>
    /// Per-open options; an unset option reads as its default value.
    /// </summary>
    public sealed partial class OpenConfiguration
    {
#if OPENCONFIGURATION_REPEAT // These members repeat OpenConfiguration.cs; this part adds GetOptionsList.
        Dictionary<OpenOption, object> _options;

        public OpenConfiguration()
        {
            _options = new Dictionary<OpenOption, object>();
        }

        public object GetOption(OpenOption option)
        {
            Throw.If.Null(option);

            object value;
            if (!_options.TryGetValue(option, out value))
            {
                return option.DefaultValue;
            }

            return value;
        }

#endif
        public IEnumerable<OpenOption> GetOptionsList()
        {
            return _options.Keys;
        }

#if OPENCONFIGURATION_REPEAT
        public bool IsOptionSet(OpenOption option)
        {
            Throw.If.Null(option);

            return _options.ContainsKey(option);
        }

        /// <summary>
        /// Setting null removes the option, so null can never be stored and GetOption falls back to
        /// the default.
        /// </summary>
        public void SetOption(OpenOption option, object value)
        {
            Throw.If.Null(option);

            if (value != null)
            {
                _options[option] = value;
            }
            else
            {
                _options.Remove(option);
            }
        }
#endif
    }
}
