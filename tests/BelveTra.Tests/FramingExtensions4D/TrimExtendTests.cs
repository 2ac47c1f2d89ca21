/*
 * Tests the trim/extend-to-face tool on a wall framed by FramedWallModel. The tool's prompt reads
 * queued picks from the document's selection: a face reference first, then a member reference that
 * carries the point where it was picked. The height of that point against the face decides which
 * part of the stud is kept. The steel case calls TrimExtend directly with a plane and changes the
 * global wall tool type, which FramedWallModel's Dispose sets back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.TrimExtend;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class TrimExtendTests
    {
        /// <summary>The stud at 3.5 ft of a framed wall, a low wall across it whose top face is 6 ft up, and the face and the stud (picked at the given height) queued as the user's picks.</summary>
        private static FamilyInstance PickStudAndLowWallTop(FramedWallModel model, UIDocument uiDoc, double pickedHeight)
        {
            var doc = model.Doc;
            new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
            var stud = doc.Elements.OfType<FamilyInstance>().Single(f => Math.Abs(Axis(f).GetEndPoint(0).X - 3.5) < 1e-9);
            // The low wall runs across the main wall's line at x = 3, and its 6 ft height puts its
            // top face at z = 6, between the stud's ends at about 0.07 and 7.93.
            var low = Wall.Create(doc, Line.CreateBound(new XYZ(3, -2, 0), new XYZ(3, 2, 0)), model.Wall.WallType.Id, model.Level.Id, 6, 0, false, false);
            // Single needs exactly one upward-facing planar face on the low wall's solids, or the
            // helper throws.
            var top = low.get_Geometry(new Options { ComputeReferences = true }).OfType<Solid>().SelectMany(s => s.Faces.Cast<Face>())
                .OfType<PlanarFace>().Single(f => f.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ));
            // The face is queued before the member because that is the order the prompt reads them
            // in; the cancel test depends on this.
            uiDoc.Selection.Picks.Enqueue(top.Reference);
            // GlobalPoint is the pick location: a height below 6 keeps the stud's lower part, and
            // a height above 6 keeps its upper part.
            uiDoc.Selection.Picks.Enqueue(new Reference(stud) { GlobalPoint = new XYZ(3.5, 0, pickedHeight) });
            return stud;
        }

        private static Curve Axis(FamilyInstance f) => ((LocationCurve)f.Location).Curve;

        [Fact]
        public void AStudPickedBelowAFaceIsTrimmedToItAndPinnedAgain()
        {
            using (var model = new FramedWallModel("Trim wall", 1.5))
            {
                var uiDoc = new UIDocument(model.Doc);
                var stud = PickStudAndLowWallTop(model, uiDoc, 3);

                Assert.Equal(Result.Succeeded, new TrimExtendToFace(uiDoc).PromptToTrim());

                // Its foot stays on the bottom plate's centre line.
                Assert.Equal(45 / 304.8 / 2, Axis(stud).GetEndPoint(0).Z, 6);
                // Picked at 3, below the face, so the head comes down to the face at z = 6.
                Assert.Equal(6, Axis(stud).GetEndPoint(1).Z, 6);
                Assert.True(stud.Pinned);
            }
        }

        [Fact]
        public void ThePickedPartOfTheMemberIsKeptSoAPickAboveTheFaceMovesTheLowerEnd()
        {
            using (var model = new FramedWallModel("Trim wall", 1.5))
            {
                var uiDoc = new UIDocument(model.Doc);
                var stud = PickStudAndLowWallTop(model, uiDoc, 7);

                Assert.Equal(Result.Succeeded, new TrimExtendToFace(uiDoc).PromptToTrim());

                // Its head stays on the top plate's centre line.
                Assert.Equal(6, Axis(stud).GetEndPoint(0).Z, 6);
                // Picked at 7, above the face, so the foot rises to 6 instead.
                Assert.Equal(8 - 45 / 304.8 / 2, Axis(stud).GetEndPoint(1).Z, 6);
            }
        }

        /// <summary>Two studs, with a start cut of 0.3 left from before, trimmed at their feet to a face raked across
        /// the wall, the first with the wood tool and the second with the steel tool: both get the face's cut.</summary>
        [Fact]
        public void AStudTrimmedAtItsFootGetsTheFacesStartCutWithTheSteelToolToo()
        {
            using (var model = new FramedWallModel("Trim wall", 1.5))
            {
                var uiDoc = new UIDocument(model.Doc);
                new MultiHostFramingService(uiDoc).FrameHostObjects(new List<FramingHost> { new FramingHost(model.Wall) }, FrameLayerType.Frame);
                // X between 2 and 7 with the foot below 1 ft leaves out the end studs at 0.07 and
                // 9.93; the plates fail the X test too, since both run from near x = 0.
                var studs = model.Doc.Elements.OfType<FamilyInstance>().Where(f => Axis(f).GetEndPoint(0).X > 2 && Axis(f).GetEndPoint(0).X < 7 && Axis(f).GetEndPoint(0).Z < 1)
                    .OrderBy(f => Axis(f).GetEndPoint(0).X).Take(2).ToList();
                // On the wall's line (y = 0) the raked plane -y + 2(z - 2) = 0 is met at z = 2, so
                // the foot end moves there while the pick at z = 6 keeps the upper part.
                var raked = Plane.CreateByNormalAndOrigin(new XYZ(0, -1, 2).Normalize(), new XYZ(0, 0, 2));
                Func<FamilyInstance, double> trim = stud =>
                {
                    // An old start cut of 0.3 is set first, so the assertion can tell whether the
                    // trim rewrote the parameter.
                    stud.AddParameter(new Parameter(GLOBAL_PARAMETERS.SLOPE_ANGLE_START, StorageType.Double, 0.3));
                    var extended = false;
                    new TrimExtendToFace(uiDoc).TrimExtend(stud, raked, new XYZ(Axis(stud).GetEndPoint(0).X, 0, 6), ref extended);
                    Assert.True(extended);
                    return stud.LookupParameter(GLOBAL_PARAMETERS.SLOPE_ANGLE_START).AsDouble();
                };

                var wood = trim(studs[0]);
                // Only the second stud is trimmed with the steel tool; Dispose sets the tool back
                // to WoodAndSteel.
                GLOBAL_STATE.WPT = WallPlusType.Steel;
                var steel = trim(studs[1]);

                // The wood trim must replace the old 0.3, and the steel trim must give the same
                // cut to nine places.
                Assert.NotEqual(0.3, wood, 6);
                Assert.Equal(wood, steel, 9);
            }
        }

        [Fact]
        public void NothingPickedAfterTheFaceCancelsTheCommand()
        {
            using (var model = new FramedWallModel("Trim wall", 1.5))
            {
                var uiDoc = new UIDocument(model.Doc);
                var stud = PickStudAndLowWallTop(model, uiDoc, 3);
                // Only the face stays in the queue, so the prompt finds no member pick.
                var face = uiDoc.Selection.Picks.Dequeue(); uiDoc.Selection.Picks.Clear(); uiDoc.Selection.Picks.Enqueue(face);

                Assert.Equal(Result.Cancelled, new TrimExtendToFace(uiDoc).PromptToTrim());
                // The head is still on the top plate's centre line, so the cancelled command left
                // the stud unchanged.
                Assert.Equal(8 - 45 / 304.8 / 2, Axis(stud).GetEndPoint(1).Z, 6);
            }
        }
    }
}
