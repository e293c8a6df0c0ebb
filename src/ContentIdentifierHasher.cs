/*
 * Hashes a stream with SHA-1, reading from its current position to the end, and returns the digest
 * as text.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Prinerio.Storefront.Connector.Common
{
    public class ContentIdentifierHasher : IContentIdentifierHasher
    {
        public string GenerateHash(Stream stream)
        {
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                // BitConverter yields pairs such as "0A-FF". Dropping the dashes leaves 40
                // uppercase hex characters.
                return BitConverter.ToString(sha1.ComputeHash(stream))
                    .Replace("-", string.Empty);
            }
        }
    }
}
