/*
 * Staging record that names media, by URL and parent record id, for deletion.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class MediaDeletionDto : IMediaDeletionDto, IStageable
    {
        public string Url { get; set; }

        public string ParentRecordId { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
