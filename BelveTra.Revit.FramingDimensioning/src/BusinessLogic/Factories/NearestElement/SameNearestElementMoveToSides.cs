/*
 * Reorders a rule's measurement infos so that those placed by a nearest element end up at the back
 * of the list, sorted by distance to that element in the view plane. It also links infos that
 * share a near element. Group finds each distinct near element referenced by the nearest-element
 * infos. When more than one info refers to the same one, they all receive one shared
 * SameNearestElementMoveToSidesManager. CompareByDistanceToNearElement provides the sort order
 * from centers projected onto the view plane.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    public class SameNearestElementMoveToSides
    {
        private Plane _viewPlane;

        public SameNearestElementMoveToSides(Plane viewPlane)
        {
            _viewPlane = viewPlane;
        }

        public void Group(List<MeasurementInfo> measurementsInfosOfRule)
        {
            try
            {
                // Only infos positioned as NearestElement take part; once the loop has run, the
                // others keep their relative order at the front.
                var nearest = measurementsInfosOfRule.FindAll(x => x.ElementPositionInView == ElementViewType.NearestElement);

                var nearElementIds = nearest.SelectMany(x => x.Nearest.Near).Select(x=> x.Measurable.Element.Instance.Id).Distinct().ToList();

                foreach (var id in nearElementIds)
                {
                    var nearestResult = nearest.FindAll(x => x.Nearest.Near.Any(n => n.Measurable.Element.Instance.Id == id));
                    if(nearestResult.Count  > 1)
                    {
                        var commonMoveManager = new SameNearestElementMoveToSidesManager();
                        // An info that shares several near elements keeps the manager assigned for
                        // the last such id.
                        nearestResult.ForEach(x => x.Nearest.MoveToSideManager = commonMoveManager);
                    }
            
                    nearest.Sort(CompareByDistanceToNearElement);
                    // The sorted nearest infos are removed and appended, so the list ends with
                    // them in ascending distance.
                    measurementsInfosOfRule.RemoveAll(x => nearest.Contains(x));
                    measurementsInfosOfRule.AddRange(nearest);
                }
            }
            catch (System.Exception)
            {
            }
        }

        private int CompareByDistanceToNearElement(MeasurementInfo first, MeasurementInfo second)
        {

            // An info's distance runs from its first measurable's center to the center of its own
            // first near element.
            var pointFirst = first.Measurables?.FirstOrDefault()?.Center;
            var pointSecond = first.Nearest.Near?.FirstOrDefault()?.Measurable.Center;
            var tPointFirst = second != null ? second.Measurables?.FirstOrDefault()?.Center : null;
            
            var tPointSecond = second?.Nearest.Near?.FirstOrDefault()?.Measurable.Center;
            
            if (pointFirst != null && tPointFirst != null && pointSecond != null && tPointSecond != null)
            {
                pointFirst = ProjectionUtils.PointProjectionOnPlane(_viewPlane, pointFirst);
                tPointFirst = ProjectionUtils.PointProjectionOnPlane(_viewPlane, tPointFirst);
                pointSecond = ProjectionUtils.PointProjectionOnPlane(_viewPlane, pointSecond);
                tPointSecond = ProjectionUtils.PointProjectionOnPlane(_viewPlane, tPointSecond);
                var firstDistance = pointFirst.DistanceTo(pointSecond);
                var secondDistance = tPointFirst.DistanceTo(tPointSecond);
                // Example: distances of 2 and 5 return -1, which places first before second; a
                // missing point gives 0.
                if (firstDistance > secondDistance)
                {
                    return 1;
                }

                return -1;
            }

            return 0;
        }
    }
}
