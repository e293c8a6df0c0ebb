/*
 * A named, typed property whose value can differ per culture.
 */
using System.Diagnostics;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    [DebuggerDisplay("{KeyName} = {Value}")]
    public class PropertyDto : IPropertyDto
    {
        /// <summary>
        /// Value starts as an empty LocalizedValue, so it is not null unless set to null.
        /// </summary>
        public PropertyDto()
        {
           Value = new LocalizedValue();
        }

        public string KeyName { get; set; }

        public LocalizedValue Value { get; set; }

        public PropertyType PropertyType { get; set; }

        /// <summary>
        /// The type is always Text. Example: ("en-US", "Color", "Red") gives KeyName Color and
        /// Values {"en-us": "Red"}.
        /// </summary>
        public static IPropertyDto CreateProperty(string culture, string key, object value)
        {
            var localizedValue = new LocalizedValue();
            localizedValue.Add(value, culture);
            return new PropertyDto
            {
                KeyName = key,
                PropertyType = PropertyType.Text,
                Value = localizedValue,
            };
        }
    }
}
