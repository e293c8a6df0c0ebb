using System;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Staging;
using Xunit;

namespace Prinerio.Storefront.Connector.Common.Tests
{
    [Collection(StandIns.SqlServer)]
    public class MigrationEngineTests
    {
        /// <summary>
        /// The ids expected of the initial and tables migrations, in the order GetAllMigrations
        /// lists them.
        /// </summary>
        private static readonly Guid InitId = new Guid("2F93A739-6678-4D85-8530-01C504BF8A7B");
        private static readonly Guid TablesId = new Guid("14B9082F-50B7-47B9-9E11-FBE9CD0706BE");

        [Fact]
        public void UpAllOnAnEmptyDatabaseCreatesTheTablesAndRecordsBothMigrations()
        {
            var settings = StandIns.Database();
            // Tables are dropped before the init migration is reversed, taking the database back
            // to empty.
            new DatabaseMigration(StandIns.Factory, settings).Down();
            new InitMigration(StandIns.Factory, settings).Down();
            var engine = StandIns.Migrations();

            Assert.True(engine.UpAll());

            Assert.True(new StagingMigrationService(StandIns.Factory, settings).TablesExistCheck());
            var migrations = engine.GetAllMigrations().ToList();
            Assert.Equal(new[] { InitId, TablesId }, migrations.Select(m => m.Id));
            Assert.Equal(new[] { "Initial migration", "Prinerio Storefront tables" }, migrations.Select(m => m.DisplayName));
            Assert.All(migrations, m => Assert.True(m.Migrated && m.DateUtc.HasValue && !m.MissingFromCode));
            Assert.Equal(10, engine.GetMigration(TablesId).Order);

            // A second UpAll on a migrated database still returns true and leaves each recorded
            // DateUtc unchanged.
            Assert.True(StandIns.Migrations().UpAll());
            Assert.Equal(migrations.Select(m => m.DateUtc), StandIns.Migrations().GetAllMigrations().Select(m => m.DateUtc));
        }

        [Fact]
        public void DownRunsTheDownScriptAndDeletesTheRecord()
        {
            var settings = StandIns.Database();
            StandIns.Migrations().UpAll();
            var engine = StandIns.Migrations();

            Assert.True(engine.Down(TablesId));

            Assert.False(new StagingMigrationService(StandIns.Factory, settings).TablesExistCheck());
            Assert.Null(new MigrationRepository(StandIns.Factory, settings).GetMigration(TablesId));
            Assert.False(engine.GetMigration(TablesId).Migrated);
            // Re-applying restores the tables for the other tests in the collection.
            Assert.True(StandIns.Migrations().UpAll());
        }

        [Fact]
        public void RecordWithoutCodeReadsAsMissingFromCodeAndDownDeletesIt()
        {
            StandIns.Migrations().UpAll();
            // A random id that no code migration has, written straight into the record table.
            var stray = new MigrationDto { Id = Guid.NewGuid(), Order = 5, DisplayName = "Removed", Migrated = true, DateUtc = DateTime.UtcNow };
            Assert.True(new MigrationRepository(StandIns.Factory, StandIns.Database()).Upsert(stray));
            var engine = StandIns.Migrations();

            Assert.True(engine.GetMigration(stray.Id).MissingFromCode);
            Assert.True(engine.Down(stray.Id));
            // After Down the id has neither code nor a record, so the engine returns null.
            Assert.Null(engine.GetMigration(stray.Id));
        }
    }
}
