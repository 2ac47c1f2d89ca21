/*
 * Tracks the framing members placed around a wall frame's openings in three groups of oriented
 * boxes: cross-check studs, headers and sills, and kings. It uses them to decide whether a new
 * member may be placed and to resolve clashes afterwards. Placement code asks CanAddElement or
 * CanAddSillHeader first, then registers what it placed through Add, AddSillHeader, AddKing or
 * AddElementToMarkOut. When placement is finished, MarkOutIntersectingKings works through the
 * clashes between openings in a fixed order, deleting, moving or marking members. Most checks
 * compare only boxes whose opening UIDs differ, and most passes end silently on an exception.
 */
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.MaterialUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings
{
#pragma warning disable 1591
    public class OpeningOverlayManager
    {
        /// <summary>
        /// Opening boxes for the whole frame, built once in the constructor and read only by
        /// IsAnyOpeningAbove.
        /// </summary>
        private readonly List<OrientedXYZBox> _openingBoxes;
        
        /// <summary>
        /// Boxes for studs registered through Add, each tagged with its opening UID and stud type;
        /// CanAddElement tests new members against them, and the clean-up passes select cripples
        /// and trimmers from here by stud type.
        /// </summary>
        private readonly List<OrientedBoundingBoxFromElementsWithOpeningInfo> _cantCrossBoxes = new List<OrientedBoundingBoxFromElementsWithOpeningInfo>();
        /// <summary>
        /// Header and sill boxes from AddSillHeader; the entries of top-support type are also what
        /// the header deletion methods search.
        /// </summary>
        private readonly List<OrientedBoundingBoxFromElementsWithOpeningInfo> _headerSillBoxes = new List<OrientedBoundingBoxFromElementsWithOpeningInfo>();
        /// <summary>
        /// King boxes from AddKing, checked against one another and used as obstacles for top and
        /// bottom cripples and trimmers.
        /// </summary>
        private readonly List<OrientedBoundingBoxFromElementsWithOpeningInfo> _kingBoxes = new List<OrientedBoundingBoxFromElementsWithOpeningInfo>();

        /// <summary>
        /// Unique IDs rather than element references, so MarkOutAddtionalElements looks each
        /// element up again when it runs.
        /// </summary>
        private readonly List<string> _additionalElementsIdsToMarkOut = new List<string>();

        /// <summary>
        /// Built from the same frame and document in the constructor and exposed to callers.
        /// </summary>
        public readonly OpeningIntersector Intersector;

        private readonly Document _doc;
        /// <summary>
        /// Frame axes cached from the frame info; every box created here is oriented by these three
        /// vectors.
        /// </summary>
        private readonly XYZ _frameNormal;
        private readonly XYZ _frameStartToEnd;
        private readonly XYZ _frameBottomToTop;

        /// <summary>
        /// Set from outside; while it is null, IsInsideFrame and IsLineInFrame treat every curve as
        /// inside the frame.
        /// </summary>
        public FramePolygon FrameProfileWithOffsetsPolygon;

        private TotalFrame _frame;

        /// <summary>
        /// Oriented boxes of the frame's bottom and top plate beams, filled in the constructor and
        /// used only by CanAddSillHeader.
        /// </summary>
        private readonly List<OrientedBoundingBoxFromElement> _topBottomPlateBoxes = new List<OrientedBoundingBoxFromElement>();

        /// <summary>
        /// UIDs recorded by SetKingIsIntersected; IsKingIntersected counts only those that still
        /// resolve to an element.
        /// </summary>
        private readonly List<string> _intersectedUids = new List<string>();

        #region public

        /// <summary>
        /// Reads the frame axes before creating any box, since every box needs them. The plate
        /// boxes are captured once here, so plate beams created later are not seen by
        /// CanAddSillHeader.
        /// </summary>
        public OpeningOverlayManager(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
            _frameNormal = frame.CommonWallFrameInfo.FrameV.Normal;
            _frameStartToEnd = frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
            _frameBottomToTop = frame.CommonWallFrameInfo.FrameV.BottomToTop;
            Intersector = new OpeningIntersector(frame, doc);
            // Real-height boxes: IsPassedBoxAbove compares openings above one another.
            _openingBoxes = OrientedXyzBoxUtils.GetOpeningBoxes(frame, _doc, true, false, false, false);
            frame.GetAllBottomPlateBeams(doc).ForEach(beam => _topBottomPlateBoxes.Add(new OrientedBoundingBoxFromElement(beam)));
            frame.GetAllTopPlateBeams(doc).ForEach(beam => _topBottomPlateBoxes.Add(new OrientedBoundingBoxFromElement(beam)));
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers that change it change what this manager
        /// checks against.
        /// </summary>
        public List<OrientedBoundingBoxFromElementsWithOpeningInfo> CantCrossBoxes => _cantCrossBoxes;

        /// <summary>
        /// Skips a beam already held in any cross-check box by element Id. A non-FamilyInstance
        /// element is passed on as null.
        /// </summary>
        public void Add(Element beam, StudType studType, string openingUid, string tag = null)
        {
            if (!IsDuplicate(beam, _cantCrossBoxes))
                Add(beam as FamilyInstance, studType, openingUid, tag);
        }

        /// <summary>
        /// Matches on ElementId across every beam of every box. Any exception, such as one from a
        /// null beam when boxes exist, is treated as "not a duplicate", so the beam is added.
        /// </summary>
        private bool IsDuplicate(Element beam, List<OrientedBoundingBoxFromElementsWithOpeningInfo> cantCrossBoxes)
        {
            try
            {
                return cantCrossBoxes.Any(b => b.Beams.Any(x => x.Id == beam.Id));
            }
            catch
            {
            }

            return false;
        }

        private void Add(FamilyInstance beam, StudType studType, string openingUid, string tag = null)
        {
            if (!IsDuplicate(beam, _cantCrossBoxes))
            {
                Add(new List<FamilyInstance> { beam }, studType, openingUid, tag);
            }
        }

        /// <summary>
        /// Each call adds one new box, even for several beams. Its opening UID and tag drive later
        /// filtering: CanAddElement ignores boxes from the same opening, and
        /// DeleteOutIntersectingElements never deletes a box carrying the protection tag.
        /// </summary>
        private void Add(List<FamilyInstance> beams, StudType studType, string openingUid, string tag = null)
        {
            OrientedBoundingBoxFromElementsWithOpeningInfo orientedBBOpeningInfoBox = new OrientedBoundingBoxFromElementsWithOpeningInfo(_frameNormal, _frameStartToEnd, _frameBottomToTop);
            orientedBBOpeningInfoBox.OpeningUid = openingUid;
            orientedBBOpeningInfoBox.AddBeamsWithType(beams, studType);
            orientedBBOpeningInfoBox.Tag = tag;
            _cantCrossBoxes.Add(orientedBBOpeningInfoBox);
        }

        /* 
         * insertLine -> base curve of element to be added
         * fs -> family symbol of element to be added
         * topCustomIntersection -> not null if top cripple should be added cause intersecteding with opening above 
         */
        public bool CanAddElement(Curve insertLine, FamilySymbol fs, PointAndElement topCustomIntersection, StudType studType, string openingUid, bool rotate180FacingLeftToRight)
        {
            // Top cripples and top trimmers that would meet another opening above are refused
            // outright when the global setting disallows them; every other case goes on to the
            // geometric check.
            if (studType == StudType.TopCrippleStud || studType == StudType.TopTrimmerStud)
                if (topCustomIntersection != null)
                    if (!GLOBAL_SETTINGS.ADD_TOP_OPENING_CRIPLES_IF_INTERSECTING_OTHER_OPENING)
                        return false;

            return CanAddElement(insertLine, fs, studType, openingUid, rotate180FacingLeftToRight);
        }

        /// <summary>
        /// Returns false as soon as the new member's axis or one of two parallel offset lines hits
        /// a box from another opening. Returns true when nothing is hit or when anything throws.
        /// </summary>
        private bool CanAddElement(Curve insertLine, FamilySymbol fs, StudType studType, string openingUid, bool rotate180FacingLeftToRight)
        {
            try
            {
                // family symbol of element to be added
                BeamOpenClosedFaceUtils.GetFaseSideOffset(fs, out double width, out double depth);

                // width and depth come from the symbol's face offsets and set how far the two
                // extra test lines are shifted off the insert line.
                bool isTopBottomThings = studType.IsTopBottomCripplesAntTrimmers();

                foreach (var cantCrossBox in _cantCrossBoxes)
                {
                    if (cantCrossBox.OpeningUid != openingUid) // not intersection in same opening
                    {
                        // is check intersections with king trimmers in top cripple row allowed, because full length cripple can go over king trimmer
                        bool isKingTrimmer = cantCrossBox.StudType.IsKingTrimmer();
                        // The shift follows each box's width direction, flipped when the member is
                        // rotated 180 degrees. Example: width 0.1 and depth 0.15 with no rotation
                        // put line1 0.1 along the box width direction and line2 0.15 the opposite
                        // way, so three parallel lines are tested across the member's section.
                        var updatedDirOfBox = cantCrossBox.boxWidthDirection.Negate();
                        if (!rotate180FacingLeftToRight)
                            updatedDirOfBox = cantCrossBox.boxWidthDirection;

                        var line1 = LineUtils.MoveLine(insertLine as Line, updatedDirOfBox * width);
                        var line2 = LineUtils.MoveLine(insertLine as Line, updatedDirOfBox.Negate() * depth);

                        // Example: an 8 ft top cripple against a king trimmer box 7 ft tall skips
                        // all three tests for that box, while a 6 ft one is still tested.
                        bool kingCaseTopBottomElements = isKingTrimmer && isTopBottomThings && insertLine.ApproximateLength > cantCrossBox.GetHeight();
                        if (!kingCaseTopBottomElements)
                        {
                            bool overlapIfIntersectAtOnlyPointTooBig = false;
                            bool onlyIntersectAtPointOfLines = false;

                            if (cantCrossBox.IsIntersecting(insertLine as Line, overlapIfIntersectAtOnlyPointTooBig, onlyIntersectAtPointOfLines))
                                return false;

                            if (cantCrossBox.IsIntersecting(line1, overlapIfIntersectAtOnlyPointTooBig, onlyIntersectAtPointOfLines))
                                return false;

                            if (cantCrossBox.IsIntersecting(line2, overlapIfIntersectAtOnlyPointTooBig, onlyIntersectAtPointOfLines))
                                return false;
                        }
                    }
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Requires the midpoint to lie inside the frame profile and, unless
        /// dontCheckIntersectionWithTopPlates is set, the line not to hit any top or bottom plate
        /// box. Plates are tested only for lines inside the frame, since a line outside fails
        /// either way. An exception returns true.
        /// </summary>
        public bool CanAddSillHeader(Line insertLine, FamilySymbol fs, XYZ desiredFacingOrientation, bool dontCheckIntersectionWithTopPlates = false)
        {
            try
            {
                bool isInsideFrame = IsInsideFrame(insertLine);
                bool intersectsTopBottomPlate = false;
                if (isInsideFrame)
                {
                    intersectsTopBottomPlate = _topBottomPlateBoxes.Any(x => x.IsIntersecting(insertLine, fs, desiredFacingOrientation));
                }

                return dontCheckIntersectionWithTopPlates ? isInsideFrame : isInsideFrame && !intersectsTopBottomPlate;
            }
            catch
            {
            }
            return true;
        }

        public bool IsInsideFrame(Curve insertLine)
        {
            bool returnIfInsideFrame = true;

            if (FrameProfileWithOffsetsPolygon != null)
            {
                // Only the curve's midpoint is tested, so a line whose ends stick out of the
                // profile still counts as inside.
                returnIfInsideFrame = FrameProfileWithOffsetsPolygon.IsPointInFrame(insertLine.GetMiddlePointOfCurve());
            }

            return returnIfInsideFrame;
        }

        /// <summary>
        /// Same midpoint test as IsInsideFrame, but it passes true as IsPointInFrame's second
        /// argument, and an exception returns true instead of propagating.
        /// </summary>
        public bool IsLineInFrame(Line insertLine)
        {
            try
            {
                bool returnIfInsideFrame = true;

                if (FrameProfileWithOffsetsPolygon != null)
                {
                    returnIfInsideFrame = FrameProfileWithOffsetsPolygon.IsPointInFrame(insertLine.GetMiddlePointOfCurve(), true);
                }

                return returnIfInsideFrame;
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// A non-FamilyInstance element becomes a one-item list holding null, which the list
        /// overload still wraps into a box.
        /// </summary>
        public void AddSillHeader(Element beam, StudType studType, string openingUid)
        {
            AddSillHeader(beam as FamilyInstance, studType, openingUid);
        }

        public void AddSillHeader(FamilyInstance beam, StudType studType, string openingUid)
        {
            AddSillHeader(new List<FamilyInstance>() { beam }, studType, openingUid);
        }

        /// <summary>
        /// Header and sill boxes receive the bottom-to-top and start-to-end axes in the opposite
        /// order to stud and king boxes. A null or empty list adds nothing.
        /// </summary>
        public void AddSillHeader(List<FamilyInstance> beams, StudType studType, string openingUid)
        {
            if (beams != null && beams.Count > 0)
            {
                OrientedBoundingBoxFromElementsWithOpeningInfo orientedBBOpeningInfoBox = new OrientedBoundingBoxFromElementsWithOpeningInfo(_frameNormal, _frameBottomToTop, _frameStartToEnd);
                orientedBBOpeningInfoBox.OpeningUid = openingUid;
                orientedBBOpeningInfoBox.AddBeamsWithType(beams, studType);
                _headerSillBoxes.Add(orientedBBOpeningInfoBox);
            }
        }

        public void AddKing(Element beam, StudType studType, string openingUid)
        {
            AddKing(beam as FamilyInstance, studType, openingUid);
        }

        public void AddKing(FamilyInstance beam, StudType studType, string openingUid)
        {
            AddKing(new List<FamilyInstance>() { beam }, studType, openingUid);
        }

        /// <summary>
        /// Unlike AddSillHeader there is no empty-list guard, but both public overloads always pass
        /// exactly one beam.
        /// </summary>
        private void AddKing(List<FamilyInstance> beams, StudType studType, string openingUid)
        {
            OrientedBoundingBoxFromElementsWithOpeningInfo orientedBBOpeningInfoBox = new OrientedBoundingBoxFromElementsWithOpeningInfo(_frameNormal, _frameStartToEnd, _frameBottomToTop);
            orientedBBOpeningInfoBox.OpeningUid = openingUid;
            orientedBBOpeningInfoBox.AddBeamsWithType(beams, studType);
            _kingBoxes.Add(orientedBBOpeningInfoBox);
        }

        /// <summary>
        /// Resolves clashes in a fixed order: kings against kings, headers and sills against each
        /// other, top and bottom cripples and trimmers against kings, then cripples against
        /// trimmers, extra marked elements, and finally headers against top supports. Later steps
        /// see the deletions of earlier ones. An exception anywhere skips all remaining steps.
        /// </summary>
        internal void MarkOutIntersectingKings()
        {
            try
            {
                // Kings: edge contact is ignored, and clashing kings are deleted rather than only
                // marked.
                MarkOutIntersectingElements(_kingBoxes, false, true, false);
                // Headers and sills are never deleted here; both members of a clashing pair are
                // marked.
                MarkOutIntersectingElements(_headerSillBoxes, false, false, true);
                // Edge contact is ignored. With deletion on, a clashing king is deleted when it is
                // shorter than the cripple or trimmer; otherwise the shorter member is marked.
                MarkOutIntersectingElements(_cantCrossBoxes.FindAll(x => x.StudType.IsTopBottomCripplesAntTrimmers()), _kingBoxes, false);
                // Obstacles for cripples: every king plus the top and bottom trimmers from the
                // cross-check boxes.
                var trimmers = _kingBoxes.Concat(_cantCrossBoxes.FindAll(x => x.StudType.IsTopBottomTrimmers())).ToList();
                // In Move mode each cripple gets one chance to be shifted clear of the trimmers
                // before the delete pass below.
                if (_frame.CommonWallFrameInfo.ToolsSettings.ElementIntersectsBboxResolveType == ElementIntersectsBoundingBoxResolveType.Move)
                {
                    var cripples = _cantCrossBoxes.FindAll(x => x.StudType.IsTopBottomCripples());
                    try
                    {
                        foreach (var bBox in cripples)
                        {
                            // Only the first beam of each cripple box is moved.
                            var stud = bBox.Beams.FirstOrDefault();
                            var crippleLine = stud.GetLocationCurveLine();
                            if (!(crippleLine is null))
                            {
                                // When the call gives no transform, the cripple is deleted and its
                                // box removed only if the call returned true; otherwise the
                                // cripple is left where it is.
                                var result = OrientedBoundingBoxFromElements.IsIntersectingAndCantFix(_frame.Get180(), ref crippleLine, trimmers, stud.Symbol, ElementIntersectsBoundingBoxResolveType.Move, out var transform);
                                if (transform is null)
                                {
                                    if (result)
                                    {
                                        stud.DeleteElement();
                                        _cantCrossBoxes.Remove(bBox);
                                    }
                                    continue;
                                }
                                // With a transform, the adjusted line is written back to the
                                // element and the box is rebuilt from it, so the delete pass below
                                // tests the new position.
                                UtilsWallPlus.AssignLocationCurve(stud, crippleLine, stud.Symbol, null, false);
                                bBox.Refresh(new List<FamilyInstance> { stud });
                            }
                        }
                    }
                    catch { }
                }
                else
                {
                    // Without Move, cripples are first deleted against trimmers of their own
                    // opening only.
                    DeleteOutIntersectingElementsInSameOpening(_cantCrossBoxes.FindAll(x => x.StudType.IsTopBottomCripples()), trimmers, false);
                }

                // Runs in both modes against trimmers from any opening, with edge contact ignored.
                // The list is filtered again here, so boxes removed in the Move loop are not
                // tested.
                DeleteOutIntersectingElements(_cantCrossBoxes.FindAll(x => x.StudType.IsTopBottomCripples()), trimmers, false, false);

                MarkOutAddtionalElements();
                DeleteHeadersIntersectingWithTopSupport();
           
            }
            catch
            {
            }
        }

        /// <summary>
        /// Wraps the given beam in a temporary box and deletes the first beam of each top or bottom
        /// cripple or trimmer box that touches it beyond edge contact, from any opening. Boxes
        /// whose beams are deleted stay in the list.
        /// </summary>
        public void DeleteIntersectingTopBottomCripples(FamilyInstance beam)
        {
            var cripples = _cantCrossBoxes.FindAll(x => x.StudType.IsTopBottomCripplesAntTrimmers());
            if (cripples.Any())
            {
                DeleteOutIntersectingElements(cripples, GetBox(beam), false, false);
            }
        }

        /// <summary>
        /// Uses Revit's solid intersection filter rather than boxes; the document is regenerated
        /// first so the filter works on up-to-date geometry. Headers already deleted are skipped by
        /// IsValidObject.
        /// </summary>
        public void DeleteTopSupportHeadersIfIntersectsExternalAdditionalElement(FamilyInstance beam)
        {
            var headers = _headerSillBoxes.FindAll(x => x.StudType.IsTopSupportHeader()).SelectMany(x => x.Beams).Where(x => x.IsValidObject);
            if (headers.Any())
            {
                DocumentRefreshUtils.RegenerateDocument(beam?.Document);
                var fil = new ElementIntersectsElementFilter(beam);
                foreach (var header in headers.Where(x => fil.PassesFilter(x)))
                {
                    //no need for BBox check better be sure element doesn't intersect at all
                    beam.Document.DeleteElement(header);
                }
            }
        }

        /// <summary>
        /// Deletes every header-like beam that touches any top-support header by solid
        /// intersection. The top-support query is lazy, so its IsValidObject filter runs again for
        /// each header and elements deleted earlier in the loop are not tested.
        /// </summary>
        public void DeleteHeadersIntersectingWithTopSupport()
        {
            var topSupports = _headerSillBoxes.FindAll(x => x.StudType.IsTopSupportHeader()).SelectMany(x => x.Beams).Where(x => x.IsValidObject);
            if (topSupports.Any())
            {
                foreach (var header in _headerSillBoxes.FindAll(x => x.StudType.IsHeaderLikeStud()).SelectMany(x => x.Beams).Where(x => x.IsValidObject))
                {
                    var fil = new ElementIntersectsElementFilter(header);
                    //no need for BBox check better be sure element doesn't intersect at all
                    if (topSupports.Any(topSupportElement => fil.PassesFilter(topSupportElement)))
                        header.DeleteElement();
                }
            }
        }

        /// <summary>
        /// The temporary box has stud type INVALID and no opening UID, so it suits only checks that
        /// ignore the opening.
        /// </summary>
        private List<OrientedBoundingBoxFromElementsWithOpeningInfo> GetBox(FamilyInstance beam)
        {
            var box = new OrientedBoundingBoxFromElementsWithOpeningInfo(_frameNormal, _frameStartToEnd, _frameBottomToTop);
            box.AddBeamsWithType(new List<FamilyInstance> { beam }, StudType.INVALID);
            var boxes = new List<OrientedBoundingBoxFromElementsWithOpeningInfo> { box };
            return boxes;
        }

        /// <summary>
        /// An element that can no longer be found is skipped; a non-FamilyInstance element reaches
        /// MarkBeamAsIntersecting as null.
        /// </summary>
        private void MarkOutAddtionalElements()
        {
            try
            {
                foreach (var uid in _additionalElementsIdsToMarkOut)
                {
                    var element = ElementUtils.CollectorUtils.GetElement(_doc, uid);
                    if (element != null)
                    {
                        MarkBeamAsIntersecting(element as FamilyInstance);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Compares each unordered pair of boxes once (i before j), skipping pairs from the same
        /// opening, and tests only the first beam of each box. All materials are reset first so
        /// marks from an earlier run do not linger.
        /// </summary>
        private void MarkOutIntersectingElements(List<OrientedBoundingBoxFromElementsWithOpeningInfo> boxes, bool includeIntersectionsOnEdge = true, bool deleteElement = true, bool markBoth = false)
        {
            boxes.ForEach(box => box.Beams.ForEach(ResetMaterial));
            for (int i = 0; i < boxes.Count - 1; i++)
            {
                var box1 = boxes[i];
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    var box2 = boxes[j];
                    if (box1.OpeningUid != box2.OpeningUid)
                    {
                        // If box2 reports box1's beam as intersecting and deletion is on, box1's
                        // beam is deleted and box1 is compared no further.
                        if (box2.IsIntersecting(box1.Beams[0], out bool intersects, includeIntersectionsOnEdge))
                        {
                            if (intersects && deleteElement)
                            {
                                box1.Beams[0].DeleteElement();
                                break;
                            }
                            else
                            {
                                var line1 = box1.Beams[0].GetLocationCurveLineAsCopy();
                                var line2 = box2.Beams[0].GetLocationCurveLineAsCopy();
                                // Otherwise the shorter member by location line is marked.
                                // Example: box1 8 ft, box2 6 ft, no deletion: 8 is not less than
                                // 6, so box2's beam is marked; equal lengths also mark box2.
                                if (line1.Length < line2.Length)
                                {
                                    MarkBeamAsIntersecting(box1.Beams[0]);
                                    if (markBoth)
                                        MarkBeamAsIntersecting(box2.Beams[0]);
                                }
                                else
                                {
                                    // box2's beam is deleted only if box1 in turn reports it as
                                    // intersecting.
                                    box1.IsIntersecting(box2.Beams[0], out intersects, includeIntersectionsOnEdge);
                                    if (intersects && deleteElement)
                                        box2.Beams[0].DeleteElement();
                                    else
                                    {
                                        MarkBeamAsIntersecting(box2.Beams[0]);
                                        if (markBoth)
                                            MarkBeamAsIntersecting(box1.Beams[0]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests every box against every check box from another opening, using only the first beam
        /// of each. Only the boxes' materials are reset, not those of the check boxes.
        /// </summary>
        private void MarkOutIntersectingElements(List<OrientedBoundingBoxFromElementsWithOpeningInfo> boxes, List<OrientedBoundingBoxFromElementsWithOpeningInfo> checkAgainstBoxes, bool includeIntersectionsOnEdge = true, bool deleteElement = true)
        {
            try
            {
                boxes.ForEach(box => box.Beams.ForEach(ResetMaterial));
                for (int i = 0; i < boxes.Count; i++)
                {
                    var box1 = boxes[i];
                    for (int j = 0; j < checkAgainstBoxes.Count; j++)
                    {
                        var box2 = checkAgainstBoxes[j];
                        if (box1.OpeningUid != box2.OpeningUid)
                        {
                            bool intersects = false;
                            if (box2.IsIntersecting(box1.Beams[0], out intersects, includeIntersectionsOnEdge))
                            {
                                var line2 = box2.Beams[0].GetLocationCurveLineAsCopy();
                                var line1 = box1.Beams[0].GetLocationCurveLineAsCopy();
                                // Deletion removes the check box's beam, and only when it is the
                                // shorter one. Example: a 5 ft king against a 7 ft cripple is
                                // deleted, while a 9 ft king leaves the 7 ft cripple marked.
                                if (intersects && deleteElement && line2.Length < line1.Length)
                                    box2.Beams[0].DeleteElement();
                                else
                                {
                                    if (line1.Length < line2.Length)
                                        MarkBeamAsIntersecting(box1.Beams[0]);
                                    else
                                        MarkBeamAsIntersecting(box2.Beams[0]);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pass restricted to pairs sharing an opening UID, with inverseChecking left off.
        /// </summary>
        public static void DeleteOutIntersectingElementsInSameOpening(List<OrientedBoundingBoxFromElementsWithOpeningInfo> boxes, List<OrientedBoundingBoxFromElementsWithOpeningInfo> checkAgainstBoxes, bool includeIntersectionsOnEdge = true)
            => DeleteOutIntersectingElements(boxes, checkAgainstBoxes, true, includeIntersectionsOnEdge);

        /// <summary>
        /// Deletes the first beam of each box that intersects any check box, once, at the first
        /// check box it hits; any exception stops the whole pass silently.
        /// </summary>
        public static void DeleteOutIntersectingElements(List<OrientedBoundingBoxFromElementsWithOpeningInfo> boxes, List<OrientedBoundingBoxFromElementsWithOpeningInfo> checkAgainstBoxes, bool onlyFromSameOpening, bool includeIntersectionsOnEdge = true, bool inverseChecking = false)
        {
            try
            {
                for (int i = 0; i < boxes.Count; i++)
                {
                    var box1 = boxes[i];
                    // A box carrying this exact tag is never deleted here; the tag is set through
                    // Add.
                    if (box1.Tag == "DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes")
                        continue;
                    for (int j = 0; j < checkAgainstBoxes.Count; j++)
                    {
                        var box2 = checkAgainstBoxes[j];
                        // With onlyFromSameOpening false, every check box is tested regardless of
                        // opening.
                        if (!onlyFromSameOpening || box1.OpeningUid == box2.OpeningUid)
                        {
                            if (box2.IsIntersecting(box1.Beams[0], out bool intersects, includeIntersectionsOnEdge))
                            {
                                box1.Beams[0].DeleteElement();
                                break;
                            }
                            else if (inverseChecking)
                            {
                                if (box1.IsIntersecting(box2.Beams[0], out intersects, includeIntersectionsOnEdge))
                                {
                                    box1.Beams[0].DeleteElement();
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// While DisableClashMaterialMarking is true this returns at once, so nothing is recorded
        /// or recoloured. Otherwise the member's UID is recorded and the shared Clash material is
        /// set as its structural material, with failures swallowed.
        /// </summary>
        public void MarkBeamAsIntersecting(FamilyInstance memeber)
        {
            if (DisableClashMaterialMarking)
            {
                return;
            }
            
            try
            {
                SetKingIsIntersected(memeber);

                var material = GetClashMaterial(memeber.Document);
                if (material != null)
                {
                    memeber.StructuralMaterialId = material.Id;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Fixed at true, it makes MarkBeamAsIntersecting return immediately and IsKingIntersected
        /// always return false.
        /// </summary>
        private static readonly bool DisableClashMaterialMarking = true;

        /// <summary>
        /// With marking enabled, reports whether any recorded member still exists in doc; members
        /// deleted since being marked no longer count.
        /// </summary>
        public bool IsKingIntersected(Document doc)
        {
            if (DisableClashMaterialMarking)
                return false;

            return _intersectedUids.Any(x => ElementUtils.CollectorUtils.GetElement(doc, x) != null);
        }

        #endregion public

        #region internal

        /// <summary>
        /// Finds this opening's box by UID and returns true if any other opening's box passes
        /// IsPassedBoxAbove. A null opening, an opening without a box, or an exception returns
        /// false.
        /// </summary>
        internal bool IsAnyOpeningAbove(FrameOpening fOpening)
        {
            try
            {
                if (fOpening != null)
                {
                    var currentBox = _openingBoxes.Find(x => x.OpeningUID == fOpening.OpeningInfo.OpeningUID);
                    if (currentBox != null)
                    {
                        if (_openingBoxes.Any(box => currentBox.IsPassedBoxAbove(box) && box.OpeningUID != fOpening.OpeningInfo.OpeningUID))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Stores the UID only, and the same element can be added more than once. A null element is
        /// ignored.
        /// </summary>
        internal void AddElementToMarkOut(Element beam)
        {
            try
            {
                if (beam != null)
                {
                    _additionalElementsIdsToMarkOut.Add(beam.UniqueId);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// There is no duplicate check: marking a member twice stores its UID twice, which does not
        /// change IsKingIntersected.
        /// </summary>
        private void SetKingIsIntersected(FamilyInstance memeber)
        {
            if (memeber != null)
            {
                _intersectedUids.Add(memeber.UniqueId);
            }
        }

        /// <summary>
        /// Writes only when a material is set, so members that are already clear are left
        /// untouched. Changing StructuralMaterialId edits the document and so needs an open
        /// transaction.
        /// </summary>
        private void ResetMaterial(FamilyInstance beam)
        {
            if (beam != null && beam.StructuralMaterialId != ElementId.InvalidElementId)
            {
                beam.StructuralMaterialId = ElementId.InvalidElementId;
            }
        }

        /// <summary>
        /// Looks up a material named Clash and creates it when absent, so every marked member in a
        /// document shares one material. Any failure returns null, which MarkBeamAsIntersecting
        /// treats as having no material to assign.
        /// </summary>
        private Material GetClashMaterial(Document document)
        {
            Material m = null;
            try
            {
                m = ElementUtils.CollectorUtils.GetElementByName<Material>(document, "Clash");
                if (m == null)
                    m = MaterialUtils.CreateMaterial(document, "Clash");
            }
            catch
            {
            }

            return m;
        }

        #endregion internal
    }
}
