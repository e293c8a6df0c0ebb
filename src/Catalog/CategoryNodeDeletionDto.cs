/*
 * Staging record that names a category node to delete by RecordId alone.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class CategoryNodeDeletionDto : ICategoryNodeDeletionDto, IStageable
    {
        public string RecordId { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
