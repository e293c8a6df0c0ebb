/*
 * A named group that lists the record ids belonging to it.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class ProductKitGroup : IProductKitGroup
    {
        public ICollection<string> RecordIds { get; set; }

        public string GroupName { get; set; }
    }
}
