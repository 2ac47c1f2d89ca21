/*
 * Finds elements around a host element that the host can connect to and reports where each
 * connection lies. Each public search first derives the host's length line, the host planes for
 * the configured connection direction and one search direction per plane. It then asks the element
 * searcher for candidates, each paired with its transform, location line, optional location point
 * and height line. Candidates are filtered by line or plane intersection, by the minimal and
 * maximal searching distances in the connection settings, and by the host's bounding planes.
 * Iterator results are deduplicated by point and element through a comparer built at construction,
 * while the FindConnection overloads return only the nearest element by face distance. Static
 * helpers build the element predicate used for the around-curve search.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Common.EqualityComparers;
using BelveTra.Revit.InsertExtensions.Common.ExtensionMethods;
using BelveTra.Revit.InsertExtensions.Common.Shapes;
using BelveTra.Revit.InsertExtensions.Insertion;
using BelveTra.Revit.InsertExtensions.Intersections;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Connection;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using BelveTra.Revit.InsertExtensions.Model.Interfaces;
using BelveTra.Revit.InsertExtensions.Searching.ElementSearchers;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Utilities;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Model
{
    /// <summary>
    /// All state is fixed at construction, and every public search recomputes host planes and
    /// candidates from that state each time it runs.
    /// </summary>
    public class IntersectionsFinder : IIntersectionsFinder
    {
        /// <summary>
        /// Host whose length, width and height curves, planes and bounding planes drive every
        /// search.
        /// </summary>
        private ElementHost _elementHost;
        /// <summary>
        /// Supplies the connection type, connection direction, the minimal and maximal searching
        /// distances, and the filter settings.
        /// </summary>
        private ConnTypeSettings _connectionSettings;
        private FramingExtensions4D.Forms.SmartDetails.VM.Tabs.DetailSettings _detailSettings;
        /// <summary>
        /// Its Location selects the host dimension line in GetMoveVector and the face-search normal
        /// in several projections.
        /// </summary>
        private XAxisSettings _xAxisSettings;
        private SDRule _rule;
        /// <summary>
        /// Point comparer shared by the connection comparer; equality between two points depends on
        /// PointEqualityComparer.
        /// </summary>
        private IEqualityComparer<XYZ> _pointEqualityComparer;
        /// <summary>
        /// Makes two (point, element) pairs equal when their points compare equal under
        /// _pointEqualityComparer and their elements compare equal under the default comparer;
        /// result sets use it to drop repeats.
        /// </summary>
        private IEqualityComparer<Tuple<XYZ, Element>> _connectionEqualityComparer;
        /// <summary>
        /// Source of candidate elements; it is stored without a null check and is used by every
        /// search.
        /// </summary>
        private IElementSearcher _elementSearcher;
        public bool isIntersectionMode = true;

        public IntersectionsFinder(ElementHost elementHost, SDRule rule, IElementSearcher elementSearcher)
        {
            // The exception carries no parameter name, and elementSearcher is not checked here.
            if (elementHost == null || rule == null) throw new ArgumentNullException();

            // These fields hold the sub-settings that rule returns at this moment, and the
            // searches read them instead of going back through rule.
            this._connectionSettings = rule.ConnTypeSettings;
            this._xAxisSettings = rule.XAxis;
            this._detailSettings = rule.DetailSettings;
            this._elementHost = elementHost;
            this._rule = rule;
            this._elementSearcher = elementSearcher;
            // Must run before any search, because every result set and the connection comparer are
            // built from the comparers that Initialize creates.
            Initialize();
        }

        private void Initialize()
        {
            _pointEqualityComparer = new PointEqualityComparer();
            // The element side uses the default comparer, so two pairs differ whenever their
            // elements differ, even if their points match.
            _connectionEqualityComparer = new TupleEqualityComparer<XYZ, Element>(_pointEqualityComparer, new DefaultEqualityComparer<Element>());
        }

        /// <summary>
        /// Iterator, so no geometry work happens until a caller enumerates it, and each new
        /// enumeration repeats all of the work. Point-based connection types yield candidate
        /// location points that pass the bounding-plane and distance checks. All other types
        /// intersect the host length line with each candidate's location line, or with its height
        /// line. Items are the point, the element, its transform, a side validator built from the
        /// search direction, the distance to the element's face, and the element's location line in
        /// real-intersection mode.
        /// </summary>
        public IEnumerable<Tuple<XYZ, Element, Transform, IPlaceOnHostSideValidator, double, Line>> FindIntersectionsOnPlane()
        {
            //returns Tuple: intersectionPoint, foundElement, foundElementLocationTransform, validator, distanceToFoundElement, otherElementIntersectionLine

            var intersectionLine = GetIntersectionData(out List<Plane> elementPlanes, out List<XYZ> intersectionSearchDirections);

            // Builds one plane per search direction through the lowest point of the host length
            // line; index i of elementPlanes, intersectionSearchDirections and intersectionPlanes
            // refers to the same host side.
            List<Plane> intersectionPlanes = intersectionSearchDirections
                .Select(v => PlaneUtils.NewPlane(v, LineUtils.GetLowestPoint(intersectionLine))).ToList();
            // For start/end connections the planes pass through the middle of the length line
            // instead, replacing the planes built above.
            if (_connectionSettings.ConnectionDirection.IsStartEndFull())
            {
                intersectionPlanes = intersectionSearchDirections
                .Select(v => PlaneUtils.NewPlane(v, LineUtils.GetLineMiddle(intersectionLine))).ToList();
            }

            // Lazily evaluated, so each loop below that enumerates it runs the searcher's selector
            // again.
            IEnumerable<Tuple<Element, Transform, Line, XYZ, Line>> elementLines = GetIntesectingElements(intersectionLine, elementPlanes, intersectionSearchDirections);

            // Shared by every direction and candidate, so a point and element pair found through a
            // second search direction is not yielded again.
            var result = new HashSet<Tuple<XYZ, Element>>(_connectionEqualityComparer);

            // Point-based branch: only candidates carrying a location point take part, and the
            // point is checked rather than a line crossing.
            if (_connectionSettings.ConnectionType.IsConnectedByIntersectionPointBased())
            {
                SixBoundingPlanes hostBoundingPlanes = _elementHost.GetBoundingPlanes();

                // Item4 is non-null only for elements that SmartDetailsGlobalSettings allows to be
                // searched as line-based, and it is already transformed by GetIntesectingElements.
                elementLines = elementLines
                    .Where(x => x.Item4 != null);

                if (elementLines.Any())
                {
                    foreach (var elementTuple in elementLines)
                    {
                        // Only the location line still needs the candidate transform; the point in
                        // Item4 was transformed when the tuple was built.
                        var transformedTuple = Tuple.Create(elementTuple.Item1, elementTuple.Item2.OfLine(elementTuple.Item3), elementTuple.Item4);

                        for (int i = 0; i < intersectionSearchDirections.Count; i++)
                        {
                            // In nested mode the candidate must be hosted by this host element,
                            // the opposite of the filter in the other branches, and its location
                            // point is taken directly as the connection point.
                            if (_connectionSettings.ConnectionType.IsOwnNestedConnection())
                            {
                                if (!BelveTra.ElementUtils.ElementCompareUtils.IsEqual(
                                    _elementHost.Element, transformedTuple.Item1.GetHostElement()))
                                {
                                    continue;
                                }
                                // Because the point and element do not depend on i, only the first
                                // search direction yields in nested mode and later directions are
                                // dropped here as duplicates.
                                if (!result.Add(Tuple.Create(elementTuple.Item4, elementTuple.Item1)))
                                {
                                    continue;
                                }

                                // The distance uses the untransformed tuple, since
                                // GetDistanceToConnectedElement passes the element and its
                                // transform on separately.
                                var distanceTo = GetDistanceToConnectedElement(elementTuple.Item4, elementTuple);
                                yield return new Tuple<XYZ, Element, Transform, IPlaceOnHostSideValidator, double, Line>(
                                        elementTuple.Item4, elementTuple.Item1, elementTuple.Item2,
                                        new ConnectedElementToSideInsertFaceValidator(intersectionSearchDirections[i], _rule, null),
                                        distanceTo, null);
                            }
                            else
                            {
                                // Returns the candidate point projected onto the search plane, or
                                // null when the distance or bounding-plane rules reject it.
                                var intersectionPoint = GetProjectionsWithPointBasedElements(hostBoundingPlanes, intersectionLine, transformedTuple,
                                elementPlanes[i], intersectionPlanes[i], intersectionSearchDirections[i], _xAxisSettings.Location);

                                if (intersectionPoint is null)
                                {
                                    continue;
                                }

                                // Elements hosted by this host element are skipped, so a host
                                // never connects to its own nested items in this mode.
                                if (BelveTra.ElementUtils.ElementCompareUtils.IsEqual(
                                _elementHost.Element, elementTuple.Item1.GetHostElement()))
                                {
                                    continue;
                                }

                                if (!result.Add(Tuple.Create(intersectionPoint, elementTuple.Item1)))
                                {
                                    continue;
                                }

                                var distanceTo = GetDistanceToConnectedElement(intersectionPoint, elementTuple);
                                yield return new Tuple<XYZ, Element, Transform, IPlaceOnHostSideValidator, double, Line>(
                                        intersectionPoint, elementTuple.Item1, elementTuple.Item2,
                                        new ConnectedElementToSideInsertFaceValidator(intersectionSearchDirections[i], _rule, null),
                                        distanceTo, null);
                            }
                        }
                    }
                }
            }
            else
            {
                // Only the first intersection plane is used for the projected host line, even when
                // there are several search directions.
                Line projectedLocationLine = ProjectionUtils.LineProjectationOnPlane(intersectionPlanes.FirstOrDefault(), intersectionLine);
                if (projectedLocationLine == null)
                {
                    // If the host line cannot be projected, the iterator ends without yielding
                    // anything.
                    yield break;
                }

                SixBoundingPlanes hostBoundingPlanes = null;
                // Bounding planes are computed only for real-intersection rules; otherwise the
                // null value passed on below is not used for any bounding check.
                if (_rule.IsRealIntersection())
                {
                    hostBoundingPlanes = _elementHost.GetBoundingPlanes();
                }

                foreach (var elementTuple in elementLines)
                {
                    // Item2 is the transformed location line and Item4 the transformed height
                    // line; Item3 is the optional location point.
                    var transformedTuple = Tuple.Create(elementTuple.Item1, elementTuple.Item2.OfLine(elementTuple.Item3), elementTuple.Item4,
                        elementTuple.Item2.OfLine(elementTuple.Item5));

                    for (int i = 0; i < intersectionSearchDirections.Count(); i++)
                    {
                        Line otherElementIntersectionLine = null;

                        // Computed for every rule, but in real-intersection mode this value is
                        // replaced below and is not used.
                        XYZ intersectionPoint = GetIntersectionWithElement(intersectionLine, projectedLocationLine, transformedTuple,
                               elementPlanes[i], intersectionPlanes[i], intersectionSearchDirections[i]);

                        if (_rule.IsRealIntersection())
                        {
                            // Projection beyond the host bounds is allowed only for the
                            // IndependentFree connection type; the found element's transformed
                            // location line is then reported as the sixth item.
                            intersectionPoint = GetRealHostElementAndFoundElementIntersection(intersectionLine,
                                projectedLocationLine, transformedTuple, elementPlanes[i], intersectionPlanes[i], intersectionSearchDirections[i], hostBoundingPlanes,
                                _rule.ConnTypeSettings.ConnectionType == ConnectionType.IndependentFree);

                            otherElementIntersectionLine = transformedTuple.Item2;
                        }

                        if (intersectionPoint is null)
                        {
                            continue;
                        }

                        // Computed before the host-element and duplicate checks, so skipped
                        // candidates also pay for the face-distance query.
                        var distanceTo = GetDistanceToConnectedElement(intersectionPoint, elementTuple);

                        if (BelveTra.ElementUtils.ElementCompareUtils.IsEqual(
                            _elementHost.Element, elementTuple.Item1.GetHostElement()))
                        {
                            continue;
                        }

                        // Add returns false for a pair that is already present, which keeps one
                        // yield per point and element across all directions.
                        if (!result.Add(Tuple.Create(intersectionPoint, elementTuple.Item1)))
                        {
                            continue;
                        }

                        yield return new Tuple<XYZ, Element, Transform, IPlaceOnHostSideValidator, double, Line>(
                            intersectionPoint, elementTuple.Item1, elementTuple.Item2,
                            new ConnectedElementToSideInsertFaceValidator(intersectionSearchDirections[i], _rule, null),
                            distanceTo, otherElementIntersectionLine);
                    }
                }
            }
        }

        /// <summary>
        /// Intersects the found element's location line with a check plane that goes through the
        /// intersection plane origin and is normal to the host's first face-search direction.
        /// Without projection, a point that lies within both the start/end and the left/right host
        /// bounds is kept only if the location line really crosses a host bounding plane parallel
        /// to that normal; a point outside those bounds is returned unchanged. With projection, at
        /// least one endpoint must lie on the search side of the point, and a line with endpoints
        /// on both sides must really cross the host bounding plane facing the search direction. A
        /// null crossing always returns null.
        /// </summary>
        private XYZ GetRealHostElementAndFoundElementIntersection(Line intersectionLine, Line projectedMainElementLengthLine,
            Tuple<Element, Line, XYZ, Line> elementTuple, Plane elementPlane, Plane intersectionPlane, XYZ intersectionSearchDirection,
            SixBoundingPlanes hostBoundingPlanes, bool allowProjection)
        {
            var otherElementVirtualLocationLine = elementTuple.Item2;
            var otherElementVirtualHeightLine = elementTuple.Item4;
            var planeNormalToGetIntersection = _elementHost.GetFaceSearchingDirections(_rule.XAxis.Location, _rule).FirstOrDefault();
            Plane checkPlane = Plane.CreateByNormalAndOrigin(planeNormalToGetIntersection, intersectionPlane.Origin);
            // LinePlaneIntersection may report a crossing on the line's extension; the
            // RealNotProjection variant used below requires the segment itself to reach the plane.
            var intersectionOpTest = IntersectionUtils.LinePlaneIntersection(checkPlane, otherElementVirtualLocationLine);

            if (intersectionOpTest != null && !allowProjection)
            {
                //check intersection under element length dependency

                var twoBoundingPlanes = new TwoBoundingPlanes(hostBoundingPlanes.Start, hostBoundingPlanes.End);
                // A point counts as a length intersection when it lies between the host start and
                // end planes.
                bool lengthIntersection = twoBoundingPlanes.IsPointBetweenBounds(intersectionOpTest, true);

                var leftRightBoundingPlanes = new TwoBoundingPlanes(hostBoundingPlanes.Left, hostBoundingPlanes.Right);
                bool widthIntersection = leftRightBoundingPlanes.IsPointBetweenBounds(intersectionOpTest, true);

                if (lengthIntersection && widthIntersection)
                {
                    // Bounding planes whose normal points either way along the check normal
                    // qualify, so both opposite faces of the host are tried.
                    bool hasIntersection = hostBoundingPlanes.GetAllPlanes()
                    .Where(x => VectorUtils.IsVectorsEqualAnySide(x.Normal, planeNormalToGetIntersection))
                    .Any(p => IntersectionUtils.LinePlaneIntersectionRealNotProjection(p, otherElementVirtualLocationLine) != null);
                    if (!hasIntersection)
                    {
                        return null;
                    }
                }
            }
            else if (intersectionOpTest != null && allowProjection && otherElementVirtualLocationLine != null)
            {
                // The point passes if the vector toward either endpoint points to the search side
                // with zero tolerance; when neither does, the whole line lies behind the search
                // direction and the point is dropped.
                bool somePointIsCorrect = VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(intersectionOpTest, otherElementVirtualLocationLine.GetEndPoint(0)),
                    intersectionSearchDirection, 0) || VectorUtils.IsVectorPointingToSide(VectorUtils.GetVector(intersectionOpTest, otherElementVirtualLocationLine.GetEndPoint(1)),
                    intersectionSearchDirection, 0);

                if (!somePointIsCorrect)
                {
                    intersectionOpTest = null;
                }
                else
                {
                    // When the vectors toward the two endpoints are equal, both endpoints lie in
                    // the same direction from the point and the point stays without the
                    // bounding-plane check.
                    if (!VectorUtils.IsVectorsEqual(VectorUtils.GetVector(intersectionOpTest, otherElementVirtualLocationLine.GetEndPoint(0)),
                                           VectorUtils.GetVector(intersectionOpTest, otherElementVirtualLocationLine.GetEndPoint(1))))
                    {
                        if (hostBoundingPlanes is not null)
                        {
                            // Only a bounding plane whose normal equals the search direction, with
                            // the same orientation, is tested; if none matches, the point is kept.
                            var planeTest = hostBoundingPlanes.GetAllPlanes().FirstOrDefault(x => VectorUtils.IsVectorsEqual(x.Normal, intersectionSearchDirection));
                            if (planeTest != null)
                            {
                                var testPoint = IntersectionUtils.LinePlaneIntersectionRealNotProjection(planeTest, otherElementVirtualLocationLine);
                                if (testPoint is null)
                                {
                                    intersectionOpTest = null;
                                }
                            }
                        }

                    }

                }
            }
            // Null when the location line misses the check plane or one of the checks above
            // rejects the point.
            return intersectionOpTest;
        }

        /// <summary>
        /// Finds the parallel elements below or above
        /// </summary>
        /// <returns> foundElement, foundElementLocationLine, intersectionPoint, height line of foundElement, foundElementLocationTransform </returns>
        public IEnumerable<Tuple<Element, Line, XYZ, Line, Transform>> FindParallelBelowOrAbove()
        {
            // Only index 0 of the planes and directions is used below, so only the first host side
            // is checked for parallel elements.
            var intersectionLine = GetIntersectionData(out List<Plane> elementPlanes, out List<XYZ> intersectionSearchDirections);

            IEnumerable<Tuple<Element, Transform, Line, XYZ, Line>> elementLines = GetIntesectingElements(intersectionLine,
                elementPlanes, intersectionSearchDirections);
            // Built like the set in FindIntersectionsOnPlane, but no pair is ever added to it or
            // read from it here.
            var result = new HashSet<Tuple<XYZ, Element>>(_connectionEqualityComparer);

            // Horizontal plane at the origin; projecting both lines onto it compares their
            // orientation in plan and ignores height differences.
            Plane onXYHorizPlane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            Line projectedLocationLine = ProjectionUtils.LineProjectationOnPlane(onXYHorizPlane, intersectionLine);
            // When the host line yields no projected line, nothing is yielded.
            if (projectedLocationLine == null)
            {
                yield break;
            }

            foreach (var elementTuple in elementLines)
            {
                // Item5 keeps the transform, so each yielded tuple carries the transformed
                // location line, the point, the transformed height line and the transform.
                var transformedTuple = Tuple.Create(elementTuple.Item1, elementTuple.Item2.OfLine(elementTuple.Item3), elementTuple.Item4,
                    elementTuple.Item2.OfLine(elementTuple.Item5), elementTuple.Item2);

                Line projectedForLineOrient = ProjectionUtils.LineProjectationOnPlane(onXYHorizPlane, transformedTuple.Item2);
                bool allowedOrientation = LineUtils.IsLinesParallel(projectedLocationLine, projectedForLineOrient);
                if (!allowedOrientation)
                {
                    continue;
                }

                // Passing a null location makes the move start from the host dimension-line
                // endpoint that faces the plane normal, and leaves the search direction unflipped.
                var isDistancesValid = IsParallelMinMaxDistanceValid(elementPlanes[0], intersectionSearchDirections[0],
                    transformedTuple.Item2, null);
                if (!isDistancesValid)
                {
                    continue;
                }

                // Recomputed for each candidate, although it depends only on the host.
                SixBoundingPlanes hostBoundingPlanes = _elementHost.GetBoundingPlanes();
                bool intersects = false;
                // The last argument is false, and the candidate line must lie between the host's
                // left and right planes to be kept.
                bool isPointBetweenOpFoundLineBounds = new TwoBoundingPlanes(hostBoundingPlanes.Left, hostBoundingPlanes.Right)
                    .IsLineBetweenBounds(transformedTuple.Item2, ref intersects, false);
                if (!isPointBetweenOpFoundLineBounds)
                {
                    continue;
                }

                yield return transformedTuple;
            }
        }

        /// <summary>
        /// Moves the host plane from the center by the length from
        /// GetLengthToAddToMoveOnDesiredElementPlaneFromCenter and accepts the line when either
        /// endpoint's distance to the moved plane lies in the searching range. Example: with a
        /// range of 0.2 to 1 and endpoint distances of 0.5 and 3, the first endpoint passes, so the
        /// line is valid.
        /// </summary>
        private bool IsParallelMinMaxDistanceValid(Plane mainElementPlane, XYZ intersectionSearchDirection, Line otherElementVirtualLocationLine,
            Location? placementLocation)
        {
            // With a location, the ref direction may be negated so that the plane moves toward the
            // placement side; with null it stays as passed.
            double add = GetLengthToAddToMoveOnDesiredElementPlaneFromCenter(mainElementPlane, placementLocation, ref intersectionSearchDirection);
            Plane mainPlaneOnLocationPoint = Plane.CreateByNormalAndOrigin(mainElementPlane.Normal, mainElementPlane.Origin + (intersectionSearchDirection * add));
            double dist1 = PlaneUtils.DistanceToPlane(mainPlaneOnLocationPoint, otherElementVirtualLocationLine.GetEndPoint(0));
            double dist2 = PlaneUtils.DistanceToPlane(mainPlaneOnLocationPoint, otherElementVirtualLocationLine.GetEndPoint(1));

            bool valid = dist1.IsBetween(_connectionSettings.MinimalSearchingDistance, _connectionSettings.MaximalSearchingDistance)
                         || dist2.IsBetween(_connectionSettings.MinimalSearchingDistance, _connectionSettings.MaximalSearchingDistance);
            return valid;
        }

        /// <summary>
        /// Distance from the point to the closest face of the found element, measured along the
        /// host's connection direction.
        /// </summary>
        private double GetDistanceToConnectedElement(XYZ intersectionPoint, Tuple<Element, Transform, Line, XYZ, Line> elementTuple)
        {
            double distance = 0.0;
            try
            {
                XYZ connectionDirection = ConnectionToElement.GetConnectionDirection(_elementHost, null, _connectionSettings.ConnectionType);
                distance = ConnectionToElement.GetClosestDistanceToFace(intersectionPoint, connectionDirection, elementTuple.Item1,
                    elementTuple.Item2, null);
            }
            catch
            {
                // Any failure in the direction or face query returns 1.0 instead of an error, so
                // callers cannot tell a real distance of 1.0 from a failure.
                distance = 1.0;
            }

            return distance;
        }

        private Line GetIntersectionData(out List<Plane> elementPlanes, out List<XYZ> intersectionSearchDirections)
        {
            // The host length curve doubles as the line that all intersection searches start from.
            var intersectionLine = _elementHost.LengthCurve;
            elementPlanes = _elementHost.GetElementPlane(_connectionSettings.ConnectionDirection);
            // One direction per plane, in the same order; for an unlisted ConnectionDirection
            // value the list holds nulls.
            intersectionSearchDirections = elementPlanes.Select(ep => GetIntersectionsSearchDirection(_connectionSettings.ConnectionDirection, ep.Normal)).ToList();
            return intersectionLine;
        }

        private IEnumerable<Tuple<Element, Transform, Line, XYZ, Line>> GetIntesectingElements(Line intersectionLine, List<Plane> elementPlanes,
            List<XYZ> intersectionSearchDirections)
        {
            // The selector reads intersectionSearchDirections[0] for every candidate, so the list
            // must not be empty when the result is enumerated. Its cross product with the host
            // length direction gives the axis of the virtual line built for point-based elements,
            // perpendicular to both. The location point is transformed here, whereas callers
            // transform the location and height lines themselves; Item5 is null when the element
            // has no object host.
            return _elementSearcher.GetIntersectingElements(
                (e, t) => Tuple.Create(
                                e,
                                t,
                                GetElementLocationLine(e, intersectionSearchDirections[0].CrossProduct(intersectionLine.Direction)),
                                SmartDetailsGlobalSettings.IsAllowedPointBasedElemenInConnectionIntersectionSearchIsLikeLineBase(e)
                                    ? t.OfPoint(BelveTra.Geometry.LocationUtils.GetLocationPointPoint(e)) : null
                                , ElementHost.GetObjectHost(e, false)?.HeightCurve
                                )
                );
        }

        /// <summary>
        /// Find connection with intersection or parallel element
        /// </summary>
        public Tuple<Element, Transform, IPlaceOnHostSideValidator> FindConnection()
        {
            // The direction list is not used by this search; only the planes drive it.
            var intersectionLine = GetIntersectionData(out List<Plane> planes, out List<XYZ> directions);
            // The Select is lazy and is enumerated again for each plane in the loop below.
            var elements = GetIntesectingElements(intersectionLine, planes, directions).Select(x => new Tuple<Element, Transform>(x.Item1, x.Item2));
            // Each entry holds the face distance, the element and transform, the MEP direction to
            // the element, and the search plane normal used for the validator.
            var lengths = new List<Tuple<double, Tuple<Element, Transform>, XYZ, XYZ>>();


            foreach (var plane in planes)
            {
                XYZ moveDirection = null;
                // With a null location the ref direction stays null, and the distance is the
                // length from the host length center to the dimension-line endpoint facing the
                // plane normal. Example: for a length curve from 0 to 10 along X and a normal of
                // +X, the move vector is (5,0,0) and the plane shifts by 5. If the normal matches
                // neither orientation of the dimension line, the distance is 0.
                double distanceToMove = GetLengthToAddToMoveOnDesiredElementPlaneFromCenter(plane, null, ref moveDirection);
                var searchPlane = PlaneUtils.NewPlane(plane.Normal, plane.Origin + (plane.Normal * distanceToMove));
                // For a plane whose normal runs along the length direction, the length line would
                // project to a point, so the height curve is projected instead.
                var intersectionsearchLine = searchPlane.Normal.IsParallel(_elementHost.LengthCurve.Direction, 0.0001)
                    ? _elementHost.HeightCurve
                    : _elementHost.LengthCurve;
                Line projLine = ProjectionUtils.LineProjectationOnPlane(searchPlane, intersectionsearchLine);

                foreach (var foundElementTuple in elements)
                {
                    var elementFaces = BelveTra.Geometry.FaceUtils.GetFacesAll(foundElementTuple.Item1);
                    // Faces are in the element's own coordinates, so the projected line is brought
                    // into them through the inverse transform before the distance is measured.
                    var closestFace = SmallestDistanceToFaces(elementFaces, foundElementTuple.Item2.Inverse.OfLine(projLine));

                    // The face is null only when no distance compared as at most infinity, as with
                    // an element that has no faces.
                    if (closestFace.Item2 == null)
                    {
                        continue;
                    }


                    if (!(closestFace.Item1.IsBetween(_connectionSettings.MinimalSearchingDistance, _connectionSettings.MaximalSearchingDistance)))
                    {
                        continue;
                    }

                    // The start point of the first face edge serves as a sample point for the
                    // face's side of the search plane.
                    var edges = closestFace.Item2.GetFaceEdges();
                    var shortLine = edges.FirstOrDefault();

                    if (shortLine == null)
                    {
                        continue;
                    }

                    var point = foundElementTuple.Item2.OfPoint(shortLine.GetEndPoint(0));
                    // Faces whose sample point gives -1 are taken as lying on the wrong side of
                    // the search plane and are skipped; 0 and 1 pass.
                    int side = PlaneUtils.PointSideOfPlane(searchPlane, point);
                    if (side == -1)
                    {
                        continue;
                    }

                    XYZ directionToConnectedElement = null;
                    // Only MEP hosts supply a direction to the connected element; for other hosts
                    // the validator receives null.
                    if (this._elementHost is MepHost)
                    {
                        directionToConnectedElement = (this._elementHost as MepHost).CalculateDirectionToConnectedElement(foundElementTuple.Item1,
                            closestFace.Item2, foundElementTuple.Item2);
                    }

                    lengths.Add(new Tuple<double, Tuple<Element, Transform>, XYZ, XYZ>(closestFace.Item1,
                        foundElementTuple, directionToConnectedElement, searchPlane.Normal));
                }
            }

            // OrderBy is stable, so among equal distances the entry added first, from the earliest
            // plane and element, wins.
            var nearest = lengths.OrderBy(x => x.Item1).FirstOrDefault();
            if (nearest != null)
            {
                var nearestElement = nearest.Item2;
                return new Tuple<Element, Transform, IPlaceOnHostSideValidator>(nearestElement.Item1, nearestElement.Item2,
                    new ConnectedElementToSideInsertFaceValidator(nearest.Item4, _rule, nearest.Item3));
            }

            // Null when no element on any plane passed the face, distance and side checks.
            return null;
        }

        /// <summary>
        /// Find connection with intersection or parallel element from point
        /// </summary>
        /// <param name="fromInsertPoint">Point from where to search nearest element for connection</param>
        public Tuple<Element, Transform, IPlaceOnHostSideValidator> FindConnection(XYZ fromInsertPoint)
        {
            // Same flow as the parameterless overload, but each element's faces are limited to
            // those hit by a line through the insert point.
            var intersectionLine = GetIntersectionData(out List<Plane> planes, out List<XYZ> directions);
            var elements = GetIntesectingElements(intersectionLine, planes, directions).Select(x => new Tuple<Element, Transform>(x.Item1, x.Item2));
            var lengths = new List<Tuple<double, Tuple<Element, Transform>, XYZ, XYZ>>();
            foreach (var plane in planes)
            {
                XYZ moveDirection = null;
                double distanceToMove = GetLengthToAddToMoveOnDesiredElementPlaneFromCenter(plane, null, ref moveDirection);
                var searchPlane = PlaneUtils.NewPlane(plane.Normal, plane.Origin + (plane.Normal * distanceToMove));
                var intersectionsearchLine = searchPlane.Normal.IsParallel(_elementHost.LengthCurve.Direction, 0.0001)
                    ? _elementHost.HeightCurve
                    : _elementHost.LengthCurve;
                Line projLine = ProjectionUtils.LineProjectationOnPlane(searchPlane, intersectionsearchLine);

                foreach (var foundElementTuple in elements)
                {
                    var faces = BelveTra.Geometry.FaceUtils.GetFacesAll(foundElementTuple.Item1);
                    // Unbounded line through the insert point along the plane normal, in the
                    // element's coordinates, used both to filter faces and to find a fallback
                    // sample point.
                    Line testLine = Line.CreateUnbound(foundElementTuple.Item2.Inverse.OfPoint(fromInsertPoint),
                        foundElementTuple.Item2.Inverse.OfVector(plane.Normal));
                    // Faces that the test line does not hit, or whose hit list is null, are
                    // dropped, so an element with no face on that line yields no entry.
                    faces = faces.Where(x => ConnectionToElement.IntersectionsWithElementFacesByFaceSearchingLine(x.OfOneExt(), testLine)?.Count > 0).ToList();

                    var closestFace = SmallestDistanceToFaces(faces, foundElementTuple.Item2.Inverse.OfLine(projLine));

                    if (closestFace.Item2 == null)
                    {
                        continue;
                    }

                    if (!(closestFace.Item1.IsBetween(_connectionSettings.MinimalSearchingDistance, _connectionSettings.MaximalSearchingDistance)))
                    {
                        continue;
                    }

                    var edges = closestFace.Item2.GetFaceEdges();
                    var shortLine = edges.FirstOrDefault();

                    if (shortLine == null)
                    {
                        continue;
                    }

                    var point = foundElementTuple.Item2.OfPoint(shortLine.GetEndPoint(0));
                    int side = PlaneUtils.PointSideOfPlane(searchPlane, point);

                    // When the edge sample point is on the wrong side, the actual hit of the test
                    // line on the closest face is tried before the face is rejected.
                    if (side == -1)
                    {
                        XYZ ptint = IntersectionUtils.GetIntersections(testLine, closestFace.Item2).FirstOrDefault();
                        if (ptint is not null)
                        {
                            point = foundElementTuple.Item2.OfPoint(ptint);
                            side = PlaneUtils.PointSideOfPlane(searchPlane, point);
                        }
                    }

                    // Rejected only if the fallback point is also on the wrong side, or if no hit
                    // point was found.
                    if (side == -1)
                    {
                        continue;
                    }

                    XYZ directionToConnectedElement = null;
                    if (this._elementHost is MepHost)
                    {
                        directionToConnectedElement = (this._elementHost as MepHost).CalculateDirectionToConnectedElement(foundElementTuple.Item1,
                            closestFace.Item2, foundElementTuple.Item2);
                    }

                    lengths.Add(new Tuple<double, Tuple<Element, Transform>, XYZ, XYZ>(closestFace.Item1,
                        foundElementTuple, directionToConnectedElement, searchPlane.Normal));
                }
            }

            var nearest = lengths.OrderBy(x => x.Item1).FirstOrDefault();
            if (nearest != null)
            {
                Tuple<Element, Transform> nearestElement = nearest.Item2;
                return new Tuple<Element, Transform, IPlaceOnHostSideValidator>(nearestElement.Item1, nearestElement.Item2,
                    new ConnectedElementToSideInsertFaceValidator(nearest.Item4, _rule, nearest.Item3));
            }

            return null;
        }

        public IEnumerable<InsertInfo> FindIntersectionsWithArroundElements()
        {
            // The host must implement IPerimeterMeasurable; otherwise pm is null and enumerating
            // the result fails on the first perimeter call.
            IPerimeterMeasurable pm = _elementHost as IPerimeterMeasurable;

            // Horizontal reference plane through the host center, normal to the height direction,
            // on which the perimeter lines are laid flat.
            Plane plane = PlaneUtils.NewPlane(_elementHost.HeightCurve.Direction, _elementHost.Center);
            // Each perimeter line projected onto the reference plane, paired with a plane through
            // the line's center whose normal is the line direction crossed with the height
            // direction, normal to that side. This is lazy and is rebuilt for each element.
            IEnumerable<Tuple<Line, Plane>> lp =
                pm.GetPerimeterLines().Select(l => new Tuple<Line, Plane>(ProjectionUtils.LineProjectationOnPlane(plane, l),
                                                PlaneUtils.NewPlane(l.Direction.CrossProduct(_elementHost.HeightCurve.Direction), l.GetCenter())));

            IEnumerable<Element> elements = this.GetAroundCurveElements(_connectionSettings);
            foreach (var e in elements)
            {
                // Elements without a straight location curve, such as arcs or point-based
                // elements, give a null line and are skipped.
                var elementLinePair = new Tuple<Element, Line>(e, BelveTra.Geometry.LocationUtils.GetLocationCurveCurve(e) as Line);
                if (elementLinePair.Item2 == null)
                {
                    continue;
                }

                // A side takes part only when neither its plane normal nor its line direction is
                // parallel to the element line, so the two lines can cross on the side plane.
                var firstIntResult = lp
                    .Where(lpp => !lpp.Item2.Normal.IsParallel(elementLinePair.Item2.Direction, 0.0001)
                                  && !lpp.Item1.Direction.IsParallel(elementLinePair.Item2.Direction, 0.0001))
                    .Select(lpp => new
                    {
                        Intersection = IntersectionUtils.GetLinesIntersectionPointOnPlane(lpp.Item2, lpp.Item1, elementLinePair.Item2),
                        OtherLine = elementLinePair.Item2,
                        Direction = lpp.Item2.Normal,
                        LayoutLine = lpp.Item1
                    })
                    .Where(i => i.Intersection != null)
                    .GetMin(p => p.OtherLine.Distance(p.Intersection));

                // A crossing is yielded only when its distance is within the searching range and
                // the element has geometry faces.
                if (firstIntResult != null && firstIntResult.Item2.IsBetween(_connectionSettings.MinimalSearchingDistance, _connectionSettings.MaximalSearchingDistance)
                    && BelveTra.Geometry.FaceUtils.HasFaces(e))
                {
                    yield return new InsertInfo
                    {
                        Insertion = new PointDetailInsertion(firstIntResult.Item1.Intersection, _connectionSettings.DoNotPlaceDetailInPointIfAnotherDetailExists) { DefaultSearchingDirection = firstIntResult.Item1.Direction },
                        LayoutLine = firstIntResult.Item1.LayoutLine
                    };
                }
            }
        }

        #region helpers

        private XYZ GetIntersectionsSearchDirection(ConnectionDirection connectionDirection, XYZ normal)
        {
            // Picks the search direction for a host plane normal; only top and bottom directions
            // of a reversed beam differ from the normal.
            switch (connectionDirection)
            {
                case ConnectionDirection.Left:
                case ConnectionDirection.Right:
                case ConnectionDirection.LeftRightFull:
                    return normal;
                case ConnectionDirection.Bottom:
                case ConnectionDirection.Top:
                case ConnectionDirection.TopBottomFull:
                    // For a reversed beam the normal is replaced by global up or down according to
                    // the sign of its Z; zero counts as up. Example: a normal of (0,0,-1) gives
                    // -Z, and (1,0,0) gives +Z.
                    return (!_detailSettings.ReverseBeam) ? normal : DoubleUtilities.IsMoreOrEqual(normal.Z, 0) ? XYZ.BasisZ : -XYZ.BasisZ;
                case ConnectionDirection.Start:
                case ConnectionDirection.End:
                case ConnectionDirection.StartEndFull:
                    return normal;
                // Unlisted directions return null, which then ends up in the direction list.
                default: return null;
            }
        }

        private Line GetElementLocationLine(Element element, XYZ lineDirectionForPointBased)
        {
            // A curve location returns its curve as a Line, so a non-linear curve gives null.
            if (element.Location is LocationCurve)
            {
                return (element.Location as LocationCurve).Curve as Line;
            }
            else
            {
                // An allowed point-based element gets a virtual line through its point, so it can
                // be intersected like a line-based element.
                if (SmartDetailsGlobalSettings.IsAllowedPointBasedElemenInConnectionIntersectionSearchIsLikeLineBase(element))
                {
                    XYZ point = BelveTra.Geometry.LocationUtils.GetLocationPointPoint(element);
                    if (point != null)
                    {
                        // Extends 100 units to each side of the point along the given direction, a
                        // 200-unit line in the document's internal units.
                        return LineUtils.NewLineBound(point + lineDirectionForPointBased.Negate() * 100, point + lineDirectionForPointBased * 100);
                    }
                }
                // Other elements fall back to the location line of their object host, or to null
                // when they have none.
                var host = ElementHost.GetObjectHost(element, false);
                return host != null ? host.GetLocationLine() : null;
            }
        }

        private IEnumerable<Element> GetAroundCurveElements(ConnTypeSettings settings)
        {
            // Takes the around-curve element ids that the host finds for the settings category and
            // keeps those accepted by the settings predicate.
            return GetAroundElements(_elementHost.GetAroundCurveElements(settings.Category), _elementHost.Element.Document, settings);
        }

        public static IEnumerable<Element> GetAroundElements(IEnumerable<ElementId> elements, Document doc, ConnTypeSettings settings)
        {
            // The predicate, including the family-name lookup, is built immediately, while the id
            // resolution and filtering run lazily on enumeration.
            var pred = GetValidAroundElementPredicate(settings, doc);
            return elements.Select(id => doc.GetElement(id)).Where(pred);
        }

        public static Func<Element, bool> GetValidAroundElementPredicate(ConnTypeSettings settings, Document doc)
        {
            string familyName = string.Empty;
            // An integer value of -1 means no family type is selected; the family name is looked
            // up once here rather than for each element.
            if (settings.UseOnlyIntersectionFamilyNotType && settings.FamilySymbolId.IntegerValue != -1)
            {
                familyName = doc.GetElement(settings.FamilySymbolId.IntegerValue).GetFamilyNameFromElementType();
            }

            List<BelveTra.Common.Filtering.Interfaces.IFilterBy<Element, Parameter, object>> availableFilters = null;
            try
            {
                // Any failure while collecting filters is swallowed, leaving availableFilters null
                // when it reaches Allow.
                if (settings.Filter.HasFilters())
                {
                    availableFilters = settings.CollectFrameElementAvailableFilters(new Autodesk.Revit.UI.UIApplication(doc.Application));
                }
            }
            catch
            {
            }

            var pred = new Func<Element, bool>(x =>
            {
                // Settings filters are applied first, so an element they reject fails even when no
                // family type is selected.
                if (settings.Filter.HasFilters())
                {
                    if (!settings.Filter.Allow(x, availableFilters))
                    {
                        return false;
                    }
                }

                // With no family type selected, every element that passes the filters is accepted.
                if (settings.FamilySymbolId.IntegerValue == -1)
                {
                    return true;
                }

                // Family matching applies only when a non-blank family name was found; otherwise
                // the check falls back to exact type id equality.
                if (settings.UseOnlyIntersectionFamilyNotType && !string.IsNullOrWhiteSpace(familyName))
                {
                    return familyName == x.GetFamilyNameFromElementType();
                }
                else
                {
                    return x.GetElementTypeId() == settings.FamilySymbolId;
                }
            });
            return pred;
        }

        private XYZ GetIntersectionWithElement(Line mainElementLine, Line projectedMainElementLengthLine,
            Tuple<Element, Line, XYZ, Line> elementTuple, Plane mainElementPlane, Plane intersectionPlane, XYZ intersectionSearchDirection)
        {
            var otherElementVirtualLocationLine = elementTuple.Item2;
            var otherElementVirtualHeightLine = elementTuple.Item4;
            // The height line is kept only for elements that
            // ElementHost.IsStrColumnHostSmartDetails accepts; for all others only the location
            // line can produce a crossing.
            if (!ElementHost.IsStrColumnHostSmartDetails(elementTuple.Item1))
            {
                otherElementVirtualHeightLine = null;
            }

            XYZ intersectionPoint = FindIntersectionPointUsingRect(intersectionPlane, projectedMainElementLengthLine,
                otherElementVirtualLocationLine, otherElementVirtualHeightLine);
            // The crossing point is then checked for side and distance; the null location keeps
            // the search direction unflipped.
            return CheckIntersectionPointForAgainstDistanceRules(mainElementLine, projectedMainElementLengthLine, elementTuple, mainElementPlane,
                intersectionSearchDirection, intersectionPoint, otherElementVirtualLocationLine, null, otherElementVirtualHeightLine);
        }

        /// <summary>
        /// Keeps a crossing only when the found line lies on side 0 or 1 of the host plane. The
        /// crossing is projected onto the host main line and moved by the host half-size along the
        /// search direction, then its distance to the unbounded location line, or failing that to
        /// the height line, must lie within the searching range. An accepted point is returned
        /// projected onto the host length curve.
        /// </summary>
        private XYZ CheckIntersectionPointForAgainstDistanceRules(Line mainElementLine, Line projectedMainElementLine,
            Tuple<Element, Line, XYZ, Line> elementTuple, Plane mainElementPlane, XYZ intersectionSearchDirection, XYZ intersectionPoint,
            Line otherElementVirtualLocationLine, Location? placementLocation,
            Line otherElementVirtualHeightLine)
        {
            if (intersectionPoint is null)
            {
                return null;
            }

            int isCorrectSideStrColumn = PlaneUtils.LineSideOfPlane(mainElementPlane, otherElementVirtualLocationLine);
            if (isCorrectSideStrColumn == 0 || isCorrectSideStrColumn == 1)
            {
                var intersectionPointOnHostMainLine = ProjectionUtils.GetPointProjected(mainElementLine, intersectionPoint);

                double add = GetLengthToAddToMoveOnDesiredElementPlaneFromCenter(mainElementPlane, placementLocation, ref intersectionSearchDirection);
                XYZ pointDesiredOn = intersectionPointOnHostMainLine + (intersectionSearchDirection * add);

                // An unbounded line measures the perpendicular distance even when the moved point
                // lies beyond the segment ends.
                Line lineSearch = LineUtils.MakeLineUnbound(otherElementVirtualLocationLine);
                bool isBetween = lineSearch.Distance(pointDesiredOn).IsBetween(_connectionSettings.MinimalSearchingDistance, _connectionSettings.MaximalSearchingDistance);
                if (!isBetween && otherElementVirtualHeightLine is not null)
                {
                    lineSearch = LineUtils.MakeLineUnbound(otherElementVirtualHeightLine);
                    isBetween = lineSearch.Distance(pointDesiredOn).IsBetween(_connectionSettings.MinimalSearchingDistance, _connectionSettings.MaximalSearchingDistance);
                }
                if (isBetween)
                {
                    intersectionPoint = ProjectionUtils.GetPointProjected(_elementHost.LengthCurve, intersectionPoint);

                    return intersectionPoint;
                }
            }
            return null;
        }

        /// <summary>
        /// Validates a point-based candidate: the location point's distance to a plane moved from
        /// the host main line by the host half-size must lie in the searching range. The point must
        /// also lie within every host bounding pair not aligned with the move direction, with 0.2
        /// of slack, and on side 0 or 1 of the moved plane. Returns the search-plane point
        /// projected onto the host length curve, or null.
        /// </summary>
        private XYZ CheckIntersectionPointForAgainstDistanceRulesPointBased(SixBoundingPlanes hostBoundingPlanes, Line mainElementLine,
            Plane mainElementPlane, XYZ intersectionSearchDirection, XYZ intersectionPointOnSearchPlane, Line otherElementLine,
            Location? placementLocation, XYZ otherElementLocationPoint)
        {
            if (intersectionPointOnSearchPlane is null)
            {
                return null;
            }

            var pointHostMainLine = ProjectionUtils.GetPointProjected(mainElementLine, intersectionPointOnSearchPlane);

            // Copied so that the flip made by the ref call leaves intersectionSearchDirection as
            // it was for the plane normal below.
            XYZ lengthMoveVector = intersectionSearchDirection;
            double add = GetLengthToAddToMoveOnDesiredElementPlaneFromCenter(mainElementPlane, placementLocation, ref lengthMoveVector);
            XYZ pointOnResultIntent = pointHostMainLine + (lengthMoveVector * add);

            Plane searchPlaneMove = Plane.CreateByNormalAndOrigin(intersectionSearchDirection, pointOnResultIntent);

            // Distance from the location point to its own projection on the moved plane, which is
            // its perpendicular distance to that plane.
            double dist = ProjectionUtils.PointProjectionOnPlane(searchPlaneMove, otherElementLocationPoint).DistanceTo(otherElementLocationPoint);
            bool isDistanceValid = dist.IsBetween(_connectionSettings.MinimalSearchingDistance, _connectionSettings.MaximalSearchingDistance);

            if (isDistanceValid)
            {//Если расстояние входит в норму, то далее идет проверка с учетом выбранных bounding planes
                // Only the pairs across the other host axes are checked, so the element may lie
                // beyond the host along the search direction but must stay within its
                // cross-section.
                IEnumerable<TwoBoundingPlanes> intentPlanes = hostBoundingPlanes.GetPlanePairs()
                                                                      .Where(planePair => !planePair.IsBoundingDirection(lengthMoveVector));
                bool isAllowed = intentPlanes.All(boundingPlanePair => IsPointAllowedInPlanePair(otherElementLocationPoint, boundingPlanePair));
                if (isAllowed)
                {
                    int isCorrectSideStrColumn = PlaneUtils.PointSideOfPlane(searchPlaneMove, otherElementLocationPoint);
                    if (isCorrectSideStrColumn == 0 || isCorrectSideStrColumn == 1)
                    {
                        return ProjectionUtils.GetPointProjected(_elementHost.LengthCurve, intersectionPointOnSearchPlane);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A point between the two planes is allowed outright; otherwise a positive signed distance
        /// below 0.2 from either plane is enough. Example: a signed distance of 0.1 from Plane1
        /// passes, while 0.3 or -0.1 does not unless Plane2 gives a passing value.
        /// </summary>
        private static bool IsPointAllowedInPlanePair(XYZ otherElementLocationPoint, TwoBoundingPlanes boundingPlanePair)
        {
            bool isAllowed;
            if (boundingPlanePair.IsPointBetweenBounds(otherElementLocationPoint, true))
            {
                isAllowed = true;
            }
            else
            {
                double near = 0.2;
                isAllowed = DoubleUtilities.IsMoreThenZeroAndLessThen(boundingPlanePair.Plane1.GetDistanceToPlaneWithSign(otherElementLocationPoint), near);
                if (isAllowed)
                {
                    return isAllowed;
                }

                isAllowed = DoubleUtilities.IsMoreThenZeroAndLessThen(boundingPlanePair.Plane2.GetDistanceToPlaneWithSign(otherElementLocationPoint), near);
            }

            return isAllowed;
        }

        private double GetLengthToAddToMoveOnDesiredElementPlaneFromCenter(Plane mainElementPlane, Location? placementLocation,
            ref XYZ intersectionSearchDirection)
        {
            // Returns the length of the move vector and, for a given location, flips the ref
            // direction when the move vector points to the other side, so callers move toward the
            // placement side.
            var moveVector = GetMoveVector(mainElementPlane.Normal, placementLocation);
            if (placementLocation.HasValue && moveVector is not null)
            {
                if (!VectorUtils.IsVectorPointingToSide(moveVector.Normalize(), intersectionSearchDirection, 0.0))
                {
                    intersectionSearchDirection = intersectionSearchDirection.Negate();
                }
            }
            // Zero when GetMoveVector finds no matching endpoint, so the plane stays at its
            // origin.
            return moveVector != null ? moveVector.GetLength() : 0.0;
        }

        private XYZ GetProjectionsWithPointBasedElements(SixBoundingPlanes hostBoundingPlanes, Line mainElementLine,
            Tuple<Element, Line, XYZ> elementTuple, Plane mainElementPlane, Plane intersectionPlane, XYZ intersectionSearchDirection,
            Location placementLocation)
        {
            var otherElementLocationPoint = elementTuple.Item3;
            // Direct projection onto the intersection plane is used only when the connection
            // direction and the X-axis location are both full on the same axis, such as both
            // left-right full.
            bool allowSearch = _connectionSettings.ConnectionDirection.IsLeftRightFull() && LocationEnumUtils.IsLeftRightFull(_rule.XAxis.Location)
                    || _connectionSettings.ConnectionDirection.IsTopBottomFull() && LocationEnumUtils.IsTopBottomFull(_rule.XAxis.Location)
                    || _connectionSettings.ConnectionDirection.IsStartEndFull() && LocationEnumUtils.IsStartEndFull(_rule.XAxis.Location);
            XYZ intersectionPoint = null;
            if (allowSearch)
            {
                intersectionPoint = ProjectionUtils.PointProjectionOnPlane(intersectionPlane, otherElementLocationPoint);
            }
            else
            {
                try
                {
                    // Otherwise the plane normal is the host's first face-search direction for the
                    // X-axis location, through the same origin; any exception falls back to the
                    // intersection plane.
                    var searchPlaneFace = Plane.CreateByNormalAndOrigin(_elementHost.GetFaceSearchingDirections(_rule.XAxis.Location, _rule).FirstOrDefault(), intersectionPlane.Origin);
                    intersectionPoint = ProjectionUtils.PointProjectionOnPlane(searchPlaneFace, otherElementLocationPoint);
                }
                catch
                {
                    intersectionPoint = ProjectionUtils.PointProjectionOnPlane(intersectionPlane, otherElementLocationPoint);
                }
            }

            var resultIntersectionPoint =
                CheckIntersectionPointForAgainstDistanceRulesPointBased(hostBoundingPlanes, mainElementLine,
                    mainElementPlane, intersectionSearchDirection, intersectionPoint, elementTuple.Item2, placementLocation, otherElementLocationPoint);

            if (resultIntersectionPoint is null)
            {
                return null;
            }

            // Returns the projection itself, not the host-line point computed by the check, which
            // serves only as a pass or fail signal.
            return intersectionPoint;
        }

        private XYZ FindIntersectionPointUsingRect(Plane intersectionPlane, Line projectedMainElementLengthLine, Line otherElementVirtualLocationLine, Line otherElementVirtualHeightLine, int searchDetph = 0)
        {
            try
            {
                // For horizontal or vertical virtual connection types, a point found for lines
                // parallel within 0.01 does not count as a crossing.
                bool allowOnlyCrossingInsersionUsingProjection = _connectionSettings?.ConnectionType.IsHorizontalOrVerticalIntersectionVirtualConnectionType() == true;
                XYZ intersectionPointTest = IntersectionUtils.GetLinesIntersectionPointOnPlane(intersectionPlane, projectedMainElementLengthLine, otherElementVirtualLocationLine);
                if (allowOnlyCrossingInsersionUsingProjection && intersectionPointTest is not null
                    && BelveTra.Geometry.CurveUtils.AreParallel(projectedMainElementLengthLine, otherElementVirtualLocationLine, 0.01))
                {
                    intersectionPointTest = null;
                }
                if (intersectionPointTest is not null)
                {
                    return intersectionPointTest;
                }

                // If the location line gives no crossing, the height line is tried next.
                if (otherElementVirtualHeightLine is not null)
                {
                    intersectionPointTest = IntersectionUtils.GetLinesIntersectionPointOnPlane(intersectionPlane, projectedMainElementLengthLine, otherElementVirtualHeightLine);
                    if (intersectionPointTest is not null)
                    {
                        return intersectionPointTest;
                    }
                }

                // The rectangle retry runs once; at depth 1 a missing crossing ends the search.
                if (searchDetph >= 1)
                {
                    return null;
                }

                // The host's dimension lines along the plane's X and Y axes, projected flat,
                // outline the host rectangle on the plane.
                Line projectedMainElementXLine = ProjectionUtils.LineProjectationOnPlane(intersectionPlane, _elementHost.GetDimensionLine(intersectionPlane.XVec));
                Line projectedMainElementHeightLine = ProjectionUtils.LineProjectationOnPlane(intersectionPlane, _elementHost.GetDimensionLine(intersectionPlane.YVec));
                if (projectedMainElementXLine == null || projectedMainElementHeightLine == null)
                {
                    return null;
                }
                Line projectedOtherElementLengthLine = ProjectionUtils.LineProjectationOnPlane(intersectionPlane, otherElementVirtualLocationLine);
                // Without a height line, the other element must be non-parallel to the host line
                // and must cross the host rectangle before the retry; with a height line the retry
                // runs without this check.
                if (otherElementVirtualHeightLine is null)
                {
                    IntersectionRectangle rectangle = new IntersectionRectangle(projectedMainElementXLine, projectedMainElementHeightLine);
                    bool isInsersectionOp = (projectedOtherElementLengthLine != null && !projectedOtherElementLengthLine.Direction.IsParallel(projectedMainElementLengthLine.Direction, 0.0001))
                        && rectangle.IsIntersecting(projectedOtherElementLengthLine);
                    if (!isInsersectionOp)
                    {
                        return null;
                    }
                }

                // The retry uses unbounded lines, so a crossing beyond the segment ends is found
                // when the rectangle test passed; any exception during either pass returns null.
                return FindIntersectionPointUsingRect(intersectionPlane, projectedMainElementLengthLine, Line.CreateUnbound(projectedOtherElementLengthLine.Origin, projectedOtherElementLengthLine.Direction),
                    LineUtils.MakeLineUnbound(otherElementVirtualHeightLine), searchDetph + 1);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Point where element connection direction to searching element should be
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="placementLocation"></param>
        private XYZ GetMoveVector(XYZ direction, Location? placementLocation)
        {
            // Returns the vector from the host length center to an endpoint of a host dimension
            // line. The X-axis location picks the line unless the direction is parallel to the
            // length, width or height curve, which then takes precedence.
            XYZ mainLocation = _elementHost.LengthCurve.GetCenter();
            Line dimensionLine = _elementHost.GetDimensionLine(_xAxisSettings.Location);
            if (VectorUtils.AreParallel(direction, _elementHost.LengthCurve.Direction))
            {
                dimensionLine = _elementHost.LengthCurve;
            }
            else if (VectorUtils.AreParallel(direction, _elementHost.WidthCurve.Direction))
            {
                dimensionLine = _elementHost.WidthCurve;
            }
            else if (VectorUtils.AreParallel(direction, _elementHost.HeightCurve.Direction))
            {
                dimensionLine = _elementHost.HeightCurve;
            }

            if (placementLocation == null)
            {
                // With no location, the endpoint that the direction points toward is used, and
                // null is returned when the direction matches neither orientation of the line.
                if (direction.IsAlmostEqualTo(dimensionLine.Direction))
                {
                    return dimensionLine.GetEndPoint(1) - mainLocation;
                }
                else if ((-1 * direction).IsAlmostEqualTo(dimensionLine.Direction))
                {
                    return dimensionLine.GetEndPoint(0) - mainLocation;
                }
            }
            else
            {
                // Maps each location to an endpoint index: bottom, left and start use the start
                // point, the others the end point; a location missing from this map makes the
                // lookup throw.
                var dict = new Dictionary<Location, int>()
                {
                    { Location.Bottom, 0},
                    { Location.Top,    1},
                    { Location.TopBottomFull, 1},

                    { Location.Left,   0},
                    { Location.Right,  1},
                    { Location.LeftRightFull, 1},

                    { Location.Start,  0},
                    { Location.End,    1},
                    { Location.StartEndFull, 1}
                };

                Location loc = placementLocation.Value;
                // Full locations are resolved to one side by whether the dimension line runs the
                // same way as the direction. Example: LeftRightFull with an equal direction
                // becomes Right, which gives endpoint 1.
                if (placementLocation.Value.IsDoubleSidedLocation())
                {
                    bool parallel = VectorUtils.IsVectorsEqual(dimensionLine.Direction, direction);
                    if (placementLocation.Value == Location.LeftRightFull)
                    {
                        if (parallel)
                        {
                            loc = Location.Right;
                        }
                        else
                        {
                            loc = Location.Left;
                        }
                    }
                    else if (placementLocation.Value == Location.TopBottomFull)
                    {
                        if (parallel)
                        {
                            loc = Location.Top;
                        }
                        else
                        {
                            loc = Location.Bottom;
                        }
                    }
                    else if (placementLocation.Value == Location.StartEndFull)
                    {
                        if (parallel)
                        {
                            loc = Location.End;
                        }
                        else
                        {
                            loc = Location.Start;
                        }
                    }
                }

                return dimensionLine.GetEndPoint(dict[loc]) - mainLocation;
            }

            return null;
        }

        /// <summary>
        /// Get Min distance between lines
        /// </summary>
        private double GetDistance(Line mainLine, Line line)
        {
            // Projects both endpoints of line onto mainLine and returns the smaller distance from
            // line to those projections.
            var pnt1 = ProjectionUtils.GetPointProjected(mainLine, line.GetEndPoint(0));
            var pnt2 = ProjectionUtils.GetPointProjected(mainLine, line.GetEndPoint(1));
            return Math.Min(line.Distance(pnt1), line.Distance(pnt2));
        }
        #endregion

        #region other helpers
        private Tuple<double, Face> SmallestDistanceToFaces(IEnumerable<Face> faces, Line searchingLine)
        {
            // Starting at positive infinity means that an empty face list returns infinity with a
            // null face.
            var shortestDistance = double.PositiveInfinity;
            Face shortestDistanceFace = null;
            foreach (var face in faces)
            {
                double distance = DistanceToFace(face, searchingLine);
                // Uses less-or-equal, so among faces at equal distance the last one wins, and a
                // face whose distance is infinite is still selected.
                if (distance <= shortestDistance)
                {
                    shortestDistance = distance;
                    shortestDistanceFace = face;
                }
            }

            return new Tuple<double, Face>(shortestDistance, shortestDistanceFace);
        }
        /// <summary>
        /// Get Min distance between line and face
        /// </summary>
        private double DistanceToFace(Face face, Line line)
        {
            // Projects the line's endpoints onto the face and measures their distance back to the
            // line; a null projection is left out.
            var pnt1 = ProjectionUtils.GetPointProjected(face, line.GetEndPoint(0));
            var pnt2 = ProjectionUtils.GetPointProjected(face, line.GetEndPoint(1));
            if (pnt1 != null && pnt2 != null)
            {
                return Math.Min(line.Distance(pnt1), line.Distance(pnt2));
            }
            else if (pnt1 != null)
            {
                return line.Distance(pnt1);
            }
            else if (pnt2 != null)
            {
                return line.Distance(pnt2);
            }
            else
            {
                // When neither endpoint projects, the nearest edge by GetDistance is used, and a
                // face without edges gives infinity.
                double nearestEdgeDistance = double.PositiveInfinity;
                foreach (var edgeLine in face.GetFaceEdges())
                {
                    var dist = GetDistance(edgeLine, line);
                    if (dist < nearestEdgeDistance)
                    {
                        nearestEdgeDistance = dist;
                    }
                }

                return nearestEdgeDistance;
            }
        }

        #endregion
    }
}
