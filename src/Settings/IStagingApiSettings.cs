/*
 * User name and password for the staging API.
 */
namespace Prinerio.Storefront.Connector.Common.Settings
{
    public interface IStagingApiSettings
    {
        string Username { get; }

        string Password { get; }
    }
}
