/*
 * Contract for a keyed, typed property that holds a per-culture value.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPropertyDto
    {
        string KeyName { get; set; }

        LocalizedValue Value { get; set; }

        PropertyType PropertyType { get; set; }
    }
}
