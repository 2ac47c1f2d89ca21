/*
 * Builds a horizontal Revit dimension across a framed wall and tags elements in an assembly view,
 * with helpers that find tag points and beam face references. The dimension method gathers
 * references from three sources: the wall-end beams from GetWallEndBeams, the sheeting walls or
 * parts, and the innermost trimmer or king studs of each opening. It sorts and deduplicates the
 * end and sheeting references, then places the dimension line above or below the frame as set in
 * the dimension configuration. CreateTags tags the visible elements it is given and records each
 * tag in a ViewTags object that it persists on the view. Most steps catch their own exceptions, so
 * callers get null, 0, an empty list or a partly filled result instead of an exception.
 */
using Ac.ProgressBar;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using GongSolutions.Wpf.DragDrop;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions.Tags;
using BelveTra.Revit.FramingExtensions4D.Forms.AssemblyErrorReport;
using BelveTra.Revit.FramingExtensions4D.Resources.ML;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    public partial class AssemblyDimensionManager
    {
        /// <summary>
        /// Returns the new dimension, or null when no frame has openings or any step throws.
        /// Reference order in rA is opening-stud references first, then the sorted wall-end and
        /// sheeting references. topBiggestZPoint and bottomLowestZPoint may be null; they then fall
        /// back to the ends of the bottom end beam.
        /// </summary>
        public Autodesk.Revit.DB.Dimension CretateDimensionsEndEndOpeningsSheeting(Document doc, List<BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.TotalFrame> totalWallFrames, ViewSection view, XYZ vector, FrameDimensionConfig dimConfig, XYZ topBiggestZPoint, XYZ bottomLowestZPoint, List<HostObject> sheetingWalls, List<WallPartInfo> backOrFrontSheetngParts, FramingHost frameHost)
        {
            Autodesk.Revit.DB.Dimension dimension = null;
            try
            {
                // The host plane and an unbound line through the host origin, running left to
                // right, are passed to IsPointsDuplicate so that two references at the same
                // position along the wall are treated as one.
                Plane tstPlane = frameHost.ParentHost.GetHostObjectPlane();
                Curve tstCurve = frameHost.ParentHost.GetHostObjectOrigin().NewLineUnbound(frameHost.Fv.LeftToRight);

                FamilyInstance beamBottom, beam2;
                // GetWallEndBeams fills beamBottom and beam2 through out parameters; both are used
                // below as the end beams of the wall.
                GetWallEndBeams(doc, totalWallFrames, frameHost.Fv, out beamBottom, out beam2);

                Autodesk.Revit.DB.ReferenceArray rA = new Autodesk.Revit.DB.ReferenceArray();
                List<PointAndReference> orderedPointReferences = new List<PointAndReference>();
                // Point references at the wall ends, later merged with the sheeting references and
                // sorted along the wall.
                orderedPointReferences = GetWallEndsPointReferences(doc, beamBottom, beam2, vector);
                List<PointAndReference> sheetingPointReferences = new List<PointAndReference>();

                // With no sheeting parts, the references come from each sheeting wall, measured
                // along that wall's own location-line vector. Otherwise they come from the parts,
                // using the shared vector and the view.
                if (backOrFrontSheetngParts.Count == 0)
                {
                    foreach (var wall in sheetingWalls)
                    {
                        sheetingPointReferences.AddRange(GetWallSideReferences(wall, wall.GetVectorOfElementLocationLine()));
                    }
                }
                else
                {
                    foreach (var part in backOrFrontSheetngParts)
                    {
                        sheetingPointReferences.AddRange(GetWallSideReferences(part, vector, view));
                    }
                }

                foreach (var totalFrame in totalWallFrames)
                {
                    if (totalFrame.HasFrameOpenings())
                    {
                        foreach (var mainOpening in totalFrame.FrameOpenings)
                        {
                            // The index counts positions in the list from GetSingleFrameOpenings
                            // for one main opening, and it is reset for each main opening. A
                            // joined opening looks up its studs by this index.
                            int openingIndex = 0;
                            List<FrameOpening> openings = mainOpening.GetSingleFrameOpenings();

                            foreach (var opening in openings)
                            {
                                // Null entries still advance the index, so the index stays equal
                                // to the entry's position in the list.
                                if (opening == null)
                                {
                                    openingIndex++;
                                    continue;
                                }
                                List<List<FamilyInstance>> colTrimmers = new List<List<FamilyInstance>>();

                                // A joined opening gives its studs through JoinedOpening for the
                                // opening at openingIndex, not through the single opening object.
                                if (mainOpening.IsJoinedOpening())
                                {
                                    OpeningInJoinSideTrimmersKings joinedKingAndTrimmers = mainOpening.JoinedOpening.GetLeftRightTrimmersOrKingsOfSingleOpening(openingIndex, null, doc, totalFrame);
                                    if (joinedKingAndTrimmers != null)
                                    {
                                        List<FamilyInstance> mostInsideTrimmerLeft, mostInsideKingLeft;
                                        joinedKingAndTrimmers.GetMostInsideTrimmerOrKingStuds(doc, out mostInsideTrimmerLeft, out mostInsideKingLeft);

                                        // Of the innermost trimmers, only the first one whose end
                                        // lookup, taken against the reversed vector, returns
                                        // exactly one reference adds it. The break stops after
                                        // that first match.
                                        foreach (var trimmer in mostInsideTrimmerLeft)
                                        {
                                            ReferenceArray wallEndReferencesL = GetWallEndsReferences1(doc, trimmer, vector.Negate());
                                            if (wallEndReferencesL != null && wallEndReferencesL.Size == 1)
                                            {
                                                foreach (Autodesk.Revit.DB.Reference reference in wallEndReferencesL)
                                                {
                                                    rA.Append(reference);
                                                }
                                                break;
                                            }
                                        }

                                        // The same rule holds for the innermost kings: only the
                                        // first king that yields exactly one reference adds it.
                                        foreach (var king in mostInsideKingLeft)
                                        {
                                            ReferenceArray wallEndReferencesL = GetWallEndsReferences2(doc, king, vector.Negate());
                                            if (wallEndReferencesL != null && wallEndReferencesL.Size == 1)
                                            {
                                                foreach (Autodesk.Revit.DB.Reference reference in wallEndReferencesL)
                                                {
                                                    rA.Append(reference);
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // For a single opening each entry should be a pair of studs.
                                    // Only the first pair that yields exactly two references adds
                                    // them; entries that are null or not pairs are skipped.
                                    colTrimmers = opening.GetMostInsideTrimmerOrKingStuds(doc);
                                    foreach (var tck in colTrimmers)
                                    {
                                        if (tck != null && tck.Count == 2)
                                        {
                                            ReferenceArray wallEndReferencesT = GetWallEndsReferences(doc, tck[0], tck[1], vector.Negate());
                                            if (wallEndReferencesT != null && wallEndReferencesT.Size == 2)
                                            {
                                                foreach (Autodesk.Revit.DB.Reference reference in wallEndReferencesT)
                                                {
                                                    rA.Append(reference);
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                openingIndex++;
                            }
                        }
                    }
                }

                // A dimension is only made when at least one frame has openings. Without openings,
                // no dimension is built and null is returned.
                if (rA.Size >= 0 && totalWallFrames.Any(x => x.HasFrameOpenings()))
                {
                    List<PointAndReference> allPointAndReference = new List<PointAndReference>();
                    allPointAndReference.AddRange(orderedPointReferences);
                    allPointAndReference.AddRange(sheetingPointReferences);

                    // The sort origin lies 500 units beyond the bottom beam's start, opposite to
                    // vector. Sorting by distance from it orders the points along the wall from
                    // that side. Ties are broken by distance from a point 100 units in front of
                    // the view origin, so of two coincident points the one nearer the viewer comes
                    // first.
                    XYZ sortOrigin = beamBottom.GetLocationCurveCurve().GetEndPoint(0) + vector.Negate() * 500;
                    XYZ viewSortOrigin = view.Origin + view.ViewDirection * 100;
                    allPointAndReference = allPointAndReference.OrderBy(x => sortOrigin.DistanceTo(x.Point)).ThenBy(y => viewSortOrigin.DistanceTo(y.Point)).ToList();

                    // The two extreme references, nearest to and farthest from the sort origin,
                    // are always kept. If both source lists are empty, First throws and the outer
                    // catch makes the method return null.
                    List<PointAndReference> cleanUntiPointAndReference = new List<PointAndReference>() { allPointAndReference.First(), allPointAndReference.Last() };
                    // Sheeting references are merged before the wall-end references. Where a
                    // sheeting point and a wall-end point coincide, the sheeting one is kept.
                    if (sheetingPointReferences.Count > 0)
                    {
                        foreach (var item in sheetingPointReferences)
                        {
                            if (cleanUntiPointAndReference.All(x => x.UID != item.UID))
                            {
                                // An item is added only when its UID is new and its point is not a
                                // duplicate, per IsPointsDuplicate, of any point already kept.
                                if (!cleanUntiPointAndReference.Any(x => IsPointsDuplicate(tstPlane, tstCurve, x.Point, item.Point)))
                                    cleanUntiPointAndReference.Add(item);
                            }
                        }
                    }
                    if (orderedPointReferences.Count > 0)
                    {
                        foreach (var item in orderedPointReferences)
                        {
                            if (cleanUntiPointAndReference.All(x => x.UID != item.UID))
                            {
                                if (!cleanUntiPointAndReference.Any(x => IsPointsDuplicate(tstPlane, tstCurve, x.Point, item.Point)))
                                    cleanUntiPointAndReference.Add(item);
                            }
                        }
                    }

                    // These references are appended after the stud references already in rA.
                    cleanUntiPointAndReference.ForEach(x => rA.Append(x.ReferenceAPI));

                    // Missing extents fall back to the bottom end beam's curve: end 1 stands for
                    // the top and end 0 for the bottom.
                    if (topBiggestZPoint == null)
                    {
                        topBiggestZPoint = beamBottom.GetLocationCurveCurve().GetEndPoint(1);
                    }
                    if (bottomLowestZPoint == null)
                    {
                        bottomLowestZPoint = beamBottom.GetLocationCurveCurve().GetEndPoint(0);
                    }

                    // The dimension line runs in the view plane, perpendicular to the frame's
                    // bottom-to-top direction.
                    XYZ verticalDirection = GetHorizontalDimensionDirection(view);

                    // The first line sits INTERSECTION_OFFSET above the top point. It is also
                    // handed to GetDimensionDistanceFromFrame along with the references, and it
                    // stays in use if the configuration lookup fails.
                    Line newHorzDimLine = topBiggestZPoint.Add(FrameHostBottomToTopDirection * INTERSECTION_OFFSET).NewLineUnbound(verticalDirection);
                    var dimConfigItem = dimConfig.GetDimensionParameters(FrameDimensionType.Horizontal);
                    DimensionType horizontalDimensionType = null;
                    // If reading the configuration throws, the line stays at the default offset.
                    // If the type lookup itself failed, horizontalDimensionType stays null as
                    // well.
                    try
                    {
                        horizontalDimensionType = dimConfigItem.GetDimensionType(doc);
                        double distFromFrame = dimConfigItem.GetDimensionDistanceFromFrame(doc, horizontalDimensionType, view, newHorzDimLine, rA);
                        // Bottom moves the line distFromFrame below the lowest point and Top moves
                        // it distFromFrame above the highest point. Any other position type keeps
                        // the default line.
                        switch (dimConfigItem.PositionType)
                        {
                            case FrameDimensionPositionType.Bottom:
                                newHorzDimLine = bottomLowestZPoint.Add(FrameHostBottomToTopDirection.Negate() * distFromFrame).NewLineUnbound(verticalDirection);
                                break;
                            case FrameDimensionPositionType.Top:
                                newHorzDimLine = topBiggestZPoint.Add(FrameHostBottomToTopDirection * distFromFrame).NewLineUnbound(verticalDirection);
                                break;
                        }
                    }
                    catch
                    {

                    }

                    // Without a configured type, the dimension is created with the document's
                    // default dimension type.
                    if (horizontalDimensionType != null)
                    {
                        dimension = doc.Create.NewDimension(view, newHorzDimLine, rA, horizontalDimensionType);
                    }
                    else
                    {
                        dimension = doc.Create.NewDimension(view, newHorzDimLine, rA);
                    }
                }
            }
            catch
            {

            }
            // Any exception in the steps above leaves dimension null.
            return dimension;
        }

        /// <summary>
        /// The cross product of the view direction and the up direction, negated, gives a direction
        /// in the view plane. For example, with ViewDirection (0,-1,0) and up (0,0,1), the cross
        /// product is (-1,0,0), which negated gives (1,0,0).
        /// </summary>
        private XYZ GetHorizontalDimensionDirection(ViewSection view)
        {
            return view.ViewDirection.CrossProduct(FrameHostBottomToTopDirection).Negate();
        }

        /// <summary>
        /// Reads the dimension line snap distance of a dimension type as a double in Revit internal
        /// length units. It returns 0 when the parameter is missing or cannot be read, because the
        /// exception is caught.
        /// </summary>
        public static double GetDimensionSnapDistance(DimensionType dt)
        {
            double result;

            try
            {
                var dimensionSnapParameter = dt.GetParameter(BuiltInParameter.DIM_STYLE_DIM_LINE_SNAP_DIST);
                result = dimensionSnapParameter.AsDouble();
            }
            catch
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Tags each given element that is visible in currentView and not excluded by the
        /// special-parameter predicate, then persists all tags under the key "AssemblyTags".
        /// tagOutlines is passed by ref, so outlines gathered with avoidTagOverlap carry over to
        /// later calls. Tags are added to currentViewsPersistedTags when one is supplied, otherwise
        /// to a new ViewTags, and that object is returned even if tagging or persisting fails.
        /// </summary>
        public static ViewTags CreateTags(Document doc, View currentView, TagMode tagMode, bool useLeader, TagOrientation tagOrientation, List<Element> elements, bool check4Volume, FamilySymbol tagSymbol, ref List<Outline> tagOutlines, ViewTags currentViewsPersistedTags = null, bool isFirst = false, bool filterOutElementsToTagBySpecialParameter = true, bool avoidTagOverlap = false)
        {
            // Only non-type elements that the view collector returns for this view count as
            // visible. Elements outside this set are never tagged.
            var visibleIds = new Autodesk.Revit.DB.FilteredElementCollector(currentView.Document, currentView.Id).WhereElementIsNotElementType().ToElementIds();
            Predicate<Element> skipElementTags = DoNotTagElementsWitSpecialParameters.GetSkipElementTaggingPredicate();

            // Turning the filter off swaps in a predicate that never skips, so only visibility
            // decides.
            if (!filterOutElementsToTagBySpecialParameter)
            {
                skipElementTags = (e) => { return false; };
            }

            var elementsToTag = elements.Where(x => visibleIds.Contains(x.Id) && !skipElementTags(x)).ToList();

            // A supplied ViewTags is added to in place, so its existing instances are kept and
            // persisted again together with the new ones.
            var viewsPersistedTags = currentViewsPersistedTags;
            if(viewsPersistedTags == null)
            {
                viewsPersistedTags = new ViewTags();
            }

            try
            {
                foreach (var elem in elementsToTag)
                {
                    bool createTag = true;

                    if (createTag)
                    {
                        XYZ point2Ptag = AssemblyDimensionManager.GetPointForTag(elem);
                        if (point2Ptag != null)
                        {
                            // With distance 0 the push leaves the point where it is, so the tag is
                            // placed at the element's middle or bounding-box point.
                            point2Ptag = AssemblyDimensionManager.PushTagPoint(point2Ptag, elem, 0);
                            try
                            {
                                IndependentTag tag = doc.CreateTag(currentView, elem, useLeader, tagMode, tagOrientation, point2Ptag);

                                // For the first call with a leader, the tag head is moved 1 unit
                                // toward the view's left from the tag point.
                                if (useLeader & isFirst && tag != null)
                                {
                                    tag.TagHeadPosition = point2Ptag + (currentView.RightDirection.Negate() * 1.0);
                                }

                                // A null tag is logged as a warning naming the element's category.
                                // A failure while logging is ignored so tagging can go on.
                                if (tag == null)
                                {
                                    try
                                    {
                                        AssemblyErrorLoger.Log(ReportItemType.TagElementsFailed, currentView, string.Format(SmartAssembliesML.GetString(SmartAssemblies.warnTagElementsFailed), elem.Category.Name));
                                    }
                                    catch
                                    {
                                    }
                                }
                                else if (avoidTagOverlap)
                                {
                                    /*** TAG OVERLAP PROTECTION - START ****/

                                    var tgO = tag.GetOutline(currentView);
                                    // The new location is computed against the outlines of tags
                                    // placed earlier, and then this tag's outline is added so that
                                    // later tags avoid it.
                                    var newTagLocation = BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.TagOverlap.TagOverlapFixer.AvoidOverlapForTags(currentView, tagOutlines, elem, tag, tgO);
                                    BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.TagOverlap.TagOverlapFixer.ApplyMoveAfterOverlap(elem, tag, newTagLocation, tgO);
                                    tagOutlines.Add(tgO);

                                    /*** TAG OVERLAP PROTECTION - STOP  ****/
                                }

                                // The tag is recorded before its type is changed. A failure for
                                // one element is caught below, so the remaining elements are still
                                // tagged.
                                viewsPersistedTags.TagInstances.Add(new ViewTagInstance(tag));
                                // A given tag symbol overrides the type CreateTag chose; without
                                // one the created type is kept.
                                if (tagSymbol != null)
                                {
                                    tag.ChangeTypeId(tagSymbol.Id);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }

                // Persisting happens once after the loop, so the view stores the whole set of tags
                // in one step.
                viewsPersistedTags.Persist(currentView, "AssemblyTags");
            }
            catch (Exception ex)
            {
            }

            return viewsPersistedTags;
        }

        /// <summary>
        /// Prefers the element's location middle point. If there is none and the element has a
        /// Location or is a Part, it uses the bounding-box midpoint. Returns null for a null
        /// element, on any exception, or when no point is found.
        /// </summary>
        public static XYZ GetPointForTag(Element element)
        {
            try
            {
                if (element != null)
                {
                    XYZ point = element.GelLocationMiddlePoint();
                    if (point != null)
                    {
                        return point;
                    }
                    else
                    {
                        // Parts are let through even without a Location, so the bounding box can
                        // supply their point.
                        if (element.Location != null || (element.Category != null && element.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_Parts)))
                        {
                            var bbPoint = element.GetBoundingBoxMidPoint();
                            if (bbPoint != null)
                            {
                                return bbPoint;
                            }
                            // Reached only when the bounding-box midpoint is null, so it retries
                            // the location middle point, which may again be null.
                            return element.GelLocationMiddlePoint();
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Moves the point sideways from an element with a curve location. Other elements, null
        /// input and failures return the point unchanged.
        /// </summary>
        private static XYZ PushTagPoint(XYZ point, Element element, double distance = 0.63507444965953, XYZ customPushDirection = null)
        {
            try
            {
                if (point != null && element != null)
                {

                    // Only curve-based elements have a direction to push across. Point-based and
                    // location-less elements keep their point.
                    if (element.Location is LocationCurve)
                    {
                        var crv = (element.Location as LocationCurve).Curve;
                        var p1 = crv.GetEndPoint(1);
                        var p2 = crv.GetEndPoint(0);
                        var d = p1.Subtract(p2).Normalize();
                        // The push runs horizontally, perpendicular to the curve. For a curve from
                        // (0,0,0) to (10,0,0), d is (1,0,0), d × Z is (0,-1,0), and negated it is
                        // (0,1,0), so the point moves +Y by distance. A vertical curve gives a
                        // zero direction and no move.
                        var dir = d.CrossProduct(XYZ.BasisZ).Negate();
                        // A custom direction is used as given, not normalized, so its length
                        // scales the push.
                        if (customPushDirection != null)
                        {
                            dir = customPushDirection;
                        }
                        point = point + dir * distance;
                    }
                }
            }
            catch
            {
            }

            return point;
        }

        /// <summary>
        /// Finds one face reference on each end beam along the bottom-to-top direction, choosing
        /// the outer face of each so the pair spans both beams. beamBottom is used before its null
        /// check, so a null beamBottom throws and the catch returns an empty list.
        /// </summary>
        private List<PointAndReference> GetTopBottomPointReferences(Document doc, FamilyInstance beamBottom, FamilyInstance beam2, XYZ vector)
        {
            List<PointAndReference> newPointAndRef = new List<PointAndReference>();
            try
            {
                // An unbound line through the bottom beam's midpoint, running bottom to top, is
                // used to pierce both beams.
                Autodesk.Revit.DB.Curve curveC = beamBottom.GetLocationCurveCurve().GetMiddlePointOfCurve().NewLineUnbound(FrameHostBottomToTopDirection);
                List<Face> facesL = new List<Face>();
                List<XYZ> firstBeamEndsL = new List<XYZ>();
                if (beamBottom != null)
                {
                    // The line is intersected only when it is perpendicular to the beam's curve,
                    // unless USE_EDGE forces it.
                    if ((curveC as Line).IsLinesPerpendicular(beamBottom.GetLocationCurveCurve()) || USE_EDGE)
                    {
                        firstBeamEndsL = curveC.FindIntersectionsMethod(beamBottom, ref facesL);

                        Transform transformAPI = null;

                        if (firstBeamEndsL != null && firstBeamEndsL.Count > 1)
                        {
                            // When the hit face belongs to the family symbol and not the instance,
                            // the hits are recomputed with FindIntersectionsMethodEPP. That call
                            // also supplies the transform that IsPlanar and GetMostDistantEdge use
                            // later.
                            if (doc.GetElement(facesL[0].Reference) is FamilySymbol)
                                firstBeamEndsL = FindIntersectionsMethodEPP(curveC, beamBottom, ref facesL, beamBottom.Document.Application, out transformAPI);
                        }

                        if (firstBeamEndsL != null && firstBeamEndsL.Count > 1)
                        {
                            // For the bottom beam, the hit that comes first along vector is kept.
                            // For example, with hits at z 0 and z 0.5 and vector pointing up, the
                            // first-to-second direction matches, so the z 0 hit is taken;
                            // otherwise the hits are in reverse order and index 1 is the earlier
                            // one.
                            if (firstBeamEndsL[0].GetVector(firstBeamEndsL[1]).IsAlmostEqualTo(vector))
                            {
                                if (!USE_EDGE)
                                {
                                    newPointAndRef.Add(new PointAndReference(firstBeamEndsL[0], facesL[0].Reference, "Beam"));
                                }
                                else
                                {
                                    // In edge mode a non-planar face is replaced by its most
                                    // distant edge against vector, giving a referenceable line
                                    // where a curved face would not serve.
                                    if (!IsPlanar(facesL[0], vector, transformAPI))
                                    {
                                        newPointAndRef.Add(new PointAndReference(firstBeamEndsL[0], GetMostDistantEdge(facesL[0], vector.Negate(), transformAPI), "Beam"));
                                    }
                                    else
                                    {
                                        newPointAndRef.Add(new PointAndReference(firstBeamEndsL[0], facesL[0].Reference, "Beam"));
                                    }
                                }
                            }
                            else
                            {
                                if (!USE_EDGE)
                                {
                                    newPointAndRef.Add(new PointAndReference(firstBeamEndsL[1], facesL[1].Reference, "Beam"));
                                }
                                else
                                {
                                    if (!IsPlanar(facesL[1], vector, transformAPI))
                                    {
                                        newPointAndRef.Add(new PointAndReference(firstBeamEndsL[1], GetMostDistantEdge(facesL[1], vector.Negate(), transformAPI), "Beam"));
                                    }
                                    else
                                    {
                                        newPointAndRef.Add(new PointAndReference(firstBeamEndsL[1], facesL[1].Reference, "Beam"));
                                    }
                                }
                            }
                        }
                    }
                }

                // For the second beam the rule is mirrored: the hit farthest along vector is kept,
                // so with hits at z 8 and z 8.5 and vector pointing up, z 8.5 is taken.
                if (beam2 != null)
                {
                    Transform lastBeamTransformAPI = null;
                    if ((curveC as Line).IsLinesPerpendicular(beam2.GetLocationCurveCurve()) || USE_EDGE)
                    {
                        firstBeamEndsL = curveC.FindIntersectionsMethod(beam2, ref facesL);


                        if (firstBeamEndsL != null && firstBeamEndsL.Count > 1)
                        {
                            if (doc.GetElement(facesL[0].Reference) is FamilySymbol)
                            {
                                firstBeamEndsL = FindIntersectionsMethodEPP(curveC, beam2, ref facesL, beam2.Document.Application, out lastBeamTransformAPI);
                            }
                        }

                        if (firstBeamEndsL != null && firstBeamEndsL.Count > 1)
                        {
                            if (firstBeamEndsL[0].GetVector(firstBeamEndsL[1]).IsAlmostEqualTo(vector))
                            {
                                if (!USE_EDGE)
                                {
                                    newPointAndRef.Add(new PointAndReference(firstBeamEndsL[1], facesL[1].Reference, "Beam"));
                                }
                                else
                                {
                                    if (!IsPlanar(facesL[1], vector, lastBeamTransformAPI))
                                    {
                                        // Edges on the second beam are searched along vector, not
                                        // against it, which matches taking the far side.
                                        newPointAndRef.Add(new PointAndReference(firstBeamEndsL[1], GetMostDistantEdge(facesL[1], vector, lastBeamTransformAPI), "Beam"));
                                    }
                                    else
                                    {
                                        if (!IsPlanar(facesL[1], vector, lastBeamTransformAPI))
                                        {
                                            newPointAndRef.Add(new PointAndReference(firstBeamEndsL[1], facesL[1].Reference, "Beam"));
                                        }
                                        else
                                        {
                                            newPointAndRef.Add(new PointAndReference(firstBeamEndsL[1], GetMostDistantEdge(facesL[1], vector, lastBeamTransformAPI), "Beam"));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (!USE_EDGE)
                                {
                                    newPointAndRef.Add(new PointAndReference(firstBeamEndsL[0], facesL[0].Reference, "Beam"));
                                }
                                else
                                {
                                    if (!IsPlanar(facesL[0], vector, lastBeamTransformAPI))
                                    {
                                        newPointAndRef.Add(new PointAndReference(firstBeamEndsL[0], GetMostDistantEdge(facesL[0], vector, lastBeamTransformAPI), "Beam"));
                                    }
                                    else
                                    {
                                        newPointAndRef.Add(new PointAndReference(firstBeamEndsL[0], facesL[0].Reference, "Beam"));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return newPointAndRef;
        }

        /// <summary>
        /// Returns both hit faces of each end beam along vector, which gives the beam widths: two
        /// references per beam that is hit at least twice. Like the method above, it throws on a
        /// null beamBottom and then returns an empty list.
        /// </summary>
        private static List<PointAndReference> GetTopBottomWidthPointReferences(Document doc, FamilyInstance beamBottom, FamilyInstance beam2, XYZ vector)
        {
            List<PointAndReference> newPointAndRef = new List<PointAndReference>();
            try
            {
                // Here the line through the bottom beam's midpoint runs along vector, crossing the
                // beams' thickness rather than their height.
                Autodesk.Revit.DB.Curve curveC = beamBottom.GetLocationCurveCurve().GetMiddlePointOfCurve().NewLineUnbound(vector);
                List<Face> facesL = new List<Face>();
                List<XYZ> firstBeamEndsL = new List<XYZ>();
                if (beamBottom != null)
                {
                    if ((curveC as Line).IsLinesPerpendicular(beamBottom.GetLocationCurveCurve()) || USE_EDGE)
                    {
                        firstBeamEndsL = curveC.FindIntersectionsMethod(beamBottom, ref facesL);
                        Transform transformAPI = null;

                        if (firstBeamEndsL != null && firstBeamEndsL.Count > 1)
                        {
                            if (doc.GetElement(facesL[0].Reference) is FamilySymbol)
                                firstBeamEndsL = FindIntersectionsMethodEPP(curveC, beamBottom, ref facesL, beamBottom.Document.Application, out transformAPI);
                        }

                        // The bottom beam's hits are added in the order found (0, then 1), with no
                        // planarity or edge substitution.
                        if (firstBeamEndsL != null && firstBeamEndsL.Count > 1)
                        {
                            newPointAndRef.Add(new PointAndReference(firstBeamEndsL[0], facesL[0].Reference, "Beam"));
                            newPointAndRef.Add(new PointAndReference(firstBeamEndsL[1], facesL[1].Reference, "Beam"));
                        }
                    }
                }

                if (beam2 != null)
                {
                    if ((curveC as Line).IsLinesPerpendicular(beam2.GetLocationCurveCurve()) || USE_EDGE)
                    {
                        Transform transformAPI = null;
                        firstBeamEndsL = curveC.FindIntersectionsMethod(beam2, ref facesL);

                        if (firstBeamEndsL != null && firstBeamEndsL.Count > 1)
                        {
                            if (doc.GetElement(facesL[0].Reference) is FamilySymbol)
                                firstBeamEndsL = FindIntersectionsMethodEPP(curveC, beam2, ref facesL, beam2.Document.Application, out transformAPI);
                        }

                        // The second beam's hits are added in reverse order (1, then 0), so both
                        // pairs are listed in opposite order.
                        if (firstBeamEndsL != null && firstBeamEndsL.Count > 1)
                        {
                            newPointAndRef.Add(new PointAndReference(firstBeamEndsL[1], facesL[1].Reference, "Beam"));
                            newPointAndRef.Add(new PointAndReference(firstBeamEndsL[0], facesL[0].Reference, "Beam"));
                        }
                    }
                }
            }
            catch
            {

            }
            return newPointAndRef;
        }
    }
}
