/*
 * Contract for the product relations of one record.
 */
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface IRelatedProductDto : IRecordDto
    {
        ICollection<IRelationDto> ProductRelations { get; set; }
    }
}
