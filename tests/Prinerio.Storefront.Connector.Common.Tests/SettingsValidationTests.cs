/*
 * Checks that each of the four database-backed classes refuses bad settings as soon as it is
 * constructed, throwing InvalidConfigurationException for an empty connection string or a negative
 * command timeout.
 */
using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Common.Staging;
using Xunit;

namespace Prinerio.Storefront.Connector.Common.Tests
{
    public class SettingsValidationTests
    {
        /// <summary>
        /// Each case breaks one rule: an empty string with a valid timeout of 30, and a non-empty
        /// string with a timeout of -1.
        /// </summary>
        public static IEnumerable<object[]> InvalidSettings => new[]
        {
            new object[] { "", 30 },
            new object[] { "Server=127.0.0.1", -1 }
        };

        [Theory]
        [MemberData(nameof(InvalidSettings))]
        public void DatabaseClassesRefuseAnEmptyConnectionStringOrANegativeTimeout(string connectionString, int commandTimeout)
        {
            var settings = new DatabaseStagingSettings { ConnectionString = connectionString, CommandTimeout = commandTimeout };
            var factory = new SqlConnectionFactory();

            // The constructors are wrapped in delegates so that each one runs inside
            // Assert.Throws, which catches the exception.
            foreach (var create in new Func<object>[]
            {
                () => new DatabaseStagingRepository(factory, settings),
                () => new ModuleSetRepository(factory, settings),
                () => new MigrationRepository(factory, settings),
                () => new InitMigration(factory, settings)
            })
            {
                Assert.Throws<InvalidConfigurationException>(create);
            }
        }
    }
}
