/*
 * Checks that the two configuration managers give the same staging database and staging API
 * settings: one reads System.Configuration files, the other reads
 * Microsoft.Extensions.Configuration. The App.config test and the in-memory test share one set of
 * expected values in AssertConfiguredValues, and both expect the named connection string to
 * replace the inline one. The fallback and missing-section tests instead build throwaway config
 * files through File, with Declaration registering the storefront section type.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Microsoft.Extensions.Configuration;
using ConfigurationBuilder = Microsoft.Extensions.Configuration.ConfigurationBuilder;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using Prinerio.Storefront.Connector.Common.Settings;
using Xunit;

namespace Prinerio.Storefront.Connector.Common.Tests
{
    /// <summary>
    /// The test assembly's App.config is the application's configuration here: it holds the
    /// storefront section and the Staging connection string.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// The value under ConnectionStrings:Staging in both sources; it differs from any inline
        /// value, so a match proves the named string was used.
        /// </summary>
        private const string Named = "Server=127.0.0.1,14330;Database=Staging;User Id=sa;Password=named";

        [Fact]
        public void ConfigurationFileGivesBothElementsAndTheNamedConnectionString()
        {
            // With ConfigurationUserLevel.None this opens the running application's own config
            // file, without roaming or local user overrides.
            var manager = Manager(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None));

            AssertConfiguredValues(manager);
        }

        [Fact]
        public void UnknownConnectionStringNameFallsBackToTheInlineConnectionString()
        {
            // Declaration must come first so that the storefront element binds to the section
            // class. No connection string named Missing exists, so the manager has to fall back to
            // the inline attribute.
            var manager = Manager(File(Declaration +
                "<storefront><databaseStaging connectionStringName=\"Missing\" connectionString=\"Server=inline\" /></storefront>"));

            var database = manager.GetDatabaseStagingSettings();

            Assert.Equal("Server=inline", database.ConnectionString);
            // With no commandTimeout attribute the setting comes back null, not as a default
            // number.
            Assert.Null(database.CommandTimeout);
        }

        [Fact]
        public void MissingSectionIsNotSupported()
        {
            // The file has no section declaration and no storefront element, so both getters
            // throw.
            var manager = Manager(File(""));

            Assert.Throws<NotSupportedException>(() => manager.GetDatabaseStagingSettings());
            Assert.Throws<NotSupportedException>(() => manager.GetStagingApiSettings());
        }

        [Fact]
        public void CoreConfigurationGivesTheSameValuesAndTheNamedConnectionStringOverrides()
        {
            // The ':' separators put the keys under the same storefront/databaseStaging and
            // storefront/stagingApi paths as the XML. The inline string is present so the test can
            // show that the named one overrides it.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["storefront:databaseStaging:connectionString"] = "Server=inline",
                ["storefront:databaseStaging:connectionStringName"] = "Staging",
                ["storefront:databaseStaging:readingChunkSize"] = "50",
                ["storefront:databaseStaging:commandTimeout"] = "30",
                ["storefront:databaseStaging:stagingWritingChunkSize"] = "500",
                ["storefront:stagingApi:username"] = "api-user",
                ["storefront:stagingApi:password"] = "api-secret",
                ["ConnectionStrings:Staging"] = Named
            }).Build();
            var manager = new StorefrontCoreCommonConfigurationManager<StorefrontCommonConfigurationSection>(configuration);

            AssertConfiguredValues(manager);
        }

        /// <summary>The values that App.config and the in-memory configuration both hold.</summary>
        private static void AssertConfiguredValues(IStorefrontCommonConfigurationManager manager)
        {
            var database = manager.GetDatabaseStagingSettings();
            var api = manager.GetStagingApiSettings();

            Assert.Equal(Named, database.ConnectionString);
            Assert.Equal(50, database.ReadingChunkSize);
            Assert.Equal(30, database.CommandTimeout);
            Assert.Equal(500, database.StagingWritingChunkSize);
            Assert.Equal("api-user", api.Username);
            Assert.Equal("api-secret", api.Password);
        }

        private static StorefrontCommonConfigurationManager<StorefrontCommonConfigurationSection> Manager(System.Configuration.Configuration configuration) =>
            new StorefrontCommonConfigurationManager<StorefrontCommonConfigurationSection>(configuration);

        /// <summary>
        /// The assembly-qualified name lets the configuration system load the section type from the
        /// test's own assembly.
        /// </summary>
        private static readonly string Declaration =
            $"<configSections><section name=\"storefront\" type=\"{typeof(StorefrontCommonConfigurationSection).AssemblyQualifiedName}\" /></configSections>";

        /// <summary>A configuration file of its own, beside the application's, with the given content.</summary>
        private static System.Configuration.Configuration File(string content)
        {
            // A new GUID file name keeps each call's file apart from the others. The files are
            // left in the temp folder.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            System.IO.File.WriteAllText(path, "<configuration>" + content + "</configuration>");
            return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None);
        }
    }
}
