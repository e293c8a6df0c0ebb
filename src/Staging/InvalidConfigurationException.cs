/*
 * Thrown when repository settings fail validation; it carries only a message.
 */
using System;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class InvalidConfigurationException : Exception
    {
        public InvalidConfigurationException(string message)
            : base(message)
        {
        }
    }
}
