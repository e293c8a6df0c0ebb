/*
 * Staging shape for a product in one language and catalog, carrying its variations, properties,
 * relations, category ids and serialized listings. It also implements IHasListings, so listing
 * code can reach SerializedListings through that interface.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class ProductDto : IProductDto, IStageable, IHasListings
    {
        /// <summary>
        /// Each null argument becomes an empty fixed-size array, so Add on those collections
        /// throws; SerializedListings and Categories stay null until set.
        /// </summary>
        public ProductDto(VariationDto[] variations = null, PropertyDto[] properties = null, RelationDto[] relations = null)
        {
            Variations = variations ?? new VariationDto[0];
            Properties = properties ?? new PropertyDto[0];
            Relations = relations ?? new RelationDto[0];
        }

        public string RecordId { get; set; }

        public string ProductName { get; set; }

        public ICollection<IVariationDto> Variations { get; set; }

        public string CategoryId { get; set; }

        public ICollection<IPropertyDto> Properties { get; set; }

        public string Language { get; set; }

        public ICollection<IRelationDto> Relations { get; set; }

        public IDictionary<string, string> SerializedListings { get; set; }

        public string CatalogId { get; set; }

        public ICollection<string> Categories { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
