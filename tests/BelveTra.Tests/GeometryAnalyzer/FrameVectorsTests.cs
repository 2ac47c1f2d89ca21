/*
 * Checks the frame vectors for a wall 10 long along X. BottomToTop must be +Z, while LeftToRight
 * and Normal may point either way along X and Y. They stay tied by LeftToRight = −Normal × Z: with
 * Normal = +Y, Y × Z = X, so LeftToRight is −X. The same provider chain returns null for a Level.
 */
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Providers.FrameVectorsProviders;
using Xunit;

namespace BelveTra.Tests.GeometryAnalyzer
{
    public class FrameVectorsTests
    {
        [Fact]
        public void WallFrameRunsAlongTheWallUpwardsAndAcrossIt()
        {
            var doc = new Document();
            var level = Level.Create(doc, 0);
            var wall = Wall.Create(doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), new WallType(doc).Id, level.Id, 10, 0, false, false);

            var frames = new HostObjectFrameVectorsProviderChainedFactory().Construct();
            var frame = frames.Provide(wall);

            Assert.True(frame.BottomToTop.IsAlmostEqualTo(XYZ.BasisZ));
            Assert.True(frame.LeftToRight.IsAlmostEqualTo(XYZ.BasisX) || frame.LeftToRight.IsAlmostEqualTo(-XYZ.BasisX));
            Assert.True(frame.Normal.IsAlmostEqualTo(XYZ.BasisY) || frame.Normal.IsAlmostEqualTo(-XYZ.BasisY));
            Assert.True(frame.LeftToRight.IsAlmostEqualTo(-frame.Normal.CrossProduct(XYZ.BasisZ)));
            Assert.Null(frames.Provide(level));
        }
    }
}
