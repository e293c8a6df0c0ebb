/*
 * Wraps Newtonsoft.Json to turn reference-type objects into JSON text and back with default
 * settings, rejecting null input in both directions.
 */
using System;
using Newtonsoft.Json;

namespace Prinerio.Storefront.Connector.Common
{
    public class JsonSerializer : ISerializer
    {
        public string Serialize<T>(T item) where T : class
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return JsonConvert.SerializeObject(item);
        }

        public T Deserialize<T>(string item) where T : class
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Default settings apply, so JSON fields with no matching member on T are ignored
            // rather than raising an error.
            return JsonConvert.DeserializeObject<T>(item);
        }
    }
}
