/*
 * Contract for a named group of record ids.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IProductKitGroup
    {
        ICollection<string> RecordIds { get; set; }

        string GroupName { get; set; }
    }
}
