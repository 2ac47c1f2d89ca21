using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.InsertExtensions.Model;
using BelveTra.Revit.InsertExtensions.Model.Hosts;

namespace BelveTra.Revit.InsertExtensions.Insertion.SmartRotateFlip
{
    /// <summary>
    /// То же самое что и с полным интерфейсом, но с условием, что контур не пересекается, а просто сходится встык (это наперед вроде нигде не учитывалось)
    /// т.с., бывает так, что поворачивается деталь с боков, но поворот ошибочен, а корректным было бы просто отразить в плане, а не повернуть на 180
    /// </summary>
    public class AdditionalFliperThenLtButtJoins : AdditionalFliperBase
    {
        /// <summary>
        /// Receives the rule that picks between the side and height branches below.
        /// </summary>
        public AdditionalFliperThenLtButtJoins(SDRule rule) : base(rule)
        { }

        public void FlipRotateIfNeeded(FamilyInstance detail, InsertInfo insertInfo, ElementHost elementHost)
        {
            // Only a butt join triggers this fliper; a missing insertion or end data is treated as
            // no butt join and nothing changes.
            if (insertInfo?.Insertion?.HostConnectionEndData?.IsButtJoin == true && Rule.IsSideRule())
            {
                FlipRotateIfNeededSideFaces(detail, insertInfo, elementHost);
            }

            // The height rule runs the same side-face check as the side rule, so when both hold
            // the hand is tested twice, each time against the orientation left by the first pass.
            if (insertInfo?.Insertion?.HostConnectionEndData?.IsButtJoin == true && Rule.IsHeightRule())
            {
                FlipRotateIfNeededSideFaces(detail, insertInfo, elementHost);
            }
        }

        private void FlipRotateIfNeededSideFaces(FamilyInstance detail, InsertInfo insertInfo, ElementHost elementHost)
        {
            if (detail != null)
            {
                // Regenerate first so HandOrientation reflects any flip or rotation done earlier
                // in this transaction.
                DocumentRefreshUtils.RegenerateDocument(detail.Document);

                XYZ vectorHand = detail.HandOrientation; // не поварачиваемся в зависимости от поворота плоскости, поворачиваемся в зависимости от поворота детали

                // When the reference direction is flagged as wrong, the hand vector cannot be
                // compared, so the detail is left as placed.
                if (!insertInfo.InsertDetailReferenceDirectionIsBuged())
                {
                    // For a butt join the hand must point from the intersection toward the
                    // connected element; otherwise a mirror flip is used instead of a 180-degree
                    // turn.
                    if (!VectorUtils.IsVectorPointingToSide(vectorHand, insertInfo.Insertion.HostConnectionEndData.DirectionFromIntersectionToConnectedElement))
                    {
                        FlipHand(detail);
                    }
                }
            }
        }
    }
}
