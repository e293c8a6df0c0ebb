/*
 * Root configuration section holding the databaseStaging and stagingApi elements and handing them
 * out through IStorefrontCommonConfiguration. Each element is read once and cached in a field. The
 * as casts give null instead of throwing when a stored element has another type. Unrecognized
 * attributes and child elements of the section are accepted and ignored.
 */
namespace Prinerio.Storefront.Connector.Common.Settings
{
	using System.Configuration;
	using System.Xml;

	public class StorefrontCommonConfigurationSection : ConfigurationSection, IStorefrontCommonConfiguration
	{
		private const string DatabaseStagingFieldName = "databaseStaging";
		private const string StagingApiFieldName = "stagingApi";

		/// <summary>
		/// The attribute registers the databaseStaging name so the configuration system
		/// deserializes that element as this type.
		/// </summary>
		[ConfigurationProperty(DatabaseStagingFieldName)]
		protected DatabaseStagingSettingsConfigurationElement DatabaseStagingSettingsConfigurationElement => this[DatabaseStagingFieldName] as DatabaseStagingSettingsConfigurationElement;

		[ConfigurationProperty(StagingApiFieldName)]
		protected StagingApiSettingsConfigurationElement StagingApiSettingsConfigurationElement => this[StagingApiFieldName] as StagingApiSettingsConfigurationElement;

		public IDatabaseStagingSettings DatabaseStagingSettings
		{
			get
			{
				return this._databaseStagingSettings ?? (this._databaseStagingSettings = this.DatabaseStagingSettingsConfigurationElement);
			}
		}

		public IStagingApiSettings StagingApiSettings
		{
			get
			{
				return this._stagingApiSettings ?? (this._stagingApiSettings = this.StagingApiSettingsConfigurationElement);
			}
		}

		protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
		{
			return true;
		}

		protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
		{
			return true;
		}

		private IDatabaseStagingSettings _databaseStagingSettings;
		private IStagingApiSettings _stagingApiSettings;
	}
}
