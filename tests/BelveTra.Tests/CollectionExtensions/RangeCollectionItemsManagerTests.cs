/*
 * Checks that ProcessToFromRanges turns ranges into a chain in which each range starts where the
 * previous one ends. Ranges inside another range are dropped, and an empty list gives an empty
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions.RangedCollection;
using Xunit;

namespace BelveTra.Tests.CollectionExtensions
{
    public class RangeCollectionItemsManagerTests
    {
        private class Range : IRangeCollectionItem
        {
            public double From { get; set; }
            public double To { get; set; }
        }

        [Fact]
        public void RangesAreJoinedEndToStartAndCoveredOnesDropped()
        {
            var ranges = new List<Range> { new Range { From = 0, To = 10 }, new Range { From = 12, To = 20 },
                new Range { From = 15, To = 18 }, new Range { From = 18, To = 30 } };
            // Each kept range's From is set to the previous range's To. 0-10 stays, 12-20 becomes
            // 10-20, 15-18 lies inside it and is dropped, and 18-30 becomes 20-30.
            var joined = new RangeCollectionItemsManager<Range>().ProcessToFromRanges(ranges);
            Assert.Equal(new[] { 0.0, 10, 20 }, joined.Select(r => r.From));
            Assert.Equal(new[] { 10.0, 20, 30 }, joined.Select(r => r.To));
            Assert.Empty(new RangeCollectionItemsManager<Range>().ProcessToFromRanges(new List<Range>()));
        }
    }
}
