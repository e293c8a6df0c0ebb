/*
 * Contract for a staged product: name, variations, category ids, properties, relations, language
 * and catalog. SerializedListings is not part of this contract; it comes from IHasListings.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductDto : IRecordDto
    {
        string ProductName { get; set; }

        ICollection<IVariationDto> Variations { get; set; }

        string CategoryId { get; set; }

        ICollection<IPropertyDto> Properties { get; set; }

        string Language { get; set; }

        ICollection<IRelationDto> Relations { get; set; }

        string CatalogId { get; set; }

        ICollection<string> Categories { get; set; }
    }
}
