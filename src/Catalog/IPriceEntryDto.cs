/*
 * Contract for one price entry: quantity threshold, validity window, amount, type, code and
 * currency.
 */
using System;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPriceEntryDto
    {
        int MinQuantity { get; set; }

        DateTime ValidFrom { get; set; }

        DateTime? ValidUntil { get; set; }

        decimal Price { get; set; }

        PriceType PriceType { get; set; }

        string PriceCode { get; set; }

        string Currency { get; set; }
    }
}
