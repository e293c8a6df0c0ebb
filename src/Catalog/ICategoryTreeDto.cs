/*
 * Contract for a read-only collection of category nodes.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface ICategoryTreeDto
    {
        IReadOnlyCollection<ICategoryNodeDto> Categories { get; set; }
    }
}
