/*
 * Contract that names a relation and the related product's record id.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IRelationDto
    {
        string RelationName { get; set; }

        string RelatedProductRecordId { get; set; }
    }
}
