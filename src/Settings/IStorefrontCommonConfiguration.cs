/*
 * Groups the database staging settings with the staging API settings.
 */
namespace Prinerio.Storefront.Connector.Common.Settings
{
    public interface IStorefrontCommonConfiguration
    {
        IDatabaseStagingSettings DatabaseStagingSettings { get; }
        
        IStagingApiSettings StagingApiSettings { get; }
    }
}
