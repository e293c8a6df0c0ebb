/*
 * Base contract that gives a record its string identifier.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IRecordDto
    {
        string RecordId { get; set; }
    }
}
