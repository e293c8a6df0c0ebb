/*
 * Contract that identifies media by parent record id and URL.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IMediaDeletionDto
    {
        string ParentRecordId { get; set; }

        string Url { get; set; }
    }
}
