/*
 * Contract for a store: record id, name and properties.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IStoreDto : IRecordDto
    {
        string Name { get; set; }

        ICollection<IPropertyDto> Properties { get; set; }
    }
}
