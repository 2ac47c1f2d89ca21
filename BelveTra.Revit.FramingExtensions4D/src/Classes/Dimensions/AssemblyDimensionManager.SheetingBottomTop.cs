/*
 * Builds the vertical (bottom-to-top) dimensions of a framed host in a section view and collects
 * the references those dimensions measure to. For a frame with openings, each single opening gets
 * one dimension placed at its location point. That dimension joins a reference from the bottom
 * beam nearest the opening with references from the sill's top beam and the header beam. For a
 * frame without openings, the outermost sheeting edges are joined with bottom and top beam
 * references. Helper methods pick the beam nearest a point, test whether two points share a height
 * along the host, and gather the outermost side references of a wall or wall part. Most steps
 * swallow exceptions and fall back to an empty list, null or false.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    public partial class AssemblyDimensionManager
    {
        /// <summary>
        /// Returns the two wall references that lie farthest apart along vector, each paired with
        /// the point where an unbound probe line crosses the wall's face. The result has either
        /// zero or two items. Fewer than two intersections, or any exception, gives an empty list.
        /// </summary>
        private List<PointAndReference> GetWallSideReferences(HostObject wall, XYZ vector)
        {
            List<PointAndReference> result = new List<PointAndReference>();
            try
            {
                // The probe line passes through the midpoint of the wall's location curve, raised
                // by INTERSECTION_OFFSET along the host's bottom-to-top direction. It therefore
                // crosses the wall at a height above the location line rather than exactly on it.
                Curve testCurve =
                    LineUtils.NewLineUnbound(
                        CurveUtils.GetMiddlePointOfCurve(LocationUtils.GetLocationCurveCurve(wall)) +
                        FrameHostBottomToTopDirection * INTERSECTION_OFFSET, vector);

                List<Face> wallFaces = new List<Face>();
                List<XYZ> intersection = new List<XYZ>();

                if (wall != null)
                {
                    // wallFaces is filled together with the intersection points. The loop below
                    // reads wallFaces[i] as the face of intersection[i], so both lists must keep
                    // matching order and length.
                    intersection = IntersectionUtils.FindIntersectionsMethod(testCurve, wall, ref wallFaces);

                    // The sort origin sits 500 units behind the wall midpoint, against vector,
                    // well outside the wall. Distance from it therefore orders the hit points
                    // along vector. For example, hits 499.8 and 500.2 units away put the first on
                    // the -vector side.
                    XYZ sortOrigin =
                        CurveUtils.GetMiddlePointOfCurve(LocationUtils.GetLocationCurveCurve(wall)) +
                        vector.Negate() * 500;

                    // A dimension needs two sides, so a single hit yields nothing.
                    if (intersection != null && intersection.Count > 1)
                    {
                        var wallReferencesPoint = new List<PointAndReference>();

                        for (int i = 0; i < intersection.Count; i++)
                        {
                            // With USE_EDGE off, every hit keeps its face reference. With it on,
                            // only non-planar faces are replaced by their most distant edge.
                            if (!USE_EDGE)
                            {
                                wallReferencesPoint.Add(
                                    new PointAndReference(
                                        intersection[i], wallFaces[i].Reference, "Wall"));
                            }
                            else
                            {
                                // add edge reference if face is not planar                            
                                if (!IsPlanar(wallFaces[i], vector, null))
                                {
                                    wallReferencesPoint.Add(
                                        new PointAndReference(
                                            intersection[i],
                                            GetMostDistantEdge(wallFaces[i], vector, null),
                                            "Wall"));
                                }
                                else
                                {
                                    wallReferencesPoint.Add(
                                        new PointAndReference(
                                            intersection[i],
                                            wallFaces[i].Reference,
                                            "Wall"));
                                }
                            }
                        }

                        // Sorted on the reference points, so First and Last are the faces
                        // nearest to and farthest from the -vector side. Each point keeps the
                        // face it was found on.
                        wallReferencesPoint = wallReferencesPoint.OrderBy(x => sortOrigin.DistanceTo(x.Point)).ToList();

                        // Inner faces between the first and last hit are dropped, so a wall with
                        // several layers still gives exactly two references.
                        result.Add(
                            new PointAndReference(
                                wallReferencesPoint.First().Point,
                                wallReferencesPoint.First().ReferenceAPI,
                                "Wall"));
                        result.Add(
                            new PointAndReference(
                                wallReferencesPoint.Last().Point,
                                wallReferencesPoint.Last().ReferenceAPI,
                                "Wall"));
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Builds vertical dimensions for each frame of the section view. A frame with openings
        /// gets one dimension per single opening, running from the nearest bottom plate through the
        /// sill and header beams. A frame without openings gets one dimension from the sheeting
        /// edges to the bottom and top plates, but only when sheeting parts exist and the frame is
        /// not a roof frame. An exception in one opening skips only that opening; any other
        /// exception ends the whole loop, and the result then holds only the dimensions created up
        /// to that point.
        /// </summary>
        private List<Dimension> CretateDimensionsBottomTopOpeningsSheeting(
          Document doc,
          List<TotalFrame> totalWallFrames,
          ViewSection view, XYZ vector,
          FrameDimensionConfig dimConfig,
          List<FamilyInstance> bottomBeams,
          List<WallPartInfo> backOrFrontSheetngParts,
          FramingHost frameHost, FamilyInstance topBeam)
        {
            List<Dimension> result = new List<Dimension>();

            try
            {
                // tstPlane and tstCurve are the projection targets that IsPointsDuplicate uses to
                // compare the heights of two points. tstCurve is an unbound bottom-to-top line
                // through the parent host origin.
                Plane tstPlane = frameHost.ParentHost.GetHostObjectPlane();
                var wallOrigin = frameHost.ParentHost.GetHostObjectOrigin();
                Curve tstCurve = LineUtils.NewLineUnbound(wallOrigin, FrameHostBottomToTopDirection);

                // Each frame takes exactly one of two branches: per-opening dimensions, or a
                // single sheeting dimension.
                foreach (TotalFrame totalWallFrame in totalWallFrames)
                {
                    if (totalWallFrame.HasFrameOpenings())
                    {
                        foreach (FrameOpening frameOpening in totalWallFrame.FrameOpenings)
                        {
                            // GetSingleFrameOpenings(false) splits a frame opening into individual
                            // openings. Each gets its own try block, so a failure affects only
                            // that opening.
                            foreach (FrameOpening singleOpening in frameOpening.GetSingleFrameOpenings(false))
                            {
                                try
                                {
                                if (singleOpening != null)
                                {
                                    ReferenceArray ra = new ReferenceArray();

                                    List<PointAndReference> raWalls = new List<PointAndReference>();

                                    List<PointAndReference> raSheetingTopBottom = new List<PointAndReference>();
                                    // The opening's location point serves two purposes: it selects
                                    // the nearest bottom beam and it anchors the dimension line.
                                    XYZ openingLocationPoint = singleOpening.OpeningInfo.LocationPoint.GetXYZ();

                                    // The bottom reference comes from the bottom beam whose
                                    // location line is nearest the opening's location point. Each
                                    // opening therefore measures from the plate under it rather
                                    // than from one fixed plate.
                                    raSheetingTopBottom =
                                        GetBottomBeamReferencesPointAndReference(
                                            view,
                                            FrameHostBottomToTopDirection,
                                            GetTopBottomBeamClosestToPoint(bottomBeams, openingLocationPoint));

                                    // get opening sill from bottom side 
                                    OpeningSill openingsill = singleOpening.OpeningSill;

                                    // get opening header from the upper side 
                                    OpeningHeader openingHeader = singleOpening.OpeningHeader;

                                    // ignore parent (joined) opening parameters if opening is joined (to exclude joined opening header of one opeing from it including the another one
                                    // and vice versa
                                    if (frameOpening.IsJoinedOpening())
                                    {
                                        // For a joined opening, the sill and header are looked up
                                        // in the joined opening by this opening's UID. They
                                        // replace the sill and header taken from the single
                                        // opening.
                                        var openingUID = singleOpening.OpeningInfo.OpeningUID;

                                        // get most lower opening sill                   
                                        openingsill = frameOpening.JoinedOpening.GetSillByOpening(openingUID).Sill;

                                        // get opening header from the upper side
                                        openingHeader = frameOpening.JoinedOpening.GetHeaderByOpening(openingUID).Header;
                                    }

                                    // get most top opening sill beam 
                                    List<FamilyInstance> upperBeams = new List<FamilyInstance>();
                                    // upperBeams always receives two entries: the sill's top beam
                                    // at index 0 and the first header beam at index 1. So Count is
                                    // 2, and the null test on index 1 below decides which path is
                                    // taken.
                                    upperBeams.Add(openingsill.GetMostTopSillBeam(doc));

                                    // get first header beam
                                    upperBeams.Add(openingHeader.GetFirstHeaderBeam(doc));

                                    if (upperBeams != null && upperBeams.Count > 0)
                                    {
                                        FamilyInstance fiBottomBeamCloseToSheeting = null;

                                        if (upperBeams.Count > 1)
                                        {
                                            // Here fiBottomBeamCloseToSheeting holds the header
                                            // beam, and fiTopBeamCloseToSheeting holds the sill's
                                            // top beam.
                                            fiBottomBeamCloseToSheeting = upperBeams[1];
                                        }

                                        ReferenceArray raBeamBeamTopBottom = null;
                                        FamilyInstance fiTopBeamCloseToSheeting = upperBeams[0];

                                        if (fiBottomBeamCloseToSheeting != null)
                                        {
                                            // With a header beam present, the sill beam's
                                            // references are taken looking down (negated
                                            // bottom-to-top). The header's references from
                                            // GetTopBottomReferences are then appended, so the
                                            // array runs sill first, then header.
                                            raBeamBeamTopBottom =
                                                GetBottomBeamReferences(view,
                                                    FrameHostBottomToTopDirection.Negate(),
                                                    fiTopBeamCloseToSheeting);

                                            // add top beams above the bottom one 
                                            ReferenceArray raTopTopReferences =
                                                GetTopBottomReferences(doc, null, fiBottomBeamCloseToSheeting,
                                                    FrameHostBottomToTopDirection.Negate());

                                            if (!raTopTopReferences.IsEmpty)
                                            {
                                                foreach (Reference r in raTopTopReferences)
                                                {
                                                    raBeamBeamTopBottom.Append(r);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Without a header beam, fiBottomBeamCloseToSheeting
                                            // is null, so only the sill beam reaches
                                            // GetTopBottomReferences.
                                            raBeamBeamTopBottom =
                                                GetTopBottomReferences(doc,
                                                    fiBottomBeamCloseToSheeting, fiTopBeamCloseToSheeting,
                                                    FrameHostBottomToTopDirection.Negate());
                                        }


                                        // Beam references enter ra first, and the bottom reference
                                        // is appended later. The final order in ra is sill,
                                        // header, then bottom.
                                        if (raBeamBeamTopBottom != null && raBeamBeamTopBottom.Size > 0)
                                        {
                                            foreach (Reference r in raBeamBeamTopBottom)
                                            {
                                                ra.Append(r);
                                            }
                                        }

                                        // adding the references                                        
                                        List<PointAndReference> raAllHeaderAndSheeitng = new List<PointAndReference>();
                                        raAllHeaderAndSheeitng.AddRange(raWalls);
                                        raAllHeaderAndSheeitng.AddRange(raSheetingTopBottom);

                                        // The list is sorted along the host's bottom-to-top
                                        // direction, and only its first entry is kept. One bottom
                                        // reference therefore joins the beam references.
                                        var pointComparerHeader = new PointAndReferenceComparer(FrameHostBottomToTopDirection, doc);
                                        raAllHeaderAndSheeitng.Sort(pointComparerHeader);

                                        // First() throws when both lists are empty. The exception
                                        // skips only this opening.
                                        List<PointAndReference> raHeaderAndSheeitng = new List<PointAndReference>()
                                {
                                    raAllHeaderAndSheeitng.First()
                                };

                                        if (raWalls.Count > 0)
                                        {
                                            // is top single reference also present in header and sheeititng                                             
                                            if (!raHeaderAndSheeitng.Any(x => x.UID == raWalls[0].UID))
                                            {
                                                // is top single reference close to top reference of an already added dimension part with reference array - we don't need to dimension between the same edges
                                                if (!raHeaderAndSheeitng.Any(x => IsPointsDuplicate(tstPlane, tstCurve, x.Point, raWalls[0].Point)))
                                                {
                                                    raHeaderAndSheeitng.Add(raWalls[0]);
                                                }
                                            }
                                        }

                                        raHeaderAndSheeitng.AddRange(raWalls);


                                        // A dimension needs at least two references, so the next
                                        // check skips any opening whose array holds fewer than
                                        // two.
                                        raHeaderAndSheeitng.ForEach(x => ra.Append(x.ReferenceAPI));

                                        // create a dim line starting from an openinng location point
                                        if (ra.Size > 1)
                                        {
                                            // create a dim line starting from an openinng location point                        
                                            Line dimLine =
                                                LineUtils.NewLineUnbound(
                                                    openingLocationPoint + FrameHostBottomToTopDirection *
                                                    INTERSECTION_OFFSET,
                                                    FrameHostBottomToTopDirection);

                                            // get dimension config                                             
                                            FrameDimensionConfigItem dimConfigItem = dimConfig.GetDimensionParameters(FrameDimensionType.Vertical);

                                            // get dimension type from current document or null                
                                            DimensionType dimType = null;

                                            // The dimension line starts as a vertical line through
                                            // the opening point. Left and Right replace it with a
                                            // line moved along the view's right direction by the
                                            // configured distance; for example, a distance of 2
                                            // with Left puts it 2 units left of the opening. Other
                                            // position types keep the starting line. If a call
                                            // here throws, whatever line and type were reached so
                                            // far are used.
                                            try
                                            {
                                                dimType = dimConfigItem.GetDimensionType(doc);

                                                // get appropriate distance from frame
                                                double dimensionDistanceFromBasePosition = dimConfigItem.GetDimensionDistanceFromFrame(doc, dimType, view, dimLine, ra);

                                                // depending on your config move your dim line to respective side
                                                switch (dimConfigItem.PositionType)
                                                {
                                                    case FrameDimensionPositionType.Left:
                                                        {
                                                            dimLine = LineUtils.NewLineUnbound(openingLocationPoint + view.RightDirection.Negate() * dimensionDistanceFromBasePosition, FrameHostBottomToTopDirection);

                                                            break;
                                                        }
                                                    case FrameDimensionPositionType.Right:
                                                        {
                                                            dimLine = LineUtils.NewLineUnbound(openingLocationPoint + view.RightDirection * dimensionDistanceFromBasePosition, FrameHostBottomToTopDirection);

                                                            break;
                                                        }
                                                }
                                            }
                                            catch { }

                                            // create dimension to reference array on vertical position
                                            if (dimType != null)
                                            {
                                                // A configured dimension type is applied when one
                                                // was found; otherwise the NewDimension overload
                                                // without a type is used.
                                                Dimension dim = doc.Create.NewDimension(view, dimLine, ra, dimType);

                                                if (dim != null)
                                                {
                                                    result.Add(dim);
                                                }
                                            }
                                            else
                                            {
                                                Dimension dim = doc.Create.NewDimension(view, dimLine, ra);

                                                if (dim != null)
                                                {
                                                    result.Add(dim);
                                                }
                                            }
                                        }
                                    }
                                }
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {
                        // A frame without openings gets a sheeting dimension only when back or
                        // front sheeting parts exist and the frame is not a roof frame.
                        if (backOrFrontSheetngParts.Count > 0 && !IsRoofFrame())
                        {
                            // create a a vertical dimension for the sheeting
                            // get bottom beam and vector

                            var bottomBeamCloseToSheeting = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + FrameHostStartToEndDirection * 500);

                            // These are the bottom and top beam references, taken with respect to
                            // vector rather than the opening-based bottom-to-top lookup used in
                            // the other branch.
                            List<PointAndReference> references =
                                GetTopBottomPointReferences(
                                    view,
                                    bottomBeamCloseToSheeting,
                                    topBeam,
                                    vector);

                            List<PointAndReference> raPart = new List<PointAndReference>();

                            var transform = GetCoordinateSystemHeight(view);

                            // The outermost left and right references are found across all
                            // sheeting parts together, in the view's height coordinate system.
                            // Each side is kept only when both the point and its reference exist,
                            // so raPart holds zero to two entries.
                            EdgeDimensionUtils.GetMostSideRefenecesOnPlane(
                              backOrFrontSheetngParts.Select(x => x.WallPart).ToList(),
                                view, transform, out PointAndReference pointLeft, out PointAndReference pointRight, view.ViewDirection);

                            if (pointLeft != null && pointLeft.ReferenceAPI != null)
                            {
                                raPart.Add(pointLeft);
                            }
                            if (pointRight != null && pointRight.ReferenceAPI != null)
                            {
                                raPart.Add(pointRight);
                            }

                            // ra holds the sheeting edges first, followed by the beam references.
                            ReferenceArray ra = new ReferenceArray();

                            // add part reference
                            raPart.ForEach(x => ra.Append(x.ReferenceAPI));

                            // add bottom references
                            references.ForEach(x => ra.Append(x.ReferenceAPI));

                            // calculate dim line 
                            // add internal offset here - to make dimension to dim string close to object

                            // vector direction is not related to wall here because it's positioned diagonally 
                            Line dimLine =
                                LineUtils.NewLineUnbound(
                                    CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(bottomBeamCloseToSheeting), 0)
                                    + LocationUtils.GetVectorOfElementLocationLine(bottomBeamCloseToSheeting).Negate() * 1,
                                    FrameHostBottomToTopDirection);

                            // get dimension config                    
                            FrameDimensionConfigItem dimensionClassConfig = dimConfig.GetDimensionParameters(FrameDimensionType.Vertical);

                            // get dimension type from current document or null
                            DimensionType dimType = null;

                            // Before the switch, the dimension line stands 1 unit beyond end 0 of
                            // the bottom beam, opposite the beam's direction. Left and Right each
                            // pick the bottom beam again from the matching side of the view
                            // origin. They then move the line past that beam's outer end by the
                            // configured distance.
                            try
                            {
                                dimType = dimensionClassConfig.GetDimensionType(doc);

                                // get appropriate distance from frame
                                double dimensionDistanceFromBasePosition = dimensionClassConfig.GetDimensionDistanceFromFrame(doc, dimType, view, dimLine, ra);

                                // tstFactor is the end index, 0 or 1, passed to GetEndPoint to
                                // select the beam's outer end.
                                int tstFactor = 0;

                                // depending on your config move your dim line to respective side
                                switch (dimensionClassConfig.PositionType)
                                {
                                    case FrameDimensionPositionType.Left:
                                        {
                                            bottomBeamCloseToSheeting = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + FrameHostStartToEndDirection.Negate() * 500);

                                            var lineTstF = LocationUtils.GetLocationCurveCurve(bottomBeamCloseToSheeting);
                                            // For Left, the outer end is the one toward
                                            // -start-to-end. That is end 0 when the beam's 2D
                                            // direction equals start-to-end, otherwise end 1. For
                                            // example, a beam drawn against start-to-end has its
                                            // end 1 on the left.
                                            if (!lineTstF.Get2DVector().IsAlmostEqualTo(FrameHostStartToEndDirection))
                                            {
                                                tstFactor = 1;
                                            }
                                            dimLine = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(lineTstF, tstFactor) +
                                                FrameHostStartToEndDirection.Negate() * dimensionDistanceFromBasePosition, FrameHostBottomToTopDirection);

                                            break;
                                        }
                                    case FrameDimensionPositionType.Right:
                                        {
                                            bottomBeamCloseToSheeting = GetTopBottomBeamClosestToPoint(bottomBeams, view.Origin + FrameHostStartToEndDirection * 500);

                                            var lineTstF = LocationUtils.GetLocationCurveCurve(bottomBeamCloseToSheeting);

                                            // For Right the rule flips: end 1 when the beam is
                                            // aligned with start-to-end, otherwise end 0. The line
                                            // then moves further along start-to-end.
                                            if (lineTstF.Get2DVector().IsAlmostEqualTo(FrameHostStartToEndDirection))
                                            {
                                                tstFactor = 1;
                                            }

                                            dimLine = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(lineTstF, tstFactor) +
                                                FrameHostStartToEndDirection * dimensionDistanceFromBasePosition, FrameHostBottomToTopDirection);

                                            break;
                                        }
                                }
                            }
                            catch { }

                            // create dimension to a reference array with dim type if it's not null
                            if (dimType != null)
                            {
                                // As in the opening branch, the configured type is used when
                                // found; otherwise the untyped overload is used.
                                Dimension dim = doc.Create.NewDimension(view, dimLine, ra, dimType);

                                if (dim != null)
                                {
                                    result.Add(dim);
                                }
                            }
                            else
                            {
                                Dimension dim = doc.Create.NewDimension(view, dimLine, ra);

                                if (dim != null)
                                {
                                    result.Add(dim);
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return result;
        }

       
        /// <summary>
        /// Returns the beam whose location curve passes nearest dimensonPoint, using the distance
        /// from the point to its projection on each curve. Ties keep list order because OrderBy is
        /// stable. An empty list or any failure returns null.
        /// </summary>
        private static FamilyInstance GetTopBottomBeamClosestToPoint(
          List<FamilyInstance> bottomBeams,
          XYZ dimensonPoint)
        {
            FamilyInstance bottomBeamCloseToSheeting = null;
            try
            {
                var pointXYZ =
                    bottomBeams
                    .Select(beam => new
                    {
                        beam = beam,
                        lc = beam.GetLocationCurveCurve()
                    })
                    .Select(t => new
                    {
                        t,
                        projectation = t.lc.GetPointProjected(dimensonPoint) // project opening position dimjension point to the current beam line
                    })
                    .Select(t => new
                    {
                        t,
                        distance = dimensonPoint.DistanceTo(t.projectation) // calculate distance form projected point to beam line
                    })
                    .OrderBy(t => t.distance) // sort dissances asc                    
                    .Select(t => t.t.t.beam);

                // First() throws on an empty list, and the catch turns that into a null result.
                bottomBeamCloseToSheeting = pointXYZ.First();
            }
            catch { }

            return bottomBeamCloseToSheeting;
        }

        /// <summary>
        /// Treats two points as duplicates when they sit at the same position along testCurve. Both
        /// points are projected onto plane, then onto the curve, and the two projections are
        /// compared with IsAlmostEqualTo. With a vertical testCurve, points at equal height but
        /// different horizontal offsets count as duplicates. Any exception returns false.
        /// </summary>
        public static bool IsPointsDuplicate(
            Plane plane, Curve testCurve,
            XYZ p1,
            XYZ p2)
        {
            try
            {
                XYZ pp1 = plane.PointProjectionOnPlane(p1);
                XYZ pp2 = plane.PointProjectionOnPlane(p2);

                XYZ pl1 = testCurve.GetPointProjected(pp1);
                XYZ pl2 = testCurve.GetPointProjected(pp2);

                if (pl1.IsAlmostEqualTo(pl2))
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Overload for a single wall part. It returns the part's outermost left and right
        /// references, in that order, found in a coordinate system whose X axis is vector, Y the
        /// bottom-to-top direction and Z the view direction. A missing side is left out, so the
        /// result has zero to two items.
        /// </summary>
        private IEnumerable<PointAndReference> GetWallSideReferences(WallPartInfo part, XYZ vector, View view)
        {
            // Transform.Identity supplies an origin at the model origin; only the three basis
            // vectors are replaced.
            Transform tr = Transform.Identity;
            tr.BasisX = vector;
            tr.BasisY = FrameHostBottomToTopDirection;
            tr.BasisZ = view.ViewDirection;

            EdgeDimensionUtils.GetMostSideRefenecesOnPlane(
                new List<Part>() { part.WallPart },
                view, tr, out PointAndReference pointLeft, out PointAndReference pointRight, view.ViewDirection);

            List<PointAndReference> list = new List<PointAndReference>();
            if (pointLeft != null)
            {
                list.Add(pointLeft);
            }
            if (pointRight != null)
            {
                list.Add(pointRight);
            }

            return list;
        }
    }
}
