/*
 * Links to another product's record id under a relation name.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class RelationDto : IRelationDto
    {
        public string RelationName { get; set; }

        public string RelatedProductRecordId { get; set; }
    }
}
