using Autodesk.Revit.DB;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// Gives the layer of the connecting wall that a wall's layer joins: the given layer when it
    /// is a layer of the connecting wall (it runs along that wall), else the connecting wall's
    /// core layer, which the layers of a wall ending at another wall meet.
    /// </summary>
    public static class IConnectingLayerInfoFactory
    {
        public static IConnectingLayerInfo Create(Wall connectingWall, Wall wall, CompoundStructureLayerInfo layer, XYZ wallVectorBack, XYZ connectingWallVector,
            bool isEndToSurface, bool isLJoin = false)
        {
            var connectingCurve = (connectingWall.Location as LocationCurve)?.Curve;
            bool layerRunsAlongConnectingWall = layer?.CenterCurve != null && connectingCurve != null
                && VectorUtils.GetVectorOfCurve(layer.CenterCurve).IsVectorsEqualAnySide(VectorUtils.GetVectorOfCurve(connectingCurve));

            var connectingLayer = layerRunsAlongConnectingWall ? layer : HostObjectProfileUtilities.GetCoreLayer(connectingWall, true, true);
            return new ConnectingLayerInfo(connectingLayer);
        }

        private class ConnectingLayerInfo : IConnectingLayerInfo
        {
            private readonly CompoundStructureLayerInfo _layer;

            public ConnectingLayerInfo(CompoundStructureLayerInfo layer)
            {
                _layer = layer;
            }

            public Curve LayerCurve => _layer?.CenterCurve;

            public double Width => _layer?.Layer?.Width ?? 0;

            public CompoundStructureLayerInfo GetLayer() => _layer;

            /// <summary>
            /// Where the curve, taken to the layer curve's height and both continued past their
            /// ends, meets the layer curve; null when they do not meet.
            /// </summary>
            public XYZ GetIntersection(Curve curve)
            {
                if (LayerCurve == null || curve == null) return null;

                var lift = XYZ.BasisZ * (LayerCurve.GetEndPoint(0).Z - curve.GetEndPoint(0).Z);
                var atLayerHeight = curve.CreateTransformed(Transform.CreateTranslation(lift));
                return Unbound(LayerCurve).GetCurvesIntersectionPoint(Unbound(atLayerHeight));
            }

            public XYZ Project(XYZ point)
            {
                return LayerCurve == null ? null : Unbound(LayerCurve).Project(point)?.XYZPoint;
            }

            private static Curve Unbound(Curve curve)
            {
                return curve is Line line ? line.MakeLineUnbound() : curve;
            }
        }
    }
}
