/*
 * Checks the per-layer data derived from a compound structure. Every test uses one wall type made
 * of a 0.05 exterior finish, a 0.2 structural core and a 0.02 interior finish, with one shell
 * layer on each side. The data is read both from the type and from a wall placed with it. Layer
 * widths, offsets from the exterior face, core flags, curve offsets from the wall's location line
 * and the curtain-wall width callback are all compared within a 1e-9 tolerance.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using Xunit;

namespace BelveTra.Tests.CompoundStructureExtensions
{
    public class CompoundLayerTests
    {
        private readonly Document _doc = new Document();
        private readonly WallType _type;

        // Exterior finish 0.05, structural core 0.2, interior finish 0.02.
        public CompoundLayerTests()
        {
            // The type width equals the sum of the three layers: 0.05 + 0.2 + 0.02 = 0.27.
            _type = new WallType(_doc) { Width = 0.27 };
            var structure = CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer>
            {
                new CompoundStructureLayer(0.05, MaterialFunctionAssignment.Finish1, ElementId.InvalidElementId),
                new CompoundStructureLayer(0.2, MaterialFunctionAssignment.Structure, ElementId.InvalidElementId),
                new CompoundStructureLayer(0.02, MaterialFunctionAssignment.Finish2, ElementId.InvalidElementId)
            });
            // One shell layer on each side leaves the middle layer as the only one inside the core
            // boundary.
            structure.SetNumberOfShellLayers(ShellLayerType.Exterior, 1);
            structure.SetNumberOfShellLayers(ShellLayerType.Interior, 1);
            _type.SetCompoundStructure(structure);
        }

        [Fact]
        public void TypeLayersKeepWidthsOffsetsAndCoreFlags()
        {
            var layers = HostObjectProfileUtilities.GetAllLayers((HostObjAttributes)_type);

            Assert.Equal(new[] { 0.05, 0.2, 0.02 }, layers.Select(l => l.Layer.Width).ToArray());
            // Each offset is the sum of the widths before that layer: 0, then 0.05, then 0.05 +
            // 0.2 = 0.25.
            Assert.Equal(new[] { 0.0, 0.05, 0.25 }, layers.Select(l => l.DistanceFromExternalToCenter).ToArray(), new ToleranceComparer());
            Assert.Equal(new[] { false, true, false }, layers.Select(l => l.IsInCoreBoundary).ToArray());
            // The core counts as exterior-side here along with the finish layer, and only the
            // interior finish is false.
            Assert.Equal(new[] { true, true, false }, layers.Select(l => l.IsExteriorFromCore).ToArray());
            Assert.Equal(new[] { 0, 1, 2 }, layers.Select(l => l.LayerIndexByLayer).ToArray());
        }

        [Fact]
        public void WallLayersRunOffsetFromTheLocationLineTowardTheExterior()
        {
            var level = Level.Create(_doc, 0);
            var wall = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), _type.Id, level.Id, 10, 0, false, false);

            var offsets = HostObjectProfileUtilities.GetAllLayers(wall).Select(l => l.CenterCurve.GetEndPoint(0).DotProduct(wall.Orientation)).ToArray();
            // With the location line at mid-width, 0.135 from the exterior face, each layer centre
            // sits at 0.135 minus its centre depth. The exterior finish gives 0.135 − 0.025 =
            // 0.11, the core gives 0.135 − 0.15 = −0.015, and the interior finish gives 0.135 −
            // 0.26 = −0.125. A positive value lies toward the wall's Orientation.
            Assert.Equal(new[] { 0.11, -0.015, -0.125 }, offsets, new ToleranceComparer());

            // The core curve is the middle layer's centre line, so it shares the −0.015 offset and
            // reports the core's 0.2 width.
            var core = HostObjectProfileUtilities.GetCoreLayerCurve(wall, out double width);
            Assert.Equal(0.2, width, 9);
            Assert.Equal(-0.015, core.GetEndPoint(0).DotProduct(wall.Orientation), 9);
            Assert.True(HostObjectProfileUtilities.ValidateCoreLayers(wall, out string message) && message == "");
        }

        [Fact]
        public void CurtainWallLayersTakeTheWidthsGivenByTheCallback()
        {
            var wall = Wall.Create(_doc, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), _type.Id, Level.Create(_doc, 0).Id, 10, 0, false, false);
            // The callback is static, so the finally block clears it and leaves other tests
            // unaffected.
            CompoundStructureLayerInfo.GetLayerWidthForCurtainWallCallback = (w, l) => 0.1;
            try
            {
                var layers = CompoundStructureLayerInfo.GetDummyCurtainWallCompoundStructureLayerInfo(_type, wall);
                Assert.All(layers, l => Assert.Equal(0.1, l.Layer.Width, 9));
            }
            finally { CompoundStructureLayerInfo.GetLayerWidthForCurtainWallCallback = null; }
        }

        /// <summary>
        /// GetHashCode returns a constant so every pair is settled by the tolerant Equals rather
        /// than by hash buckets.
        /// </summary>
        private class ToleranceComparer : IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => System.Math.Abs(x - y) < 1e-9;
            public int GetHashCode(double obj) => 0;
        }
    }
}
