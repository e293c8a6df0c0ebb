/*
 * Staging shape that holds the price entries of one record, with an IsPartial flag.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class PriceSetDto : IStageable, IPriceSetDto
    {
        /// <summary>
        /// Null becomes an empty array; arrays are fixed-size, so Prices.Add then throws.
        /// </summary>
        public PriceSetDto(PriceEntryDto[] prices = null)
        {
            Prices = prices ?? new PriceEntryDto[0];
        }

        public string RecordId { get; set; }

        public ICollection<IPriceEntryDto> Prices { get; set; }

        public bool IsPartial { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
