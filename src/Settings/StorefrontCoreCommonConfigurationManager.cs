/*
 * Reads the staging database and staging API settings from configuration, binding each section
 * once and caching it in a field so later calls return the same object.
 */
using Microsoft.Extensions.Configuration;

namespace Prinerio.Storefront.Connector.Common.Settings
{
	public class StorefrontCoreCommonConfigurationManager<TConfiguration> : IStorefrontCommonConfigurationManager
		where TConfiguration : class, IStorefrontCommonConfiguration
	{
		private readonly IConfiguration _configuration;

		public StorefrontCoreCommonConfigurationManager(IConfiguration configuration)
		{
			_configuration = configuration;
		}

		public IDatabaseStagingSettings GetDatabaseStagingSettings()
		{
			// Later calls return the first bound object, so configuration reloads are not seen.
			if (_databaseStagingSettings != null)
			{
				return _databaseStagingSettings;
			}

			var section = _configuration.GetSection("storefront:databaseStaging");

			_databaseStagingSettings = section.Get<DatabaseStagingSettings>();

			// A non-empty connectionStringName overrides any bound ConnectionString with the named
			// entry from the connection strings section.
			var connectionStringName = section.GetValue<string>("connectionStringName");

			if (!string.IsNullOrEmpty(connectionStringName))
			{
				var connectionString = _configuration.GetConnectionString(connectionStringName);

				((DatabaseStagingSettings)_databaseStagingSettings).ConnectionString = connectionString;
			}

			return _databaseStagingSettings;
		}

		private IDatabaseStagingSettings _databaseStagingSettings;

		public IStagingApiSettings GetStagingApiSettings()
		{
			// A missing section binds to null, so the lookup repeats on every call.
			return
				_stagingApiSettings
				??
				(_stagingApiSettings =
					_configuration
						.GetSection("storefront:stagingApi")
							.Get<StagingApiSettings>());
		}

		private IStagingApiSettings _stagingApiSettings;
	}
}
