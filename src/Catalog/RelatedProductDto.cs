/*
 * Staging shape that holds the product relations of one record.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class RelatedProductDto : IRelatedProductDto, IStageable
    {
        /// <summary>
        /// Null becomes an empty array; arrays are fixed-size, so ProductRelations.Add then throws.
        /// </summary>
        public RelatedProductDto(RelationDto[] productRelations = null)
        {
            ProductRelations = productRelations ?? new RelationDto[0];
        }

        public string RecordId { get; set; }

        public ICollection<IRelationDto> ProductRelations { get; set; }

        /// <summary>
        /// Left out of the serialized JSON.
        /// </summary>
        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
