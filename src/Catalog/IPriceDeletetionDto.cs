/*
 * Contract that adds a price code to a record id.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPriceDeletetionDto : IRecordDto
    {
        string PriceCode { get; set; }
    }
}
