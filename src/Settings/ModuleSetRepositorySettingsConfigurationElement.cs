/*
 * Reads a module-set repository's connection string and optional command timeout from an
 * application configuration element, and exposes both read-only through an interface.
 */
using System.Configuration;

namespace Prinerio.Storefront.Connector.Common.Settings
{
    public class ModuleSetRepositorySettingsConfigurationElement : StorefrontCommonConfigurationElement, IModuleSetRepositorySettings
    {
        /// <summary>
        /// Each constant serves as both the configuration attribute name and the indexer key, so
        /// attribute and getter always agree.
        /// </summary>
        const string ConnectionStringValue = "connectionString";
        const string CommandTimeoutValue = "commandTimeout";

        [ConfigurationProperty(ConnectionStringValue)]
        public string ConnectionString
        {
            get { return (string) base[ConnectionStringValue]; }
        }

        [ConfigurationProperty(CommandTimeoutValue)]
        public int? CommandTimeout
        {
            get { return (int?) base[CommandTimeoutValue]; }
        }
    }

    public interface IModuleSetRepositorySettings
    {
        string ConnectionString { get; }
        int? CommandTimeout { get; }
    }
}
