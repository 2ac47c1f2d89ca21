/*
 * Places detail family instances on planar faces of framing members at set spacing along each
 * member's location curve, using one transaction per member. For each member, Create first picks a
 * search direction from the configured side. It then gathers faces pointing that way from nested
 * subcomponents and the member itself. Next it fixes a zero point from a curve end, a face edge or
 * a second element the user selects. It then steps along the curve, placing TotalAmount details,
 * each flipped, tagged, registered with the frame, optionally rotated, then cut, marked and given
 * copied parameters. Exceptions are swallowed at every level, so a failing member or detail is
 * skipped instead of ending the run.
 */
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Utilities;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Text;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails
{
    /// <summary>
    /// Keeps only the document, the configuration and an optional picked point as state; everything
    /// per member travels between the helpers as arguments and out parameters.
    /// </summary>
    public class AdditionalDetailsCreatorSimple
    {

        protected readonly Document _doc;
        protected DetailOnVerticalConfig _configuration;
        /// <summary>
        /// Read only when the origin type is StartEndPointCloserToPickedPoint; when it is null that
        /// check is skipped and the start stays at the end chosen by the origin type.
        /// </summary>
        private XYZ _pickedPoint;


        public AdditionalDetailsCreatorSimple(Document doc, DetailOnVerticalConfig configuration, XYZ pickedPoint = null)
        {
            _doc = doc;
            _configuration = configuration;
            _pickedPoint = pickedPoint;
        }


        /// <summary>
        /// A null or empty list, or a symbol that cannot be resolved, creates nothing. Each stud's
        /// transaction is committed in the finally block even after an exception, so details placed
        /// before a failure are kept.
        /// </summary>
        public void Create(List<FamilyInstance> studs)
        {
            try
            {
                if (studs != null && studs.Count > 0)
                {
                    // Resolved once and shared by every stud.
                    var fs = GetDetailSymbol();
                    if (fs != null)
                    {
                        foreach (var stud in studs)
                        {
                            var wallFrame = ExtractFrameRelatedDataFromElement.GetFrameFromStud(stud, null); 
                            var frameHost = ExtractFrameRelatedDataFromElement.GetFramedHostObjectFromStud(stud);
                            var isPlate = BeamAutoParameterFiller.IsPlate(stud);
                            var isStud = BeamAutoParameterFiller.IsStud(stud);
                            // Computed once per stud and reused for every detail and every
                            // repeated pass on that stud.
                            var searchDirection = GetSearchDirection(stud, isPlate, wallFrame.CommonWallFrameInfo.FrameV);
                            var t = new Transaction(_doc, "Add Details On Vertical Faces");
                            t.Start();

                            try
                            {
                                // In repeated mode each pass prompts for another element; the loop
                                // stops on the first pass without a selection, because that pass
                                // sets continueDetailsCreation to false and returns before placing
                                // anything.
                                if (_configuration.CalculateOffsetFromAnotherPickedElement && _configuration.AddMultiple)
                                {
                                    var continueDetailsCreation = true;
                                    while (continueDetailsCreation)
                                    {
                                        Create(stud, searchDirection, wallFrame, frameHost, isStud, fs, out continueDetailsCreation);
                                    }
                                }
                                else
                                {
                                    Create(stud, searchDirection, wallFrame, frameHost, isStud, fs);
                                }
                            }
                            catch { }
                            finally
                            {
                                try
                                {
                                    t.Commit();
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Single-pass form: the selection flag is discarded because no loop depends on it.
        /// </summary>
        void Create(FamilyInstance stud, XYZ searchDirection, TotalFrame wallFrame, FramingHost frameHost, bool isStud, FamilySymbol fs)
        {
            bool secondElementWasSelected;
            Create(stud, searchDirection, wallFrame, frameHost, isStud, fs, out secondElementWasSelected);
        }

        /// <summary>
        /// Sets secondElementWasSelected only through
        /// RecalculateZeroPointFromVirtualIntersectionIfNeeded; it stays false if anything before
        /// that step returns or throws, which also ends the caller's loop.
        /// </summary>
        void Create(FamilyInstance stud, XYZ searchDirection, TotalFrame wallFrame, FramingHost frameHost, bool isStud, FamilySymbol fs, out bool secondElementWasSelected)
        {
            secondElementWasSelected = false;

            try
            {

                var newDetailsWithMould = new List<FamilyInstance>();

                // With the always-true predicate and allowAlways set, faces of nested parts and of
                // the stud itself are both collected.
                var facesNotRotated = GetBiggestFaceByDirectionIncludedNested(stud, searchDirection, _ => true, true);

                if (facesNotRotated.Count > 0)
                {
                    // The largest face by area is the fallback whenever no face gives a projection
                    // for a given point.
                    var fallbackDefaultFace = facesNotRotated.OrderBy(x => x.Face.Area).Last();

                    if (fallbackDefaultFace != null)
                    {

                        try
                        {
                            // Ensures a manager exists so OnDetailCreated can record the new
                            // details; a failure here only means they go unrecorded.
                            wallFrame.InitAdditionalManagerIfEmpty();
                        }
                        catch
                        {

                        }

                        var parent = frameHost;

                        XYZ placingVector;
                        var insertPointOrg = GetInitialZeroPointAndPlacingVector(out placingVector, stud, _pickedPoint, _configuration.DefaultOriginPointType);

                        // Built from the curve-end point before it may be replaced by a selected
                        // intersection, so for a non-arc host the plane passes through that curve
                        // end.
                        var frameDatumPlane = GetFrameDatumPlane(parent, insertPointOrg);

                        insertPointOrg = RecalculateZeroPointFromVirtualIntersectionIfNeeded(insertPointOrg, stud, out secondElementWasSelected);

                        // In repeated mode a pass without a second element places nothing, which
                        // ends the caller's loop.
                        if (!secondElementWasSelected && _configuration.CalculateOffsetFromAnotherPickedElement && _configuration.AddMultiple)
                        {
                            return;
                        }

                        // In point-on-face mode this moves the zero point to a face-edge
                        // intersection; otherwise it returns the point unchanged.
                        insertPointOrg = RecalculateZeroPointOnFace(
                            frameDatumPlane,
                            insertPointOrg,
                            isStud,
                            fallbackDefaultFace,
                            LocationUtils.GetLocationCurveCurve(stud),
                            placingVector);

                        // The first detail sits BottomStartOffset from the zero point, and later
                        // ones step by DistanceSpacing. Example: offset 100, spacing 200, amount 3
                        // gives positions at 100, 300 and 500 along placingVector, as measured by
                        // OffsetPointOnLayerSurface.
                        insertPointOrg = frameDatumPlane.OffsetPointOnLayerSurface(insertPointOrg, placingVector, _configuration.BottomStartOffset, false, true);


                        for (int i = 0; i < _configuration.TotalAmount; i++)
                        {
                            try
                            {

                                var currentFaceAndTransform = fallbackDefaultFace;


                                // Re-chosen for each position because, with several nested parts,
                                // a different face can be the one reached farthest along the
                                // search direction.
                                currentFaceAndTransform = GetMostDistantFaceToInsert(facesNotRotated, insertPointOrg, searchDirection, currentFaceAndTransform);

                                // Projection is done in the face's own coordinates and the result
                                // is mapped back to the model with the same transform.
                                var projected = ProjectionUtils.GetPointProjected(currentFaceAndTransform.Face, currentFaceAndTransform.T.Inverse.OfPoint(insertPointOrg));

                                if (projected != null)
                                {
                                    var insertPointProjected = currentFaceAndTransform.T.OfPoint(projected);

                                    if (insertPointProjected != null)
                                    {


                                        // Placed unrotated; any configured rotation is applied
                                        // afterwards about the face normal.
                                        var rot = XYZ.Zero;

                                        var detailsFamilyInstance = CreateFamilyInstanceUtils.NewFamilyInstance(_doc, currentFaceAndTransform.Face, insertPointProjected, rot, fs);

                                        if (detailsFamilyInstance != null)
                                        {

                                            // Facing is turned against the frame's normal.
                                            DetailsUpdaterBase.FlipFacingToDirection(detailsFamilyInstance, frameHost.Fv.Normal.Negate());

                                            newDetailsWithMould.Add(detailsFamilyInstance);
                                            if (frameHost != null)
                                            {
                                                // Stores the host's UniqueId on the detail, linking
                                                // it back to its framed host.
                                                StudInfo.PersistOn(detailsFamilyInstance, frameHost.UniqueId);
                                            }

                                            if (detailsFamilyInstance.CanFlipWorkPlane && _configuration.FlipWorkPlane)
                                            {
                                                detailsFamilyInstance.IsWorkPlaneFlipped = true;
                                            }


                                            OnDetailCreated(wallFrame, detailsFamilyInstance);

                                            if (!DoubleUtilities.Is0Or360Angle(_configuration.RotateAngle))
                                            {
                                                // Regenerates first so the location point read next
                                                // reflects the placement and flips; the rotation
                                                // axis is the face normal mapped into model
                                                // coordinates through the detail's location.
                                                DocumentRefreshUtils.RegenerateDocument(_doc);
                                                var line = LineUtils.NewLineUnbound(LocationUtils.GetLocationPointPoint(detailsFamilyInstance), currentFaceAndTransform.T.OfVector((currentFaceAndTransform.Face as PlanarFace).FaceNormal));
                                                TransformationUtils.RotateElement(detailsFamilyInstance, line, _configuration.RotateAngle, true);
                                            }

                                        }


                                    }
                                }
                            }
                            catch
                            {
                            }

                            // Advances even when this step failed, so one skipped detail leaves a
                            // gap instead of shifting the rest. Unlike the first offset, this call
                            // passes isStud.
                            insertPointOrg = frameDatumPlane.OffsetPointOnLayerSurface(insertPointOrg, placingVector, _configuration.DistanceSpacing, isStud, true);

                        }


                        // PERSIST NEW FRAME DATUM AFTER DETAIL CREATION
                        wallFrame.PersistOn(parent, wallFrame.LayerInfo.MainLayer);
                    }

                }


                // Holes are cut only after every detail in this pass exists, inside the same
                // transaction.
                newDetailsWithMould.ForEach(x => DetailsUpdaterBase.CutHole(_doc, stud, x));


                if (newDetailsWithMould.Count > 0)
                {
                    try
                    {
                        // Marking and parameter copying share one try, so a failure stops these
                        // steps for all remaining details but keeps the details themselves.
                        var frameMarker = FrameMarker.GetFrameMarker(wallFrame, frameHost);
                        newDetailsWithMould.ForEach(x => frameMarker.SetFramingMark(x, StudType.DetailsOnVerticalFace));


                        // add all shared pararmeters if any
                        newDetailsWithMould.ForEach(x =>
                            ParameterCopier.CopyParametersFromConnectsToInsertedElement(stud, x, GroupTypeId.AdskModelProperties, true, true));

                    }
                    catch { }
                }


                DocumentRefreshUtils.RefreshActiveView(_doc);

            }
            catch { }

        }


        /// <summary>
        /// Projects the insert point onto each face in the face's local coordinates, drops faces
        /// with no projection, and orders the model-space results with a direction comparer on
        /// searchDirection. The last one in that order is returned; if none remain or anything
        /// throws, the fallback face is used.
        /// </summary>
        protected FaceAndTransfom GetMostDistantFaceToInsert(List<FaceAndTransfom> facesByFacing, XYZ insertPointOrg, XYZ searchDirection, FaceAndTransfom fallbackDefaultFace)
        {
            FaceAndTransfom currentFaceAndTransform;

            try
            {
                var orderedFaces = facesByFacing
                    .Select(face => new { Projected = ProjectionUtils.GetPointProjected(face.Face, face.T.Inverse.OfPoint(insertPointOrg)), Face = face })
                        .Where(x => x.Projected != null)
                        .Select(face => new { Projected = face.Face.T.OfPoint(face.Projected), Face = face.Face })
                        .ToList()
                        .OrderBy(x => x.Projected, new XYZ_ByDirectionComparer(searchDirection))
                        .ToList();

                var preLast = orderedFaces.LastOrDefault();

                currentFaceAndTransform = preLast != null ? preLast.Face : fallbackDefaultFace;


            }
            catch
            {
                currentFaceAndTransform = fallbackDefaultFace;
            }

            return currentFaceAndTransform;
        }


        /// <summary>
        /// Returns planar faces, with their transforms, that point along searchDirection. When
        /// nested parts are allowed, faces of all subcomponents are filtered by direction, and with
        /// allowAlways the member's own biggest faces are appended too; otherwise only the member's
        /// own faces are returned.
        /// </summary>
        protected List<FaceAndTransfom> GetBiggestFaceByDirectionIncludedNested(FamilyInstance stud, XYZ searchDirection, Predicate<Element> isElementStud, bool allowAlways = false)
        {
            var facesNotRotated = new List<FaceAndTransfom>();

            var opt = new Options { ComputeReferences = true };

            // The non-short-circuit | always evaluates IsNestedElementsAllowed, even when
            // allowAlways alone would decide the branch.
            if (IsNestedElementsAllowed(stud, isElementStud) | allowAlways)
            {
                var nestedElements = new List<Element>();
                SubComponentsUtils.GetAllSubcomonents(stud, ref nestedElements);


                if (nestedElements.Any())
                {

                    var nestedFacesAll =
                        nestedElements
                        .SelectMany(nestedElement => FaceUtils.GetFacesAll(nestedElement, opt, true))
                        .Where(faceAndTransfom => faceAndTransfom.Face is PlanarFace)
                        .ToList();

                    // Faces without a transform get the identity, so callers can apply T and
                    // T.Inverse to every face without null checks.
                    nestedFacesAll
                        .Where(x => x.T == null)
                        .ForEachExt((x => x.T = Transform.Identity));

                    var nestedFaces = FaceUtils.FindPlannarFacesByDirection(searchDirection, nestedFacesAll);

                    facesNotRotated.AddRange(nestedFaces);
                }


                if (allowAlways)
                {
                    facesNotRotated.AddRange(FaceUtils.GetBiggestFacesAndTransformByDirection(stud, searchDirection));
                }

            }
            else
            {
                facesNotRotated = FaceUtils.GetBiggestFacesAndTransformByDirection(stud, searchDirection);
            }


            return facesNotRotated;
        }

        /// <summary>
        /// Picks the stud flag when the predicate accepts the element and the plate flag otherwise;
        /// with the always-true predicate used by Create, the stud flag is always the one read.
        /// </summary>
        bool IsNestedElementsAllowed(FamilyInstance element, Predicate<Element> isElementStud)
        {
            if (isElementStud(element))
            {
                return _configuration.AddDetailsIfStudsAreNested;
            }
            return _configuration.AddDetailsIfPlatesAreNested;
        }

        /// <summary>
        /// Overridable hook run after each detail is placed; the null-conditional chain makes it a
        /// no-op when the frame has no manager or no details list.
        /// </summary>
        protected virtual void OnDetailCreated(TotalFrame frame, FamilyInstance newDetails)
        {
            frame.AdditionalElementsManager?.DetailsOnVericalFace?
                .Add(newDetails.UniqueId);
        }


        /// <summary>
        /// Returns null when the stored id does not resolve to a FamilySymbol, and Create then
        /// places nothing.
        /// </summary>
        FamilySymbol GetDetailSymbol()
        {
            return CollectorUtils.GetElement(_doc, _configuration.RP.ValueString) as FamilySymbol;
        }


        /// <summary>
        /// Starts from the member's facing orientation and flips or replaces it from the configured
        /// side. Example: a plate in a wall frame whose facing counts as pointing to a side of
        /// BottomToTop, with side Bottom, searches along the negated facing. Flange settings
        /// override all earlier choices.
        /// </summary>
        protected XYZ GetSearchDirection(FamilyInstance stud, bool isPlate, FrameVectors frameVectors)
        {
            var isNotAngled = FaceUtils.GetFacingOrientation(stud);

            var virtualNormal = isNotAngled;

            if (isPlate)
            {


                if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                {
                    virtualNormal = isNotAngled;

                    // For wall frames the result depends on how facing relates to the frame's
                    // bottom-to-top vector; other host types flip only for Bottom.
                    if (VectorUtils.IsVectorPointingToSide(isNotAngled, frameVectors.BottomToTop))
                    {
                        if (_configuration.DefaultPlateSide == InsertLocation.Bottom)
                        {
                            virtualNormal = isNotAngled.Negate();
                        }
                    }
                    else
                    {
                        if (_configuration.DefaultPlateSide == InsertLocation.Top)
                        {
                            virtualNormal = isNotAngled.Negate();
                        }
                    }
                }
                else
                {
                    virtualNormal = isNotAngled;

                    if (_configuration.DefaultPlateSide == InsertLocation.Bottom)
                    {
                        virtualNormal = isNotAngled.Negate();
                    }
                }
                

                // Flange sides ignore facing entirely and use the frame normal, external along it
                // and internal against it.
                if (_configuration.DefaultPlateSide == InsertLocation.ExternalFlangeFace)
                {
                    virtualNormal = frameVectors.Normal;
                }

                if (_configuration.DefaultPlateSide == InsertLocation.InternalFlangeFace)
                {
                    virtualNormal = frameVectors.Normal.Negate();
                }
            }
            else
            {
                // Studs keep their facing by default; each setting matches one enum value, so at
                // most one of these branches applies.
                if (_configuration.DefaultStudSide == OffsetFromType.FromLeft)
                {
                    virtualNormal = isNotAngled.Negate();
                }

                if (_configuration.DefaultStudSide == OffsetFromType.FromExternalFlange)
                {
                    virtualNormal = frameVectors.Normal;
                }

                if (_configuration.DefaultStudSide == OffsetFromType.FromInternalFlange)
                {
                    virtualNormal = frameVectors.Normal.Negate();
                }

                if (_configuration.DefaultStudSide == OffsetFromType.FromFrameLeft)
                {
                    virtualNormal = frameVectors.LeftToRight;
                }

                if (_configuration.DefaultStudSide == OffsetFromType.FromFrameRight)
                {
                    virtualNormal = frameVectors.LeftToRight.Negate();
                }
            }

            return virtualNormal;
        }


        /// <summary>
        /// Starts at curve end 0 with the curve's direction. End types start at end 1 with the
        /// vector reversed. Example: a curve from (0,0,0) to (0,0,10) and a picked point at (0,0,9)
        /// under the closer-point type give distances 1 versus 9, so the start moves to end 1 and
        /// the vector points down.
        /// </summary>
        protected XYZ GetInitialZeroPointAndPlacingVector(out XYZ placingVector, FamilyInstance stud, XYZ pickedPoint, OriginPointType originPointType)
        {
            var insertionCurve = LocationUtils.GetLocationCurveCurve(stud);

            placingVector = VectorUtils.GetVectorOfCurve(insertionCurve);

            var insertPointOrg = CurveUtils.GetEndPoint(insertionCurve, 0);

            if (OriginPointTypeUtils.IsOnEnd(originPointType))
            {
                placingVector = placingVector.Negate();
                insertPointOrg = CurveUtils.GetEndPoint(insertionCurve, 1);
            }

            if (originPointType == OriginPointType.StartEndPointCloserToPickedPoint && pickedPoint != null)
            {
                // Strict comparison: on equal distances the start stays at end 0.
                if (PointUtils.GetDistance(insertionCurve.GetEndPoint(1), pickedPoint, 0d) < PointUtils.GetDistance(insertionCurve.GetEndPoint(0), pickedPoint, 0d))
                {
                    placingVector = placingVector.Negate();
                    insertPointOrg = CurveUtils.GetEndPoint(insertionCurve, 1);
                }
            }

            return insertPointOrg;
        }

        /// <summary>
        /// RecalculateZeroPoint on a face given with its transform: the point, curve and vector
        /// are taken into the face's own coordinates and the result is brought back to the model.
        /// </summary>
        protected XYZ RecalculateZeroPointOnFace(FrameDatumPlane frameDatumPlane, XYZ zeroPoint, bool isStud, FaceAndTransfom face, Curve hostCurve, XYZ placingVector)
        {
            // Point, curve and vector go into face coordinates so they match the face geometry,
            // and the result is mapped back with face.T.
            Transform toFace = face.T.Inverse;
            return face.T.OfPoint(RecalculateZeroPoint(frameDatumPlane, toFace.OfPoint(zeroPoint), isStud, face.Face as PlanarFace,
                hostCurve.CreateTransformed(toFace), toFace.OfVector(placingVector)));
        }

        /// <summary>
        /// Only in point-on-face mode: projects the host curve onto the face's plane, makes it
        /// unbound so it spans the whole face, and intersects it with the face's edges. The
        /// intersections are sorted with a comparer on placingVector, and the first is returned.
        /// Without intersections, in other modes, or on any exception, zeroPoint comes back
        /// unchanged.
        /// </summary>
        protected XYZ RecalculateZeroPoint(FrameDatumPlane frameDatumPlane, XYZ zeroPoint, bool isStud, PlanarFace face, Curve hostCurve, XYZ placingVector)
        {

            try
            {
                if (OriginPointTypeUtils.IsOnPointOnFace(_configuration.DefaultOriginPointType))
                {

                    var basePlane = PlaneUtils.GetPlane(face);

                    var basePlaneHostProjectedCurve = 
                        CurveUtils.MakeUnbound(ProjectionUtils.CurveProjectionOnPlane(hostCurve, basePlane));

                    var allIntersections = IntersectionUtils.GetIntersectionsWtihFaceEdges(face, basePlaneHostProjectedCurve);


                    if (allIntersections.Any())
                    {
                        var directionComparer = new XYZ_ByDirectionComparer(placingVector);
                        allIntersections.Sort(directionComparer);

                        return allIntersections.First();
                    }

                }
            }
            catch { }


            return zeroPoint;
        }


        /// <summary>
        /// Only when offsets are taken from another element: prompts for it, and a found virtual
        /// intersection on the stud's line replaces the zero point and sets the flag.
        /// </summary>
        protected XYZ RecalculateZeroPointFromVirtualIntersectionIfNeeded(XYZ zeroPoint, FamilyInstance selectedStud, out bool secondElementWasSelected)
        {

            secondElementWasSelected = false;

            if (_configuration.CalculateOffsetFromAnotherPickedElement)
            {
                var virtualIntersectionPoint = GetVirtualIntersectionPoint(selectedStud, LocationUtils.GetLocationCurveLine(selectedStud));
                if (virtualIntersectionPoint != null)
                {
                    secondElementWasSelected = true;
                    return virtualIntersectionPoint;
                }

            }

            return zeroPoint;

        }


        /// <summary>
        /// Returns null when nothing is selected; otherwise returns the selected element's virtual
        /// intersection with the stud's line.
        /// </summary>
        XYZ GetVirtualIntersectionPoint(FamilyInstance selectedStud, Line studLine)
        {
            Element selectedElement = SelectElementVirtuallyIntersectingStud(selectedStud);


            if (selectedElement != null)
            {
                return LineBasedElementVirtuallyIntersectingLine.GetVirtualIntersectionOnLine(selectedElement, studLine);
            }
            return null;

        }

        /// <summary>
        /// The selection filter is built from the stud's location line, so only elements that the
        /// filter accepts against that line can be picked.
        /// </summary>
        private Element SelectElementVirtuallyIntersectingStud(FamilyInstance selectedStud)
        {
            return SelectionUtils.PromptUserToSelectInModel(
                       new UIDocument(_doc),
                       ObjectType.Element,
                       new LineBasedElementVirtuallyIntersectingLine(LocationUtils.GetLocationCurveLine(selectedStud)),
                       FramingLocalizationUtils.GetString("messageSelectSecondElement"),
                       true
                       );
        }


        /// <summary>
        /// An arc-shaped parent host gets the arc datum plane; any other host gets a plane through
        /// zeroPoint with the frame's normal.
        /// </summary>
        public static FrameDatumPlane GetFrameDatumPlane(FramingHost frameHost, XYZ zeroPoint)
        {
            FrameDatumPlane frameDatumPlane = null;

            var arc = LocationUtils.GetLocationCurveCurve(frameHost.ParentHost);

            if (arc is Arc)
            {
                frameDatumPlane = FrameDatumPlane.GetArcFrameDatumPlane(arc as Arc, frameHost);
            }
            else
            {
                frameDatumPlane = new FrameDatumPlane(frameHost, PlaneUtils.NewPlane(frameHost.Fv.Normal, zeroPoint));
            }

            return frameDatumPlane;
        }

    }
}
