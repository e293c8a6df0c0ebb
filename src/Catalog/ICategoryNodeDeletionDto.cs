/*
 * Contract for deleting a category node, named by its record id alone.
 */
namespace Prinerio.Storefront.Connector.Common.Catalog
{
    public interface ICategoryNodeDeletionDto : IRecordDto
    {
    }
}
