/*
 * Supplies the database staging settings from configuration attributes: chunk sizes for reading
 * and writing, an optional command timeout, and a connection string that is resolved on every
 * access.
 */
namespace Prinerio.Storefront.Connector.Common.Settings
{
	using System.Configuration;

	public class DatabaseStagingSettingsConfigurationElement : StorefrontCommonConfigurationElement, IDatabaseStagingSettings
	{
		public string ConnectionString => this.GetConnectionString();

		[ConfigurationProperty(ReadingChunkSizeValue)]
		public int ReadingChunkSize => (int)this[ReadingChunkSizeValue];

		/// <summary>
		/// Nullable, so a command timeout can be left unset; DbMigration accepts null or any value
		/// of 0 or more.
		/// </summary>
		[ConfigurationProperty(CommandTimeoutValue)]
		public int? CommandTimeout => (int?)this[CommandTimeoutValue];

		[ConfigurationProperty(StagingWritingChunkSizeValue)]
		public int StagingWritingChunkSize => (int)this[StagingWritingChunkSizeValue];

		[ConfigurationProperty(ConnectionStringNameValue)]
		public virtual string ConnectionStringName => (string)this[ConnectionStringNameValue];

		[ConfigurationProperty(ConnectionStringValue)]
		public virtual string ConnectionStringDefaultValue => (string)this[ConnectionStringValue];

		/// <summary>
		/// If connectionStringName names an entry in the application's connectionStrings section
		/// with a non-empty value, that value is used. If the entry is missing or empty, the inline
		/// connectionString attribute is returned instead, and it may itself be empty.
		/// </summary>
		private string GetConnectionString()
		{
			var connection = ConfigurationManager.ConnectionStrings[this.ConnectionStringName];
			var connectionString = connection?.ConnectionString;

			return string.IsNullOrEmpty(connectionString) ? this.ConnectionStringDefaultValue : connectionString;
		}

		private const string ConnectionStringValue = "connectionString";

		private const string ConnectionStringNameValue = "connectionStringName";

		private const string ReadingChunkSizeValue = "readingChunkSize";

		private const string CommandTimeoutValue = "commandTimeout";

		private const string StagingWritingChunkSizeValue = "stagingWritingChunkSize";
	}
}
