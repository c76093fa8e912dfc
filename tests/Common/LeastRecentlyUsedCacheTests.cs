using Torritix.QuickConnect.Common;
using Xunit;

namespace Torritix.QuickConnect.Tests.Common
{
    public class LeastRecentlyUsedCacheTests
    {
        private class NameCache : LeastRecentlyUsedReplacementCache<string, string>
        {
            protected override int GetItemCost(string item) { return item.Length; }
            protected override string GetKeyForItem(string item) { return item.Substring(0, 1); }
        }

        private static NameCache Filled(params string[] items)
        {
            var cache = new NameCache { MaximumSize = 10 };
            foreach (var item in items)
                cache.Add(item);
            return cache;
        }

        [Fact]
        public void OverflowEvictsLeastRecentlyUsedDownToNinetyFivePercent()
        {
            var cache = Filled("a", "b", "c", "d", "e", "f", "g", "h", "i", "j");
            string item;
            Assert.True(cache.TryGetItem("a", out item));

            cache.Add("k");

            Assert.Equal(9, cache.CurrentSize);
            Assert.True(cache.TryGetItem("a", out item));
            Assert.False(cache.TryGetItem("b", out item));
            Assert.False(cache.TryGetItem("c", out item));
            Assert.True(cache.TryGetItem("k", out item));
        }

        [Fact]
        public void ReAddingAKeyReplacesTheItemAndRefreshesIt()
        {
            var cache = Filled("a1", "b1", "c1");
            cache.Add("a22");

            string item;
            Assert.True(cache.TryGetItem("a", out item));
            Assert.Equal("a22", item);
            Assert.Equal(7, cache.CurrentSize);

            cache.MaximumSize = 4;
            Assert.False(cache.TryGetItem("b", out item));
            Assert.False(cache.TryGetItem("c", out item));
            Assert.True(cache.RemoveItem("a99"));
            Assert.Equal(0, cache.CurrentSize);
        }
    }
}
