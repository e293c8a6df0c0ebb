/*
 * Exposes a string-to-string map of serialized listings.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IHasListings
    {
        IDictionary<string, string> SerializedListings { get; set; }
    }
}
