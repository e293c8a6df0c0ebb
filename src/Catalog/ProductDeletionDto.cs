/*
 * Staging record for a product deletion, scoped by record id, language, catalog and tag.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class ProductDeletionDto : IProductDeletionDto, IStageable
    {
        public string RecordId { get; set; }

        public string LanguageId { get; set; }

        public string CatalogId { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// Left out of the serialized JSON.
        /// </summary>
        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
