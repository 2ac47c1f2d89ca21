/*
 * Rediscovers the two side beams of an existing girder instance. It collects structural framing
 * instances (excluding the girder) whose bounding boxes meet a search outline around the girder.
 * It keeps those passing the shared side-beam selection filter and cuts them with the vertical
 * plane that contains the girder axis. Intersections are grouped by their distance along the
 * girder from its start point. The nearest and farthest groups each contribute their longest beam,
 * which InlineBeamsProvider expands into its collinear run. Null is returned when no outline,
 * fewer than two candidates or distance groups, or an exception occurs.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.Boundary;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.RafterBeamTypes;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.SideBeams
{
    public class GirderSideBeamsForUpdateProvider : IValueProvider<GirderInsertionData, GirderSideBeams>
    {
        private DocumentContainer _docH;
        private IValueProvider<Autodesk.Revit.DB.Element, Outline> _searchBoundigBoxOutlineProvider;
        private IValueProvider<Element, List<Element>> _inlineBeamsProvider;

        public GirderSideBeamsForUpdateProvider(DocumentContainer docH)
        {
            _docH = docH;
            _searchBoundigBoxOutlineProvider = new SearchBoundigBoxOutlineProvider(docH);
            _inlineBeamsProvider = new InlineBeamsProvider(docH);
        }

        public GirderSideBeams Provide(GirderInsertionData item)
        {
            GirderSideBeams gsb = null;
            try
            {
                // SearchBoundigBoxOutlineProvider builds the search region; a null outline skips
                // the search and leaves the result null.
                Outline outline = _searchBoundigBoxOutlineProvider.Provide(item.GirderInstance);
                if (outline != null)
                {
                    BoundingBoxIntersectsFilter boundingBoxFilter = new BoundingBoxIntersectsFilter(outline);
                    FilteredElementCollector col = new FilteredElementCollector(_docH.Doc);

                    List<Element> beams = col.OfCategory(BuiltInCategory.OST_StructuralFraming)
                        .Excluding(new List<ElementId>() { item.GirderInstance.Id })
                        .WhereElementIsNotElementType()
                        .WherePasses(boundingBoxFilter)
                        .ToList();

                    // At least two candidates are needed, one for each end of the girder; the
                    // count is checked again after filtering.
                    if (beams.Count > 1)
                    {
                        IFilter<Element> allowedBeamsFilter = GirderSideBeamsProvider.ConstructSelectionFilter(_docH);
                        beams.RemoveAll(x => !allowedBeamsFilter.Belongs(x));

                        if (beams.Count > 1)
                        {
                            // A copy of the girder's location curve is used, so later geometry
                            // calls cannot change the girder's own curve.
                            Curve gc = LocationUtils.GetLocationCurveCurveAsCopy(item.GirderInstance);
                            XYZ p1 = CurveUtils.GetEndPoint(gc, 0);
                            XYZ p2 = CurveUtils.GetEndPoint(gc, 1);

                            // Crossing the girder direction with Z gives a horizontal vector
                            // perpendicular to the girder in plan. A plane with that normal
                            // through the girder midpoint is vertical and contains the girder
                            // axis.
                            XYZ gvec = VectorUtils.GetCrossProduct(VectorUtils.GetVectorOfCurve(gc), XYZ.BasisZ).Normalize();
                            Plane pl = PlaneUtils.NewPlane(gvec, CurveUtils.GetMiddlePointOfCurve(gc));

                            Dictionary<double, List<Element>> distBeams = new Dictionary<double, List<Element>>();
                            foreach (Element beam in beams)
                            {
                                // Beams whose location curve does not cross the plane give a null
                                // point and are skipped.
                                XYZ ip = IntersectionUtils.CurvePlaneIntersection(
                                    LocationUtils.GetLocationCurveCurve(beam),
                                    pl
                                    , true
                                    );

                                if (ip != null)
                                {
                                    // The crossing point is dropped perpendicular onto the girder,
                                    // so its distance from the start point says which end of the
                                    // girder the beam meets.
                                    XYZ proj = ProjectionUtils.GetPointProjectedPerpendicular(gc, ip);
                                    if (proj != null)
                                    {
                                        double dist = p1.DistanceTo(proj);
                                        // Dictionary keys match only exactly, so near-equal
                                        // distances are merged by tolerance. Example: with
                                        // distances 0.0, a value IsDoublesEqual treats as 0.0, and
                                        // 12.5, the first two beams share one list and the third
                                        // starts a second group.
                                        if (distBeams.Any(x => DoubleUtilities.IsDoublesEqual(x.Key, dist)))
                                        {
                                            foreach (KeyValuePair<double, List<Element>> xy in distBeams)
                                            {
                                                if (DoubleUtilities.IsDoublesEqual(xy.Key, dist))
                                                {
                                                    xy.Value.Add(beam);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            distBeams.Add(dist, new List<Element>() { beam });
                                        }
                                    }
                                }
                            }

                            // Two distinct distance groups are required so that the From and To
                            // sides are different positions along the girder.
                            if (distBeams.Count > 1)
                            {
                                // Ordering by distance makes the first entry the group nearest the
                                // girder start and the last entry the group farthest from it.
                                distBeams = distBeams
                                    .OrderBy(x => x.Key)
                                    .ToDictionary(x => x.Key, y => y.Value);

                                List<Element> c1 = distBeams.FirstOrDefault().Value;
                                List<Element> c2 = distBeams.LastOrDefault().Value;
                                // Ascending order by approximate length followed by LastOrDefault
                                // picks the longest beam in each group.
                                Element f1 = c1.OrderBy(x => LocationUtils.GetLocationCurveCurve(x).ApproximateLength).LastOrDefault();
                                Element f2 = c2.OrderBy(x => LocationUtils.GetLocationCurveCurve(x).ApproximateLength).LastOrDefault();

                                // Each chosen beam is replaced by its run of collinear beams of
                                // the same type.
                                c1 = _inlineBeamsProvider.Provide(f1);
                                c2 = _inlineBeamsProvider.Provide(f2);

                                gsb = new GirderSideBeams()
                                {
                                    FromBeam = new GirderSideBeam() { Beams = c1 },
                                    ToBeam = new GirderSideBeam() { Beams = c2 }
                                };
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return gsb;
        }
    }
}
