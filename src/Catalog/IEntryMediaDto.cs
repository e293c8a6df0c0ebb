/*
 * Contract for a record's media list and its IsPartial flag.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IEntryMediaDto : IRecordDto
    {
        bool IsPartial { get; set; }

        IReadOnlyCollection<IMediaDto> Media { get; set; }
    }
}
