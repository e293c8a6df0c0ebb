/*
 * Staging record that carries a record id and a price code for a price deletion.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class PriceDeletetionDto : IPriceDeletetionDto, IStageable
    {
        public string PriceCode { get; set; }

        public string RecordId { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
