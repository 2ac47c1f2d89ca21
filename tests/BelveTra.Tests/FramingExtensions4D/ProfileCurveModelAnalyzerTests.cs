/*
 * Checks how a closed profile is split into left, right, top and bottom curves, judged against a
 * frame's left-to-right and bottom-to-top vectors. It also checks that offsetting an opening's
 * curve model keeps sides made of several segments. The first test gives a wall a box body, takes
 * its vectors from the frame vector provider chain and its profile from BaseProfileManager. The
 * second test feeds a gable loop built by hand. The third calls the offsetter directly on a model
 * built by hand.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Providers.FrameVectorsProviders;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using Xunit;

namespace BelveTra.Tests.FramingExtensions4D
{
    public class ProfileCurveModelAnalyzerTests
    {
        [Fact]
        public void WallProfileSplitsIntoOneCurvePerSideWithTopAndBottomAlongTheWall()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(doc).Id, level.Id, 8, 0, false, false);
            // The stand-in wall has no geometry of its own: give it its 10 x 0.5 x 8 body.
            var outline = new XYZ[] { new XYZ(0, -0.25, 0), new XYZ(10, -0.25, 0), new XYZ(10, 0.25, 0), new XYZ(0, 0.25, 0) };
            // Each corner is joined to the next one, and the index wraps with % 4, so the last
            // edge runs from (0, 0.25) back to (0, -0.25) and closes the rectangle.
            var loop = CurveLoop.Create(outline.Select((q, i) => (Curve)Line.CreateBound(q, outline[(i + 1) % 4])).ToList());
            // Extruding 8 along +Z gives the body a height from 0 to 8, and the profile's top and
            // bottom are checked against those heights below.
            wall.GeometryObjects.Add(GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, 8));
            // The frame vectors come from the wall's geometry, so the body must be added before
            // they are provided.
            var fv = new HostObjectFrameVectorsProviderChainedFactory().Construct().Provide(wall);

            var profile = BaseProfileManager.CalculateProfile(wall, null, null);
            var model = ProfileCurveModelAnalyzer.GetProfileCurveModel(profile, null, fv.LeftToRight, fv.BottomToTop);

            Assert.Single(model.LeftSideCurves);
            Assert.Single(model.RightSideCurves);
            Assert.Single(model.TopCurves);
            Assert.Single(model.BottomCurves);
            Assert.Equal(0, model.BottomCurves[0].GetEndPoint(0).Z, 6);
            Assert.Equal(8, model.TopCurves[0].GetEndPoint(0).Z, 6);
            // Both the top and the bottom curve must run in the LeftToRight direction, whatever
            // direction the profile loop uses.
            foreach (var c in new[] { model.TopCurves[0], model.BottomCurves[0] })
                Assert.True((c.GetEndPoint(1) - c.GetEndPoint(0)).Normalize().IsAlmostEqualTo(fv.LeftToRight));
            // The left side comes first along LeftToRight: its start point gives a smaller dot
            // product with LeftToRight than the right side's start point does.
            Assert.True(fv.LeftToRight.DotProduct(model.LeftSideCurves[0].GetEndPoint(0)) <
                        fv.LeftToRight.DotProduct(model.RightSideCurves[0].GetEndPoint(0)));
        }

        [Fact]
        public void GableProfileGivesTwoTopCurvesPointingAlongTheFrame()
        {
            // A gable wall outline, walked like a face's outer loop.
            var p = new[] { new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(10, 0, 6), new XYZ(5, 0, 9), new XYZ(0, 0, 6) };
            // The loop runs along the base from x = 0 to x = 10, up to the eave at height 6, to
            // the apex (5, 0, 9), and back down to the other eave; the % p.Length closes it from
            // (0, 0, 6) back to the origin.
            var loop = new CurveArray();
            for (int i = 0; i < p.Length; i++)
                loop.Append(Line.CreateBound(p[i], p[(i + 1) % p.Length]));

            // With X as left-to-right and Z as up, the two sloped edges both become top curves,
            // and the vertical edges at x = 0 and x = 10 become the sides.
            var model = ProfileCurveModelAnalyzer.GetProfileCurveModel(loop, null, XYZ.BasisX, XYZ.BasisZ);

            Assert.Equal(2, model.TopCurves.Count);
            Assert.Single(model.BottomCurves);
            Assert.Single(model.LeftSideCurves);
            Assert.Single(model.RightSideCurves);
            Assert.Equal(0, model.LeftSideCurves[0].GetEndPoint(0).X, 6);
            Assert.Equal(10, model.RightSideCurves[0].GetEndPoint(0).X, 6);
            // Every top curve is made to run toward +X. The first one starts at x = 0, so the top
            // curves are listed from left to right: eave to apex, then apex to eave.
            Assert.True(model.TopCurves.All(c => c.GetEndPoint(1).X > c.GetEndPoint(0).X));
            Assert.Equal(0, model.TopCurves[0].GetEndPoint(0).X, 6);
            Assert.True(model.BottomCurves[0].GetEndPoint(1).X > model.BottomCurves[0].GetEndPoint(0).X);
        }

        [Fact]
        public void OpeningOffsetKeepsBothSegmentsOfATwoPieceSide()
        {
            // A 2 x 2 opening whose left and right sides are each drawn as two 1-unit segments.
            Line L(double x0, double z0, double x1, double z1) => Line.CreateBound(new XYZ(x0, 0, z0), new XYZ(x1, 0, z1));
            // Each side is given as two segments, bottom piece first, so the assertions below can
            // check that both pieces survive in order.
            var model = new ProfileCurveModel
            {
                BottomCurves = new List<Curve> { L(0, 0, 2, 0) },
                TopCurves = new List<Curve> { L(0, 2, 2, 2) },
                LeftSideCurves = new List<Curve> { L(0, 0, 0, 1), L(0, 1, 0, 2) },
                RightSideCurves = new List<Curve> { L(2, 0, 2, 1), L(2, 1, 2, 2) },
            };
            var fv = new FrameVectorBase { LeftToRight = XYZ.BasisX, BottomToTop = XYZ.BasisZ, Normal = XYZ.BasisY };

            // The offsets are left at their defaults, so only the shape of the model, not its
            // size, is being tested.
            ProfileCurveModelOffseter.OffsetProfileCurveModel(model, new OpeningOffsets(), fv);

            // After offsetting, each side still has two segments spanning heights 0 to 1 and 1 to
            // 2, so the two-piece sides were neither merged nor cut down to one segment.
            foreach (var side in new[] { model.LeftSideCurves, model.RightSideCurves })
            {
                Assert.Equal(0, side[0].GetEndPoint(0).Z, 6);
                Assert.Equal(1, side[0].GetEndPoint(1).Z, 6);
                Assert.Equal(1, side[1].GetEndPoint(0).Z, 6);
                Assert.Equal(2, side[1].GetEndPoint(1).Z, 6);
            }
        }
    }
}
