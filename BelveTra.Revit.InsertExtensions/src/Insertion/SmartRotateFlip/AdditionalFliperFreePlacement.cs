/*
 * Adjusts a freely placed detail after insertion. For side and height rules it first sets the
 * work-plane flip from the value the insertion computes along the face searching line. It then
 * flips the hand when VectorUtils.IsVectorPointingToSide reports false for the detail's hand and
 * the host curve direction. Each step regenerates the document before reading orientation, so
 * earlier changes are seen. Rules that are neither side nor height leave the detail untouched.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;

namespace BelveTra.Revit.InsertExtensions.Insertion.SmartRotateFlip
{
    public class AdditionalFliperFreePlacement : AdditionalFliperBase
    {
        public AdditionalFliperFreePlacement(SDRule rule) : base(rule)
        { }

        /// <summary>
        /// For side or height rules the detail must be non-null, because FlipWorkPlane reads
        /// detail.Document without a null check.
        /// </summary>
        public void FlipRotateIfNeeded(FamilyInstance detail, InsertInfo insertInfo, ElementHost elementHost)
        {
            if (Rule.IsSideRule() || Rule.IsHeightRule())
            {
                FlipWorkPlane(detail, insertInfo);
            }

            if (Rule.IsSideRule())
            {
                FlipRotateHandToPointToLengthDirection(detail, insertInfo, elementHost);
            }

            if (Rule.IsHeightRule())
            {
                FlipRotateHandToPointToLengthDirection(detail, insertInfo, elementHost);
            }
        }

        private static void FlipWorkPlane(FamilyInstance detail, InsertInfo insertInfo)
        {
            DocumentRefreshUtils.RegenerateDocument(detail.Document);

            // The flip is assigned outright rather than toggled, so calling this again gives the
            // same result.
            detail.IsWorkPlaneFlipped = insertInfo.Insertion.GetFlipWorkPlaneValue(detail, insertInfo.FaceSearchingLine);
        }

        private void FlipRotateHandToPointToLengthDirection(FamilyInstance detail, InsertInfo insertInfo, ElementHost elementHost)
        {
            // A null detail is ignored here.
            if (detail != null)
            {
                DocumentRefreshUtils.RegenerateDocument(detail.Document);

                XYZ vectorHand = detail.HandOrientation; // не поварачиваемся в зависимости от поворота плоскости, поворачиваемся в зависимости от поворота детали

                // No hand flip happens while InsertDetailReferenceDirectionIsBuged returns true.
                if (!insertInfo.InsertDetailReferenceDirectionIsBuged())
                {
                    if (!VectorUtils.IsVectorPointingToSide(vectorHand, elementHost.LengthCurve.Direction))
                    {
                        FlipHand(detail);
                    }
                }
            }
        }
    }
}
