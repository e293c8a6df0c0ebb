/*
 * Maps culture names to values, matching cultures without regard to case.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class LocalizedValue
    {
        public LocalizedValue()
        {
            Values = new Dictionary<string, object>();
        }

        public IDictionary<string, object> Values { get; }

        /// <summary>
        /// Keys are lowercased, so adding "en-US" and then "EN-us" throws on the duplicate key.
        /// </summary>
        public void Add(object value, string culture)
        {
            culture = culture.ToLower(CultureInfo.InvariantCulture);

            Values.Add(culture, value);
        }

        /// <summary>
        /// Entries added straight to Values are found too. A null result means either no match or a
        /// stored null.
        /// </summary>
        public object Get(string culture)
        {
            foreach (var pair in Values)
            {
                if (pair.Key.Equals(culture, System.StringComparison.OrdinalIgnoreCase))
                    return pair.Value;
            }
            return null;
        }
    }
}
