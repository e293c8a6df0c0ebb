/*
 * Contract for a staged product kit that mirrors the product contract, but has kit groups and a
 * long-to-longs map instead of variations.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductKitDto : IRecordDto
    {
        string ProductKitName { get; set; }

        string CategoryId { get; set; }

        ICollection<IPropertyDto> Properties { get; set; }

        string Language { get; set; }

        /// <summary>
        /// A read-only collection, so groups are changed by replacing the whole collection through
        /// the setter.
        /// </summary>
        IReadOnlyCollection<IProductKitGroup> ProductKitGroups { get; set; }

        ICollection<IRelationDto> Relations { get; set; }

        IDictionary<long, IEnumerable<long>> ProductKitToVariationMap { get; set; }

        string CatalogId { get; set; }

        ICollection<string> Categories { get; set; }
    }
}
