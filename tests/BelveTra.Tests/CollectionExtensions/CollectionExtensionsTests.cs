/*
 * Checks the helpers of BelveTra.CollectionExtensions: the Maybe type, enumerable extensions that
 * filter, deduplicate and run with an index, in-place list reordering, and the min/max search by
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using Xunit;

namespace BelveTra.Tests.CollectionExtensions
{
    public class CollectionExtensionsTests
    {
        [Fact]
        public void MaybeHoldsOneValueOrNoneAndNullIsNone()
        {
            var ran = new List<string>();
            Maybe<string>.Some("a").Do(ran.Add);
            // Some(null) counts as none, so only the WhenNoneDo callback runs.
            Maybe<string>.Some(null).WhenNoneDo(() => ran.Add("none"));
            Assert.Equal(new[] { "a", "none" }, ran);
            Assert.False(Maybe<string>.None().HasValue);
        }

        [Fact]
        public void EnumerableHelpersFilterAndKeepFirstOfEachKey()
        {
            var words = new[] { "ab", null, "ac", "b" };
            // Nulls are removed first, because w[0] would fail on null. DistinctByExt keeps the
            // first word for each first letter, so ac is dropped after ab.
            Assert.Equal(new[] { "ab", "b" }, words.WhereNotNullExt().DistinctByExt(w => w[0]).ToArray());
            Assert.Equal(new[] { "ab", "ac" }, words.WhereNotNullExt().FindAllExt(w => w.StartsWith("a")).ToArray());
            Assert.Equal(new[] { "x" }, new object[] { "x", 1, null }.WhereNotNullCastExt<string>().ToArray());
            Assert.True(2.In(1, 2, 3));
            Assert.False(4.In(1, 2, 3));
            var indexes = new List<int>();
            // The index counts every item, including the null at position 1.
            words.ForEachExt((w, i) => indexes.Add(i));
            Assert.Equal(new[] { 0, 1, 2, 3 }, indexes);
        }

        [Fact]
        public void ListMovesSwapNeighboursAndStopAtTheEnds()
        {
            var list = new List<string> { "a", "b", "c", "d", "e" };
            // MoveUp on c swaps it with b, turning abcde into acbde. MoveUp on a at the top and
            // MoveDown on e at the bottom change nothing.
            list.MoveUp("c");
            list.MoveUp("a");
            list.MoveDown("e");
            Assert.Equal("acbde", string.Concat(list));
            // Swaps the items at indexes 0 and 4, so acbde becomes ecbda.
            list.MoveBy(0, 4);
            Assert.Equal("ecbda", string.Concat(list));
            Assert.Throws<ArgumentException>(() => list.MoveDown("z"));
            // Removes three items starting at index 1 (c, b, d), leaving e and a.
            list.Remove(1, 3);
            Assert.Equal("ea", string.Concat(list));
        }

        [Fact]
        public void MinAndMaxKeepTheEarliestOfEqualKeys()
        {
            var items = new[] { "ccc", "a", "b", "dd", "ee" };
            // The result pairs the item with its key. Of a and b, both of length 1, the earlier a
            // wins; ccc's length of 3 beats dd and ee.
            Assert.Equal(Tuple.Create("a", 1), items.GetMin(s => s.Length));
            Assert.Equal(Tuple.Create("ccc", 3), items.GetMax(s => s.Length));
            // An empty sequence gives null instead of throwing.
            Assert.Null(new string[0].GetMin(s => s.Length));
        }
    }
}
