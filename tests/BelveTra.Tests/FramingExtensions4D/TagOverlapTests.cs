/*
 * Places two horizontal tags on one wall in a floor plan, the second 0.2 to the right of and 0.1
 * above the first so their boxes overlap, and checks the overlap search and the move.
 * AvoidOverlapForTags returns a displacement for the second tag against the outlines already
 * placed. ApplyMoveAfterOverlap moves the tag head by that displacement, and a second search from
 * the new place must return a zero move.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.TagOverlap;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class TagOverlapTests
    {
        [Fact]
        public void ATagPlacedOverAnotherIsMovedToTheNearestFreePlaceAcrossTheView()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var plan = ViewPlan.Create(doc, new ViewFamilyType(doc, ViewFamily.FloorPlan).Id, level.Id);
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(doc) { Width = 0.5 }.Id, level.Id, 8, 0, false, false);
            var first = IndependentTag.Create(doc, plan.Id, new Reference(wall), false, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, new XYZ(5, 2, 0));
            var second = IndependentTag.Create(doc, plan.Id, new Reference(wall), false, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, new XYZ(5.2, 2.1, 0));
            // Only the first tag's box is in the placed list, so the second tag is checked against
            // it and never against itself.
            var placed = new List<Outline> { new Outline(first.get_BoundingBox(plan).Min, first.get_BoundingBox(plan).Max) };
            var outline = new Outline(second.get_BoundingBox(plan).Min, second.get_BoundingBox(plan).Max);

            var move = TagOverlapFixer.AvoidOverlapForTags(plan, placed, wall, second, outline);
            TagOverlapFixer.ApplyMoveAfterOverlap(wall, second, move, outline);

            // A horizontal tag moves up or down the view (the search alternates sides), just clear of
            // the other tag's box (0.5 high) and its tolerance.
            Assert.Equal(0, move.X, 9);
            // With boxes 0.5 high and the second 0.1 higher, moving up clears the first after 0.4
            // and moving down after 0.6, so the range accepts either side plus tolerance.
            Assert.InRange(System.Math.Abs(move.Y), 0.4, 0.65);
            Assert.True((new XYZ(5.2, 2.1, 0) + move).IsAlmostEqualTo(second.TagHeadPosition));
            // The same outline object is checked again, so this holds only if the calls above
            // moved it along with the tag.
            Assert.False(TagOverlapFixer.CheckIfThereAreIntersectingTags(placed, outline, plan, wall));
            // A tag clear of the others stays where it is.
            Assert.True(TagOverlapFixer.AvoidOverlapForTags(plan, placed, wall, second, outline).IsZeroLength());
        }
    }
}
