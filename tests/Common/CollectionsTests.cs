using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.Common.Collections;
using Torritix.ValbeRia.Common.Collections;
using Xunit;

namespace Torritix.QuickConnect.Tests.Common
{
    public class CollectionsTests
    {
        [Fact]
        public void OrderedSetKeepsFirstOfEachItemInInsertionOrder()
        {
            var set = new OrderedSet<string>(new[] { "b", "A", "a", "c" }, StringComparer.OrdinalIgnoreCase);
            set.Insert(0, "B");
            set.AddRange(new[] { "C", "d" });

            Assert.Equal(new[] { "b", "A", "c", "d" }, set);
            string found;
            Assert.True(set.TryGetValue("a", out found));
            Assert.Equal("A", found);
        }

        [Fact]
        public void OrderedSetTryGetValueOnEmptySetIsFalse()
        {
            string found;
            Assert.False(new OrderedSet<string>().TryGetValue("x", out found));
        }

        [Theory]
        [InlineData(2, 3, true)]
        [InlineData(3, 3, false)]
        [InlineData(-1, 1, false)]
        [InlineData(0, -1, false)]
        public void OrderedSetGetRangeChecksBounds(int index, int count, bool valid)
        {
            var set = new OrderedSet<int>(new[] { 0, 1, 2, 3, 4 });
            if (valid)
                Assert.Equal(new[] { 2, 3, 4 }, set.GetRange(index, count));
            else
                Assert.Throws<ArgumentException>(() => set.GetRange(index, count));
        }

        [Fact]
        public void SimpleKeyedCollectionLooksUpByConvertedKey()
        {
            var coll = new SimpleKeyedCollection<int, string>(s => s.Length);
            string value;
            Assert.False(coll.TryGetValue(1, out value));

            Assert.Throws<ArgumentException>(() => coll.AddRange(new[] { "a", "bb", "c" }));
            Assert.Equal(2, coll.Count);
            Assert.True(coll.TryGetValue(2, out value));
            Assert.Equal("bb", value);
        }

        [Theory]
        [InlineData("a,b,c", "a,b,c", true, true)]
        [InlineData("a,b,c", "A,B,C", true, true)]
        [InlineData("a,b,c", "c,a,b", false, true)]
        [InlineData("a,a,b", "a,b,b", false, false)]
        [InlineData("a,b", "a,b,c", false, false)]
        public void StringCollectionComparerComparesOrderedAndAsMultisets(string first, string second, bool ordered, bool unordered)
        {
            var x = first.Split(',').ToList();
            var y = second.Split(',').ToList();
            Assert.Equal(ordered, StringCollectionComparer.CompareOrdered(x, y, StringComparer.OrdinalIgnoreCase));
            Assert.Equal(unordered, StringCollectionComparer.CompareUnordered(x, y, StringComparer.OrdinalIgnoreCase));
            Assert.Equal(first, string.Join(",", x));
        }

        [Theory]
        [InlineData(-1, 5)]
        [InlineData(2, 2)]
        [InlineData(0, 0)]
        [InlineData(-5, 0)]
        public void SetIterationLimitTakesAtMostMaxCount(int maxCount, int expected)
        {
            Assert.Equal(expected, ContainerUtils.SetIterationLimit(maxCount, Enumerable.Range(0, 5)).Count());
        }

        private static IEnumerable<int> FailAfterTwo()
        {
            yield return 1;
            yield return 2;
            throw new InvalidOperationException("boom");
        }

        [Fact]
        public void TryEnumerateEndsQuietlyOrWrapsTheError()
        {
            Assert.Equal(new[] { 1, 2 }, ContainerUtils.TryEnumerate<int, InvalidOperationException>(FailAfterTwo(), e => null));

            var ex = Assert.Throws<ArgumentException>(() =>
                ContainerUtils.TryEnumerate<int, InvalidOperationException>(FailAfterTwo(), e => e).ToList());
            Assert.Equal("boom", ex.InnerException.Message);

            Assert.Throws<InvalidOperationException>(() =>
                ContainerUtils.TryEnumerate<int, NotSupportedException>(FailAfterTwo(), e => null).ToList());
        }

        [Fact]
        public void ZipStopsAtTheShorterSequence()
        {
            var pairs = new[] { 1, 2, 3 }.Zip(new[] { "a", "b" }).ToList();
            Assert.Equal(2, pairs.Count);
            Assert.Equal(new[] { "1a", "2b" }, new[] { 1, 2, 3 }.ZipWith(new[] { "a", "b" }, (i, s) => i + s));
        }

        [Fact]
        public void EmptyCheckEnumerableProbesWithoutLosingTheFirstItem()
        {
            int starts = 0;
            Func<IEnumerable<int>> source = null;
            source = () => { starts++; return new[] { 1, 2, 3 }; };
            var lazy = Enumerable.Range(0, 1).SelectMany(_ => source());

            var checker = new EmptyCheckEnumerable<int>(lazy);
            Assert.False(checker.IsEmpty);
            Assert.Equal(new[] { 1, 2, 3 }, checker.ToList());
            Assert.Equal(1, starts);

            Assert.True(new EmptyCheckEnumerable<int>(new int[0]).IsEmpty);
        }

        [Fact]
        public void ChannelManagerPagesUntilEmpty()
        {
            var manager = new ChannelManager();
            Guid cookie = manager.CreateChannel(Enumerable.Range(1, 7).Select(i => i.ToString()));

            var sizes = new List<int>();
            for (int i = 0; i < 4; i++)
                sizes.Add(manager.GetEntries<string>(cookie, 3).Count);

            Assert.Equal(new[] { 3, 3, 1, 0 }, sizes);
            Assert.Throws<ArgumentException>(() => manager.GetEntries<object>(cookie, 3));
            Assert.True(manager.DisposeChannel(cookie));
            Assert.False(manager.CheckCookieUsing(cookie));
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.GetEntries<string>(cookie, 3));
        }

        [Fact]
        public void InternalAsyncIteratorYieldsAllItemsThroughASmallRing()
        {
            var items = Enumerable.Range(0, 50).Select(i => i.ToString()).ToList();
            var iterator = new InternalAsyncIterator<string>(items) { BufferSize = 4 };
            Assert.Equal(items, iterator.ToList());
        }
    }
}
