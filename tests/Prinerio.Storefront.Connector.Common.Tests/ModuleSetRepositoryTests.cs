using System;
using Prinerio.Storefront.Connector.Common.Staging;
using Xunit;

namespace Prinerio.Storefront.Connector.Common.Tests
{
    [Collection(StandIns.SqlServer)]
    public class ModuleSetRepositoryTests
    {
        [Fact]
        public void ModulesTakeTheLowestReadySetOfTheirGroupThatTheyHaveNotProcessed()
        {
            // The schema is brought fully up first, and a unique group name keeps sets left by
            // earlier runs out of this test's results.
            StandIns.Migrations().UpAll();
            var repository = new ModuleSetRepository(StandIns.Factory, StandIns.Database());
            var group = StandIns.Unique("group");
            var first = repository.CreateSet(group);
            var second = repository.CreateSet(group);

            Assert.True(second > first);
            // With no set ready yet, TryGetCurrentSet fails and GetCurrentSet falls back to 0.
            Assert.False(repository.TryGetCurrentSet(group, "search", out _));
            Assert.Equal(0, repository.GetCurrentSet(group, "search"));

            repository.MarkSetAsReadyForProcessing(second);
            Assert.Equal(second, repository.GetCurrentSet(group, "search"));

            // Once first is also ready it becomes current because it is lower, even though it
            // became ready after second.
            repository.MarkSetAsReadyForProcessing(first);
            Assert.True(repository.TryGetCurrentSet(group, "search", out var current));
            Assert.Equal(first, current);

            // Repeating the same mark is accepted, and a mark under another group leaves this
            // group alone; feed still sees first because processing is tracked per module.
            repository.MarkSetAsProcessed(group, first, "search");
            repository.MarkSetAsProcessed(group, first, "search");
            repository.MarkSetAsProcessed("another group", second, "search");
            Assert.Equal(second, repository.GetCurrentSet(group, "search"));
            Assert.Equal(first, repository.GetCurrentSet(group, "feed"));

            repository.MarkSetAsProcessed(group, second, "search");
            Assert.False(repository.TryGetCurrentSet(group, "search", out _));
        }

        [Fact]
        public void BlankGroupOrModuleIsRefused()
        {
            var repository = new ModuleSetRepository(StandIns.Factory, StandIns.Database());

            Assert.Throws<ArgumentException>(() => repository.GetCurrentSet(" ", "search"));
            Assert.Throws<ArgumentException>(() => repository.TryGetCurrentSet("group", "", out _));
        }
    }
}
