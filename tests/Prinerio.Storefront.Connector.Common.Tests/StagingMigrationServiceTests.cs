using System;
using Prinerio.Storefront.Connector.Common.Staging;
using Xunit;

namespace Prinerio.Storefront.Connector.Common.Tests
{
    [Collection(StandIns.SqlServer)]
    public class StagingMigrationServiceTests
    {
        [Fact]
        public void ServiceChecksCountsClearsAndEmptiesTheTables()
        {
            var settings = StandIns.Database();
            var service = new StagingMigrationService(StandIns.Factory, settings);
            // Rolling back to the migration with this id removes the tables, so the existence
            // check is false and the counts are null.
            StandIns.Migrations().Down(new Guid("14B9082F-50B7-47B9-9E11-FBE9CD0706BE"));

            Assert.False(service.TablesExistCheck());
            Assert.Null(service.GetCountFromTables());

            StandIns.Migrations().UpAll();
            Assert.True(service.TablesExistCheck());
            var documents = new DatabaseStagingRepository(StandIns.Factory, settings);
            var sets = new ModuleSetRepository(StandIns.Factory, settings);
            var first = new StagingDocument("a", "{}", StagingType.Product, "s1");
            documents.Save(first);
            documents.Save(new StagingDocument("b", "{}", StagingType.Product, "s1"));
            // One of two documents is processed for erp, and one set is created and processed for
            // search, giving counts of 2, 1, 1 and 1.
            documents.MarkAsProcessed(first, "erp");
            sets.MarkSetAsProcessed("group", sets.CreateSet("group"), "search");
            AssertCounts(service, 2, 1, 1, 1);

            // Clearing removes only the processing records; the documents and sets stay.
            service.ClearProcessedTables();
            AssertCounts(service, 2, 0, 1, 0);

            service.EmptyTables();
            AssertCounts(service, 0, 0, 0, 0);
            var next = new StagingDocument("c", "{}", StagingType.Product, "s1");
            documents.Save(next);
            // Emptying also restarts the numbering, so the next document and the next set both get
            // 1.
            Assert.Equal(1, next.Id);
            Assert.Equal(1, sets.CreateSet("group"));
        }

        private static void AssertCounts(StagingMigrationService service, int documents, int documentsProcessed, int sets, int setsProcessed)
        {
            var counts = service.GetCountFromTables();
            Assert.Equal(
                (documents, documentsProcessed, sets, setsProcessed),
                (counts.TotalDocuments, counts.TotalDocumentsProcessed, counts.TotalModuleSets, counts.TotalModuleSetsProcessed));
        }
    }
}
