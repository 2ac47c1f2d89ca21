using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.ElementUtils;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections
{
    /// <summary>
    /// Intersects a curve with a part profile.
    /// </summary>
    public class PartPofileIntersector
    {
        private readonly Part _part;
        protected readonly FrameVectorBase _fv;
        protected readonly List<Curve> _partProfile;
        private readonly List<List<Curve>> _partInnerProfiles;
        private readonly Plane _partPlane;

        /// <summary>
        /// Checks if the curve intersects the part only with the bounding box.
        /// </summary>
        private readonly PartIntersectionCheckerOnlyBounds _boundsIntersector;

        /// <summary>
        /// Reads the part profile once per instance, so a part that is changed afterwards needs a
        /// new intersector. The part plane passes through the first profile curve's start, which
        /// fails if the profile comes back empty.
        /// </summary>
        public PartPofileIntersector(Part part, FrameVectorBase fv)
        {
            _part = part;
            _fv = fv;
            _partProfile = PartAnalyzer.GetPartProfile(part, fv, out _partInnerProfiles);
            _partPlane = Plane.CreateByNormalAndOrigin(fv.Normal, _partProfile.First().GetEndPoint(0));
            _boundsIntersector = new PartIntersectionCheckerOnlyBounds(part, fv);
        }

        /// <summary>
        /// Part to be intersected by a <see cref="SplittingCurve"/><br/>
        /// returned by this class.
        /// </summary>
        public Part Part => _part;

        /// <summary>
        /// Each end of the curve nearest to a profile crossing is lengthened by 2 feet so the split
        /// reaches fully through the part. An end with no nearby crossing is left as it is.
        /// </summary>
        public virtual SplittingCurve GetSplitingCurve(Curve curve, string tag, double explicitLengthenDistance = -1, Element splitCurveGeneratingElement = null)
        {
            var intersectionPoints = IsCurveIntersectingProfile(curve, explicitLengthenDistance);
            if (intersectionPoints.Any())
            {
                double endPointOneLenthen = 0; // Parameter of the CurveUtils.LenthenCurve that determines if the endpoint should be lenthened or not.
                double endPointTwoLenthen = 0;

                // Distinct leaves at most the two end indices, so a crossing repeated at the same
                // end still gives only one lengthening.
                var closerEndsToIntersections = intersectionPoints.Select((p) => curve.CloserEndToPoint(p)).Distinct().ToList();
                if (closerEndsToIntersections.Contains(0))
                {
                    endPointOneLenthen = 2;
                }
                if (closerEndsToIntersections.Contains(1))
                {
                    endPointTwoLenthen = 2;
                }

                return new SplittingCurve(
                    curve.
                        LenthenCurve(
                            endPointOneLenthen,
                            endPointTwoLenthen),
                    tag,
                    false,
                    false,
                    splitCurveGeneratingElement);
            }
            return new SplittingCurve(curve, tag, false, false, splitCurveGeneratingElement);
        }

        /// <summary>
        /// Elements without a location curve give a SplittingCurve with a null curve and an empty
        /// tag rather than throwing.
        /// </summary>
        public virtual SplittingCurve GetSplitingCurve(Element element, double explicitLengthenDistance = -1)
        {
            var curve = element.GetLocationCurveCurve();
            if (curve != null)
            {
                // The tag is the "Split Part Priority" integer, turned into text.
                var tag = element.GetParameterValueInstaceOrTypeIntegerNotNulable("Split Part Priority").ToString();
                return GetSplitingCurve(curve, tag, explicitLengthenDistance, element);
            }
            return new SplittingCurve(curve, string.Empty, false, false, null);
        }

        private List<XYZ> IsCurveIntersectingProfile(Curve c, double explicitLengthenDistance = -1)
        {
            return IsCurveIntersectingProfile(
                _partProfile,
                c,
                explicitLengthenDistance);
        }

        /// <summary>
        /// Returns points where the lengthened curve crosses the profile. Where the curve runs
        /// along a profile edge, a point on that edge is kept only if the curve leaves the profile
        /// on one side of it.
        /// </summary>
        public List<XYZ> IsCurveIntersectingProfile(List<Curve> partProfile, Curve c, double explicitLengthenDistance = -1)
        {
            var lengthened = FixCurve(c, explicitLengthenDistance);
            var intersectionPoints = partProfile
                .Select((x) => x.GetCurvesIntersectionPoint(lengthened))
                .Where((x) => x != null).ToList();



            if (intersectionPoints.Any())
            {
                // Profile curves that the lengthened curve fully covers are treated as overlaps,
                // not as crossings.
                List<Curve> overlapped = partProfile.FindAll((x) => x.IsCurvesSubsetOrEqual(lengthened));

                if (overlapped.Any())
                {
                    // Will contain the intersection points on the overlaped
                    // curves.
                    // First : Semi line of the overlapped curve direction from
                    // the intersectio point in that curve direction; the
                    // direction is the same of the overlapped curve where the
                    // point lies.
                    // Second : Intersection point.
                    var intersectionsOnOverlap = intersectionPoints.
                        Select((x) =>
                        {
                            var curveOfPoint = overlapped.Find((overlappedCurve) => overlappedCurve.IsPointOnCurve(x));
                            return
                                new
                                {
                                    OverlappedCurveDirection = curveOfPoint?.Direction(),       // Is the direction of the overlapped
                                                                                                // curve where the intersection point
                                                                                                // lies.
                                    IntersectionPoint = x,
                                };
                        }).Where((x) => x.OverlappedCurveDirection != default(XYZ))
                        .ToList();
                    // Points on overlapped edges are taken out with a 0.0001 tolerance and are
                    // added back below only if they pass the crossing test.
                    intersectionPoints.RemoveAll(x => intersectionsOnOverlap.
                        Any(y => x.IsTwoPointsEqualByDoubleComparison(y.IntersectionPoint, .0001)));

                    foreach (var intersection in intersectionsOnOverlap)
                    {
                        // Probes sit 0.03 feet on each side of the point along the overlapped
                        // edge. If either probe falls outside the profile and off its edges, the
                        // curve leaves the part there, so the point counts as a crossing.
                        var onDirectionOfOverlap = intersection.IntersectionPoint + intersection.OverlappedCurveDirection * .03;
                        var onTheOppositeDiretionOfOverlap = intersection.IntersectionPoint + intersection.OverlappedCurveDirection.Negate() * .03;
                        bool isLineCrossigAlongs =
                            !(IsPointInProfile(onDirectionOfOverlap)
                            || IsPointOnProfileCurve(onDirectionOfOverlap))

                            || !(IsPointInProfile(onTheOppositeDiretionOfOverlap)
                            || IsPointOnProfileCurve(onTheOppositeDiretionOfOverlap));

                        if (isLineCrossigAlongs)
                        {
                            intersectionPoints.Add(intersection.IntersectionPoint);
                        }
                    }
                }
            }

            return intersectionPoints;
        }

        /// <summary>
        /// Informs if a curve intersects the part profile.
        /// </summary>
        protected bool IsCurveIntersectingProfile(Curve c, out bool startIsIntersecting, out bool endIsIntersecting, out bool startIsIntersectingInnerProfile, out bool endIsIntersectingInnerProfile)
        {
            var lengthened = FixCurve(c);

            startIsIntersecting = false;
            endIsIntersecting = false;
            startIsIntersectingInnerProfile = endIsIntersectingInnerProfile = false;

            foreach (var partProfileCurve in _partProfile)
            {
                var intesectionPoint = partProfileCurve.GetCurvesIntersectionPoint(lengthened);
                if (intesectionPoint != default(XYZ))
                {
                    if (lengthened.GetEndPoint(0).DistanceTo(intesectionPoint) < lengthened.GetEndPoint(1).DistanceTo(intesectionPoint))
                    {
                        startIsIntersecting = true;
                    }
                    else
                    {
                        endIsIntersecting = true;
                    }
                }
            }

            // Crossings with inner profiles (openings) also set the plain start/end flags, so
            // callers can tell openings apart only through the Inner flags.
            if (_partInnerProfiles?.Any() ?? false)
            {
                foreach (var innerProfile in _partInnerProfiles)
                {
                    foreach (var innerProfileCurve in innerProfile)
                    {
                        var intesectionPoint = innerProfileCurve.GetCurvesIntersectionPoint(lengthened);
                        if (intesectionPoint != default(XYZ))
                        {
                            if (lengthened.GetEndPoint(0).DistanceTo(intesectionPoint) < lengthened.GetEndPoint(1).DistanceTo(intesectionPoint))
                            {
                                startIsIntersecting = true;
                                startIsIntersectingInnerProfile = true;
                            }
                            else
                            {
                                endIsIntersecting = true;
                                endIsIntersectingInnerProfile = true;
                            }
                        }
                    }
                }
            }

            return startIsIntersecting || endIsIntersecting;
        }

        /// <summary>
        /// Lengthens both ends by 0.32808399 feet (0.1 m) by default. Any explicit value of zero or
        /// more replaces the default, so 0 means no lengthening. The result is then projected onto
        /// the part plane so that curves from another plane can still intersect.
        /// </summary>
        private Curve FixCurve(Curve c, double explicitLengthenDistance = -1)
        {
            var aditionalLength = .32808399; // Aprox 10cm (4 Inches). Yes, feet is the unit used by Revit API.
            if (explicitLengthenDistance.IsMoreOrEqual(0))
            {
                aditionalLength = explicitLengthenDistance;
            }

            var result = c.LenthenCurve(aditionalLength, aditionalLength);

            // This code is refering to problems with curves past in a diferente
            // plane, it's necessary to project the curve in the part plane,
            // conserving the error margin.
            result = ProjectOnPartPlane(result);

            return result;
        }

        protected Curve ProjectOnPartPlane(Curve lenthened)
        {
            lenthened = lenthened.CurveProjectionOnPlane(_partPlane);
            return lenthened;
        }

        public bool IsCurveInsideProfile(SplittingCurve curve)
        {
            return IsCurveInsideProfileRetired(curve.SplitCurve);
        }

        private bool IsCurveInsideProfileRetired(Curve curve)
        {
            try
            {
                if (curve?.IsBound ?? false)
                {
                    XYZ startPoint = curve.GetEndPoint(0);
                    XYZ endPoint = curve.GetEndPoint(1);
                    XYZ middlePoint = startPoint.GetMiddlePoint(endPoint);

                    var startIsOnProfileCurve = IsPointOnProfileCurve(startPoint);
                    var endIsOnProfileCurve = IsPointOnProfileCurve(endPoint);

                    // An end that touches the profile edge while the other end lies outside means
                    // the curve only grazes the part, so it is rejected.
                    if (startIsOnProfileCurve && !IsPointInProfile(endPoint) || endIsOnProfileCurve && !IsPointInProfile(startPoint))
                    {
                        return false;
                    }

                    // Finding any sample inside is not enough. The bounds check must also agree,
                    // and it catches curves that only slightly overlap a profile edge. The
                    // Intersects call gets null for curves that are not lines.
                    if (IsPointInProfile(middlePoint) || IsPointInProfile(startPoint) || IsPointInProfile(endPoint) || IsPointInProfileByDivison(curve, 10))
                    {
                        // The simplest check already passed.
                        // We will use this to fix another problem, where
                        // a curve that overlaps the part profile curve a little
                        // bit is not detected by other checks.
                        return _boundsIntersector.IsPartlyInsideBounds(curve) || _boundsIntersector.Intersects(curve as Line);
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Verifies if curve is inside profile and sets the lengthening of
        /// its end points to the out parameters.
        /// .03 for a point completely inside the profile and 2 for a point
        /// on the profile curve or outside the profile.
        /// If there are two or more intersections, the value for both
        /// points will be 2.
        /// </summary>
        public bool IsCurveInsideProfile(Curve curve, out double startLenghter, out double endLenghter)
        {
            startLenghter = 0;
            endLenghter = 0;
            double pointInsideProfile = .03;
            double pointOnProfile = 2;

            var curvePlane = _partProfile.FirstOrDefault().GetCurvePlane(_fv.Normal);
            curve = curve.CurveProjectionOnPlane(curvePlane);

            try
            {
                if (curve?.IsBound ?? false)
                {
                    XYZ startPoint = curve.GetEndPoint(0);
                    XYZ endPoint = curve.GetEndPoint(1);
                    XYZ middlePoint = startPoint.GetMiddlePoint(endPoint);

                    // Keep this information for small profile intersection on
                    // the edge.
                    bool startIsOnProfileCurve = IsPointOnProfileCurve(startPoint);
                    bool endIsOnProfileCurve = IsPointOnProfileCurve(endPoint);

                    var iresectionCount = IsCurveIntersectingProfile(_partProfile, curve).Count();

                    var intersectionsOverlapOrMeaningfulTangency = iresectionCount > 1;
                    if (intersectionsOverlapOrMeaningfulTangency)
                    {
                        // Two intersections at least. Return it as fully
                        // intersecting.
                        startLenghter = pointOnProfile;
                        endLenghter = pointOnProfile;
                        return true;
                    }
                    // Passes only when an end is strictly inside the profile and not on an edge.
                    // An end on an edge, or outside, gets 2 feet of lengthening, and an end inside
                    // gets 0.03.
                    if (IsPointInProfile(startPoint) && !startIsOnProfileCurve || IsPointInProfile(endPoint) && !endIsOnProfileCurve)
                    {
                        // At least one point is completely inside the
                        // profile. Consider it as fully intersecting.

                        startLenghter = IsPointInProfile(startPoint) ? (startIsOnProfileCurve ? pointOnProfile : pointInsideProfile) : pointOnProfile;
                        endLenghter = IsPointInProfile(endPoint) ? (endIsOnProfileCurve ? pointOnProfile : pointInsideProfile) : pointOnProfile;

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Checks if any of the points dividing the curve is inside the
        /// profile.
        /// </summary>
        private bool IsPointInProfileByDivison(Curve curve, int divisions)
        {
            try
            {
                // Samples divisions + 1 evenly spaced normalized parameters, including both ends.
                // For 10 divisions that is 0, 0.1, … 1.0.
                var devisionFrac = 1d / divisions;

                // Check all divisions.
                for (int i = 0; i <= divisions; i++)
                {
                    var point = curve.Evaluate(i * devisionFrac, true);
                    if (IsPointInProfile(point))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }


            return false;
        }

        /// <summary>
        /// Ray-casting test: an odd number of crossings with a 1000-foot upward ray (projected by
        /// FixCurve) means the point is inside. Only the outer profile is tested, so points inside
        /// openings still count as inside.
        /// </summary>
        private bool IsPointInProfile(XYZ point)
        {
            if (point != null)
            {
                var up = _fv.BottomToTop;

                // Make the point much higher in order to avoid cases where
                // the splitted line is outside the part, but the point
                // distant enough to cross the profile on more that 2 points,
                // what causes the point to got false on this test, even being
                // outside the profile.
                var testLine = LineUtils.NewLineBound(point, point + up * 1000);
                testLine = FixCurve(testLine, 0) as Line;
                int intersections = _partProfile.Count((x) => x.GetCurvesIntersectionPoint(testLine) != null);

                return intersections % 2 != 0;
            }

            return false;
        }

        private bool IsPointOnProfileCurve(XYZ point)
        {
            if (point != null)
            {
                // 0.01 feet is the tolerance for lying on an edge.
                return _partProfile.IsPointOnAnyOfCurves(point, 0.01);
            }
            return false;
        }
    }
}
