/*
 * Per-item map from properties to explicitly set values, where unset properties read as their
 * DefaultValue. Setting null removes the entry, so the map never stores null and IsValueSet then
 * returns false.
 */
using System.Collections.Generic;

namespace HidSharp
{
    public sealed class ReportItemPropertyValueCollection : System.ICloneable
    {
        Dictionary<ReportItemProperty, object> _values;
        
        public ReportItemPropertyValueCollection()
        {
            _values = new Dictionary<ReportItemProperty, object>();
        }
    
        private ReportItemPropertyValueCollection(Dictionary<ReportItemProperty, object> values)
        {
            // Copies the entries into a new dictionary, so later sets and removals on the clone do
            // not affect the source, though reference-type values themselves are shared.
            _values = new Dictionary<ReportItemProperty, object>(values);
        }

        public ReportItemPropertyValueCollection Clone()
        {
            return new ReportItemPropertyValueCollection(_values);
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public object GetValue(ReportItemProperty property)
        {
            Check.IsNotNull(property, "property");
            
            object result;
            if (!_values.TryGetValue(property, out result))
            {
                return property.DefaultValue;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Returns the live key view of properties that have an explicit value. It changes with
        /// later SetValue calls, and changing the collection while enumerating it throws.
        /// </summary>
        public IEnumerable<ReportItemProperty> GetValues()
        {
            return _values.Keys;
        }

        public bool IsValueSet(ReportItemProperty property)
        {
            Check.IsNotNull(property, "property");
            return _values.ContainsKey(property);
        }

        public void SetValue(ReportItemProperty property, object value)
        {
            Check.IsNotNull(property, "property");
            
            if (value != null)
            {
                _values[property] = value;
            }
            else
            {
                _values.Remove(property);
            }
        }
    }
}
