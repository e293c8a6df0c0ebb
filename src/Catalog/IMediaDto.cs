/*
 * Contract for one media item: URL, alt text, asset type, group, identifiers, localized properties
 * and a nullable sort order.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IMediaDto
    {
        string AltText { get; set; }

        string Url { get; set; }

        string AssetType { get; set; }

        string GroupName { get; set; }

        string ContentIdentifier { get; set; }

        ICollection<IPropertyDto> Properties { get; set; }

        string Identifier { get; set; }

        int? SortOrder { get; set; }
    }
}
