/*
 * Staging shape for one category node, linked to its parent by ParentCategory and carrying its own
 * properties.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class CategoryNodeDto : ICategoryNodeDto, IStageable
    {
        /// <summary>
        /// Null becomes an empty fixed-size array, so Properties is not null after construction,
        /// but Add on it throws.
        /// </summary>
        public CategoryNodeDto(PropertyDto[] properties = null)
        {
            Properties = properties ?? new PropertyDto[0];
        }

        public string RecordId { get; set; }

        public string ParentCategory { get; set; }

        public string Name { get; set; }

        public ICollection<IPropertyDto> Properties { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
