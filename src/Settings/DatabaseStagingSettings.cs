/*
 * Holds the staging database values that are bound from configuration, whose ConnectionString may
 * be replaced by a named connection string.
 */
using System;

namespace Prinerio.Storefront.Connector.Common.Settings
{
	public class DatabaseStagingSettings : IDatabaseStagingSettings
	{
		public string ConnectionString { get; set; }
		public Int32 ReadingChunkSize { get; set; }
		public Int32? CommandTimeout { get; set; }
		public Int32 StagingWritingChunkSize { get; set; }
	}
}
