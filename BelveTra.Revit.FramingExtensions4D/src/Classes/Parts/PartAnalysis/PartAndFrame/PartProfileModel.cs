/*
 * Describes a part's outline split into bottom, top, left and right sides. Each side is a
 * PartSideInfo whose PartEdgeInfo edges are built from the profile's curves. The constructor also
 * stores the frame normal and finds the bottom-left corner point from those curves. AnalyseWith
 * compares this outline with another part's outline. Each edge here that an edge of the other part
 * contains is marked SideEdgeJoinsWithOtherPart on both parts, and the test uses the other part's
 * normal. Errors are swallowed throughout, so a failure leaves properties at defaults or null
 * instead of throwing.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    public class PartProfileModel
    {
        public ProfileCurveModel PartProfile { get; set; }

        public PartSideInfo Bottom { get; set; }
        public PartSideInfo Left { get; set; }
        public PartSideInfo Right { get; set; }
        public PartSideInfo Top { get; set; }

        /// <summary>
        /// Stays SideEdge when the parameterless constructor is used.
        /// </summary>
        public PartEdgePosition EdgePositionByProfile { get; set; } = PartEdgePosition.SideEdge;
        public XYZ Normal { get; set; }
        public XYZ BottomLeftPoint { get; set; }
        public bool IsCounterClockWise { get; set; }

        public PartProfileModel()
        {
        }

        public PartProfileModel(ProfileCurveModel partProfile, PartEdgePosition edgePositionByProfile, FrameVectors fv, bool isCounterClockwise)
        {
            // The sides must be built before GetBottomLeftPoint runs, because it reads their
            // curves. If partProfile is null, the first side access throws and the catch ends
            // construction, leaving the sides, Normal and BottomLeftPoint null.
            try
            {
                PartProfile = partProfile;
                EdgePositionByProfile = edgePositionByProfile;
                Bottom = new PartSideInfo(partProfile.BottomCurves, EdgePosition.Bottom);
                Top = new PartSideInfo(partProfile.TopCurves, EdgePosition.Top);
                Left = new PartSideInfo(partProfile.LeftSideCurves, EdgePosition.Left);
                Right = new PartSideInfo(partProfile.RightSideCurves, EdgePosition.Right);
                Normal = fv.Normal;
                IsCounterClockWise = isCounterClockwise;
                BottomLeftPoint = GetBottomLeftPoint(fv);
            }
            catch
            { }
        }

        /// <summary>
        /// Edges are appended in the order Bottom, Top, Right, Left. Null sides or null edge lists
        /// are skipped, so a model built with the parameterless constructor returns an empty list.
        /// </summary>
        public List<PartEdgeInfo> GetAllEdges()
        {
            List<PartEdgeInfo> result = new List<PartEdgeInfo>();

            if (Bottom != null && Bottom.Edges != null)
            { result.AddRange(Bottom.Edges); }

            if (Top != null && Top.Edges != null)
            { result.AddRange(Top.Edges); }

            if (Right != null && Right.Edges != null)
            { result.AddRange(Right.Edges); }

            if (Left != null && Left.Edges != null)
            { result.AddRange(Left.Edges); }

            return result;
        }

        /// <summary>
        /// Uses the same order and null handling as GetAllEdges but yields each edge's EdgeCurve.
        /// </summary>
        public List<Curve> GetAllCurves()
        {
            List<Curve> result = new List<Curve>();

            if (Bottom != null && Bottom.Edges != null)
            { result.AddRange(Bottom.Edges.Select(x => x.EdgeCurve)); }

            if (Top != null && Top.Edges != null)
            { result.AddRange(Top.Edges.Select(x => x.EdgeCurve)); }

            if (Right != null && Right.Edges != null)
            { result.AddRange(Right.Edges.Select(x => x.EdgeCurve)); }

            if (Left != null && Left.Edges != null)
            { result.AddRange(Left.Edges.Select(x => x.EdgeCurve)); }

            return result;
        }

        /// <summary>
        /// Changes both models, because overlapping edges of this part and of other are retagged.
        /// Nothing here resets the tag, so repeated calls only add marks.
        /// </summary>
        public void AnalyseWith(PartProfileModel other)
        {
            try
            {
                AnalyseWith(Bottom, other);
                AnalyseWith(Top, other);
                AnalyseWith(Left, other);
                AnalyseWith(Right, other);
            }
            catch
            { }
        }
        /// <summary>
        /// A throw while walking one side abandons only that side's remaining edges; the public
        /// AnalyseWith still moves on to the next side. A null other throws on the first edge and
        /// is swallowed the same way.
        /// </summary>
        private void AnalyseWith(PartSideInfo side, PartProfileModel other)
        {
            try
            {
                if (side != null && side.Edges != null)
                {
                    foreach (var edge in side.Edges)
                    {
                        var containingEdges = other.FindContainingEdges(edge);
                        if (containingEdges.Any())
                        {
                            edge.EdgeType = PartEdgeType.SideEdgeJoinsWithOtherPart;
                            containingEdges.ForEach(x => x.EdgeType = PartEdgeType.SideEdgeJoinsWithOtherPart);
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Runs on other, so IsContaining is given other's Normal rather than the calling part's.
        /// </summary>
        private List<PartEdgeInfo> FindContainingEdges(PartEdgeInfo edge)
        {
            List<PartEdgeInfo> result = new List<PartEdgeInfo>();

            try
            {
                result.AddRange(FindContainingEdges(Bottom, edge));
                result.AddRange(FindContainingEdges(Top, edge));
                result.AddRange(FindContainingEdges(Left, edge));
                result.AddRange(FindContainingEdges(Right, edge));
            }
            catch
            { }

            return result;
        }
        /// <summary>
        /// A null side throws at side.Edges and the catch returns an empty list, the same result as
        /// a side with no edges.
        /// </summary>
        private List<PartEdgeInfo> FindContainingEdges(PartSideInfo side, PartEdgeInfo edge)
        {
            List<PartEdgeInfo> result = new List<PartEdgeInfo>();
            try
            {
                foreach (var item in side.Edges)
                {
                    if (item.IsContaining(edge, Normal))
                    { result.Add(item); }
                }
            }
            catch
            { }

            return result;
        }

        /// <summary>
        /// Collects both ends of every curve, so corners shared by adjacent curves appear twice.
        /// The points are then sorted with a comparer built from fv.LeftToRight and fv.BottomToTop,
        /// and the first one is taken.
        /// </summary>
        public XYZ GetBottomLeftPoint(FrameVectors fv)
        {
            try
            {
                var pointList = new List<XYZ>();
                var curves = GetAllCurves();

                foreach (var curve in curves)
                {
                    pointList.Add(CurveUtils.GetEndPoint(curve, 0));
                    pointList.Add(CurveUtils.GetEndPoint(curve, 1));
                }

                var leftToRightComparer = new XYZ_ByMultipleDirectionComparer(fv.LeftToRight, fv.BottomToTop, null);

                pointList.Sort(leftToRightComparer);

                // With no curves this returns null, whereas an exception leads to XYZ.Zero below.
                return pointList.FirstOrDefault();
            }
            catch
            { }

            return XYZ.Zero;
        }
    }
}
