/*
 * Places family details on vertical MEP hosts. If any requested point has no side validator, or no
 * vector to a connected element, the whole batch goes to a plain DetailInserter given the same
 * rule. Otherwise each point's connected-element vector is turned into the face normal the family
 * needs, and insert positions are found against that normal. The positions are grouped by normal,
 * placed one at a time, and passed through AfterInsertDetails.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Revit.InsertExtensions.Model.Interfaces;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Insertion.Inserters
{
    /// <summary>
    /// вставляем в торцы вертикальных MEP, для которых нельзя выставить местонахождение детали относительно стены 
    /// (ну то есть можно выставить (через depth), но прога не сможет правильно определить напольное/потолочное крепление для расчета толщины железки)
    /// </summary>
    public class VerticalMepInserter : DetailInserter
    {
        /// <summary>
        /// Needed because the fallback inserter is built without a rule and receives it through
        /// SetRule.
        /// </summary>
        private SDRule _sdRule;

        public VerticalMepInserter(ElementHost elementHost, IDetailsLayouter detailLayouter, SDRule rule) : base(elementHost, detailLayouter)
        {
            _sdRule = rule;
        }

        /// <summary>
        /// вставляем в торцы вертикальных MEP, для которых нельзя выставить местонахождение детали относительно стены
        /// </summary>
        public override IEnumerable<PointDetailInsertion> InsertDetail(IEnumerable<PointDetailInsertion> detailInsertions, Location searchingDirection)
        {
            // This uses Any, not All: a single point without a connected-element vector sends
            // every point through the fallback.
            if (detailInsertions.Any(x => x.PlaceOnHostSideValidator == null || x.PlaceOnHostSideValidator.GetVectorToConnectedElement() == null))
            {
                // The fallback reuses this inserter's host and layouter.
                DetailInserter standartInserter = new DetailInserter(_elementHost, _layouter);
                standartInserter.SetRule(_sdRule);

                foreach (PointDetailInsertion detailInsertion in standartInserter.InsertDetail(detailInsertions, searchingDirection))
                {
                    yield return detailInsertion;
                }
            }
            else
            {
                // Keyed with _pointEqualityComparer, so normals that the comparer treats as equal
                // share one HostInsertInfo.
                Dictionary<XYZ, HostInsertInfo> hostInsertInfos = new Dictionary<XYZ, HostInsertInfo>(_pointEqualityComparer);
                List<PointDetailInsertion> insertions = new List<PointDetailInsertion>();

                foreach (PointDetailInsertion point in detailInsertions)
                {
                    XYZ faceSearchingDirection = point.PlaceOnHostSideValidator.GetVectorToConnectedElement();

                    // если требуется разворот семейства, для проверки объявленных плоскостей на соответствие поворотов, пишу не очень красивый код разворачивающий плоскости 'на палец'
                    FamilyPlacementDatumModelInstance familyInstance = new FamilyPlacementDatumModelInstance(_familySymbol);
                    // The raw vector is replaced by the normal the family requires for the
                    // vertical MEP hand, and that normal also serves as the grouping key.
                    faceSearchingDirection = familyInstance.GetNeededFaceNormal(faceSearchingDirection, FamilyPlacementDatumModel.GetVerticalMepHand());

                    // A point for which no position is found comes back as null and is dropped
                    // without any placement attempt.
                    InsertInfo insertInfo = FindInsertPosition(point, faceSearchingDirection, false);

                    if (insertInfo != null)
                    {
                        if (!hostInsertInfos.ContainsKey(faceSearchingDirection))
                        {
                            hostInsertInfos.Add(faceSearchingDirection, new HostInsertInfo(_elementHostBase, _detailRule, faceSearchingDirection));
                        }

                        hostInsertInfos[faceSearchingDirection].InsertInfos.Add(insertInfo);
                    }
                }

                // Placement starts only after positions for all points have been found.
                foreach (HostInsertInfo hostInsertInfo in hostInsertInfos.Values)
                {
                    foreach (InsertInfo insertInfo in hostInsertInfo.InsertInfos)
                    {
                        // InsertPointDetail returns null for points it does not place, and those
                        // are left out of the output.
                        PointDetailInsertion insertedPointDetail = InsertPointDetail(insertInfo, _familySymbol);

                        if (insertedPointDetail != null)
                        {
                            insertions.Add(insertedPointDetail);
                        }
                    }
                }

                // Only successful placements reach AfterInsertDetails.
                foreach (PointDetailInsertion detailInsertion in AfterInsertDetails(insertions))
                {
                    yield return detailInsertion;
                }
            }
        }
    }
}
