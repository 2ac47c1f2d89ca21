/*
 * Finds and cuts the framing beams that touch either end of a custom connection's beams. The
 * constructor picks the per-beam cut routine: a general multi-host cut, or a void-only cut when
 * the steel tool is active. The GetBeamsToCut override narrows candidates in two passes: first by
 * the cutting element's bounding box, then by solid proximity cylinders built at its
 * location-curve ends. The static end-search helpers swallow any exception and then return an
 * empty list.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.CutUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.Cutters;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.SortAndCope.Utilities;
using System.Collections.Generic;
using System.Linq;
using Joins_Common = BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;



namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    public class CustomConnectionCutWithEndsCutter : CustomConnectionCutter, ICutBeamsWithBeamEndCutter
    {
        /// <summary>
        /// When useUnCut is given, it is passed straight to the base cutter. The beam lists are
        /// also handed on unchanged.
        /// </summary>
        public CustomConnectionCutWithEndsCutter(Joins_Common.CustomConnectionBase customConnection, List<FamilyInstance> customConnectionBeams, IEnumerable<FamilyInstance> beamsToCut, bool useUnCut = false) 
            : base(customConnection, customConnectionBeams, beamsToCut, useUnCut)
        {
            _cut = Cut<Element>;

            // The steel tool replaces the default generic cut with a cut that only uses the void.
            if (GLOBAL_STATE.IsSteelTool())
            {
                _cut = MultiHostCutBeamsService.CutOnlyWithVoid;
            }
        }

        /// <summary>
        /// Delegates to the multi-host cut service for one beam against the given vertical
        /// elements. The result is the service's success flag.
        /// </summary>
        public bool Cut<T>(T beam, IEnumerable<T> allVertical) where T : Element
        {
            return MultiHostCutBeamsService.Cut(beam, allVertical);            
        }

        protected override IEnumerable<FamilyInstance> GetBeamsToCut(IEnumerable<FamilyInstance> beamsToCut, FamilyInstance cuttingElement)
        {
            // The bounding-box pass is a cheap pre-filter, so only nearby beams reach the costlier
            // solid-intersection test.
            var boundingBoxFilter = new BoundingBoxIntersectsFilter(BoundingBoxUtils.GetOutline(cuttingElement));
            var proximityFilter =  beamsToCut.Where(boundingBoxFilter.PassesFilter);
            
            // The cylinders are sized from the cutting element's own B and H section values.
            return GetBeamsIntersectingBeamsEnds(cuttingElement.Document, cuttingElement, proximityFilter, FramingBeamUtils.GetB(cuttingElement), FramingBeamUtils.GetH(cuttingElement));
        }

        public IEnumerable<FamilyInstance> GetBeamsToCutPublic(IEnumerable<FamilyInstance> beamsToCut, FamilyInstance cuttingElement)
        {
            return GetBeamsToCut(beamsToCut, cuttingElement);
        }

        /// <summary>
        /// A beam qualifies if it intersects a cylinder at either end of the source beam's location
        /// curve. A null beam gives an empty list, and so does a failure anywhere, because the list
        /// is only replaced after the full query succeeds.
        /// </summary>
        public static IEnumerable<T> GetBeamsIntersectingBeamsEnds<T>(
            Document doc,
            Element beam,
            IEnumerable<T> allBeams,
            double b, double h) where T : Element
        {
            var intersectingBeams = new List<T>();

            try
            {
                if (beam != null)
                {
                    // H is first raised to at least 0.1 and then halved, so the cylinder's h
                    // argument is never below 0.05. For example, h = 0.04 becomes 0.1 and then
                    // 0.05, while h = 0.3 becomes 0.15.
                    if (h < 0.1)
                    {
                        h = 0.1;
                    }

                    h /= 2;

                    var locationLine = beam.GetLocationCurveCurve();

                    // The width is twice the section's B value; for example, b = 0.2 gives 0.4.
                    var newW = b * 2;

                    var centrCylinderLeft =
                        NewCopingUtilities.GetProximityCylinder(doc,
                            CurveUtils.GetEndPoint(locationLine, 0), h,
                            newW);
                    var centrCylinderRight =
                        NewCopingUtilities.GetProximityCylinder(doc,
                            CurveUtils.GetEndPoint(locationLine, 1), h,
                            newW);

                    var leftCylinderFilter = new ElementIntersectsSolidFilter(centrCylinderLeft);
                    var rightCylinderFilter = new ElementIntersectsSolidFilter(centrCylinderRight);

                    // The OR filter accepts a beam that touches either end cylinder, so one pass
                    // covers both ends.
                    var proximityFilter = new LogicalOrFilter(leftCylinderFilter, rightCylinderFilter);

                    intersectingBeams = allBeams.Where(x => proximityFilter.PassesFilter(x)).ToList();
                }
            }
            catch { }

            return intersectingBeams;
        }

        /// <summary>
        /// This is the single-end variant of the search above. It applies the same h clamping and
        /// halving and the same width doubling, but builds only one cylinder, at the curve end
        /// picked by endPoint.
        /// </summary>
        public static IEnumerable<T> GetBeamsIntersectingBeamsOnEnd<T>(
            Document doc,
            Element beam,
            IEnumerable<T> allBeams,
            double b, double h, int endPoint) where T : Element
        {
            var intersectingBeams = new List<T>();

            try
            {
                if (beam != null)
                {
                    if (h < 0.1)
                    {
                        h = 0.1;
                    }

                    h /= 2;

                    var locationLine = beam.GetLocationCurveCurve();

                    var newW = b * 2;

                    var centrCylinderLeft =
                        NewCopingUtilities.GetProximityCylinder(doc,
                            CurveUtils.GetEndPoint(locationLine, endPoint), h,
                            newW);

                    var proximityFilter = new ElementIntersectsSolidFilter(centrCylinderLeft);

                    intersectingBeams = allBeams.Where(x => proximityFilter.PassesFilter(x)).ToList();
                }
            }
            catch { }

            return intersectingBeams;
        }
    }
}
