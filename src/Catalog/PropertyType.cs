/*
 * Type codes for property values; None is 0 and so is the default.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public enum PropertyType
    {
        None,
        Currency = 1,
        DateTime = 2,
        Decimal = 3,
        Integer = 4,
        Text = 5,
        Boolean = 6,
        Long = 7,
        Byte = 8,
        Video = 40,
        Image = 41
    }
}
