/*
 * One price with a minimum quantity, currency, price type and price code, valid from a date until
 * an optional end date.
 */
using System;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class PriceEntryDto : IPriceEntryDto
    {
        public int MinQuantity { get; set; }

        public DateTime ValidFrom { get; set; }

        public DateTime? ValidUntil { get; set; }

        public decimal Price { get; set; }

        public PriceType PriceType { get; set; }

        public string PriceCode { get; set; }

        public string Currency { get; set; }
    }
}
