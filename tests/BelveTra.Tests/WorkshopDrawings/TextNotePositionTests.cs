/*
 * Checks ClockwiseStrategy, which maps each PositionType to four things: a text origin on the
 * placement bounds, an underline start on the element bounds, a text alignment and a line
 * direction. The placement bounds span x -1..5 and y -1..3. The element bounds span x 0..4 and y
 * 0..2, since the inner point (2,1) adds nothing.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.WorkshopDrawings.TextNote.TextNotePossition;
using Xunit;

namespace BelveTra.Tests.WorkshopDrawings
{
    public class TextNotePositionTests
    {
        [Fact]
        public void ClockwiseStrategyPlacesEachPositionOnItsBound()
        {
            var doc = new Document();
            var view = ViewPlan.Create(doc, new ViewFamilyType(doc, ViewFamily.FloorPlan).Id, Level.Create(doc, 0).Id);
            var up = XYZ.BasisY;
            var right = XYZ.BasisX;
            var placement = FourBoundingPlanes.GetFourBoundingPlanes(up, right, new List<XYZ> { new XYZ(-1, -1, 0), new XYZ(5, 3, 0) });
            var element = FourBoundingPlanes.GetFourBoundingPlanes(up, right, new List<XYZ> { new XYZ(0, 0, 0), new XYZ(4, 2, 0), new XYZ(2, 1, 0) });
            var dimension = doc.Create.NewDimension(view, Line.CreateBound(new XYZ(1, 1, 0), new XYZ(3, 1, 0)), new ReferenceArray());
            var strategy = new ClockwiseStrategy(view, placement, element);

            // With up along Y, Left and Right sit on the upper and lower Y bounds, and Top and
            // Bottom sit on the right and left X bounds. Each keeps the dimension line's start
            // coordinate on the other axis, x 1 or y 1. MiddleVertical matches Right, and
            // MiddleHorizontal matches Top.
            var expected = new Dictionary<PositionType, (XYZ origin, XYZ underline, TextAlignFlags align, XYZ direction)>
            {
                { PositionType.Left, (new XYZ(1, 3, 0), new XYZ(1, 2, 0), TextAlignFlags.TEF_ALIGN_LEFT, up) },
                { PositionType.Right, (new XYZ(1, -1, 0), new XYZ(1, 0, 0), TextAlignFlags.TEF_ALIGN_RIGHT, up.Negate()) },
                { PositionType.MiddleVertical, (new XYZ(1, -1, 0), new XYZ(1, 0, 0), TextAlignFlags.TEF_ALIGN_RIGHT, up.Negate()) },
                { PositionType.Bottom, (new XYZ(-1, 1, 0), new XYZ(0, 1, 0), TextAlignFlags.TEF_ALIGN_RIGHT, right.Negate()) },
                { PositionType.Top, (new XYZ(5, 1, 0), new XYZ(4, 1, 0), TextAlignFlags.TEF_ALIGN_LEFT, right) },
                { PositionType.MiddleHorizontal, (new XYZ(5, 1, 0), new XYZ(4, 1, 0), TextAlignFlags.TEF_ALIGN_LEFT, right) },
            };
            foreach (var e in expected)
            {
                // Passing the key as the assertion message names the position that failed.
                Assert.True(e.Value.origin.IsAlmostEqualTo(strategy.GetTextNotePositionOrigin(dimension, e.Key)), e.Key.ToString());
                Assert.True(e.Value.underline.IsAlmostEqualTo(strategy.TextNodeUnderlineStartPossition(dimension, e.Key)), e.Key.ToString());
                Assert.Equal(e.Value.align, strategy.GetTextNoteTextAlignment(e.Key));
                Assert.True(e.Value.direction.IsAlmostEqualTo(strategy.GetTextNoteLineDirection(e.Key)), e.Key.ToString());
            }
            // PositionType.Rigth resolves to the same origin as Right.
            Assert.True(new XYZ(1, -1, 0).IsAlmostEqualTo(strategy.GetTextNotePositionOrigin(dimension, PositionType.Rigth)));
        }
    }
}
