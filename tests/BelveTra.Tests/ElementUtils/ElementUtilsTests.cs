/*
 * Checks the element helpers against an in-memory Revit document: collectors, beam size readers,
 * family parameter formatting, room and space lookup, opening sizes, rebar orientation and
 * arraying. Most tests start from Model, which creates a new document on each call, so no test
 * sees another test's elements. The type it makes carries b = 0.15 and h = 0.64, and the beam
 * tests read those numbers back through the instance.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.ElementUtils.SystemOpeningUtils;
using Xunit;

namespace BelveTra.Tests.ElementUtils
{
    public class ElementUtilsTests
    {
        /// <summary>A framing type with b and h set on the type, and a level.</summary>
        private static (Document doc, FamilySymbol type, Level level) Model()
        {
            var doc = new Document();
            var type = new FamilySymbol(new Family(doc, "Timber", BuiltInCategory.OST_StructuralFraming), "45x195");
            type.AddParameter(new Parameter("b", StorageType.Double, 0.15));
            type.AddParameter(new Parameter("h", StorageType.Double, 0.64));
            // The level sits at elevation 0, so elements placed at z = 0 stand on it.
            return (doc, type, Level.Create(doc, 0));
        }

        [Fact]
        public void ElementsAreCollectedByClassCategoryAndIdInstancesApartFromTypes()
        {
            var (doc, type, level) = Model();
            var beam = CreateFamilyInstanceUtils.NewFamilyInstance(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), type, level, StructuralType.Beam);
            var wallType = new WallType(doc);
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(0, 10, 0)), wallType.Id, level.Id, 10, 0, false, false);
            // The beam and the wall share one document, yet the Walls category returns only the
            // wall.
            Assert.Equal(new Element[] { wall }, CollectorUtils.GetElementsOfCategory(doc, BuiltInCategory.OST_Walls));
            // Only the framing type is returned, because the wall type is not a FamilySymbol.
            Assert.Equal(new Element[] { type }, CollectorUtils.GetElementTypesOfClass(doc, typeof(FamilySymbol)));
            Assert.Equal(new[] { level }, CollectorUtils.GetElements<Level>(doc));
            // A lookup by UniqueId returns the same object, not a copy.
            Assert.Same(beam, CollectorUtils.GetElement(doc, beam.UniqueId));
            Assert.Same(type, CollectorUtils.GetObjectType(beam));
            // An invalid id returns null rather than throwing.
            Assert.Null(CollectorUtils.GetElement(doc, ElementId.InvalidElementId));
        }

        [Fact]
        public void BeamCreatedAlongALineReadsItsSizesFromItsTypeAndRunsAlongTheLine()
        {
            var (doc, type, level) = Model();
            // The line runs from y = 1 to y = 6 at height 3, which is five units along +Y.
            var beam = CreateFamilyInstanceUtils.NewFamilyInstance(doc, Line.CreateBound(new XYZ(1, 1, 3), new XYZ(1, 6, 3)), type, level, StructuralType.Beam);
            // Placing an instance activates its type.
            Assert.True(type.IsActive);
            Assert.True(BeamUtils.isBeam(beam));
            // Neither size is set on the instance, so both come from the type and are checked to
            // nine decimals.
            Assert.Equal(0.15, BeamUtils.GetBeamB(beam), 9);
            Assert.Equal(0.64, BeamUtils.GetBeamH(beam), 9);
            // The location vector is compared as the unit direction BasisY, not as the five-unit
            // span.
            Assert.True(BeamUtils.GetBeamLocationLineVector(beam).IsAlmostEqualTo(XYZ.BasisY));
        }

        [Fact]
        public void InstanceSizeWinsOverTypeSizeAndAPointPlacedInstanceIsNoBeam()
        {
            var (doc, type, level) = Model();
            var beam = CreateFamilyInstanceUtils.NewFamilyInstance(doc, Line.CreateBound(XYZ.Zero, new XYZ(4, 0, 0)), type, level, StructuralType.Beam);
            // An h of 0.8 set on the instance is read instead of the type's 0.64.
            beam.AddParameter(new Parameter("h", StorageType.Double, 0.8));
            Assert.Equal(0.8, BeamUtils.GetBeamH(beam), 9);
            // This instance has the same type as the beam but is placed at a point as a column, so
            // isBeam does not decide by type alone.
            var post = CreateFamilyInstanceUtils.NewFamilyInstance(doc, XYZ.Zero, type, level, StructuralType.Column);
            Assert.False(BeamUtils.isBeam(post));
        }

        [Fact]
        public void TypeCatalogValueOfAWholeNumberKeepsItsZeros()
        {
            // In a family document, values live on the FamilyManager's current type rather than on
            // an element.
            var familyDoc = new Document("Window") { IsFamilyDocument = true };
            var width = new FamilyParameter(familyDoc, new InternalDefinition { Name = "Width", DataType = SpecTypeId.Length }, StorageType.Double);
            // Revit stores lengths in feet, and 100 / 304.8 feet is 100 mm; the expected "100"
            // shows the value is formatted in millimetres.
            familyDoc.FamilyManager.Set(width, 100 / 304.8);
            // The whole number must come out as "100", with none of its zeros trimmed.
            Assert.Equal("100", ParameterUtilsAc.GetParameterValueAsString(familyDoc, familyDoc.FamilyManager.CurrentType, width, true, true));
        }

        [Fact]
        public void AWallInAGroupGetsTheRoomOfTheGroupsInstancesAndNoneWhenTheyAreInTwoRooms()
        {
            var (doc, type, level) = Model();
            // Room 1 spans x from 0 to 10, y from 0 to 8, and height from 0 to 9.
            var corners = new[] { XYZ.Zero, new XYZ(10, 0, 0), new XYZ(10, 8, 0), new XYZ(0, 8, 0) };
            var room = new Room(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])), 0, 9);
            // The wall at x = 20 lies outside every room; only the post at (5, 4) stands inside
            // room 1.
            var wall = Wall.Create(doc, Line.CreateBound(new XYZ(20, 0, 0), new XYZ(20, 8, 0)), new WallType(doc).Id, level.Id, 10, 0, false, false);
            var post = CreateFamilyInstanceUtils.NewFamilyInstance(doc, new XYZ(5, 4, 0), type, level, StructuralType.NonStructural);
            doc.Create.NewGroup(new[] { wall.Id, post.Id });
            // Grouping the wall with the post gives the wall the post's room.
            Assert.Same(room, SpatialElementUtils.GetRoom(wall));

            var other = new[] { new XYZ(30, 0, 0), new XYZ(40, 0, 0), new XYZ(40, 8, 0), new XYZ(30, 8, 0) };
            new Room(doc, Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(other[i], other[(i + 1) % 4])), 0, 9);
            var wall2 = Wall.Create(doc, Line.CreateBound(new XYZ(50, 0, 0), new XYZ(50, 8, 0)), new WallType(doc).Id, level.Id, 10, 0, false, false);
            // post2 stands in room 1 and post3 at (35, 4) stands in room 2 (x from 30 to 40), so
            // the group spans two rooms and the wall gets none.
            var post2 = CreateFamilyInstanceUtils.NewFamilyInstance(doc, new XYZ(5, 4, 0), type, level, StructuralType.NonStructural);
            var post3 = CreateFamilyInstanceUtils.NewFamilyInstance(doc, new XYZ(35, 4, 0), type, level, StructuralType.NonStructural);
            doc.Create.NewGroup(new[] { wall2.Id, post2.Id, post3.Id });
            Assert.Null(SpatialElementUtils.GetRoom(wall2));
        }

        [Fact]
        public void AtAPointTheRoomWinsOnlyWhenAskedFirstElseTheSpaceAndEachFindsTheWayIntoItself()
        {
            var (doc, _, _) = Model();
            var corners = new[] { XYZ.Zero, new XYZ(10, 0, 0), new XYZ(10, 8, 0), new XYZ(0, 8, 0) };
            var loop = Enumerable.Range(0, 4).Select(i => (Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])).ToList();
            var space = new Autodesk.Revit.DB.Mechanical.Space(doc, loop, 0, 9);
            // With only a space at the point, asking for rooms first still finds the space.
            Assert.Same(space, SpatialElementUtils.GetSpatialElementAtPoint(doc, new XYZ(5, 4, 1), true));

            var room = new Room(doc, loop, 0, 9);
            // Once a room shares the same outline, the flag decides: true returns the room and
            // false returns the space.
            Assert.Same(room, SpatialElementUtils.GetSpatialElementAtPoint(doc, new XYZ(5, 4, 1), true));
            Assert.Same(space, SpatialElementUtils.GetSpatialElementAtPoint(doc, new XYZ(5, 4, 1), false));
            // The point (5, 0, 1) lies on the south edge; the -Y hint points out of the outline,
            // and the result +Y points inward toward y = 8.
            Assert.True(SpatialElementUtils.GetVector2SpaceElement(room, new XYZ(5, 0, 1), XYZ.BasisY.Negate()).IsAlmostEqualTo(XYZ.BasisY));
            Assert.True(SpatialElementUtils.GetVector2SpaceElement(space, new XYZ(5, 0, 1), XYZ.BasisY.Negate()).IsAlmostEqualTo(XYZ.BasisY));
        }

        [Fact]
        public void AnOpeningCutByCurvesInAWallIsAsHighAsItsCurvesRise()
        {
            var (doc, _, level) = Model();
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(doc).Id, level.Id, 10, 0, false, false);
            // The pentagon lies in the wall's xz plane: x runs from 2 to 5, and z runs from 1 to
            // an apex at 5.
            var points = new[] { new XYZ(2, 0, 1), new XYZ(5, 0, 1), new XYZ(5, 0, 4), new XYZ(3.5, 0, 5), new XYZ(2, 0, 4) };
            var curves = new CurveArray();
            for (int i = 0; i < points.Length; i++) curves.Append(Line.CreateBound(points[i], points[(i + 1) % points.Length]));
            var opening = new Opening(doc, wall) { BoundaryCurves = curves };
            double width = 0, height = 0;
            // Width is taken along BasisX and height along BasisZ: width is 5 − 2 = 3 and height
            // is 5 − 1 = 4, so the apex counts rather than the side tops at 4.
            SystemOpeningUtilities.GetWidthAndHeight(opening, wall, ref width, ref height, XYZ.BasisZ, XYZ.BasisX);
            Assert.Equal(3, width, 9);
            Assert.Equal(4, height, 9);
        }

        [Fact]
        public void ABarWhoseEndsDifferOnlyByRoundingIsHorizontalOrVertical()
        {
            var (doc, _, _) = Model();
            // In double, 0.1 + 0.2 is 0.30000000000000004, so the ends differ from 0.3 only by
            // rounding, and the bar must still classify as horizontal.
            var level = new Rebar(doc, null, new Curve[] { Line.CreateBound(new XYZ(0, 0, 0.1 + 0.2), new XYZ(5, 0, 0.3)) });
            // The same rounding on x leaves this bar slightly off upright, yet it is still
            // expected to be Vertical.
            var upright = new Rebar(doc, null, new Curve[] { Line.CreateBound(new XYZ(0.1 + 0.2, 0, 0), new XYZ(0.3, 0, 5)) });
            Assert.Equal(RebarOrientation.Horizontal, RebarUtils.GetRebarOrientation(level));
            Assert.Equal(RebarOrientation.Vertical, RebarUtils.GetRebarOrientation(upright));
        }

        [Fact]
        public void AnElementArrayedWithoutAssociationGetsTheCountAndAnchorAskedFor()
        {
            var (doc, type, level) = Model();
            var post = CreateFamilyInstanceUtils.NewFamilyInstance(doc, XYZ.Zero, type, level, StructuralType.NonStructural);
            // Three members along (6, 0, 0) with the Last anchor: the vector reaches the last
            // member, so the spacing is 6 / 2 = 3.
            var copies = TransformationUtils.ArrayElementWithoutAssociation(ViewPlan.Create(doc, new ViewFamilyType(doc, ViewFamily.FloorPlan).Id, level.Id), post.Id, 3, new XYZ(6, 0, 0), ArrayAnchorMember.Last);
            // Only the two new copies are returned, at x = 3 and x = 6; the original at 0 is not
            // in the list.
            Assert.Equal(new[] { 3.0, 6.0 }, copies.Select(c => ((LocationPoint)c.Location).Point.X));
        }
    }
}
