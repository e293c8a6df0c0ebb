/*
 * One variation of a product, with its product number and properties.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public class VariationDto : IVariationDto
    {
        /// <summary>
        /// Null gives an empty list-backed Collection that accepts Add. A passed array is wrapped
        /// rather than copied and stays fixed-size.
        /// </summary>
        public VariationDto(PropertyDto[] properties = null)
        {
            Properties = properties == null
                ? new Collection<IPropertyDto>() 
                : new Collection<IPropertyDto>(properties);
        }

        public string RecordId { get; set; }

        public string ProductNumber { get; set; }

        public ICollection<IPropertyDto> Properties { get; set; }
    }
}
