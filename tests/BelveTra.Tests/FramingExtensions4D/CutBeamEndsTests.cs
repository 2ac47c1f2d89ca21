/*
 * Tests for the beam end cutting tools. Most tests frame the shared wall with 1.5 ft stud spacing,
 * give every member an extruded body so solid cuts have geometry, select the stud whose axis
 * starts at x = 3.5, run a command and then read which members cut which through
 * SolidSolidCutUtils.GetCuttingSolids. The last test calls a plate cutter and an uncutter
 * directly, with steel framing and separate end cuts switched on, and checks the CNC inverse flags
 * they write on the stud.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions.StorageClasses.CNC;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Cut;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.Cutters;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class CutBeamEndsTests
    {
        private static Curve Axis(FamilyInstance f) => ((LocationCurve)f.Location).Curve;

        /// <summary>
        /// Frames the model's wall and gives each member its 45 x 145 mm body along its axis (the
        /// 145 mm across the wall), as the member family would.
        /// </summary>
        internal static List<FamilyInstance> FrameWithMemberBodies(FramedWallModel model)
        {
            // Its Result is not checked here; the tests that use the helper look for the framed
            // members themselves.
            new MultiHostFramingService(new UIDocument(model.Doc)).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
            // Every framing member (studs, plates and so on) uses the model's stud symbol, so this
            // symbol test collects them all.
            var members = model.Doc.Elements.OfType<FamilyInstance>().Where(f => f.Symbol == model.Stud).ToList();
            foreach (var member in members)
            {
                var line = (Line)Axis(member);
                // side is the axis direction crossed with +Y. For a vertical stud, (0,0,1) x
                // (0,1,0) = (-1,0,0), so the 45 mm lies along the wall; for a horizontal plate it
                // lies vertically. across spans the 145 mm wall thickness in Y.
                XYZ across = XYZ.BasisY * (145 / 304.8 / 2), side = line.Direction.CrossProduct(XYZ.BasisY).Normalize() * (45 / 304.8 / 2), a = line.GetEndPoint(0);
                // A closed rectangle centred on the axis start point, swept along the axis for the
                // member's full length.
                var profile = CurveLoop.Create(new List<Curve> { Line.CreateBound(a - side - across, a + side - across), Line.CreateBound(a + side - across, a + side + across),
                    Line.CreateBound(a + side + across, a - side + across), Line.CreateBound(a - side + across, a - side - across) });
                member.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { profile }, line.Direction, line.Length));
            }
            return members;
        }

        [Fact]
        public void ThePlatesAtAStudsEndsCutItAndTheOtherMembersStayUncut()
        {
            using (var model = new FramedWallModel("Cut wall", 1.5))
            {
                var members = FrameWithMemberBodies(model);
                // Single also asserts that exactly one member's axis starts at x = 3.5.
                var stud = members.Single(f => Math.Abs(Axis(f).GetEndPoint(0).X - 3.5) < 1e-9);
                // Plates are the members with a level axis. Both this list and the cutting solids
                // are sorted by id, so the comparison ignores the order the tool returns.
                var plates = members.Where(f => Math.Abs(Axis(f).GetEndPoint(0).Z - Axis(f).GetEndPoint(1).Z) < 1e-9).Select(f => f.Id).OrderBy(i => i.IntegerValue).ToList();
                var uiDoc = new UIDocument(model.Doc);
                uiDoc.Selection.SetElementIds(new List<ElementId> { stud.Id });

                Assert.Equal(Result.Succeeded, MultiHostCutBeamsService.CutBeamEnds(uiDoc));

                // Only framing members are compared, so any other cutting solid cannot affect the
                // result. The stud must be cut by every plate and by nothing else among the
                // members.
                Assert.Equal(plates, SolidSolidCutUtils.GetCuttingSolids(stud).Where(i => members.Any(m => m.Id == i)).OrderBy(i => i.IntegerValue));
                // The command only cuts the selected stud; it leaves every other member uncut.
                Assert.All(members.Where(m => m.Id != stud.Id), m => Assert.Empty(SolidSolidCutUtils.GetCuttingSolids(m)));
            }
        }

        [Fact]
        public void AMemberCrossingTheStudBetweenItsEndsIsLeftAloneAndAnOldCutTheOtherWayIsUndone()
        {
            using (var model = new FramedWallModel("Cut wall", 1.5))
            {
                var doc = model.Doc;
                var members = FrameWithMemberBodies(model);
                var stud = members.Single(f => Math.Abs(Axis(f).GetEndPoint(0).X - 3.5) < 1e-9);
                // The lowest horizontal member is the bottom plate.
                var bottomPlate = members.OrderBy(f => Axis(f).GetEndPoint(0).Z).First(f => Math.Abs(Axis(f).GetEndPoint(0).Z - Axis(f).GetEndPoint(1).Z) < 1e-9);
                // A nogging laid across the stud at mid height, with its body, and the bottom
                // plate cut by the stud before (the other way round).
                var nogging = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(2, 0, 4), new XYZ(5, 0, 4)), model.Stud, model.Level, Autodesk.Revit.DB.Structure.StructuralType.Beam);
                // A 0.4 x 0.2 ft box swept 3 ft along +X from x = 2, so it passes through the stud
                // at x = 3.5 well away from its ends.
                nogging.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { CurveLoop.Create(new List<Curve> {
                    Line.CreateBound(new XYZ(2, -0.2, 3.9), new XYZ(2, 0.2, 3.9)), Line.CreateBound(new XYZ(2, 0.2, 3.9), new XYZ(2, 0.2, 4.1)),
                    Line.CreateBound(new XYZ(2, 0.2, 4.1), new XYZ(2, -0.2, 4.1)), Line.CreateBound(new XYZ(2, -0.2, 4.1), new XYZ(2, -0.2, 3.9)) }) }, XYZ.BasisX, 3));
                // The bottom plate is cut by the stud, the reverse of what the command sets up.
                SolidSolidCutUtils.AddCutBetweenSolids(doc, bottomPlate, stud);
                var uiDoc = new UIDocument(doc);
                uiDoc.Selection.SetElementIds(new List<ElementId> { stud.Id });

                Assert.Equal(Result.Succeeded, MultiHostCutBeamsService.CutBeamEnds(uiDoc));

                // The nogging crosses the stud between its ends, so it must be neither cutting nor
                // cut.
                Assert.DoesNotContain(nogging.Id, SolidSolidCutUtils.GetCuttingSolids(stud));
                Assert.Empty(SolidSolidCutUtils.GetCuttingSolids(nogging));
                // After the command, the old cut is reversed: the plate cuts the stud and is
                // itself left uncut.
                Assert.Contains(bottomPlate.Id, SolidSolidCutUtils.GetCuttingSolids(stud));
                Assert.Empty(SolidSolidCutUtils.GetCuttingSolids(bottomPlate));
            }
        }

        [Fact]
        public void CuttingWithABeamsEndsCutsTheMembersAtItsEndsByIt()
        {
            using (var model = new FramedWallModel("Cut wall", 1.5))
            {
                var members = FrameWithMemberBodies(model);
                var stud = members.Single(f => Math.Abs(Axis(f).GetEndPoint(0).X - 3.5) < 1e-9);
                var plates = members.Where(f => Math.Abs(Axis(f).GetEndPoint(0).Z - Axis(f).GetEndPoint(1).Z) < 1e-9).ToList();
                var uiDoc = new UIDocument(model.Doc);
                uiDoc.Selection.SetElementIds(new List<ElementId> { stud.Id });

                // This is the inverse of the command above: the selected stud's ends cut the
                // members it meets.
                Assert.Equal(Result.Succeeded, new CutWithBeamEnds(uiDoc).CutBeamEnds());

                // Each plate is cut by the stud alone.
                Assert.All(plates, p => Assert.Equal(new[] { stud.Id }, SolidSolidCutUtils.GetCuttingSolids(p)));
                Assert.Empty(SolidSolidCutUtils.GetCuttingSolids(stud).Where(i => members.Any(m => m.Id == i)));
            }
        }

        [Fact]
        public void ABottomPlateCuttingAStudWithSeparateEndCutsRecordsTheInverseOnTheStudsStart()
        {
            using (var model = new FramedWallModel("Cut wall", 1.5))
            {
                var members = FrameWithMemberBodies(model);
                var frame = Assert.Single(TotalFrameUtils.GetTotalFramesFromElement(new FramingHost(model.Wall)));
                var stud = members.Single(f => Math.Abs(Axis(f).GetEndPoint(0).X - 3.5) < 1e-9);
                var bottomPlate = members.OrderBy(f => Axis(f).GetEndPoint(0).Z).First(f => Math.Abs(Axis(f).GetEndPoint(0).Z - Axis(f).GetEndPoint(1).Z) < 1e-9);
                // The stud's start stands on the bottom plate; its inverse switches, both off.
                Assert.True(Axis(stud).GetEndPoint(0).Z < Axis(stud).GetEndPoint(1).Z);
                // Both inverse flags start at 0, so any 1 read later can only have come from the
                // cutter.
                stud.AddParameter(new Parameter(CncConnectionInverse.InverseStartConnection, StorageType.Integer, 0));
                stud.AddParameter(new Parameter(CncConnectionInverse.InverseEndConnection, StorageType.Integer, 0));
                // Global state. The finally block resets it to these values, so later tests in the
                // same process do not run with steel or separate end cuts.
                GLOBAL_STATE.WPT = WallPlusType.Steel;
                GLOBAL_SETTINGS.AllowSeparateCutsOnEnd = true;
                try
                {
                    // The bottom plate cuts the stud, so the inverse flag is set only on the end
                    // that touches the plate, the start.
                    PlateCutterFactory.Create(BridgingCutType.BridgingElementCutsOtherElements, StudType.BottomStud, frame).Cut(bottomPlate, new[] { stud });
                    Assert.Equal(1, stud.LookupParameter(CncConnectionInverse.InverseStartConnection).AsInteger());
                    Assert.Equal(0, stud.LookupParameter(CncConnectionInverse.InverseEndConnection).AsInteger());

                    // Uncutting the bottom plate clears the start again and leaves a top plate's end.
                    stud.LookupParameter(CncConnectionInverse.InverseEndConnection).Set(1);
                    // Both ends are named, but only the start touches the bottom plate. The start
                    // is cleared, and the end's flag, set to 1 just above, is kept.
                    new BeamsUnCuterWithCNCInverse(StudType.BottomStud, frame, EndPointType.Both).Cut(bottomPlate, new[] { stud });
                    Assert.Equal(0, stud.LookupParameter(CncConnectionInverse.InverseStartConnection).AsInteger());
                    Assert.Equal(1, stud.LookupParameter(CncConnectionInverse.InverseEndConnection).AsInteger());
                }
                finally
                {
                    GLOBAL_SETTINGS.AllowSeparateCutsOnEnd = false;
                    GLOBAL_STATE.WPT = WallPlusType.WoodAndSteel;
                }
            }
        }
    }
}
