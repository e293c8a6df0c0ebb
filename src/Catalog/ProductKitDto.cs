/*
 * Staging shape for a product kit: named groups of record ids and a map from long ids to lists of
 * long ids, plus properties, relations and categories in one language and catalog.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class ProductKitDto : IProductKitDto, IStageable
    {
        /// <summary>
        /// Null arguments become empty arrays, which are fixed-size; ProductKitToVariationMap and
        /// Categories stay null until set.
        /// </summary>
        public ProductKitDto(PropertyDto[] properties = null, RelationDto[] relations = null, ProductKitGroup[] productKitGroups = null)
        {
            Properties = properties ?? new PropertyDto[0];
            Relations = relations ?? new RelationDto[0];
            ProductKitGroups = productKitGroups ?? new ProductKitGroup[0];
        }

        public string RecordId { get; set; }

        public string ProductKitName { get; set; }

        public string CategoryId { get; set; }

        public ICollection<IPropertyDto> Properties { get; set; }

        public string Language { get; set; }

        public IReadOnlyCollection<IProductKitGroup> ProductKitGroups { get; set; }

        public ICollection<IRelationDto> Relations { get; set; }

        public IDictionary<long, IEnumerable<long>> ProductKitToVariationMap { get; set; }

        public string CatalogId { get; set; }

        public ICollection<string> Categories { get; set; }

        /// <summary>
        /// Left out of the serialized JSON.
        /// </summary>
        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
