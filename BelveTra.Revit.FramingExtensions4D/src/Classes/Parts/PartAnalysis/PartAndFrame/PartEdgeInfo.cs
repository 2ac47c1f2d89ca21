/*
 * Holds one edge curve of a part's profile, with its position in the profile, its edge type and a
 * per-instance GUID. IsContaining decides whether another edge coincides with or overlaps this
 * one, so that shared edges between parts can be found.
 */
using BelveTra.Geometry;
using System;
using Autodesk.Revit.DB;
using BelveTra.Geometry.GeometryObjectComparison;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    /// <summary>
    /// contains info about part's edge curve of profile model, also has the type info
    /// </summary>
    public class PartEdgeInfo
    {
        public Curve EdgeCurve { get; set; }
        /// <summary>
        /// has info about position (top,bottom, left, rigth, side)
        /// </summary>
        public PartEdgePosition EdgePositionByProfile { get; set; } = PartEdgePosition.SideEdge;

        /// <summary>
        /// Each edge starts as FreeSideEdge until other code sets it otherwise.
        /// </summary>
        private PartEdgeType _edgeType = PartEdgeType.FreeSideEdge;
        public PartEdgeType EdgeType
        {
            get { return _edgeType; }
            set { _edgeType = value; }
        }

        public Solid EdgeSolid { get; set; }
        /// <summary>
        /// A new GUID is made for each instance, so two edges built from the same curve still get
        /// different ids.
        /// </summary>
        public string GUID { get; set; } = Guid.NewGuid().ToString();

        public EdgePosition Position { get; set; } = EdgePosition.Undifined;

        public PartEdgeInfo(Curve c, EdgePosition position)
        {
            this.EdgeCurve = c;
            this.Position = position;
        }

        /// <summary>
        /// True when the curves match in either direction within 0.0001, or when they are parallel
        /// within 0.01, intersect, and share a common line segment; any exception gives false.
        /// </summary>
        public bool IsContaining(PartEdgeInfo edge, XYZ partNormal)
        {
            try
            {
                if (EdgeCurve.IsCurvesEqualAnyDirection(edge.EdgeCurve, 0.0001))
                {
                    return true;
                }
                else if (EdgeCurve.AreParallel(edge.EdgeCurve, 0.01))
                {
                    if (EdgeCurve.GetCurvesIntersectionSetComparisonResult(edge.EdgeCurve).IsIntersectingAnyWay())
                    {
                        var v = EdgeCurve.GetVectorOfCurve();
                        //if lines are overlapping
                        var commonLine = LineUtils.GetCommonLine(EdgeCurve as Line, edge.EdgeCurve.MakeCurveGoDirection(v) as Line, partNormal, v.CrossProduct(partNormal), false);
                        if (commonLine != null) return true;
                        commonLine = LineUtils.GetCommonLine(EdgeCurve as Line, edge.EdgeCurve.MakeCurveGoDirection(v) as Line, partNormal, v.CrossProduct(partNormal).Negate(), false);
                        if (commonLine != null) return true;
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
