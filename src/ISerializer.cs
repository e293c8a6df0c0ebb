/*
 * Converts reference-type objects to strings and back.
 */
namespace Prinerio.Storefront.Connector.Common
{
    public interface ISerializer
    {
        string Serialize<T>(T item) where T : class;
        T Deserialize<T>(string item) where T : class;
    }
}
