using System.Linq;
using System.Net;
using Prinerio.Storefront.Connector.Common.Staging;
using Xunit;

namespace Prinerio.Storefront.Connector.Common.Tests
{
    public class RemoteRepositoriesTests
    {
        /// <summary>
        /// xunit builds a new class instance for each test, so every test writes under its own
        /// store.
        /// </summary>
        private readonly string _store = StandIns.Unique("store");

        private static RemoteStagingRepository Staging(string password = null) => new RemoteStagingRepository(
            new StagingRepositoryApiClient(StandIns.Api("staging"), StandIns.ApiUsername, password ?? StandIns.ApiPassword));

        [Fact]
        public void SavedDocumentsAreReadBackAcrossPagesWithTheirTotal()
        {
            var repository = Staging();

            repository.Save(new StagingDocument("first", "{\"n\":0}", StagingType.Product, _store));
            // The single save plus 104 in one batch gives 105 documents, expected back in save
            // order with ascending ids and a total that matches the items.
            repository.Save(Enumerable.Range(1, 104).Select(i => new StagingDocument("k" + i, "{\"n\":" + i + "}", StagingType.Product, _store)).ToList());
            var read = repository.GetAllOfType(StagingType.Product, _store, "erp");
            var items = read.Items.ToList();

            Assert.Equal(105, read.TotalCount);
            Assert.Equal(105, items.Count);
            Assert.Equal("first", items[0].Key);
            Assert.Equal("{\"n\":104}", items[104].Data);
            Assert.Equal(items.Select(d => d.Id).OrderBy(id => id), items.Select(d => d.Id));
        }

        [Fact]
        public void GroupSetSkipToIdAndTakeSelectWhatIsRead()
        {
            var repository = Staging();
            // Five documents: a, b and c in g1 set 1, d in g2 set 1, e in g1 set 2.
            foreach (var (key, group, set) in new[] { ("a", "g1", 1), ("b", "g1", 1), ("c", "g1", 1), ("d", "g2", 1), ("e", "g1", 2) })
            {
                repository.Save(new StagingDocument(key, "{}", StagingType.Product, _store, group, set));
            }
            var ids = repository.GetAllOfType(StagingType.Product, _store, "erp").Items.Select(d => d.Id).ToList();

            // Group and set narrow the read to a, b and c, with a total of 3.
            var grouped = repository.GetAllOfType(StagingType.Product, _store, "erp", "g1", 1);
            // Reading after the id of a and taking 2 yields b and c, yet the total stays 5, so
            // TotalCount counts the whole filter rather than the page.
            var page = repository.GetAllOfType(StagingType.Product, _store, "erp", ids[0], 2);
            // Both filters together, after a and taking 1, leave only b.
            var groupedPage = repository.GetAllOfType(StagingType.Product, _store, "erp", "g1", 1, ids[0], 1);

            Assert.Equal(new[] { "a", "b", "c" }, grouped.Items.Select(d => d.Key));
            Assert.Equal(3, grouped.TotalCount);
            Assert.Equal(new[] { "b", "c" }, page.Items.Select(d => d.Key));
            Assert.Equal(5, page.TotalCount);
            Assert.Equal(new[] { "b" }, groupedPage.Items.Select(d => d.Key));
        }

        [Fact]
        public void MarkedDocumentsAreHiddenFromThatProcessAndRemovedByType()
        {
            var repository = Staging();
            repository.Save(Enumerable.Range(1, 4).Select(i => new StagingDocument("k" + i, "{}", StagingType.Product, _store)).ToList());
            repository.Save(new StagingDocument("store", "{}", StagingType.Store, _store));
            var documents = repository.GetAllOfType(StagingType.Product, _store, "erp").Items.ToList();

            // Three of the four are marked for erp, one singly and two as a sequence; erp then
            // sees only k4, while search still sees all four.
            repository.MarkAsProcessed(documents[0], "erp");
            repository.MarkAsProcessed(documents.Skip(1).Take(2), "erp");

            Assert.Equal(new[] { "k4" }, repository.GetAllOfType(StagingType.Product, _store, "erp").Items.Select(d => d.Key));
            Assert.Equal(4, repository.GetAllOfType(StagingType.Product, _store, "search").TotalCount);

            // Removal is by type within the store, so the Store document written above survives.
            repository.RemoveAllOfType(StagingType.Product, _store);

            Assert.Empty(repository.GetAllOfType(StagingType.Product, _store, "search").Items);
            Assert.Equal(1, repository.GetAllOfType(StagingType.Store, _store, "search").TotalCount);
        }

        [Fact]
        public void ModulesTakeTheLowestReadySetOfTheirGroupThatTheyHaveNotProcessed()
        {
            // Both sets are made ready in order, so first is current. After search processes it,
            // search moves to second, while feed, which has processed nothing, stays on first.
            var repository = new RemoteModuleSetRepositiory(
                new ModuleSetRepositoryApiClient(StandIns.Api("moduleset"), StandIns.ApiUsername, StandIns.ApiPassword));
            var group = StandIns.Unique("group");
            var first = repository.CreateSet(group);
            var second = repository.CreateSet(group);

            Assert.False(repository.TryGetCurrentSet(group, "search", out _));

            repository.MarkSetAsReadyForProcessing(first);
            repository.MarkSetAsReadyForProcessing(second);
            Assert.True(repository.TryGetCurrentSet(group, "search", out var current));
            Assert.Equal(first, current);

            repository.MarkSetAsProcessed(group, first, "search");
            Assert.Equal(second, repository.GetCurrentSet(group, "search"));
            Assert.Equal(first, repository.GetCurrentSet(group, "feed"));
        }

        [Fact]
        public void WrongPasswordEndsInAWebException()
        {
            Assert.Throws<WebException>(() => Staging("wrong").GetAllOfType(StagingType.Product, _store, "erp"));
        }
    }
}
