/*
 * Builds Revit dimensions for frame sheeting in a section view: a height chain over wall
 * references, an overall width across the outermost edges of the back or front sheeting parts, and
 * a chained width across each part's two side edges. Both width methods follow the same path. They
 * pick side references with EdgeDimensionUtils, build a plane and an unbounded line from the
 * parent host, and resolve the horizontal dimension type. They then place the dimension line and
 * pass everything to CreateDimension. All three read FrameHostBottomToTopDirection, which defaults
 * to BasisZ. The width methods catch every exception and return an empty list in that case.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.Extentions.Common;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers;
using BelveTra.ElementUtils.GeometryUtils;
using static BelveTra.Geometry.LineUtils;
using BelveTra.Repository;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.BimCore;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    public partial class AssemblyDimensionManager
    {
        public static bool CREATE_DIMENSIONS = true;

        BelveTra.ElementUtils.GeometryUtils.MostDistantPointsInView _mostDistantPoints = new BelveTra.ElementUtils.GeometryUtils.MostDistantPointsInView();

        public static SpecialReferenceType refType = SpecialReferenceType.CenterFB;

        /// <summary>
        /// The frame host's bottom-to-top and start-to-end directions (set by the constructor).
        /// Height references are sorted along the first, and crossing it with the view direction
        /// gives the horizontal width direction.
        /// </summary>
        private Autodesk.Revit.DB.XYZ FrameHostBottomToTopDirection =
               Autodesk.Revit.DB.XYZ.BasisZ;

        private Autodesk.Revit.DB.XYZ FrameHostStartToEndDirection =
          Autodesk.Revit.DB.XYZ.BasisZ;


        /// <summary>
        /// Adds one height dimension to the caller's dims list, with its references ordered along
        /// FrameHostBottomToTopDirection; with fewer than two wall references nothing is created.
        /// </summary>
        private void SheetingDimensionHeight(Document doc, ViewSection view, FrameDimensionConfig dimConfig, List<Dimension> dims, Plane tstPlane, Curve tstCurve, List<PointAndReference> ra, List<PointAndReference> raWalls, Line dimLine, DimensionType dtSimple)
        {
            if (raWalls == null || raWalls.Count < 2) return;

            // Sorting works on a copy, so the caller's raWalls keeps its order.
            List<PointAndReference> raCopy = new List<PointAndReference>();
            raCopy.AddRange(raWalls);

            var rac = new PointAndReferenceComparer(FrameHostBottomToTopDirection, doc);
            raCopy.Sort(rac);

            var raFinall = new List<PointAndReference>();
            raCopy.ForEach(x => raFinall.Add(x));

            // A wall reference is appended only when no listed entry has its UID and none lies at
            // the same Z.
            foreach (var pointAndReference in raWalls)
            {
                if (raFinall.All(x => x.UID != pointAndReference.UID))
                {
                    if (!raFinall.Any(x => x.Point.Z.IsDoublesEqual(pointAndReference.Point.Z)))
                    {
                        raFinall.Add(pointAndReference);
                    }
                }
            }

            // The ReferenceArray keeps the sorted order, so the dimension segments run bottom to
            // top.
            var raApi = new ReferenceArray();
            raFinall.ForEach(x => raApi.Append(x.ReferenceAPI));
            // With no dimension type given, the overload without a type is used; a null result is
            // not added to dims.
            if (dtSimple == null)
            {
                var dimSimple = doc.Create.NewDimension(view, dimLine, raApi);
                if (dimSimple != null) dims.Add(dimSimple);
            }
            else
            {
                var dim = doc.Create.NewDimension(view, dimLine, raApi, dtSimple);
                if (dim != null) dims.Add(dim);
            }
        }

        /// <summary>
        /// Passed to GetTopBottomDimensionLine when the line for a roof frame is placed.
        /// </summary>
        private List<FamilyInstance> _allElements = new List<FamilyInstance>();
        public static bool USE_EDGE = true;
        public static bool USE_NOT_PLANNAR = false;
        public static double INTERSECTION_OFFSET = 0.795833333;

        /// <summary>
        /// Creates at most one dimension spanning the two outermost side references of all back or
        /// front sheeting parts taken together. Roof frames need no beams; other frames need both
        /// beams and the view.
        /// </summary>
        public List<Dimension> CretateSheetingDimensionsWidthTotal(Document doc, FamilyInstance beam1, FamilyInstance beam2, ViewSection view, XYZ vector, FrameDimensionConfig dimConfig, XYZ topBiggestZPoint, XYZ bottomLowestZPoint, List<HostObject> sheetingWalls, List<WallPartInfo> backOrFrontSheetngParts, FramingHost frameHost)
        {
            var dimRes = new List<Dimension>();
            try
            {

                if (view != null && ((beam1 != null && beam2 != null) || IsRoofFrame()))
                {
                    var coordinateSystem = GetCoordinateSystemWidth(view);
                    // All parts are measured as one set, so only the two extreme references across
                    // the whole sheeting come back.
                    EdgeDimensionUtils.GetMostSideRefenecesOnPlane<Part>(
                        backOrFrontSheetngParts.Select(x => x.WallPart).ToList(),
                        view, coordinateSystem,
                        out var refPointFirst, out var refPointSecond, view.ViewDirection);

                    // The host plane and the unbounded line through the host origin along the
                    // frame's left-to-right direction go to CreateDimension.
                    Plane tstPlane = HostObjectUtilities.GetHostObjectPlane(frameHost.ParentHost);
                    var center = HostObjectUtilities.GetHostObjectOrigin(frameHost.ParentHost);
                    var tstCurve = LineUtils.NewLineUnbound(center, frameHost.Fv.LeftToRight);
                    // Stays empty here, so CreateDimension gets an empty list alongside the
                    // two-reference raList.
                    var espRaList = new List<PointAndReference>();
                    var dtConfig = dimConfig.GetDimensionParameters(FrameDimensionType.Horizontal);
                    DimensionType dimType = null;
                    // If the configured type cannot be resolved, dimType stays null and the
                    // dimension is still attempted.
                    try
                    {
                        dimType = dtConfig.GetDimensionType(doc);
                    }
                    catch { }

                    var raList = new List<PointAndReference> { refPointFirst, refPointSecond };
                    Line dimLine;
                    if (IsRoofFrame())
                    {
                        dimLine = GetTopBottomDimensionLine(view, FrameHostBottomToTopDirection, dimConfig, _allElements);
                    }
                    else
                    {
                        // Non-roof frames anchor the dimension line at the start point of beam1's
                        // location curve. The line runs along ViewDirection × BottomToTop, the
                        // horizontal width direction in the view.
                        var hostlineEndPoint = CurveUtils.GetEndPoint(BelveTra.Geometry.LocationUtils.GetLocationCurveCurve(beam1), 0);
                        var vector1 = view.ViewDirection.CrossProduct(FrameHostBottomToTopDirection);
                        var hostline = LineUtils.NewLineUnbound(hostlineEndPoint, vector1);

                        dimLine = GetSheetingWidthDimLine(doc, beam1, beam2, view, topBiggestZPoint, bottomLowestZPoint, dtConfig, dimType, raList, hostline);
                    }
                    var dim = CreateDimension(doc, beam1, view, vector, espRaList, dimType, dimLine, raList, tstPlane, tstCurve);

                    if (dim != null)
                        dimRes.Add(dim);
                }
            }
            catch { }
            return dimRes;
        }

        /// <summary>
        /// Creates one chained width dimension through both side references of every back or front
        /// sheeting part. With three parts it can hold up to six references. Both beams and the
        /// view are required, roof frames included.
        /// </summary>
        public List<Dimension> CretateSheetingDimensionsWidthBetween(Document doc, FamilyInstance beam1, FamilyInstance beam2, ViewSection view, XYZ vector, FrameDimensionConfig dimConfig,
            XYZ topBiggestZPoint, XYZ bottomLowestZPoint, List<HostObject> sheetingWalls, List<WallPartInfo> backOrFrontSheetngParts, FramingHost frameHost)
        {
            var dimRes = new List<Dimension>();
            try
            {
                if (beam1 != null && beam2 != null && view != null)
                {
                    var coordinateSystem = GetCoordinateSystemWidth(view);

                    Plane tstPlane = HostObjectUtilities.GetHostObjectPlane(frameHost.ParentHost);
                    var center = HostObjectUtilities.GetHostObjectOrigin(frameHost.ParentHost);
                    var tstCurve = LineUtils.NewLineUnbound(center, frameHost.Fv.LeftToRight);

                    var espRaList = new List<PointAndReference>();

                    foreach (var item in backOrFrontSheetngParts)
                    {
                        // Each part is measured on its own, giving that part's two side edges; a
                        // missing point or one without an API reference is skipped.
                        EdgeDimensionUtils.GetMostSideRefenecesOnPlane<Part>(new List<Part> { item.WallPart }, view, coordinateSystem, out var refPointFirst, out var refPointSecond, view.ViewDirection);
                        if (refPointFirst != null && refPointFirst.ReferenceAPI != null)
                            espRaList.Add(refPointFirst);
                        if (refPointSecond != null && refPointSecond.ReferenceAPI != null)
                            espRaList.Add(refPointSecond);
                    }

                    // A dimension needs at least two references, so fewer returns the empty list.
                    if (espRaList.Count < 2) return dimRes;

                    var dtConfig = dimConfig.GetDimensionParameters(FrameDimensionType.Horizontal);
                    DimensionType dimType = null;
                    try { dimType = dtConfig.GetDimensionType(doc); } catch { }

                    Line dimLine;
                    if (IsRoofFrame())
                    {
                        dimLine = GetTopBottomDimensionLine(view, FrameHostBottomToTopDirection, dimConfig, _allElements);
                    }
                    else
                    {
                        var hostlineEndPoint = CurveUtils.GetEndPoint(BelveTra.Geometry.LocationUtils.GetLocationCurveCurve(beam1), 0);
                        var vector1 = view.ViewDirection.CrossProduct(FrameHostBottomToTopDirection);
                        var hostline = LineUtils.NewLineUnbound(hostlineEndPoint, vector1);

                        dimLine = GetSheetingWidthDimLine(doc, beam1, beam2, view, topBiggestZPoint, bottomLowestZPoint, dtConfig, dimType, espRaList, hostline);
                    }
                    // The same espRaList is passed in both reference-list positions.
                    var dim = CreateDimension(doc, beam1, view, vector, espRaList, dimType, dimLine, espRaList, tstPlane, tstCurve);
                    if (dim != null)
                        dimRes.Add(dim);
                }
            }
            catch { }

            return dimRes;
        }
    }
}
