/*
 * Checks InMemoryStagingRepository with ids chosen by the caller: saving replaces by key
 * regardless of case, marks apply per process, group and set filter the documents, and skipToId
 * with take pages by id. The field is created fresh for every test.
 */
using System.Linq;
using Prinerio.Storefront.Connector.Common.Staging;
using Xunit;

namespace Prinerio.Storefront.Connector.Common.Tests
{
    public class InMemoryStagingRepositoryTests
    {
        private readonly InMemoryStagingRepository _repository = new InMemoryStagingRepository();

        [Fact]
        public void SavingReplacesTheDocumentWithTheSameKeyInAnyCase()
        {
            _repository.Save(new StagingDocument(1, "abc", "old", StagingType.Product, "s1"));
            // The keys differ only in case and the ids differ, yet the second save replaces the
            // first, leaving one document.
            _repository.Save(new StagingDocument(2, "ABC", "new", StagingType.Product, "s1"));

            var read = _repository.GetAllOfType(StagingType.Product, "s1", "erp");

            Assert.Equal("new", read.Items.Single().Data);
            Assert.Equal(1, read.TotalCount);
        }

        [Fact]
        public void MarkHidesTheDocumentFromThatProcessOnly()
        {
            var document = new StagingDocument(1, "a", "{}", StagingType.Product, "s1");
            _repository.Save(document);

            _repository.MarkAsProcessed(document, "erp");

            Assert.Empty(_repository.GetAllOfType(StagingType.Product, "s1", "erp").Items);
            Assert.Single(_repository.GetAllOfType(StagingType.Product, "s1", "search").Items);
        }

        [Fact]
        public void GroupAndSetFilterTheDocuments()
        {
            _repository.Save(new StagingDocument(1, "a", "{}", StagingType.Product, "s1", "g1", 1));
            _repository.Save(new StagingDocument(2, "b", "{}", StagingType.Product, "s1", "g1", 2));
            _repository.Save(new StagingDocument(3, "c", "{}", StagingType.Product, "s1", "g2", 1));
            // Only document "a" matches Product, s1, g1 and set 1. Each of the others differs in
            // exactly one of set, group or type.
            _repository.Save(new StagingDocument(4, "d", "{}", StagingType.Store, "s1", "g1", 1));

            var read = _repository.GetAllOfType(StagingType.Product, "s1", "erp", "g1", 1);

            Assert.Equal(new[] { "a" }, read.Items.Select(x => x.Key));
        }

        [Fact]
        public void SkipToIdAndTakeSelectAPage()
        {
            foreach (var id in Enumerable.Range(1, 5))
            {
                _repository.Save(new StagingDocument(id, "k" + id, "{}", StagingType.Product, "s1"));
            }

            // skipToId 2 drops ids 1 and 2, and take 2 keeps 3 and 4 out of 3, 4 and 5.
            var read = _repository.GetAllOfType(StagingType.Product, "s1", "erp", 2, 2);

            Assert.Equal(new[] { 3, 4 }, read.Items.Select(x => x.Id));
        }
    }
}
