/*
 * Turns a stream into a hash string.
 */
using System.IO;

namespace Prinerio.Storefront.Connector.Common
{
    public interface IContentIdentifierHasher
    {
        string GenerateHash(Stream stream);
    }
}
