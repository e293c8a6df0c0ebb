/*
 * Staging shape that holds a flat collection of category nodes as one document.
 */
using Prinerio.Storefront.Connector.Common.Staging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class CategoryTreeDto : ICategoryTreeDto, IStageable
    {
        /// <summary>
        /// The array is stored as passed, so Categories is null when null is given.
        /// </summary>
        public CategoryTreeDto(CategoryNodeDto[] categories)
        {
            Categories = categories;
        }

        public IReadOnlyCollection<ICategoryNodeDto> Categories { get; set; }

        [JsonIgnore]
        public StagingDocument Document { get; set; }
    }
}
