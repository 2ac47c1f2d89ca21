/*
 * Applies extra hand, facing and work-plane flips to a placed detail after insertion, based on how
 * the host's end is joined. AdditionalFliperOnLTAndButtAndOtherConnections picks the flipper. An
 * LT connection, meaning host end data with a direction to the connected element, goes to the
 * butt-join flipper or to AdditionalFliperThenLTJoins; anything else goes to the free-placement
 * flipper. AdditionalFliperBase holds the rule and the FlipHand and FlipFacing helpers used by
 * AdditionalFliperThenLTJoins, which reads orientations only after regenerating the document, so
 * each check sees the flips made before it.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Revit.InsertExtensions.Intersections;

namespace BelveTra.Revit.InsertExtensions.Insertion.SmartRotateFlip
{
    public class AdditionalFliperBase
    {
        /// <summary>
        /// Read by the subclass to choose between side and height handling.
        /// </summary>
        protected SDRule Rule;

        public AdditionalFliperBase(SDRule rule)
        {
            Rule = rule;
        }

        /// <summary>
        /// A null detail, or one that cannot flip, is left as is. The document is regenerated only
        /// when flipHand reports a change, so orientations read afterwards reflect the flip; any
        /// exception is swallowed.
        /// </summary>
        protected void FlipHand(FamilyInstance detail)
        {
            try
            {
                if (detail?.CanFlipHand ?? false)
                {
                    if (detail.flipHand())
                    {
                        DocumentRefreshUtils.RegenerateDocument(detail.Document);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern as FlipHand, applied to the facing orientation.
        /// </summary>
        protected void FlipFacing(FamilyInstance detail)
        {
            try
            {
                if (detail?.CanFlipFacing ?? false)
                {
                    if (detail.flipFacing())
                    {
                        DocumentRefreshUtils.RegenerateDocument(detail.Document);
                    }
                }
            }
            catch
            {
            }
        }
    }
    public class AdditionalFliperOnLTAndButtAndOtherConnections
    {
        /// <summary>
        /// IsButtJoin is read from HostConnectionEndData only after IsLtConnection has shown that
        /// the data is not null.
        /// </summary>
        public void FlipRotateIfNeeded(SDRule rule, FamilyInstance detail, InsertInfo insertInfo, ElementHost elementHost)
        {
            if (IsLtConnection(insertInfo))
            {
                if (insertInfo.Insertion.HostConnectionEndData.IsButtJoin)
                {
                    new AdditionalFliperThenLtButtJoins(rule).FlipRotateIfNeeded(detail, insertInfo, elementHost);
                }
                else
                {
                    new AdditionalFliperThenLTJoins(rule).FlipRotateIfNeeded(detail, insertInfo, elementHost);
                }
            }
            else
            {
                new AdditionalFliperFreePlacement(rule).FlipRotateIfNeeded(detail, insertInfo, elementHost);
            }
        }

        private static bool IsLtConnection(InsertInfo insertInfo)
        {
            return insertInfo.Insertion.HostConnectionEndData?.DirectionFromIntersectionToConnectedElement != null;
        }
    }

    public class AdditionalFliperThenLTJoins : AdditionalFliperBase
    {
        public AdditionalFliperThenLTJoins(SDRule rule) : base(rule) { }

        /// <summary>
        /// A side rule only checks the hand. A height rule regenerates, sets the work-plane flip
        /// from the insertion's searching line, then checks the hand and then the facing. A rule
        /// that is both runs the hand check twice, and a rule that is neither leaves the detail
        /// unchanged.
        /// </summary>
        public void FlipRotateIfNeeded(FamilyInstance detail, InsertInfo insertInfo, ElementHost elementHost)
        {
            bool isLtConnection = IsLtConnection(insertInfo);
            if (isLtConnection )
            {
                if (Rule.IsSideRule())
                {
                    FlipRotateIfNeededSideFaces(detail, insertInfo, elementHost);
                }
                if (Rule.IsHeightRule())
                {
                    DocumentRefreshUtils.RegenerateDocument(detail.Document);
                    detail.IsWorkPlaneFlipped = insertInfo.Insertion.GetFlipWorkPlaneValue(detail, insertInfo.FaceSearchingLine);
                    FlipRotateIfNeededSideFaces(detail, insertInfo, elementHost);
                    FlipRotateIfNeededTopFaces( detail, insertInfo, elementHost);
                }
            }
        }

        private static bool IsLtConnection(InsertInfo insertInfo)
        {
            return insertInfo.Insertion.HostConnectionEndData?.DirectionFromIntersectionToConnectedElement != null;
        }

        private void FlipRotateIfNeededSideFaces(FamilyInstance detail, InsertInfo insertInfo, ElementHost elementHost)
        {
            if (detail != null)
            {
                bool isLtConnection = IsLtConnection(insertInfo);
                if (isLtConnection)
                {
                    DocumentRefreshUtils.RegenerateDocument(detail.Document);
                    XYZ hand = detail.HandOrientation;
                    // When InsertDetailReferenceDirectionIsBuged returns true, no flip is made.
                    bool detailBugedLogical = insertInfo.InsertDetailReferenceDirectionIsBuged();
                    if (!detailBugedLogical)
                    {
                        if (insertInfo.Insertion.HostConnectionEndData != null)
                        {
                            var locationLine = ConnectionFinderByRule.GetMainElementLocationLineForConnectionAnalysis(elementHost);
                            // The reference vector comes from the host's location line at the
                            // connected end; for byPassJoining and type57 the line's own direction
                            // is used instead.
                            var vectorOfCurve = VectorUtils.GetVectorOfCurveFromEndPoint(locationLine, insertInfo.Insertion.HostConnectionEndData.ConnectedEndIndex);
                            if (insertInfo.Insertion.HostConnectionEndData.ConnectionType == ConnectionDirection.byPassJoining 
                                || insertInfo.Insertion.HostConnectionEndData.ConnectionType == ConnectionDirection.type57)
                            {
                                vectorOfCurve = locationLine.Direction;
                            }

                            // Only a hand opposite the vector, as judged by IsVectorsEqual, is
                            // flipped, which turns it to match: with vector (1,0,0), hand (-1,0,0)
                            // is flipped, while hand (0,1,0) or (1,0,0) is left.
                            if (VectorUtils.IsVectorsEqual(hand, vectorOfCurve.Negate()))
                            {
                                FlipHand(detail);
                            }
                        }
                    }
                }
            }
        }

        private void FlipRotateIfNeededTopFaces(FamilyInstance detail, InsertInfo insertInfo, ElementHost elementHost)
        {
            if (detail != null)
            {
                bool isLtConnection = IsLtConnection(insertInfo);
                if (isLtConnection)
                {
                    DocumentRefreshUtils.RegenerateDocument(detail.Document);
                    XYZ facing = detail.FacingOrientation;
                    bool detailBugedLogical = insertInfo.InsertDetailReferenceDirectionIsBuged();
                    if (!detailBugedLogical)
                    {
                        if(insertInfo.Insertion.HostConnectionEndData?.DirectionFromIntersectionToConnectedElement != null)
                        {
                            // Facing is flipped when IsVectorPointingToSide returns false for it
                            // and the direction from the intersection to the connected element,
                            // with a tolerance argument of 0.
                            if (!VectorUtils.IsVectorPointingToSide(facing, insertInfo.Insertion.HostConnectionEndData.DirectionFromIntersectionToConnectedElement, 0d))
                            {
                                FlipFacing(detail);
                            }
                        }
                    }
                }
            }
        }
    }
}
