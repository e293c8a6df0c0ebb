using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Prinerio.Storefront.Connector.Common.Staging;
using Xunit;

namespace Prinerio.Storefront.Connector.Common.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one at a time, which keeps these apart from
    /// MigrationEngineTests while it drops and recreates tables.
    /// </summary>
    [Collection(StandIns.SqlServer)]
    public class DatabaseStagingRepositoryTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test evaluates this field again.
        /// </summary>
        private readonly string _store = StandIns.Unique("store");

        public DatabaseStagingRepositoryTests()
        {
            StandIns.Migrations().UpAll();
        }

        /// <summary>A chunk size of 2 makes every read of five documents span three chunks.</summary>
        private static DatabaseStagingRepository Repository() => new DatabaseStagingRepository(StandIns.Factory, StandIns.Database(readingChunkSize: 2));

        /// <summary>
        /// Keys follow the pattern group-set-index: Documents(2, "g2") gives "g2-1-1" and "g2-1-2",
        /// with data {"n":1} and {"n":2}. Each document is of type Product and belongs to this
        /// test's store.
        /// </summary>
        private List<StagingDocument> Documents(int count, string group = "g1", int set = 1) =>
            Enumerable.Range(1, count).Select(i => new StagingDocument($"{group}-{set}-{i}", "{\"n\":" + i + "}", StagingType.Product, _store, group, set)).ToList();

        [Fact]
        public void SavedDocumentsAreReadBackPendingInIdOrderAcrossChunks()
        {
            var repository = Repository();
            var documents = Documents(5);

            documents.ForEach(repository.Save);
            // No document is marked for "erp", so all five are pending. With a chunk size of 2
            // they are read as 2, 2 and then 1.
            var read = repository.GetAllOfType(StagingType.Product, _store, "erp");

            // Save is expected to write the new database id back into each passed document.
            Assert.All(documents, d => Assert.True(d.Id > 0));
            Assert.Equal(5, read.TotalCount);
            Assert.Equal(documents.Select(d => d.Id), read.Items.Select(d => d.Id));
            Assert.Equal(documents.Select(d => d.Data), read.Items.Select(d => d.Data));
        }

        [Fact]
        public void GroupSetSkipToIdAndTakeSelectWhatIsRead()
        {
            var repository = Repository();
            var documents = Documents(5);
            documents.AddRange(Documents(2, "g2"));
            documents.AddRange(Documents(2, "g1", 2));
            documents.ForEach(repository.Save);

            var grouped = repository.GetAllOfType(StagingType.Product, _store, "erp", "g1", 1);
            // skipToId is the first document's id and take is 3, so documents 1 to 3 come back.
            // TotalCount stays 9, which shows it ignores skipToId and take but not the group and
            // set filter (grouped gives 5).
            var page = repository.GetAllOfType(StagingType.Product, _store, "erp", documents[0].Id, 3);
            // Within g1 and set 1, the five documents after documents[2] are capped by what
            // remains, so only documents[3] and [4] come back.
            var groupedPage = repository.GetAllOfType(StagingType.Product, _store, "erp", "g1", 1, documents[2].Id, 5);

            Assert.Equal(documents.Take(5).Select(d => d.Id), grouped.Items.Select(d => d.Id));
            Assert.Equal(5, grouped.TotalCount);
            Assert.Equal(documents.Skip(1).Take(3).Select(d => d.Id), page.Items.Select(d => d.Id));
            Assert.Equal(9, page.TotalCount);
            Assert.Equal(documents.Skip(3).Take(2).Select(d => d.Id), groupedPage.Items.Select(d => d.Id));
        }

        [Fact]
        public void MarkAsProcessedHidesTheDocumentFromThatProcessOnly()
        {
            var repository = Repository();
            var documents = Documents(3);
            documents.ForEach(repository.Save);

            repository.MarkAsProcessed(documents[1], "erp");

            Assert.Equal(new[] { documents[0].Id, documents[2].Id }, repository.GetAllOfType(StagingType.Product, _store, "erp").Items.Select(d => d.Id));
            Assert.Equal(3, repository.GetAllOfType(StagingType.Product, _store, "search").TotalCount);
            // Marking the same document again for the same process is rejected by the database.
            Assert.Throws<SqlException>(() => repository.MarkAsProcessed(documents[1], "erp"));
        }

        [Fact]
        public void RemoveAllOfTypeRemovesTheTypesDocumentsOfThatStoreWithTheirMarks()
        {
            var repository = Repository();
            var service = new StagingMigrationService(StandIns.Factory, StandIns.Database());
            var documents = Documents(2);
            documents.ForEach(repository.Save);
            repository.Save(new StagingDocument("store", "{}", StagingType.Store, _store));
            repository.Save(new StagingDocument("other", "{}", StagingType.Product, _store + "-other"));
            repository.MarkAsProcessed(documents[0], "erp");
            // The count is taken before removal because marks from other tests may remain, so the
            // assertion checks only that exactly one mark goes.
            var processed = service.GetCountFromTables().TotalDocumentsProcessed;

            repository.RemoveAllOfType(StagingType.Product, _store);

            Assert.Equal(0, repository.GetAllOfType(StagingType.Product, _store, "search").TotalCount);
            Assert.Equal(1, repository.GetAllOfType(StagingType.Store, _store, "search").TotalCount);
            Assert.Equal(1, repository.GetAllOfType(StagingType.Product, _store + "-other", "search").TotalCount);
            Assert.Equal(processed - 1, service.GetCountFromTables().TotalDocumentsProcessed);
        }

        [Fact]
        public void ManyDocumentsSavedInOneCallAreAllReadBackWithIds()
        {
            var repository = Repository();
            var documents = Documents(5);

            repository.Save(documents);
            var read = repository.GetAllOfType(StagingType.Product, _store, "erp").Items.ToList();

            Assert.Equal(documents.Select(d => d.Key), read.Select(d => d.Key));
            Assert.Equal(documents.Select(d => d.Data), read.Select(d => d.Data));
            // The batch Save is checked by reading the documents back, and each read document must
            // carry a distinct positive id.
            Assert.Equal(5, read.Select(d => d.Id).Where(id => id > 0).Distinct().Count());
        }

        [Fact]
        public void ManyDocumentsMarkedInOneCallAreHiddenFromThatProcessOnly()
        {
            var repository = Repository();
            var documents = Documents(4);
            documents.ForEach(repository.Save);

            repository.MarkAsProcessed(documents.Take(3), "erp");

            Assert.Equal(new[] { documents[3].Id }, repository.GetAllOfType(StagingType.Product, _store, "erp").Items.Select(d => d.Id));
            Assert.Equal(4, repository.GetAllOfType(StagingType.Product, _store, "search").TotalCount);
        }

        [Fact]
        public void MarkingAnAlreadyMarkedDocumentFailsAndWritesNoneOfTheCallsRows()
        {
            var repository = Repository();
            var documents = Documents(3);
            documents.ForEach(repository.Save);
            repository.MarkAsProcessed(documents[1], "erp");

            // documents[1] is already marked for "erp", so the whole batch fails. The unmarked
            // documents[0] and [2] stay pending, which shows no row of the call was written.
            Assert.Throws<SqlException>(() => repository.MarkAsProcessed(documents, "erp"));

            Assert.Equal(new[] { documents[0].Id, documents[2].Id }, repository.GetAllOfType(StagingType.Product, _store, "erp").Items.Select(d => d.Id));
        }
    }
}
