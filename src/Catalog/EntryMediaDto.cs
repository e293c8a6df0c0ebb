/*
 * Staging shape that lists the media entries of one record, with an IsPartial flag.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class EntryMediaDto : IEntryMediaDto, IStageable
    {
        /// <summary>
        /// Null becomes an empty array.
        /// </summary>
        public EntryMediaDto(MediaDto[] media = null)
        {
            Media = media ?? new MediaDto[0];
        }

        public bool IsPartial { get; set; }

        public string RecordId { get; set; }

        public IReadOnlyCollection<IMediaDto> Media { get; set; }

        /// <summary>
        /// JsonIgnore keeps the staging document out of the serialized JSON.
        /// </summary>
        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
