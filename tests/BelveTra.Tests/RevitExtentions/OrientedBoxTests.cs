/*
 * Checks the box intersection helpers: an oriented box laid along a wall turned 45° in plan, and a
 * segment against an axis-aligned box that also reports where the segment enters it.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using Xunit;

namespace BelveTra.Tests.RevitExtentions
{
    public class OrientedBoxTests
    {
        [Fact]
        public void ABoxInAWallTurnedByFortyFiveDegreesIsHitOnlyByLinesThroughIt()
        {
            XYZ width = new XYZ(1, 1, 0).Normalize();
            XYZ facing = new XYZ(-1, 1, 0).Normalize();
            // The box runs from the origin 4 ft along width and 3 ft up, 0.5 thick across facing;
            // each probe line runs along facing through a point given by its distance along width
            // and its height.
            var box = new OrientedXYZBox(new List<XYZ> { XYZ.Zero, width * 4 + new XYZ(0, 0, 3) }, facing, width, 0.5);

            XYZ middle = width * 2 + new XYZ(0, 0, 1.5);
            Assert.True(box.IsIntersecting(Line.CreateBound(middle - facing, middle + facing), false));
            XYZ beside = width * 6 + new XYZ(0, 0, 1.5);
            Assert.False(box.IsIntersecting(Line.CreateBound(beside - facing, beside + facing), false));
            XYZ above = width * 2 + new XYZ(0, 0, 5);
            Assert.False(box.IsIntersecting(Line.CreateBound(above - facing, above + facing), false));
            // The line above the box's 3 ft top misses with the last argument false, but counts as
            // a hit with it true.
            Assert.True(box.IsIntersecting(Line.CreateBound(above - facing, above + facing), true));
        }

        [Fact]
        public void TheHitPointIsWhereTheSegmentEntersTheBox()
        {
            XYZ hit = null;
            // Box from (0,0,0) to (2,2,2); the segment along x at y=1, z=1 enters at x=0, giving
            // (0,1,1), while the second segment at y=3 lies outside the box's 0–2 range in y.
            Assert.True(IntersectUtil.IsLineIntersectingBox(XYZ.Zero, new XYZ(2, 2, 2), new XYZ(-1, 1, 1), new XYZ(3, 1, 1), ref hit, true));
            Assert.True(hit.IsAlmostEqualTo(new XYZ(0, 1, 1)));
            Assert.False(IntersectUtil.IsLineIntersectingBox(XYZ.Zero, new XYZ(2, 2, 2), new XYZ(-1, 3, 1), new XYZ(3, 3, 1), ref hit, true));
        }
    }
}
