/*
 * Gives an object a settable staging document.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
    public interface IStageable
    {
        StagingDocument Document { get; set; }
    }
}
