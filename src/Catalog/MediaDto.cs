/*
 * Describes one media item of an entry: its URL, alt text, grouping, optional sort order and
 * localized properties.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class MediaDto : IMediaDto
    {
        /// <summary>
        /// Null becomes an empty array, which is fixed-size, so Properties.Add then throws.
        /// </summary>
        public MediaDto(PropertyDto[] properties = null)
        {
            Properties = properties ?? new PropertyDto[0];
        }

        public string AltText { get; set; }

        public string Url { get; set; }

        public string AssetType { get; set; }

        public string GroupName { get; set; }

        public string ContentIdentifier { get; set; }

        public ICollection<IPropertyDto> Properties { get; set; }

        public string Identifier { get; set; }

        public int? SortOrder { get; set; }
    }
}
