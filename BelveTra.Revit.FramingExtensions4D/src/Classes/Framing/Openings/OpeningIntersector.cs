/*
 * Finds where a stud-placement ray, cast from a point along a direction within a wall frame, first
 * meets the sill, header and support beams of wall openings, or support noggings when no opening
 * beam is hit. The constructor's Init builds one OpeningAndBeams per frame opening from the
 * TotalFrame, holding that opening's beams and, for unjoined openings with valid sides, bare
 * profile lines for the opening's bottom and top edges. IntersectWithElement and
 * IntersectWithElementOrOpeningEdgeHeader choose which openings and beam kinds a stud may hit,
 * intersect each candidate, and return one PointAndElement, or null when nothing is hit or any
 * exception occurs. IsElementFromThisOpening treats all openings of a joined group as the stud's
 * own opening.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings
{
    /// <summary>
    /// Holds per-opening beam lists built once from a TotalFrame; queries read these lists, so Init
    /// must run again if the frame's openings or beams change.
    /// </summary>
    public class OpeningIntersector
    {
        private readonly Autodesk.Revit.DB.Document _doc;

        /// <summary>
        /// Source of the frame openings read by Init and of the joined-opening groups read by
        /// IsElementFromThisOpening.
        /// </summary>
        private readonly TotalFrame _totalWallFrame;
        /// <summary>
        /// When false, both IntersectWithElement methods skip all work and return null.
        /// </summary>
        public bool CheckIntersections = true;
        /// <summary>
        /// One entry per frame opening, rebuilt by Init through InitEmpty.
        /// </summary>
        private List<OpeningAndBeams> _openings = new List<OpeningAndBeams>();

        public OpeningIntersector(TotalFrame totalWallFrame, Autodesk.Revit.DB.Document doc)
        {
            _totalWallFrame = totalWallFrame;
            _doc = doc;
            // Init clears SupportNoggings, so noggings have to be assigned after construction to
            // be used.
            Init();
        }

        /// <summary>
        /// Fallback targets, tested only when a query finds no opening beam; each hit at a nogging
        /// end is dropped unless intersections at ends are allowed.
        /// </summary>
        public List<LineAndFamilyInstance> SupportNoggings { get; set; } = new List<LineAndFamilyInstance>();

        /// <summary>
        /// Rebuilds the opening list from scratch, tagging each beam with the StudType that the
        /// queries later filter on (for example only TopSupportHeaderStud for studs on top of a
        /// header).
        /// </summary>
        public void Init()
        {
            // Resetting first means a repeated Init replaces the lists instead of appending
            // duplicates, but it also empties SupportNoggings.
            InitEmpty();
            foreach (var frameOpenings in _totalWallFrame.FrameOpenings)
            {
                var opening = new OpeningAndBeams();
                opening.OpeningUid = frameOpenings.OpeningInfo.OpeningUID;

                // All beam kinds of one opening go into the single SillHeaderBeams list; only the
                // StudType tag tells them apart.
                var sillBeams = frameOpenings.GetSillBeams(_doc, true);
                var headerBeams = frameOpenings.GetHeaderBeams(_doc, true);
                var headerFrameStudBeams = frameOpenings.GetHeaderFrameBeams(_doc);
                var sillFrameStudBeams = frameOpenings.GetSillFrameBeams(_doc);
                var topSupportHeaderBeams = frameOpenings.GetTopSupportHeaderBeams(_doc, true);

                if (sillBeams.Count > 0)
                {
                    sillBeams.ForEach(beam =>
                        opening.SillHeaderBeams.Add(new LineAndFamilyInstance(beam, StudType.SillStud)));
                }

                if (sillFrameStudBeams.Count > 0)
                {
                    sillFrameStudBeams.ForEach(beam =>
                        opening.SillHeaderBeams.Add(new LineAndFamilyInstance(beam, StudType.SillFrameStud)));
                }

                //special lines for openings if border option no beam
                if (frameOpenings.OpeningInfo.IsOpeningBottomSideValid() && !frameOpenings.IsJoinedOpening())
                {
                    // The bottom edge line (with opening offset) stands in for a sill when the
                    // border has no beam; the profile line has a null Instance and its
                    // LocationLine comes from the object initializer, set after the constructor
                    // runs.
                    var bottomCurve2 = frameOpenings.OpeningInfo.GetBottomCurveWithOpeningOffset(
                        _totalWallFrame.CommonWallFrameInfo.FrameV, frameOpenings, true);
                    // The Tag string is what IsOpeningEdgeWithNoBeam checks to send this line
                    // through the plane-based intersection in Intersect.
                    opening.SillHeaderBeams.Add(new LineAndFamilyInstance(null, StudType.SillStud)
                        {LocationLine = bottomCurve2, Tag = "OpeningSillProfileLine"});
                }

                // Joined openings get no profile lines, so a stud in a joined group only meets
                // real beams there.
                if (frameOpenings.OpeningInfo.IsOpeningTopSideValid() && !frameOpenings.IsJoinedOpening())
                {
                    var topCurve =
                        frameOpenings.OpeningInfo.GetTopCurveWithBothOpeningOffsets(
                            _totalWallFrame.CommonWallFrameInfo.FrameV, frameOpenings, true, true, true);
                    opening.SillHeaderBeams.Add(new LineAndFamilyInstance(null, StudType.HeaderStud)
                        {LocationLine = topCurve, Tag = "OpeningHeaderProfileLine"});
                }

                if (headerBeams.Count > 0)
                {
                    headerBeams.ForEach(beam =>
                        opening.SillHeaderBeams.Add(new LineAndFamilyInstance(beam, StudType.HeaderStud)));
                }

                if (headerFrameStudBeams.Count > 0)
                {
                    headerFrameStudBeams.ForEach(beam =>
                        opening.SillHeaderBeams.Add(new LineAndFamilyInstance(beam, StudType.HeaderFrameStud)));
                }

                if (topSupportHeaderBeams.Count > 0)
                {
                    topSupportHeaderBeams.ForEach(beam =>
                        opening.SillHeaderBeams.Add(new LineAndFamilyInstance(beam, StudType.TopSupportHeaderStud)));
                }

                // Openings with no beams and no valid sides are still added, with an empty list,
                // so they are looped over but never produce a hit.
                _openings.Add(opening);
            }
        }

        /// <summary>
        /// Discards all opening data and noggings; after this, queries can only return null until
        /// Init runs or noggings are set.
        /// </summary>
        public void InitEmpty()
        {
            _openings = new List<OpeningAndBeams>();
            SupportNoggings = new List<LineAndFamilyInstance>();
        }

        /// <summary>
        /// Casts a ray from point along direction and returns the chosen hit. A non-own opening is
        /// tested against all its beams with Intersect; the stud's own opening is skipped unless a
        /// flag or stud type asks for a limited set of its own beams. The result is null when
        /// nothing is hit, CheckIntersections is false, or an exception is thrown.
        /// </summary>
        public PointAndElement IntersectWithElement(XYZ point, XYZ direction, XYZ frameNormal, string openingUid,
            StudType studType, bool isTrimmerAndToTopSupportHeader = false,
            bool isTriangleHeaderFrameAndNoHorizontalHeaderAndTrimmerTypeToHeader = false,
            bool isTriangleSillFrameAndNoHorizontalSillAndTrimmerTypeToSill = false,
            bool allowIntersectionsAtEnd = false, bool checkAgainstOwnHeader = false, bool checkAgainsOwnSill = false)
        {
            PointAndElement intersectionPointAndElement = null;
            try
            {
                // intersectionPointAndElement is assigned only at the end, so any exception
                // swallowed below yields null.
                if (CheckIntersections)
                {
                    var lineBound = LineUtils.NewLineBound(
                        point,
                        point + direction * 99999);
                    var intersected = new List<PointAndElement>();
                    // In this loop allowOpening true means the opening is skipped; it starts true
                    // only for the stud's own opening, and each special case below sets it false
                    // to test a filtered part of the own opening.
                    foreach (var fOpening in _openings)
                    {
                        //exception for header that can intersect with jammb/trimmer
                        var isOnTopOfHeader = StudTypeUtilities.IsOnTopOfHeader(studType);
                        var isElementFromThisOpening = IsElementFromThisOpening(openingUid, fOpening);
                        var allowOpening = isElementFromThisOpening;
                        var isTrimmerToTopSupportHeader =
                            studType == StudType.TrimmerStud && isTrimmerAndToTopSupportHeader;
                        // Example: a TrimmerStud with isTrimmerAndToTopSupportHeader in its own
                        // opening makes this true, allowOpening false, fromTopSupportHeader true,
                        // and checkAgainst only the TopSupportHeaderStud beams, tested with the
                        // plane branch below.
                        var isOwnTopSupportHeaderCheck =
                            isElementFromThisOpening && (isOnTopOfHeader || isTrimmerToTopSupportHeader);
                        if (isOwnTopSupportHeaderCheck)
                        {
                            allowOpening = false;
                        }

                        if (isElementFromThisOpening && studType == StudType.TrimmerStud &&
                            isTriangleHeaderFrameAndNoHorizontalHeaderAndTrimmerTypeToHeader)
                        {
                            allowOpening = false;
                        }

                        if (isElementFromThisOpening && studType == StudType.TrimmerStud &&
                            isTriangleSillFrameAndNoHorizontalSillAndTrimmerTypeToSill)
                        {
                            allowOpening = false;
                        }

                        // Mixes && and ||, so this reads as own opening and either header or sill
                        // check requested.
                        if (isElementFromThisOpening && checkAgainstOwnHeader || isElementFromThisOpening &&
                            checkAgainsOwnSill)
                        {
                            allowOpening = false;
                        }

                        // Non-own openings always reach here with isOwnTopSupportHeaderCheck
                        // false, so they keep the full beam list and use the Intersect branch.
                        if (!allowOpening)
                        {
                            // A stud type on top of a header without the trimmer flag keeps this
                            // false and hits its TopSupportHeaderStud beams with Intersect instead
                            // of the plane branch.
                            var fromTopSupportHeader = isOwnTopSupportHeaderCheck && isTrimmerToTopSupportHeader;
                            var checkAgainst = fOpening.SillHeaderBeams;
                            if (isOwnTopSupportHeaderCheck)
                            {
                                checkAgainst = checkAgainst
                                    .Where(x => x.StudsType == StudType.TopSupportHeaderStud).ToList();
                            }

                            if (isElementFromThisOpening && studType == StudType.TrimmerStud &&
                                isTriangleHeaderFrameAndNoHorizontalHeaderAndTrimmerTypeToHeader)
                            {
                                checkAgainst = checkAgainst
                                    .Where(x => x.StudsType == StudType.HeaderFrameStud).ToList();
                            }

                            //fix for end types in same opening - triangle sill frames
                            if (isElementFromThisOpening && studType == StudType.TrimmerStud &&
                                isTriangleSillFrameAndNoHorizontalSillAndTrimmerTypeToSill)
                            {
                                checkAgainst = checkAgainst
                                    .Where(x => x.StudsType == StudType.SillFrameStud).ToList();
                            }

                            //for closer types in same opening like trimmer openers, iterate against only headers or sills, to avoid wrong distances
                            if (isElementFromThisOpening && checkAgainstOwnHeader)
                            {
                                // These two cases restart from the full beam list rather than the
                                // filtered one, so if both flags are set the sill filter wins.
                                checkAgainst = fOpening.SillHeaderBeams
                                    .Where(x => x.StudsType == StudType.HeaderStud).ToList();
                                fromTopSupportHeader = true;
                            }

                            if (isElementFromThisOpening && checkAgainsOwnSill)
                            {
                                checkAgainst = fOpening.SillHeaderBeams
                                    .Where(x => x.StudsType == StudType.SillStud).ToList();
                                fromTopSupportHeader = true;
                            }

                            // Plane-based branch: finds where the ray reaches a plane set by each
                            // beam, so a point can be found even when the ray does not cross the
                            // beam line itself.
                            if (fromTopSupportHeader) //from top stud to support header
                            {
                                // Without a frame normal no plane can be built and this opening
                                // contributes no hits.
                                if (frameNormal != null)
                                {
                                    var planeLine = PlaneUtils.NewPlane(frameNormal, point);

                                    foreach (var beam1 in checkAgainst)
                                    {
                                        Plane plane;
                                        // For own header or sill checks, the plane contains the
                                        // beam line and the frame normal; otherwise the plane is
                                        // normal to the ray and passes through the beam's start
                                        // point.
                                        if (checkAgainstOwnHeader || checkAgainsOwnSill)
                                        {
                                            var newframeV =
                                                beam1.LocationLine.Direction.CrossProduct(
                                                    frameNormal);
                                            plane = PlaneUtils.NewPlane(
                                                newframeV,
                                                beam1.LocationLine.GetEndPoint(0));
                                        }
                                        else
                                        {
                                            plane = PlaneUtils.NewPlane(direction,
                                                beam1.LocationLine.GetEndPoint(0));
                                        }


                                        var intersectionPoint =
                                            IntersectionUtils.LinePlaneIntersectionRealNotProjection(plane,
                                                lineBound);
                                        // Only for the own opening, a failed real intersection
                                        // falls back to LinePlaneIntersection as a second attempt.
                                        if (intersectionPoint == null && isElementFromThisOpening)
                                        {
                                            intersectionPoint =
                                                IntersectionUtils.LinePlaneIntersection(plane, lineBound);
                                        }

                                        if (intersectionPoint != null)
                                        {
                                            // The end-point test uses the hit projected onto the
                                            // plane through the beam start with the frame normal,
                                            // so hits that land at a beam end are rejected unless
                                            // allowIntersectionsAtEnd is set.
                                            if (IsValidIntersection(
                                                    intersectionPoint,
                                                    ProjectionUtils.PointProjectionOnPlane(frameNormal,
                                                        beam1.LocationLine.GetEndPoint(0), intersectionPoint),
                                                    beam1, lineBound, allowIntersectionsAtEnd))
                                            {
                                                // The hit must also lie within the beam line's
                                                // bounds, as checked by IsPointInBoundLimits.
                                                if (PointUtils.IsPointInBoundLimits(intersectionPoint,
                                                        beam1.LocationLine))
                                                {
                                                    var inter = new PointAndElement(intersectionPoint, beam1.Instance);
                                                    intersected.Add(inter);
                                                    // AdditionalData records, as a bool, whether the
                                                    // beam line and the unbounded ray also meet at a
                                                    // valid point, which the selection below prefers.
                                                    inter.AdditionalData =
                                                        IsValidIntersection(
                                                            IntersectionUtils.GetCurvesIntersectionPoint(
                                                                beam1.LocationLine,
                                                                LineUtils.MakeLineUnbound(lineBound)),
                                                            beam1,
                                                            lineBound, allowIntersectionsAtEnd);
                                                }
                                            }
                                        }
                                    }
                                }
                            }


                            else
                            {
                                // Other openings, and own-opening cases without
                                // fromTopSupportHeader, use the direct curve or profile-line
                                // intersection.
                                foreach (var beam1 in checkAgainst)
                                {
                                    var inter = Intersect(frameNormal, allowIntersectionsAtEnd, beam1, lineBound);
                                    if (inter != null)
                                    {
                                        intersected.Add(inter);
                                    }
                                }
                            }
                        }
                    }

                    // Noggings are consulted only as a fallback when no opening beam was hit.
                    if (!intersected.Any())
                    {
                        IntersectWithSupportNoggings(allowIntersectionsAtEnd, lineBound, intersected);
                    }

                    if (intersected.Count > 0)
                    {
                        // Hits are ordered with a comparer built from the ray direction and the
                        // document before one is picked.
                        var comparer = new PointAndElementByDirectionComparer(direction, _doc);
                        intersected.Sort(comparer);

                        //search for end results first
                        intersectionPointAndElement =
                            intersected.FirstOrDefault(x => x.AdditionalData?.ToString() == true.ToString());
                        // Hits made by Intersect or by the nogging pass get no AdditionalData
                        // here, so when none is flagged true the first sorted hit is returned.
                        if (intersectionPointAndElement == null)
                        {
                            intersectionPointAndElement = intersected.First();
                        }
                    }
                }
            }
            catch
            {
            }

            // Null when CheckIntersections is false, nothing was hit, or an exception was
            // swallowed.
            return intersectionPointAndElement;
        }

        /// <summary>
        /// Simpler form of IntersectWithElement: AllowOpening alone decides which openings and
        /// beams are tested, all through Intersect, with the same nogging fallback and the same
        /// selection of the result.
        /// </summary>
        public PointAndElement IntersectWithElementOrOpeningEdgeHeader(XYZ point, XYZ direction, string openingUid,
            StudType studType, XYZ frameNormal, bool allowIntersectionsAtEnd = false)
        {
            PointAndElement intersectionPointAndElement = null;
            try
            {
                if (CheckIntersections)
                {
                    var lineBound = LineUtils.NewLineBound(
                        point,
                        point + direction * 99999);
                    var intersected = new List<PointAndElement>();
                    foreach (var fOpening in _openings)
                    {
                        // Only non-own openings, plus own TopSupportHeaderStud beams for studs on
                        // top of a header, pass this check.
                        if (AllowOpening(openingUid, fOpening, studType, out var checkAgainst))
                        {
                            foreach (var beam1 in checkAgainst)
                            {
                                var inter = Intersect(frameNormal, allowIntersectionsAtEnd, beam1, lineBound);
                                if (inter != null)
                                {
                                    intersected.Add(inter);
                                }
                            }
                        }
                    }

                    // As in IntersectWithElement, noggings are tested only when no opening beam
                    // was hit.
                    if (!intersected.Any())
                    {
                        IntersectWithSupportNoggings(allowIntersectionsAtEnd, lineBound, intersected);
                    }

                    if (intersected.Count > 0)
                    {
                        var comparer = new PointAndElementByDirectionComparer(direction, _doc);
                        intersected.Sort(comparer);

                        //search for end results first
                        intersectionPointAndElement =
                            intersected.FirstOrDefault(x => x.AdditionalData?.ToString() == true.ToString());
                        if (intersectionPointAndElement == null)
                        {
                            intersectionPointAndElement = intersected.First();
                        }
                    }
                }
            }
            catch
            {
            }

            return intersectionPointAndElement;
        }

        /// <summary>
        /// Intersects the test line with one beam; returns null when there is no hit or the hit
        /// lands at a beam end and ends are not allowed.
        /// </summary>
        private PointAndElement Intersect(XYZ frameNormal, bool allowIntersectionsAtEnd, LineAndFamilyInstance beam,
            Line testLine)
        {
            PointAndElement res = null;
            // Profile lines have no instance; the test line is intersected with the plane
            // containing the profile line and the frame normal, then checked against the line's
            // bounds.
            if (IsOpeningEdgeWithNoBeam(beam))
            {
                var planeOverPoint =
                    PlaneUtils.NewPlane(beam.LocationLine.Direction.CrossProduct(frameNormal),
                        beam.LocationLine.GetEndPoint(0));
                var interPointOpening =
                    IntersectionUtils.LinePlaneIntersectionRealNotProjection(planeOverPoint, testLine);
                if (PointUtils.IsPointInBoundLimits(interPointOpening, beam.LocationLine))
                {
                    if (IsValidIntersection(interPointOpening,
                            ProjectionUtils.PointProjectionOnPlane(frameNormal,
                                beam.LocationLine.GetEndPoint(0), interPointOpening),
                            beam, testLine, allowIntersectionsAtEnd))
                    {
                        res = new PointAndElement(interPointOpening,
                            beam.Instance);
                    }
                }
            }
            else
            {
                // Real beams use a direct curve-to-curve intersection; IsValidIntersection returns
                // false when this point is null.
                var interPoint =
                    IntersectionUtils.GetCurvesIntersectionPoint(
                        beam.LocationLine,
                        testLine);
                if (IsValidIntersection(interPoint, beam, testLine, allowIntersectionsAtEnd))
                {
                    res = new PointAndElement(interPoint, beam.Instance);
                }
            }

            return res;
        }

        /// <summary>
        /// Checck is beam allowed to intersect OR allowed beams to check against for distances
        /// </summary>
        /// <param name="openingUid"></param>
        /// <param name="fOpening"></param>
        /// <param name="studType"></param>
        /// <param name="checkAgainst"></param>
        /// <returns></returns>
        private bool AllowOpening(string openingUid, OpeningAndBeams fOpening, StudType studType,
            out List<LineAndFamilyInstance> checkAgainst)
        {
            // Own opening is decided by UID or by membership in the same joined group.
            var isElementFromThisOpening = IsElementFromThisOpening(openingUid, fOpening);
            // Openings other than the stud's own are always allowed, with all their beams.
            var allow = !isElementFromThisOpening;
            checkAgainst = fOpening.SillHeaderBeams;

            // A stud on top of a header may hit its own opening, but only that opening's
            // TopSupportHeaderStud beams.
            if (StudTypeUtilities.IsOnTopOfHeader(studType) && isElementFromThisOpening)
            {
                allow = true;
                checkAgainst = checkAgainst.Where(x => x.StudsType == StudType.TopSupportHeaderStud).ToList();
            }

            return allow;
        }

        /// <summary>
        /// Appends each valid nogging hit to the list passed in; it does not clear the list or sort
        /// it.
        /// </summary>
        private void IntersectWithSupportNoggings(bool allowIntersectionsAtEnd, Line testLine,
            List<PointAndElement> intesected)
        {
            foreach (var fBeam in SupportNoggings)
            {
                var interPoint =
                    IntersectionUtils.GetCurvesIntersectionPoint(
                        fBeam.LocationLine,
                        testLine);
                if (interPoint != null)
                {
                    // An end-point hit is dropped unless allowIntersectionsAtEnd is set, the same
                    // rule IsValidIntersection applies to beams.
                    var isMayIntersectAtEnd = CurveUtils.GetEndPoint(fBeam.LocationLine, 0).IsTwoPointsEqual(interPoint) ||
                                              CurveUtils.GetEndPoint(fBeam.LocationLine, 1).IsTwoPointsEqual(interPoint);
                    if (!isMayIntersectAtEnd || allowIntersectionsAtEnd)
                    {
                        intesected.Add(new PointAndElement(interPoint, fBeam.Instance));
                    }
                }
            }
        }

        /// <summary>
        /// True only for the profile lines Init tags as opening sill or header edges; null-safe on
        /// beam.
        /// </summary>
        private bool IsOpeningEdgeWithNoBeam(LineAndFamilyInstance beam)
        {
            return beam?.Tag == "OpeningSillProfileLine" || beam?.Tag == "OpeningHeaderProfileLine";
        }

        /// <summary>
        /// False for a null point; true for any other point unless it equals either beam end point
        /// and end hits are not allowed.
        /// </summary>
        public bool IsValidIntersection(XYZ p, LineAndFamilyInstance beam, Line testLine, bool allowIntersectionsAtEnd)
        {
            if (p != null)
            {
                var isMayIntersectAtEnd = CurveUtils.GetEndPoint(beam.LocationLine, 0).IsTwoPointsEqual(p) ||
                                          CurveUtils.GetEndPoint(beam.LocationLine, 1).IsTwoPointsEqual(p);
                if (!isMayIntersectAtEnd || allowIntersectionsAtEnd)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same rule as the other overload, but the null check uses the point on the test line
        /// while the end-point check uses the point on the beam line.
        /// </summary>
        public bool IsValidIntersection(XYZ pointOnTestLine, XYZ pointOnBeamLine, LineAndFamilyInstance beam,
            Line testLine, bool allowIntersectionsAtEnd)
        {
            if (pointOnTestLine != null)
            {
                var isMayIntersectAtEnd = CurveUtils.GetEndPoint(beam.LocationLine, 0).IsTwoPointsEqual(pointOnBeamLine) ||
                                          CurveUtils.GetEndPoint(beam.LocationLine, 1).IsTwoPointsEqual(pointOnBeamLine);
                if (!isMayIntersectAtEnd || allowIntersectionsAtEnd)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Matches by UID first; otherwise, when openingUid names a joined group, any opening
        /// inside that group counts as the stud's own opening. Exceptions during the lookup are
        /// swallowed and the result stays false.
        /// </summary>
        private bool IsElementFromThisOpening(string openingUid, OpeningAndBeams fOpening)
        {
            var isElementFromThisOpening = fOpening.OpeningUid == openingUid;
            if (!isElementFromThisOpening)
            {
                try
                {
                    // Finds the joined frame opening whose group UID equals openingUid, the UID
                    // given to the stud.
                    var joinedOpening =
                        _totalWallFrame.FrameOpenings.Find(x =>
                            x.IsJoinedOpening() && x.JoinedOpening.OpeningUid == openingUid);
                    if (joinedOpening != null)
                    {
                        // Example: a stud from joined group J that holds openings A and B treats
                        // both A and B as its own opening.
                        isElementFromThisOpening = joinedOpening.JoinedOpening.OpeningsInJoin.Where(x =>
                            x.OpeningInfo.OpeningUID == fOpening.OpeningUid).Any();
                    }
                }
                catch
                {
                }
            }

            return isElementFromThisOpening;
        }
    }

    /// <summary>
    /// One opening's UID and every beam or profile line that studs may be stopped by, told apart by
    /// StudsType.
    /// </summary>
    public class OpeningAndBeams
    {
        public string OpeningUid;
        /// <summary>
        /// Despite the name, also holds frame studs, top support headers and the bare profile
        /// lines.
        /// </summary>
        public List<LineAndFamilyInstance> SillHeaderBeams = new List<LineAndFamilyInstance>();
    }

    /// <summary>
    /// Pairs a beam instance, or none for a profile line, with its location line, stud type and an
    /// optional Tag.
    /// </summary>
    public class LineAndFamilyInstance
    {
        private Line _locationLine = null;

        private StudType _studsType = StudType.INVALID;
        public FamilyInstance Instance;

        /// <summary>
        /// When Instance is set, each read takes a fresh copy of the instance's location line and
        /// overwrites the stored value, so a line set from outside is kept only while Instance is
        /// null.
        /// </summary>
        public Line LocationLine
        {
            get
            {
                if (Instance != null)
                {
                    _locationLine = Instance.GetLocationCurveLineAsCopy();
                }

                return _locationLine;
            }
            set => _locationLine = value;
        }

        public StudType StudsType
        {
            get => _studsType;
            set => _studsType = value;
        }

        public string Tag { get; set; }

        /// <summary>
        /// Instance, StudsType and LocationLine are set in this order; an object initializer (as
        /// Init uses for profile lines) runs after it and can replace LocationLine.
        /// </summary>
        public LineAndFamilyInstance(FamilyInstance instance, StudType studType)
        {
            Instance = instance;
            StudsType = studType;
            LocationLine = instance.GetLocationCurveLineAsCopy();
        }
    }
}
