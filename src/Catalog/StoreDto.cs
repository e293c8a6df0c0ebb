/*
 * Staging shape for a store: record id, name and properties.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class StoreDto : IStoreDto, IStageable
    {
        /// <summary>
        /// Unlike the other catalog shapes, null is kept, so Properties is null when no array is
        /// passed.
        /// </summary>
        public StoreDto(PropertyDto[] properties = null)
        {
            Properties = properties;
        }

        public string RecordId { get; set; }

        public string Name { get; set; }

        public ICollection<IPropertyDto> Properties { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
