/*
 * Loads the configuration section of type TConfiguration from the given Configuration object on
 * first use and caches it, along with the two settings objects taken from it. The section name
 * defaults to storefront and can be overridden. If no section with that name and type exists, the
 * first settings request throws NotSupportedException, and because nothing was cached the lookup
 * is retried on the next request.
 */
namespace Prinerio.Storefront.Connector.Common.Settings
{
	using System;
	using System.Configuration;

	public class StorefrontCommonConfigurationManager<TConfiguration> : IStorefrontCommonConfigurationManager
		where TConfiguration : class, IStorefrontCommonConfiguration
	{
		public StorefrontCommonConfigurationManager(Configuration configuration)
		{
			_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		}

		private readonly Configuration _configuration;
		private IDatabaseStagingSettings _databaseStagingSettings;
		private IStagingApiSettings _stagingApiSettings;
		private TConfiguration _section;

		public IDatabaseStagingSettings GetDatabaseStagingSettings()
		{
			return this._databaseStagingSettings ?? (this._databaseStagingSettings = this.Section.DatabaseStagingSettings);
		}

		public IStagingApiSettings GetStagingApiSettings()
		{
			return this._stagingApiSettings ?? (this._stagingApiSettings = this.Section.StagingApiSettings);
		}

		protected virtual string SectionName => "storefront";

		protected TConfiguration Section
		{
			get
			{
				if (this._section == null)
				{
					this._section = this._configuration.GetSection(this.SectionName) as TConfiguration;
					if (this._section == null)
					{
						throw new NotSupportedException("Could not find a configuration section for " + this.SectionName);
					}
				}
				return this._section;
			}
		}
	}
}
