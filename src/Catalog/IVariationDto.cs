/*
 * Contract for a product variation: record id, product number and properties.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IVariationDto : IRecordDto
    {
        string ProductNumber { get; set; }

        ICollection<IPropertyDto> Properties { get; set; }
    }
}
