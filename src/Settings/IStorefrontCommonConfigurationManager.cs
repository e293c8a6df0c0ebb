/*
 * Supplies the database staging settings and the staging API settings through getter methods.
 */
namespace Prinerio.Storefront.Connector.Common.Settings
{
    public interface IStorefrontCommonConfigurationManager
    {
        IDatabaseStagingSettings GetDatabaseStagingSettings();

        IStagingApiSettings GetStagingApiSettings();
    }
}
