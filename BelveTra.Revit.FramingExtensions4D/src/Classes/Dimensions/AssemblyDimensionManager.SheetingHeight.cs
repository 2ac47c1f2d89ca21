/*
 * Finds the faces, edges and points that Revit dimensions in a framing assembly's section view
 * attach to, and builds those dimensions and their placement lines. Horizontal work starts from
 * GetWallEndsPointReferences, which casts one ray through two beams and keeps one outer face of
 * each. FindIntersectionsMethodEPP is its fallback: it intersects symbol geometry and maps the
 * hits back to model space. GetSheetingWidthDimLine and CreateDimension then place the line and
 * create the dimension from the sorted references. Vertical sheeting dimensions either span the
 * overall bottom and top of all sheeting parts (Total) or list every part's bottom and top
 * (Between), and both hand their references and line to SheetingDimensionHeight, which fills a
 * shared result list. Several methods catch every exception and return what they had built so far,
 * an empty list or null.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingDimensioning;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.Views;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.ViewModels;
using BelveTra.ElementUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    public partial class AssemblyDimensionManager
    {
        #region Wall Sides Find    
        /// <summary>
        /// Returns up to two references, one per beam, taken where one ray crosses each beam. Of a
        /// beam's first two hits, beam1 keeps the one farther back along vector and beam2 the one
        /// farther forward. A beam with fewer than two hits adds nothing, and an exception returns
        /// whatever entries were gathered before it.
        /// </summary>
        private List<PointAndReference> GetWallEndsPointReferences(Document doc, FamilyInstance beam1, FamilyInstance beam2, XYZ vector)
        {
            List<PointAndReference> result = new List<PointAndReference>();
            try
            {
                Transform instanceTransform = null;
                // The ray starts at beam1's start point, lifted by INTERSECTION_OFFSET along
                // FrameHostBottomToTopDirection, and runs unbounded along vector. The same ray is
                // reused for beam2, so both beams must lie across this line to be found.
                Curve rayVector = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam1), 0) + FrameHostBottomToTopDirection* INTERSECTION_OFFSET, vector);

                var faces = new List<Face>();
                // faces is filled in step with intersections: faces[i] is the face hit at
                // intersections[i], and every index used below relies on that pairing.
                var intersections = IntersectionUtils.FindIntersectionsMethod(rayVector, beam1, ref faces);
                // if FamilySymbol try to get by EPP
                if (intersections != null && intersections.Count > 1)
                {
                    #region Must be FamilyInstance to work correctly
                    // When the first face's reference resolves to a FamilySymbol, the hits came
                    // from symbol geometry. The lookup is then repeated through
                    // FindIntersectionsMethodEPP, which also returns the instance transform.
                    var faceElement = doc.GetElement(faces[0].Reference);
                    if (faceElement is FamilySymbol)
                    {
                        intersections = FindIntersectionsMethodEPP(rayVector, beam1, ref faces, beam1.Document.Application, out instanceTransform);
                    }
                    #endregion
                }

                if (intersections != null && intersections.Count > 1)
                {
                    // If the step from the first hit to the second points along vector, the first
                    // hit lies farther back; otherwise the order is reversed and the second hit
                    // does. Example: with vector (1,0,0), hits at x=2 then x=5 keep x=2, and hits
                    // listed as x=5 then x=2 also keep x=2.
                    if (VectorUtils.GetVector(intersections[0], intersections[1]).IsAlmostEqualTo(vector))
                    {
                        // With USE_EDGE off, the face reference itself is dimensioned; with it on,
                        // only non-planar faces are swapped for an edge reference.
                        if (!USE_EDGE)
                        {
                            result.Add(new PointAndReference(intersections[0], faces[0].Reference));
                        }
                        else
                        {

                            // Non-planar faces are replaced by their most distant edge, and instanceTransform
                            // maps symbol geometry back to model coordinates when the EPP path was
                            // taken.
                            if (!IsPlanar(faces[0], vector, instanceTransform))
                            {
                                result.Add(new PointAndReference(intersections[0], GetMostDistantEdge(faces[0], vector, instanceTransform)));
                            }
                            else
                            {
                                result.Add(new PointAndReference(intersections[0], faces[0].Reference));
                            }
                        }

                    }
                    else
                    {
                        if (!USE_EDGE)
                        {
                            result.Add(new PointAndReference(intersections[1], faces[1].Reference));
                        }
                        else
                        {
                            if (!IsPlanar(faces[1], vector, instanceTransform))
                            {
                                result.Add(new PointAndReference(intersections[1], GetMostDistantEdge(faces[1], vector.Negate(), instanceTransform)));
                            }
                            else
                            {
                                result.Add(new PointAndReference(intersections[1], faces[1].Reference));
                            }
                        }






                    }
                }
                // beam2 is intersected with the same ray and the same faces variable, and its
                // selection mirrors beam1's.
                intersections = IntersectionUtils.FindIntersectionsMethod(rayVector, beam2, ref faces);
                // if FamilySymbol try to get by EPP
                if (intersections != null && intersections.Count > 1)
                {
                    #region Must be FamilyInstance to work correctly
                    var faceElement = doc.GetElement(faces[0].Reference);
                    if (faceElement is FamilySymbol)
                    {
                        // instanceTransform is overwritten here; if beam2 needs no EPP lookup it keeps beam1's
                        // transform or null.
                        intersections = FindIntersectionsMethodEPP(rayVector, beam2, ref faces, beam2.Document.Application, out instanceTransform);
                    }
                    #endregion
                }


                if (intersections != null && intersections.Count > 1)
                {
                    // For beam2 the kept hit is the one farther forward along vector. With vector
                    // (1,0,0) and hits at x=12 and x=15 in either order, x=15 is kept.
                    if (VectorUtils.GetVector(intersections[0], intersections[1]).IsAlmostEqualTo(vector))
                    {
                        if (!USE_EDGE)
                        {
                            result.Add(new PointAndReference(intersections[1], faces[1].Reference));
                        }
                        else
                        {
                            if (!IsPlanar(faces[1], vector, instanceTransform))
                            {
                                result.Add(new PointAndReference(intersections[1], GetMostDistantEdge(faces[1], vector, instanceTransform)));
                            }
                            else
                            {
                                result.Add(new PointAndReference(intersections[1], faces[1].Reference));
                            }
                        }
                    }
                    else
                    {
                        if (!USE_EDGE)
                        {
                            result.Add(new PointAndReference(intersections[0], faces[0].Reference));
                        }
                        else
                        {
                            if (!IsPlanar(faces[0], vector, instanceTransform))
                            {
                                result.Add(new PointAndReference(intersections[0], GetMostDistantEdge(faces[0], vector, instanceTransform)));
                            }
                            else
                            {
                                result.Add(new PointAndReference(intersections[0], faces[0].Reference));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            // When both beams produced hits, beam1's entry comes first.
            return result;
        }
        /// <summary>
        /// Intersects a curve with every face of an element's solids and returns the hit points in
        /// model coordinates, with oFaces filled in parallel. Solids nested in a GeometryInstance
        /// are searched in symbol coordinates: the curve is moved in with the inverse of the
        /// instance transform, and the hits are moved back out with the transform. t returns that
        /// transform so callers can map the symbol faces themselves, and it stays null when no
        /// GeometryInstance is met.
        /// </summary>
        public static List<XYZ> FindIntersectionsMethodEPP(
     Curve oCurve,
     Element oElement,
     ref List<Face> oFaces,
     Autodesk.Revit.ApplicationServices.Application application,
     out Transform t
     )
        {
            // set to result Transform(try to get it if an element has Transform, like FamilyInstance does)
            t = null;

            List<XYZ> intersectionList = new List<XYZ>();
            // oFaces is replaced by a new list, so whatever the caller's variable held before is
            // no longer reachable through it.
            oFaces = new List<Face>();
            // get the solid of this element
            Options opts = application.Create.NewGeometryOptions();
            // ComputeReferences must be on, or the faces would carry no Reference that a dimension
            // could attach to.
            opts.ComputeReferences = true;
            opts.DetailLevel = ViewDetailLevel.Medium;
            GeometryElement gE = oElement.get_Geometry(opts);
            // go through all nested objects until we reach a Solid
            if (gE != null)
            {
                foreach (GeometryObject gO in gE)
                {
                    if (gO is Solid)
                    {
                        Solid oSolid = (Solid)gO;
                        if (null != oSolid.Faces)
                        {
                            FaceArrayIterator oFaceArray = oSolid.Faces.ForwardIterator();
                            while (oFaceArray.MoveNext())
                            {
                                if (oFaceArray.Current is Face)
                                {
                                    Face oFace = (Face)oFaceArray.Current;
                                    IntersectionResultArray resultArray = null;
                                    // Face.Intersect reports Overlap when the curve crosses the
                                    // face; any other result adds nothing.
                                    SetComparisonResult oSetComparisonResult = oFace.Intersect(oCurve, out resultArray);
                                    if (oSetComparisonResult == SetComparisonResult.Overlap)
                                    {
                                        var en = resultArray.GetEnumerator();
                                        while (en.MoveNext())
                                        {
                                            if (en.Current is IntersectionResult)
                                            {
                                                IntersectionResult oIntersectionResult = (IntersectionResult)en.Current;
                                                // A point and its face are always added together,
                                                // which keeps the two lists index-aligned.
                                                if (null != oIntersectionResult.XYZPoint)
                                                {
                                                    XYZ oXYZ = oIntersectionResult.XYZPoint;
                                                    // add the point to the return list
                                                    intersectionList.Add(oXYZ);
                                                    oFaces.Add(oFace);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // it could be a GeometryInstance, which will have one or more symbols with solids that represent its geometry
                    if (gO is GeometryInstance)
                    {
                        GeometryInstance instance = (GeometryInstance)gO;
                        // get the Geometry out of the Symbol
                        GeometryElement gSymbol = instance.GetSymbolGeometry();
                        // Transform is from the local coordinate system to the enclosing coordinate system
                        // get the Transform and get the INVERSE, which is used to move the selected line from
                        // where it is in RVT to the local coordinate system
                        t = instance.Transform;

                        // oCurve itself is reassigned, so any geometry object that follows in gE
                        // is tested against the curve in this instance's coordinates.
                        if (oCurve.IsBound)
                        {
                            oCurve = LineUtils.NewLineBound(
                                t.Inverse.OfPoint(CurveUtils.GetEndPoint(oCurve, 0)),
                                t.Inverse.OfPoint(CurveUtils.GetEndPoint(oCurve, 1))
                                );
                        }
                        else
                        {
                            // For an unbound curve, the origin comes from Evaluate(0, false) and
                            // the direction from Line.Direction, so this branch expects a Line.
                            // The direction is mapped with OfVector, so the translation part of
                            // the inverse does not shift it.
                            oCurve = LineUtils.NewLineUnbound(
                                t.Inverse.OfPoint(oCurve.Evaluate(0, false)),
                                t.Inverse.OfVector((oCurve as Line).Direction));
                        }

                       

                        if (gSymbol != null)
                        {
                            foreach (GeometryObject g in gSymbol)
                            {
                                if (g is Solid)
                                {
                                    Solid oSolid = (Solid)g;
                                    if (null != oSolid.Faces)
                                    {
                                        FaceArrayIterator oFaceArray = oSolid.Faces.ForwardIterator();

                                        while (oFaceArray.MoveNext())
                                        {
                                            if (oFaceArray.Current is Face)
                                            {
                                                Face oFace = (Face)oFaceArray.Current;
                                                IntersectionResultArray resultArray = null;
                                                SetComparisonResult oSetComparisonResult = oFace.Intersect(oCurve, out resultArray);
                                                if (oSetComparisonResult == SetComparisonResult.Overlap)
                                                {
                                                    var en = resultArray.GetEnumerator();
                                                    while (en.MoveNext())
                                                    {
                                                        if (en.Current is IntersectionResult)
                                                        {
                                                            IntersectionResult oIntersectionResult = (IntersectionResult)en.Current;
                                                            if (null != oIntersectionResult.XYZPoint)
                                                            {
                                                                XYZ oXYZ = oIntersectionResult.XYZPoint;
                                                                // add the point to the return list
                                                                intersectionList.Add(t.OfPoint(oXYZ));
                                                                oFaces.Add(oFace);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Hits from top-level solids and from symbol solids share one list, in the order they
            // were met.
            return intersectionList;
        }
        #endregion
        #region Horizontal Dimensions
        /// <summary>
        /// Builds the horizontal dimension line. Its direction is ViewDirection crossed with
        /// FrameHostBottomToTopDirection, so it runs across the view at right angles to the frame's
        /// bottom-to-top axis. It is offset from the frame by a distance config derives from the
        /// wall references and dimLinePri.
        /// </summary>
        private Line GetSheetingWidthDimLine(Document doc, FamilyInstance beam1, FamilyInstance beam2, ViewSection view, XYZ topBiggestZPoint, XYZ bottomLowestZPoint, FrameDimensionConfigItem config, DimensionType dtSimple, List<PointAndReference> raWalls, Line dimLinePri)
        {
            #region Z Points
            // A missing bottom point falls back to beam1's start point, and a missing top point to
            // beam2's end point.
            if (bottomLowestZPoint == null)
            {
                bottomLowestZPoint = CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam1), 0);
            }
            if (topBiggestZPoint == null)
            {
                topBiggestZPoint = CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam2), 1);
            }
            #endregion
            #region Create Line
            var ra = new ReferenceArray();
            raWalls.ForEach(x => ra.Append(x.ReferenceAPI));
            #region Distance From Frame
            var dimDist = config.GetDimensionDistanceFromFrame(doc, dtSimple, view, dimLinePri, ra);
            #endregion
            // Example: dimDist 2 with FrameHostBottomToTopDirection (0,0,1) gives an offset of
            // (0,0,2). A top point at z=10 places the line at z=12, while Bottom places it 2 below
            // the bottom point.
            XYZ option2 = FrameHostBottomToTopDirection * dimDist;
            Line dimLine = LineUtils.NewLineUnbound(topBiggestZPoint + option2, view.ViewDirection.CrossProduct(FrameHostBottomToTopDirection));
            #region Option
            // Position types other than Bottom and Top keep the default line above the top point.
            switch (config.PositionType)
            {
                case FrameDimensionPositionType.Bottom:
                    dimLine = LineUtils.NewLineUnbound(bottomLowestZPoint + option2.Negate(), view.ViewDirection.CrossProduct(FrameHostBottomToTopDirection));
                    break;
                case FrameDimensionPositionType.Top:
                    dimLine = LineUtils.NewLineUnbound(topBiggestZPoint + option2, view.ViewDirection.CrossProduct(FrameHostBottomToTopDirection));
                    break;
            }
            #endregion
            #endregion
            return dimLine;
        }

        /// <summary>
        /// Creates one dimension in viewSectionA along dimLine. The nearest and farthest wall
        /// references, measured from a point behind beam1, form the ends. A frame side is added
        /// unless it repeats a reference by UID or IsPointsDuplicate matches its point against
        /// tstPlane and tstCurve. Returns null when fewer than two references remain or on any
        /// exception, including an empty raWalls, where First throws.
        /// </summary>
        private static Dimension CreateDimension(Document doc, FamilyInstance beam1, ViewSection viewSectionA, XYZ vector, List<PointAndReference> raFrameSides, DimensionType dtSimple, Line dimLine, List<PointAndReference> raWalls, Plane tstPlane, Curve tstCurve)
        {
            Dimension result = null;
            try
            {
                #region Sort Walls
                var raWallsSorted = new List<PointAndReference>();
                raWallsSorted.AddRange(raWalls);

                // sortOrigin sits 500 units behind beam1's start point, against vector, so
                // distance from it orders points along vector while they all lie ahead of it.
                // Example: start (0,0,0) and vector (1,0,0) give an origin of (-500,0,0), and
                // walls at x=3 and x=40 sort as 3 then 40.
                XYZ sortOrigin = CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beam1), 0) + vector.Negate() * 500;

                raWallsSorted = raWallsSorted.OrderBy(x => sortOrigin.DistanceTo(x.Point)).ToList();
                // With a single wall, First and Last are the same entry, so it is listed twice.
                List<PointAndReference> raWallsSorted2 = new List<PointAndReference>() { raWallsSorted.First(), raWallsSorted.Last() };

                if (raFrameSides.Count > 0)
                {
                    foreach (var p in raFrameSides)
                    {
                        if (!raWallsSorted2.Any(x => x.UID == p.UID))
                        {
                            if (!raWallsSorted2.Any(x => IsPointsDuplicate(tstPlane, tstCurve, x.Point, p.Point)))
                            {
                                raWallsSorted2.Add(p);
                            }
                        }
                    }

                }
                // Re-sorting by the same distance places the added frame sides between the two
                // wall ends, so NewDimension receives the references in order along vector.
                raWallsSorted2 = raWallsSorted2.OrderBy(x => sortOrigin.DistanceTo(x.Point)).ToList();
                #endregion
                ReferenceArray raAPI = new ReferenceArray();
                raWallsSorted2.ForEach(x => raAPI.Append(x.ReferenceAPI));
                if (raAPI.Size > 1)
                {
                    // Without a DimensionType, the overload without a type argument is used.
                    if (dtSimple == null)
                    {
                        result = doc.Create.NewDimension(viewSectionA, dimLine, raAPI);
                    }
                    else
                    {
                        result = doc.Create.NewDimension(viewSectionA, dimLine, raAPI, dtSimple);
                    }
                }
            }
            catch(Exception ex)
            {

            }
            return result;
        }
        #endregion
        #region Vertical Dimensions
        /// <summary>
        /// Builds one vertical chain for the overall sheeting height: the lowest and highest side
        /// across all parts in backOrFrontSheetngParts, found in the coordinate system from
        /// GetCoordinateSystemHeight. Dimensions from SheetingDimensionHeight collect in the
        /// returned list, which is empty when view is null.
        /// </summary>
        public List<Dimension> CretateSheetingDimensionsHeightTotal(Document doc, List<FamilyInstance> bottomBeams, FamilyInstance beam2, ViewSection view, XYZ vector, FrameDimensionConfig dimConfig, List<HostObject> sheetingWalls, List<WallPartInfo> backOrFrontSheetngParts, FramingHost frameHost)
        {
            List<Dimension> dResult = new List<Dimension>();
            try
            {
                if (view != null)
                {

                    Transform T = GetCoordinateSystemHeight(view);
                    #region Get Plane Ends
                    PointAndReference paBottomZ;
                    PointAndReference paTopZ;
                    EdgeDimensionUtils.GetMostSideRefenecesOnPlane<Part>(
                        backOrFrontSheetngParts.Select(x => x.WallPart).ToList(),
                        view, T, out paBottomZ, out paTopZ, view.ViewDirection);
                    #endregion

                    #region Get Plane

                    // tstPlane is the parent host's plane, and tstCurve is a line through the host
                    // origin along FrameHostBottomToTopDirection. Both are passed on to
                    // SheetingDimensionHeight.
                    Plane tstPlane = HostObjectUtilities.GetHostObjectPlane(frameHost.ParentHost);
                    XYZ tstOrigin = HostObjectUtilities.GetHostObjectOrigin(frameHost.ParentHost);
                    Curve tstCurve = LineUtils.NewLineUnbound(tstOrigin, FrameHostBottomToTopDirection);



                    #endregion
                    List<PointAndReference> raSides = new List<PointAndReference>();
                    var config = dimConfig.GetDimensionParameters(FrameDimensionType.Vertical);
                    DimensionType dtSimple = config.GetDimensionType(doc);
                    List<PointAndReference> raWalls = new List<PointAndReference>() { paBottomZ, paTopZ };
                    Line dimLine;
                    // Roof frames take their line from GetLeftRightDimensionLine. Other frames
                    // first build a provisional vertical line beside a bottom beam, which serves
                    // only as dimLinePri for the distance calculation in GetSheetingHeghtDimLine,
                    // and that method returns the final line.
                    if (IsRoofFrame())
                    {
                        dimLine = GetLeftRightDimensionLine(view, FrameHostBottomToTopDirection, dimConfig, _allElements);
                    }
                    else
                    {
                        // The beam nearest a point 500 units right of the view origin anchors the
                        // provisional line. Its start point is stepped back 1 unit against the
                        // beam's location direction.
                        FamilyInstance beamBottom = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + view.RightDirection * 500);

                        dimLine = LineUtils.NewLineUnbound(
                            CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beamBottom), 0) + LocationUtils.GetVectorOfElementLocationLine(beamBottom).Negate() * 1,
                            FrameHostBottomToTopDirection);
                        // beamBottom is overwritten through the out parameter with the beam
                        // GetSheetingHeghtDimLine chose. dimLine becomes null for position types
                        // other than Left and Right.
                        dimLine = GetSheetingHeghtDimLine(doc, bottomBeams, view, config, out beamBottom, raWalls, dtSimple, dimLine);
                    }
                    // SheetingDimensionHeight adds its dimensions to dResult, the list passed in
                    // here.
                    SheetingDimensionHeight(doc, view, dimConfig, dResult, tstPlane, tstCurve, raSides, raWalls, dimLine, dtSimple);
                }
            }
            catch (Exception ex)
            {

            }
            return dResult;
        }
        /// <summary>
        /// Builds a vertical chain through every part's own bottom and top, so each sheeting part
        /// and the spaces between parts are measured. Sides without a ReferenceAPI are dropped, the
        /// rest are ordered by PointAndReferenceByTripleComparer over T's basis vectors, and
        /// nothing is created unless at least two remain.
        /// </summary>
        public List<Dimension> CretateSheetingDimensionsHeightBetween(Document doc, List<FamilyInstance> bottomBeams, FamilyInstance beam2, ViewSection view, XYZ vector, FrameDimensionConfig dimConfig, List<HostObject> sheetingWalls, List<WallPartInfo> backOrFrontSheetngParts, FramingHost frameHost)
        {
            List<Dimension> dResult = new List<Dimension>();
            try
            {
                if (view != null)
                {
                    Transform T = GetCoordinateSystemHeight(view);
                    #region NEW BY SIDES

                    #region Get Plane

                    Plane tstPlane = HostObjectUtilities.GetHostObjectPlane(frameHost.ParentHost);
                    XYZ tstOrigin = HostObjectUtilities.GetHostObjectOrigin(frameHost.ParentHost);
                    Curve tstCurve = LineUtils.NewLineUnbound(tstOrigin, FrameHostBottomToTopDirection);



                    #endregion
                    List<PointAndReference> raSides = new List<PointAndReference>();
                    var config = dimConfig.GetDimensionParameters(FrameDimensionType.Vertical);
                    DimensionType dtSimple = config.GetDimensionType(doc);

                    List<PointAndReference> raWalls = new List<PointAndReference>();

                    foreach(var w in backOrFrontSheetngParts)
                    {
                        #region Get Sheeting Sides
                        PointAndReference paBottomZ;
                        PointAndReference paTopZ;
                        EdgeDimensionUtils.GetMostSideRefenecesOnPlane<Part>(
                            new List<Part>() { w.WallPart },
                            view, T, out paBottomZ, out paTopZ, view.ViewDirection);

                        // A part whose sides were not found adds nothing; a part with only one
                        // side found adds just that side.
                        if(paBottomZ != null && paBottomZ.ReferenceAPI != null)
                        {
                            raWalls.Add(paBottomZ);
                        }
                        if (paTopZ != null && paTopZ.ReferenceAPI != null)
                        {
                            raWalls.Add(paTopZ);
                        }
                        #endregion
                    }

                    var compItem = new PointAndReferenceByTripleComparer(T.BasisX, T.BasisY, T.BasisZ);
                    // The list is sorted before the line is built, so GetSheetingHeghtDimLine and
                    // SheetingDimensionHeight both receive it in comparer order.
                    raWalls.Sort(compItem);

                    if (raWalls.Count >= 2)
                    {
                        Line dimLine;
                        if (IsRoofFrame())
                        {
                            dimLine = GetLeftRightDimensionLine(view, FrameHostBottomToTopDirection, dimConfig, _allElements);
                        }
                        else
                        {
                            FamilyInstance beamBottom = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + view.RightDirection * 500);

                            dimLine = LineUtils.NewLineUnbound(
                                CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(beamBottom), 0) + LocationUtils.GetVectorOfElementLocationLine(beamBottom).Negate() * 1,
                                FrameHostBottomToTopDirection);
                            dimLine = GetSheetingHeghtDimLine(doc, bottomBeams, view, config, out beamBottom, raWalls, dtSimple, dimLine);
                        }
                        SheetingDimensionHeight(doc, view, dimConfig, dResult, tstPlane, tstCurve, raSides, raWalls, dimLine, dtSimple);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {

            }
            return dResult;
        }

        #region Helpers
        /// <summary>
        /// Places the vertical height line beside the frame on the side config.PositionType names.
        /// For Left it uses the bottom beam nearest a point 500 units left of the view origin and
        /// that beam's left endpoint; Right is the mirror. The line passes through that endpoint
        /// moved outward by the config distance and runs along FrameHostBottomToTopDirection.
        /// Returns null for other position types or on an exception.
        /// </summary>
        Line GetSheetingHeghtDimLine(Document doc, List<FamilyInstance> bottomBeams, ViewSection view, FrameDimensionConfigItem config, out FamilyInstance beamBottom, List<PointAndReference> raWalls, DimensionType dtSimple, Line dimLinePri)
        {
            beamBottom = null;
            Line dimLine = null;
            try
            {
                //Distance From Frame
                var ra = new ReferenceArray();
                raWalls.ForEach(x => ra.Append(x.ReferenceAPI));
                double dimDist = config.GetDimensionDistanceFromFrame(doc, dtSimple, view, dimLinePri, ra);
                int index = 0;
                Curve tstCurve = null;
                switch (config.PositionType)
                {
                    case FrameDimensionPositionType.Left:
                        {
                            beamBottom = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + view.RightDirection.Negate() * 500);
                            tstCurve = LocationUtils.GetLocationCurveCurve(beamBottom);
                            // When the beam's planar direction matches RightDirection, its start
                            // (index 0) is the left end; otherwise the end (index 1) is taken.
                            if (!VectorUtils.Get2DVector(tstCurve).IsAlmostEqualTo(view.RightDirection))
                            {
                                index = 1;
                            }
                            // Example: a beam from (0,0,0) to (10,0,0) with RightDirection (1,0,0)
                            // and dimDist 2 gives the point (-2,0,0) for Left, and (12,0,0) for
                            // Right.
                            dimLine = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(tstCurve, index) + view.RightDirection.Negate() * dimDist, FrameHostBottomToTopDirection);
                        }
                        break;
                    case FrameDimensionPositionType.Right:
                        {
                            beamBottom = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + view.RightDirection * 500);
                            tstCurve = LocationUtils.GetLocationCurveCurve(beamBottom);
                            // Mirror of Left: when the beam points along RightDirection, its end
                            // (index 1) is the right end; otherwise its start is.
                            if (VectorUtils.Get2DVector(tstCurve).IsAlmostEqualTo(view.RightDirection))
                            {
                                index = 1;
                            }
                            dimLine = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(tstCurve, index) + view.RightDirection * dimDist, FrameHostBottomToTopDirection);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {

            }
            return dimLine;
        }
        #endregion
        #endregion
    }
}
