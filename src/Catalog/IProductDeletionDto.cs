/*
 * Contract for deleting a product, scoped by language, catalog and tag.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductDeletionDto : IRecordDto
    {
        string LanguageId { get; set; }

        string CatalogId { get; set; }

        string Tag { get; set; }
    }
}
