/*
 * Supports the dimensioning of framed assembly section views: coordinate frames for height and
 * width dimensions, filtering of element lists, one horizontal overall-length dimension, and
 * clean-up of dimensions once they exist. Coordinate frames come from the view's directions,
 * except for roof or floor frames, which use the frame host's start-to-end and bottom-to-top
 * directions. GetFrameSheetingOffset and CreateDimensionAssemblyLength both gather
 * PointAndReference items from wall ends, sheeting walls or parts, and lengthened plate beams,
 * then order them along the view's right direction. GetFrameSheetingOffset turns them into offsets
 * stored on a ViewDimensions; CreateDimensionAssemblyLength turns them into a Revit dimension.
 * Many methods swallow every exception and fall back to a default: null, zero, false, an empty
 * list or the input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.GlobalConstants;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using BelveTra.WorkshopDrawings;
using BelveTra.Revit.UnitUtilities;
using BelveTra.ElementUtils;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    public partial class AssemblyDimensionManager
    {
        /// <summary>
        /// Builds a basis with X along the view's up direction, Y along its right direction and Z
        /// along its view direction. Only the basis vectors are set, so the origin stays that of
        /// the identity transform.
        /// </summary>
        private Transform GetCoordinateSystemHeight(ViewSection view)
        {
            Transform coordSystemHeight = Transform.Identity;
            coordSystemHeight.BasisX = view.UpDirection;
            coordSystemHeight.BasisY = view.RightDirection;
            coordSystemHeight.BasisZ = view.ViewDirection;
            // For roof or floor frames the axes come from the frame host rather than the view: X
            // bottom-to-top, Y start-to-end, and Z their cross product (StartToEnd × BottomToTop).
            if (IsRoofFrame())
            {
                coordSystemHeight.BasisX = FrameHostBottomToTopDirection;
                coordSystemHeight.BasisY = FrameHostStartToEndDirection;
                coordSystemHeight.BasisZ = FrameHostStartToEndDirection.CrossProduct(FrameHostBottomToTopDirection);
            }
            return coordSystemHeight;
        }


        /// <summary>
        /// Builds the width basis: X along the view's right direction, Y along its view direction,
        /// Z along its up direction. For roof or floor frames it uses the frame host axes instead:
        /// X start-to-end, Y StartToEnd × BottomToTop, Z bottom-to-top.
        /// </summary>
        private Transform GetCoordinateSystemWidth(ViewSection view)
        {
            Transform coordSystemWidth = Transform.Identity;
            coordSystemWidth.BasisX = view.RightDirection;
            coordSystemWidth.BasisY = view.ViewDirection;
            coordSystemWidth.BasisZ = view.UpDirection;
            if (IsRoofFrame())
            {
                coordSystemWidth.BasisX = FrameHostStartToEndDirection;
                coordSystemWidth.BasisY = FrameHostStartToEndDirection.CrossProduct(FrameHostBottomToTopDirection);
                coordSystemWidth.BasisZ = FrameHostBottomToTopDirection;
            }
            return coordSystemWidth;
        }

        /// <summary>
        /// Returns the items of foundElements whose Id appears among the non-type elements that a
        /// view-scoped collector yields for this view. Input order and any duplicates are kept.
        /// Each candidate scans the whole collected list, so cost grows with candidates times
        /// collected elements.
        /// </summary>
        private List<T> IsElementVisibleInView<T>(Autodesk.Revit.DB.View view, IList<T> foundElements) where T : Element
        {
            var visibleElementIds = new FilteredElementCollector(view.Document, view.Id).WhereElementIsNotElementType().ToElements();
            List<T> visibleElements = new List<T>();
            foreach (var findingElement in foundElements)
            {
                if (visibleElementIds.Any(x => x.Id == findingElement.Id))
                {
                    visibleElements.Add(findingElement);
                }
            }
            return visibleElements;
        }

        private static bool IsRoofFrame()
        {
            return GLOBAL_STATE.IsFloorRoof();
        }

        /// <summary>
        /// Works in place on the caller's list: every element whose Id matches no assembly member
        /// is removed. An empty assemblyMembers list empties elements.
        /// </summary>
        private static void FilterOutElementsNotInAssembly(List<Element> assemblyMembers, List<FamilyInstance> elements)
        {
            elements.RemoveAll(x => !assemblyMembers.Any(y => y.Id == x.Id));
        }
        /// <summary>
        /// Works on a copy, so the caller's list is never changed. First it drops bracing beams,
        /// matched by UniqueId, then the frames' additional elements, matched by Id. If anything
        /// throws, the copy is returned with whatever had been removed by then.
        /// </summary>
        private List<FamilyInstance> FilterOutFrameElements(List<FamilyInstance> elements, List<TotalFrame> totalWallFrames, Document doc)
        {
            var consolidatedElements = new List<FamilyInstance>(elements);
            try
            {
                //bracing
                var bracingBeams = totalWallFrames.SelectMany(x => x.GetBracingBeams(doc));
                consolidatedElements.RemoveAll(x => bracingBeams.Any(bracing => x.UniqueId == bracing.UniqueId));
                var additional = GetAddtionalElements(elements, totalWallFrames, doc);
                consolidatedElements.RemoveAll(x => additional.Any(y => x.Id == y.Id));
            }
            catch
            {
            }
            return consolidatedElements;
        }

        /// <summary>
        /// Returns the subset of elements whose Id matches any vertical or horizontal additional
        /// element of the given frames; any exception gives an empty list. The additional query is
        /// deferred, so FindAll re-enumerates it for every element.
        /// </summary>
        private List<FamilyInstance> GetAddtionalElements(
          List<FamilyInstance> elements,
          List<TotalFrame> totalWallFrames,
          Document doc)
        {
            try
            {
                var additional = totalWallFrames.SelectMany(x => x.GetAllAditionalElementsVerticalAndHorizontal(doc));
                return elements.FindAll(x => additional.Any(y => x.Id == y.Id));
            }
            catch
            {
            }

            return new List<FamilyInstance>();
        }

        /// <summary>
        /// For wall frames the result is true for every view type except viewTypeElevationTop and
        /// plan-detail types. For other host types it is true only for ElevationTop,
        /// ElevationBottom or plan-detail types; there the first argument is not consulted.
        /// </summary>
        private static bool CreateAllNotOnlyGabarit(RevitAssemblyViewType viewTypeElevationTop, RevitAssemblyViewType viewType)
        {
            return GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame ?
              viewType != viewTypeElevationTop && !viewType.IsPlanDetail() :
              viewType == RevitAssemblyViewType.ElevationTop || viewType == RevitAssemblyViewType.ElevationBottom || viewType.IsPlanDetail();
        }

        /// <summary>
        /// Reports whether the beam has a positive lengthen-start or lengthen-end parameter and
        /// encodes which side in end: 0 for start only, 1 for end only, 10 for both. Example: start
        /// 50, end 0 gives true with end 0; start 50, end 50 gives true with end 10. A null beam or
        /// an exception gives false with end 0, so end is only meaningful when the result is true.
        /// </summary>
        private bool IsLengthlened(FamilyInstance topBiggestZBeam, out int end)
        {
            end = 0;
            try
            {
                if (topBiggestZBeam != null)
                {
                    var lengthenedStart = FramingParameterUtils.GetParameterValueAsDoubleNotNullable(topBiggestZBeam, GLOBAL_PARAMETERS.BEAM_LENGTHEN_START);
                    var lengthenedEnd = FramingParameterUtils.GetParameterValueAsDoubleNotNullable(topBiggestZBeam, GLOBAL_PARAMETERS.BEAM_LENGTHEN_END);
                    if (lengthenedStart > 0 || lengthenedEnd > 0)
                    {
                        if (lengthenedStart > 0)
                        {
                            end = 0;
                        }
                        if (lengthenedEnd > 0)
                        {
                            end = 1;
                        }
                        if (lengthenedStart > 0 && lengthenedEnd > 0)
                        {
                            end = 10;
                        }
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
        /// Acts only on wall frames. It deletes a dimension whose curve is a Line whose direction
        /// is not almost equal to vec or to -vec. Dimensions with non-line curves, and null
        /// arguments, are left untouched.
        /// </summary>
        private void DeleteIfCurveNotEqual(Dimension dim, XYZ vec, bool height = false)
        {
            try
            {
                if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                {
                    return;
                }
                if (dim != null && dim.Curve != null && vec != null)
                {
                    if (dim.Curve is Line)
                    {
                        XYZ dimVec = (dim.Curve as Line).Direction;
                        // Both signs are accepted, so a dimension drawn in the opposite sense
                        // along the same axis is kept.
                        if (dimVec.IsAlmostEqualTo(vec) || dimVec.IsAlmostEqualTo(vec.Negate()))
                        {

                        }
                        else
                        {
                            DocumentUtils.DeleteElement(dim);
                        }
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// The dimension is passed by ref because zero-segment removal can hand back a different
        /// Dimension, and the caller's variable must then point at it.
        /// </summary>
        private void ReplazeZeroWithDotInDimension(Document doc, ref Dimension dim)
        {
            try
            {
                if (dim != null)
                {
                    try
                    {
                        // If zero-segment removal throws, dim keeps the original dimension and
                        // processing continues.
                        dim = DimensionUtilities.RemoveZeroSegments(new List<Dimension>() { dim }, dim.View, true).First();
                    }
                    catch
                    {
                    }
                    if (GLOBAL_SETTINGS.REPLACE_ZERO_WITH_DOT_IN_DIMENSION)
                    {
                        // The element is refreshed before its segment strings are read, so
                        // ValueString reflects the current geometry.
                        dim.MoveElementToRefresh();
                        if (dim.Segments != null && !dim.IsDimensionOrdinate())
                        {
                            foreach (DimensionSegment dimSegment in dim.Segments)
                            {
                                if (dimSegment != null)
                                {
                                    double val = -10;
                                    // Each segment whose displayed value amounts to zero gets "."
                                    // as its override. Plain numbers go through double.TryParse;
                                    // strings that MyUnit identifies as fractions are converted
                                    // back to internal length by MyUnit before the zero test.
                                    if (!String.IsNullOrWhiteSpace(dimSegment.ValueString))
                                    {
                                        if (!MyUnit.CheckStringForFractions(dimSegment.ValueString))
                                        {

                                            if (double.TryParse(dimSegment.ValueString, out val))
                                            {
                                                if (val == 0)
                                                {
                                                    dimSegment.ValueOverride = ".";
                                                }
                                            }
                                        }
                                        else
                                        {
                                            val = MyUnit.ConvertLengthToApiFromVisibleStringValue(dimSegment.ValueString, doc);
                                            if (val == 0)
                                            {
                                                dimSegment.ValueOverride = ".";
                                            }

                                        }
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
        }

        /// <summary>
        /// Computes two offsets along the view's right direction and writes them to viewDimensions.
        /// SheetingOffset is the signed distance from the first wall-end point to the first sorted
        /// sheeting point, and it is set only for sheeting views. LeftSideLenghtenedTopOrBottom is
        /// the distance to the first sorted wall-end or lengthened-plate point. Both default to 0
        /// when references are missing or a step throws.
        /// </summary>
        private void GetFrameSheetingOffset(ref ViewDimensions viewDimensions, Document doc, ViewSection view, FramingHost frameHost, List<HostObject> backOrFrontSheetingWalls, List<WallPartInfo> backOrFrontSheetngParts, FamilyInstance frameStartBeam, List<TotalFrame> totalWallFrames, bool isSheetingView)
        {
            double length = 0;
            double lengthLeftSide = 0;

            try
            {

                // Only the start beam is passed, with null for the end beam.
                var wallEndsPoints = GetWallEndsPointReferences(doc, frameStartBeam, null, view.RightDirection);
                if (wallEndsPoints != null && wallEndsPoints.Count > 0)
                {
                    var SheetingWidthPointAndReferences = GetSheetingWidthPointAndReferences(doc, view, backOrFrontSheetingWalls, backOrFrontSheetngParts);
                    var pointAndReferences = new List<PointAndReference>();

                    var raStartAndLengthened = new List<PointAndReference>();
                    // raStartAndLengthened starts from the wall-end items and is extended with
                    // references from the lengthened bottom and top plate beams of every frame.
                    wallEndsPoints.ForEach(x => raStartAndLengthened.Add(x));
                    GetLenghtenedReferences(doc, view.RightDirection, totalWallFrames.SelectMany(x => x.GetAllBottomPlateBeams(doc, true)).ToList(), totalWallFrames.SelectMany(x => x.GetAllTopPlateBeams(doc, true)).ToList(), raStartAndLengthened);
                    if (isSheetingView)
                    {
                        try
                        {
                            // At least two sheeting references are needed before any distance is
                            // measured. Below that, length stays 0.
                            if (SheetingWidthPointAndReferences.Count > 1)
                            {
                                // Wall-end and sheeting points are projected onto the parent
                                // host's plane and then passed through GetXYZWithZ, so both sets
                                // are measured on the same plane.
                                var tstPlane = HostObjectUtilities.GetHostObjectPlane(frameHost.ParentHost);
                                wallEndsPoints.ForEach(x => x.Point = ProjectionUtils.PointProjectionOnPlane(tstPlane, x.Point));
                                SheetingWidthPointAndReferences.ForEach(x => x.Point = ProjectionUtils.PointProjectionOnPlane(tstPlane, x.Point));

                                wallEndsPoints.ForEach(x => x.Point = x.Point.GetXYZWithZ());
                                SheetingWidthPointAndReferences.ForEach(x => x.Point = x.Point.GetXYZWithZ());

                                Utils.Comparers.PointAndReferenceComparer comparer = new Utils.Comparers.PointAndReferenceComparer(view.RightDirection, doc);
                                SheetingWidthPointAndReferences.Sort(comparer);
                                var vecPointToPointSheeting = VectorUtils.GetVector(wallEndsPoints[0].Point, SheetingWidthPointAndReferences[0].Point);
                                length = PointUtils.GetDistance(wallEndsPoints[0].Point, SheetingWidthPointAndReferences[0].Point, view.RightDirection);

                                // The measured distance is negated when IsVectorPointingToSide is
                                // true for the wall-end-to-sheeting vector against RightDirection.
                                // Example: a distance of 0.2 becomes -0.2 in that case.
                                if (VectorUtils.IsVectorPointingToSide(vecPointToPointSheeting, view.RightDirection))
                                {
                                    length = -length;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    try
                    {
                        // With this count check, lengthLeftSide is only computed when
                        // raStartAndLengthened holds at least two items.
                        if (raStartAndLengthened.Count > 1)
                        {
                            var tstPlane = HostObjectUtilities.GetHostObjectPlane(frameHost.ParentHost);
                            wallEndsPoints.ForEach(x => x.Point = ProjectionUtils.PointProjectionOnPlane(tstPlane, x.Point));
                            raStartAndLengthened.ForEach(x => x.Point = ProjectionUtils.PointProjectionOnPlane(tstPlane, x.Point));

                            wallEndsPoints.ForEach(x => x.Point = x.Point.GetXYZWithZ());
                            raStartAndLengthened.ForEach(x => x.Point = x.Point.GetXYZWithZ());

                            Utils.Comparers.PointAndReferenceComparer comparer = new Utils.Comparers.PointAndReferenceComparer(view.RightDirection, doc);
                            raStartAndLengthened.Sort(comparer);
                            var vecPointToPointLength = VectorUtils.GetVector(wallEndsPoints[0].Point, raStartAndLengthened[0].Point);
                            lengthLeftSide = PointUtils.GetDistance(wallEndsPoints[0].Point, raStartAndLengthened[0].Point, view.RightDirection);

                            // Unlike the sheeting offset, this case sets the value to 0 instead of
                            // negating it, so only lengthening on the other side of the wall end
                            // is recorded.
                            if (VectorUtils.IsVectorPointingToSide(vecPointToPointLength, view.RightDirection))
                            {
                                lengthLeftSide = 0;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            // Results are written only to a non-null viewDimensions. For non-sheeting views
            // SheetingOffset keeps its previous value.
            if (viewDimensions != null)
            {
                if (isSheetingView)
                {
                    viewDimensions.SheetingOffset = length;
                }
                viewDimensions.LeftSideLenghtenedTopOrBottom = lengthLeftSide;
            }
        }

        /// <summary>
        /// Takes side references from the wall parts when there are any, otherwise from the
        /// sheeting walls; the two are never mixed. An exception returns the references collected
        /// so far.
        /// </summary>
        private List<PointAndReference> GetSheetingWidthPointAndReferences(Document doc, ViewSection view, List<HostObject> backOrFrontSheetingWalls, List<WallPartInfo> backOrFrontSheetngParts)
        {
            var pointAndReferences = new List<PointAndReference>();
            try
            {
                if (backOrFrontSheetngParts.Count == 0)
                {
                    foreach (HostObject wall in backOrFrontSheetingWalls)
                    {
                        pointAndReferences.AddRange(GetWallSideReferences(wall, view.RightDirection));
                    }
                }
                else
                {
                    foreach (WallPartInfo wallPart in backOrFrontSheetngParts)
                    {
                        pointAndReferences.AddRange(GetWallSideReferences(wallPart, view.RightDirection, view));
                    }
                }
            }
            catch
            {

            }
            return pointAndReferences;
        }

        /// <summary>
        /// Chooses, between the frame's start and end beams, the result of
        /// GetTopBottomBeamClosestToPoint for a point 500 internal units against the view's right
        /// direction from the view origin. On any exception it falls back to frameStartBeam.
        /// </summary>
        private FamilyInstance GetViewFrameStartBeam(FamilyInstance frameStartBeam, FamilyInstance frameEndBeam, ViewSection view)
        {
            try
            {
                var viewOrigin = view.Origin + view.RightDirection.Negate() * 500;
                return GetTopBottomBeamClosestToPoint(new List<FamilyInstance>() { frameStartBeam, frameEndBeam }, viewOrigin);
            }
            catch
            {
            }
            return frameStartBeam;
        }

        /// <summary>
        /// Creates the horizontal overall-length dimension. Candidate references are sheeting sides
        /// plus, if configured, wall ends. Only the nearest and farthest of these from a point left
        /// of the host origin are kept, lengthened-beam references are added, and the dimension is
        /// placed below or above the start beam. Returns null when inputs are missing, fewer than
        /// two references remain, or any step throws.
        /// </summary>
        private Dimension CreateDimensionAssemblyLength(
          Document doc,
          ViewSection view,
          FrameDimensionConfig dimConfig,
          List<HostObject> backOrFrontSheetingWalls,
          List<WallPartInfo> backOrFrontSheetngParts,
          FramingHost frameHost,
          FamilyInstance frameStartBeam,
          FamilyInstance frameEndBeam,
          FamilyInstance bottomLowestZBeam,
          FamilyInstance topBiggestZBeam,
          bool takeFrame = false)
        {
            Dimension dimHorizontal = null;
            try
            {
                if (frameStartBeam != null && frameEndBeam != null && view != null)
                {

                    var hostPlacementOrigin = frameHost.ParentHost.GetHostObjectOrigin();

                    var wallEndsPoints = new List<PointAndReference>();
                    // Wall-end references are included only when the view configuration dimensions
                    // frame and sheeting together, or when takeFrame is set. Otherwise only
                    // sheeting references are available.
                    if (dimConfig.ViewGraphicsConfig.DimensionFrameAndSheeting || takeFrame)
                    {
                        wallEndsPoints = GetWallEndsPointReferences(doc, frameStartBeam, frameEndBeam, view.RightDirection);
                    }
                    var frameDimensionConfigParameters = dimConfig.GetDimensionParameters(FrameDimensionType.Horizontal);
                    DimensionType dimensionType = null;
                    // A dimension type that cannot be resolved leaves dimensionType null, and
                    // NewDimension is then called without a type.
                    try
                    {
                        dimensionType = frameDimensionConfigParameters.GetDimensionType(doc);
                    }
                    catch
                    {
                    }
                    var start = frameStartBeam.GetLocationCurveCurve().GetEndPoint(0);
                    // This provisional line, offset by DistanceFromFrame below the start beam's
                    // first end point, is used to compute the final distance. It also remains the
                    // placement line when PositionType is neither Bottom nor Top.
                    var line = LineUtils.NewLineUnbound(start + view.UpDirection.Negate() * frameDimensionConfigParameters.DistanceFromFrame, view.RightDirection);

                    var pointAndReferences = new List<PointAndReference>();
                    if (backOrFrontSheetngParts.Count == 0)
                    {
                        foreach (HostObject wall in backOrFrontSheetingWalls)
                        {
                            pointAndReferences.AddRange(GetWallSideReferences(wall, frameHost.Fv.LeftToRight));
                        }
                    }
                    else
                    {
                        foreach (WallPartInfo wallPart in backOrFrontSheetngParts)
                        {
                            pointAndReferences.AddRange(GetWallSideReferences(wallPart, frameHost.Fv.LeftToRight, view));
                        }
                    }
                    pointAndReferences.AddRange(wallEndsPoints);

                    // Points are ordered by straight-line distance from a point 500 internal units
                    // against the view's right direction from the host origin. The first and last
                    // then stand for the two outermost references. With no candidates, First
                    // throws and the method returns null.
                    var sortOrigin = hostPlacementOrigin + view.RightDirection.Negate() * 500;
                    pointAndReferences = pointAndReferences.OrderBy(x => sortOrigin.DistanceTo(x.Point)).ToList();
                    var sortedPointAndRefereces = new List<PointAndReference>()
          {
            pointAndReferences.First(),
            pointAndReferences.Last()
          };

                    ReferenceArray raAPI = new ReferenceArray();
                    sortedPointAndRefereces.ForEach(x => raAPI.Append(x.ReferenceAPI));
                    // Lengthened bottom and top beam references are appended after the two
                    // extremes, so a lengthened plate can widen the dimension beyond them.
                    GetLenghtenedReferences(doc, frameHost.Fv.LeftToRight, bottomLowestZBeam, topBiggestZBeam, raAPI);
                    if (raAPI.Size > 1)
                    {
                        // The offset adds half the start beam's H to the configured distance.
                        // Example: 1.0 from the config and H of 0.3 give 1.15 from the beam's end
                        // point.
                        double distanceFromFrame =
                          frameDimensionConfigParameters.GetDimensionDistanceFromFrame(doc, dimensionType, view, line, raAPI) +
                          FramingBeamUtils.GetH(frameStartBeam) / 2.0;
                        // Bottom moves the line against the up direction and Top moves it along
                        // it; both lines stay parallel to the view's right direction.
                        switch (frameDimensionConfigParameters.PositionType)
                        {
                            case FrameDimensionPositionType.Bottom:
                                line = LineUtils.NewLineUnbound(start + view.UpDirection.Negate() * distanceFromFrame, view.RightDirection);
                                break;
                            case FrameDimensionPositionType.Top:
                                line = LineUtils.NewLineUnbound(start + view.UpDirection * distanceFromFrame, view.RightDirection);
                                break;
                        }
                        if (dimensionType == null)
                        {
                            dimHorizontal = doc.Create.NewDimension(view, line, raAPI);
                        }
                        else
                        {
                            dimHorizontal = doc.Create.NewDimension(view, line, raAPI, dimensionType);
                        }
                    }
                }
            }
            catch
            {
            }
            return dimHorizontal;
        }
    }
}
