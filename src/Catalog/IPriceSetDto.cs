/*
 * Contract for a record's prices; IsPartial is read-only here.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IPriceSetDto : IRecordDto
    {
        ICollection<IPriceEntryDto> Prices { get; set; }

        bool IsPartial { get; }
    }
}
