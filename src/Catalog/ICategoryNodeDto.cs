/*
 * Contract for a category node: a parent reference, a name and properties, plus RecordId.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface ICategoryNodeDto : IRecordDto
    {
        string ParentCategory { get; set; }

        string Name { get; set; }

        ICollection<IPropertyDto> Properties { get; set; }
    }
}
