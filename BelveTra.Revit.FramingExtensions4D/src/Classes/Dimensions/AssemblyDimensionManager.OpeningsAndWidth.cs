/*
 * Builds Revit dimensions for framed walls in a section view: a vertical chain through each wall
 * opening, a horizontal chain across the wall from its end beams through intermediate beams, and
 * an overall width dimension that also picks up references from lengthened top and bottom beams.
 * Each builder follows the same path: gather beam References into a ReferenceArray, lay an unbound
 * reference line, move it by the configured distance and position, then call NewDimension with the
 * configured DimensionType, or the view's default when none could be resolved. The class-level
 * FrameHostBottomToTopDirection vector sets "up" and "down" for every offset and reference lookup.
 * Most methods swallow exceptions and return null or whatever they had built by then.
 */
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.Extentions.Common.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Frame;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.Extentions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions {
    public partial class AssemblyDimensionManager {

        /// <summary>
        /// Picks one top beam across all frames. Each frame offers its own candidate and contact
        /// point, and the candidates are ordered with a comparer built from the reversed
        /// bottom-to-top vector. The point returned is the one paired with the chosen beam.
        /// </summary>
        private static void GetTopBeam(Document doc, List<TotalFrame> totalWallFrames,
            FrameVectors fv, out FamilyInstance frameTopBeam, out XYZ mostTopPoint) {
            // Both outputs are set to null before the try, so an empty frame list, frames with no
            // candidate, or any exception all leave null for the caller to check.
            frameTopBeam = null;
            mostTopPoint = null;
            try {

                // GetBottomBeam builds the same comparer from the un-negated vector, so the two
                // methods differ only in which end of the ordering FirstOrDefault takes.
                var fic = new FIByDirectionComparer(fv.BottomToTop.Negate());

                List<Tuple<FamilyInstance, XYZ>> _allTopBeams = new List<Tuple<FamilyInstance, XYZ>>();
                foreach (var wall in totalWallFrames) {
                    XYZ _mostTopPoint;
                    var topBeam = wall.GetTopProfileMostBiggestZBeam(doc, out _mostTopPoint, fv.BottomToTop);

                    if (topBeam != null) {
                        _allTopBeams.Add(new Tuple<FamilyInstance, XYZ>(topBeam, _mostTopPoint));
                    }
                }

                // FirstOrDefault yields null when no frame produced a beam, which keeps both
                // outputs null.
                var _topBeam = _allTopBeams.OrderBy(x => x.Item1, fic).FirstOrDefault();
                if (_topBeam != null) {
                    frameTopBeam = _topBeam.Item1;
                    mostTopPoint = _topBeam.Item2;
                }
            }
            catch { }
        }

        /// <summary>
        /// Mirror of GetTopBeam for the bottom profile. Each frame's lowest candidate beam and its
        /// point are collected, then ordered along the bottom-to-top vector, and the first is kept.
        /// </summary>
        private static void GetBottomBeam(Document doc, List<TotalFrame> totalWallFrames,
            FrameVectors fv, out FamilyInstance frameBottomBeam, out XYZ mostBottomPoint) {
            frameBottomBeam = null;
            mostBottomPoint = null;
            try {

                var fic = new FIByDirectionComparer(fv.BottomToTop);

                List<Tuple<FamilyInstance, XYZ>> allBottomBeams = new List<Tuple<FamilyInstance, XYZ>>();
                foreach (var wall in totalWallFrames) {
                    XYZ _mostBottomPoint;
                    var bottomBeam = wall.GetBottomProfileMostLowestZBeam(doc, out _mostBottomPoint, fv.BottomToTop);
                    if (bottomBeam != null) {
                        allBottomBeams.Add(new Tuple<FamilyInstance, XYZ>(bottomBeam, _mostBottomPoint));
                    }
                }

                var firstBottomBeam = allBottomBeams.OrderBy(x => x.Item1, fic).FirstOrDefault();
                if (firstBottomBeam != null) {
                    frameBottomBeam = firstBottomBeam.Item1;
                    mostBottomPoint = firstBottomBeam.Item2;
                }
            }
            catch { }
        }

        #region Bottom-top mode
        /// <summary>
        /// Creates one vertical dimension chain per single opening, running along
        /// FrameHostBottomToTopDirection. The chain starts at the nearest supplied bottom beam,
        /// continues through the opening's top sill beam and its first header beam, and ends at the
        /// last header beam. A failure on one opening only skips that opening, and the list of
        /// dimensions created so far is always returned.
        /// </summary>
        private List<Dimension> CretateDimensionsBottomTopOpenings(Document doc, List<TotalFrame> totalWallFrames, 
            ViewSection view, FrameDimensionConfig dimConfig, List<FamilyInstance> bottomBeams) {
            List<Dimension> ret = new List<Dimension>();
            try {
                foreach (var frame in totalWallFrames) {
                    if (frame.HasFrameOpenings()) {
                        foreach (var opening in frame.FrameOpenings) {
                            // Composite openings are split into their single openings, and each
                            // gets its own chain.
                            var singleOpenings = opening.GetSingleFrameOpenings(false);

                            foreach (var singleOpening in singleOpenings) {
                                // This per-opening try lets one faulty opening, for example a
                                // missing location point, be skipped without stopping the rest of
                                // the loop.
                                try {
                                if (singleOpening != null) {
                                    var openingLocationPoint = singleOpening.OpeningInfo.LocationPoint.GetXYZ();

                                    //Get the most closest bottom beam

                                    var allBeamRefs = GetBottomBeamReferences(view, FrameHostBottomToTopDirection,
                                        GetTopBottomBeamClosestToPoint(bottomBeams, openingLocationPoint + FrameHostBottomToTopDirection.Negate() * 500d));

                                    // The opening's own sill and header are the defaults. For a
                                    // joined opening, both are replaced by the members the joined
                                    // opening assigns to this opening's UID.
                                    var hostSill = singleOpening.OpeningSill;
                                    var hostHeader = singleOpening.OpeningHeader;
                                    if (opening.IsJoinedOpening()) {
                                        var opUID = singleOpening.OpeningInfo.OpeningUID;
                                        hostSill = opening.JoinedOpening.GetSillByOpening(opUID).Sill;
                                        hostHeader = opening.JoinedOpening.GetHeaderByOpening(opUID).Header;
                                    }

                                    //Get the first sill beam
                                    List<FamilyInstance> bottomAllBeams = new List<FamilyInstance>();

                                    // The list holds at most two beams: the top sill beam first,
                                    // then the first header beam. After nulls are removed, index 0
                                    // is the header beam when the opening has no sill beam.
                                    var sillFirstBeam = hostSill.GetMostTopSillBeam(doc);
                                    bottomAllBeams.Add(sillFirstBeam);

                                    var headerFirstBeam = hostHeader.GetFirstHeaderBeam(doc);
                                    bottomAllBeams.Add(headerFirstBeam);

                                    // With both beams missing the list is empty, and the opening
                                    // only gets the bottom-beam references, which are not
                                    // dimensioned unless they already number two or more.
                                    bottomAllBeams.RemoveAll(x => x == null);

                                    if (bottomAllBeams != null && bottomAllBeams.Count > 0) {
                                        FamilyInstance additionalSillBeam = null;
                                        if (bottomAllBeams.Count > 1) {
                                            additionalSillBeam = bottomAllBeams[1];
                                        }

                                        bool headerBeamIsTheLastTopBeam = true;

                                        ReferenceArray topBeamRefs = null;
                                        // With two beams, the sill beam contributes its
                                        // downward-facing references and the header's first beam
                                        // adds its top/bottom references. If the header adds
                                        // nothing, the flag is cleared, and the last header beam
                                        // is later measured by its top/bottom faces instead.
                                        var sillTopBeam = bottomAllBeams[0];
                                        if (additionalSillBeam != null) {
                                            topBeamRefs = GetBottomBeamReferences(view, FrameHostBottomToTopDirection.Negate(), sillTopBeam);

                                            var top2TopBottomRefs = GetTopBottomReferences(doc, null, additionalSillBeam,
                                                FrameHostBottomToTopDirection.Negate());
                                            if (!top2TopBottomRefs.IsEmpty) {
                                                foreach (Reference refr in top2TopBottomRefs) {
                                                    topBeamRefs.Append(refr);
                                                }
                                            }
                                            else {
                                                headerBeamIsTheLastTopBeam = false;
                                            }
                                        }
                                        else {
                                            // With a single beam, additionalSillBeam is null here.
                                            // Only that beam's top/bottom references are used, and
                                            // the flag is cleared for the same reason.
                                            topBeamRefs = GetTopBottomReferences(doc, additionalSillBeam, sillTopBeam,
                                                FrameHostBottomToTopDirection.Negate());
                                            headerBeamIsTheLastTopBeam = false;
                                        }

                                        if (topBeamRefs != null && topBeamRefs.Size > 0) {
                                            foreach (Reference botRef in topBeamRefs) {
                                                allBeamRefs.Append(botRef);
                                            }
                                        }

                                        // The closing reference comes from the last header beam.
                                        // It is appended only when exactly one reference is found,
                                        // so an ambiguous beam adds nothing to the chain.
                                        var lastheaderBeam = hostHeader.GetLastHeaderBeam(doc, true);
                                        if (lastheaderBeam != null) {
                                            ReferenceArray bottomBeamRefs = null;
                                            if (headerBeamIsTheLastTopBeam) {
                                                bottomBeamRefs = GetBottomBeamReferences(view, FrameHostBottomToTopDirection.Negate(), lastheaderBeam);
                                            }
                                            else {
                                                bottomBeamRefs = GetTopBottomReferences(doc, null, lastheaderBeam, FrameHostBottomToTopDirection.Negate());
                                            }

                                            if (bottomBeamRefs != null && bottomBeamRefs.Size == 1) {
                                                foreach (Reference bottomRef in bottomBeamRefs) {
                                                    allBeamRefs.Append(bottomRef);
                                                }
                                            }
                                        }
                                        

                                        // NewDimension needs at least two references. The initial
                                        // line runs through the opening point, lifted by
                                        // INTERSECTION_OFFSET, parallel to the bottom-to-top
                                        // direction.
                                        if (allBeamRefs.Size >= 2) {
                                            var refDirLine = LineUtils.NewLineUnbound(openingLocationPoint + FrameHostBottomToTopDirection * INTERSECTION_OFFSET, FrameHostBottomToTopDirection);

                                            var frameDimConfig = dimConfig.GetDimensionParameters(FrameDimensionType.Vertical);
                                            DimensionType dimType = null;

                                            // If the dimension type or distance cannot be
                                            // resolved, the exception is swallowed. The line then
                                            // stays at the opening point, and a null type falls
                                            // back to the default NewDimension overload below.
                                            try {
                                                dimType = frameDimConfig.GetDimensionType(doc);
                                                var distanceFromFrame = frameDimConfig.GetDimensionDistanceFromFrame(doc, dimType, view, refDirLine, allBeamRefs);

                                                // Left or Right shifts the line sideways from the
                                                // opening point by the configured distance along the
                                                // view's right direction. Any other position keeps
                                                // the initial line.
                                                switch (frameDimConfig.PositionType) {
                                                    case FrameDimensionPositionType.Left:
                                                        refDirLine = LineUtils.NewLineUnbound(
                                                            openingLocationPoint + view.RightDirection.Negate() * distanceFromFrame, FrameHostBottomToTopDirection);
                                                        break;
                                                    case FrameDimensionPositionType.Right:
                                                        refDirLine = LineUtils.NewLineUnbound(
                                                            openingLocationPoint + view.RightDirection * distanceFromFrame, FrameHostBottomToTopDirection);
                                                        break;
                                                }
                                            }
                                            catch { }

                                            if (dimType != null) {
                                                var dim = doc.Create.NewDimension(view, refDirLine, allBeamRefs, dimType);
                                                if (dim != null) {
                                                    ret.Add(dim);
                                                }
                                            }
                                            else {
                                                var dim = doc.Create.NewDimension(view, refDirLine, allBeamRefs);
                                                if (dim != null) {
                                                    ret.Add(dim);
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
                }
            }
            catch { }
            return ret;
        }
        #endregion

        #region Across Direction
        /// <summary>
        /// Builds one chain in the given direction across all frames. It starts from the two wall
        /// end beams and adds one reference per intermediate beam. It returns null when there are
        /// no more than two references or when any unguarded step throws, for example when
        /// GetWallEndBeams finds no left beam.
        /// </summary>
        private Dimension CreateDimensionsAllStartDirection(
            StudsDimensioningType studDimensionMode, Document doc, List<TotalFrame> totalWallFrames, FramingHost frameHost, ViewSection view,
            XYZ direction, List<FamilyInstance> allBeams, FrameDimensionConfig dimConfig, XYZ topBiggestZPoint,
            XYZ bottomLowestPoint, FrameDimensionType frameDimensionType) {

            Dimension ret = null;
            try {
                // Intermediate beams are measured along a direction derived from the stud
                // dimensioning mode, while the wall ends use the raw direction.
                var hostDirection = StudsDimensioningTypeUtils.GetMeasurementDirectionFromLeftDirection(direction, studDimensionMode);

                GetWallEndBeams(doc, totalWallFrames, frameHost.Fv, out FamilyInstance leftBeam, out FamilyInstance rightBeam);

                // The start point (index 0) of the left end beam's location curve anchors both the
                // intersection line and the default dimension line.
                var wallLeftPoint = CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(leftBeam), 0);


                Curve refDirLine = LineUtils.NewLineUnbound(wallLeftPoint + FrameHostBottomToTopDirection * INTERSECTION_OFFSET, direction);

                ReferenceArray refArray = GetWallEndsReferences(doc, leftBeam, rightBeam, direction);


                if (allBeams != null) {
                    foreach (FamilyInstance beam in allBeams) {
                        // End beams are excluded by Id so their references are not added twice.
                        if (beam != null && beam.Id != leftBeam.Id && beam.Id != rightBeam.Id){
                            ReferenceArray refs = GetWallEndsReferences(studDimensionMode, doc, beam, hostDirection, refDirLine, view, true);
                            // A beam is skipped unless its lookup yields exactly one reference.
                            if (refs != null && refs.Size == 1) {
                                foreach (Reference refr in refs) {
                                    refArray.Append(refr);
                                }
                            }
                        }
                    }
                }

                // More than two references are needed before the dimension is made, so a chain
                // holding only the end references is not created.
                if (refArray.Size > 2) {
                    var horizontalDir = GetHorizontalDimensionDirection(view);

                    // The default line sits one unit below the left wall point and is used as-is
                    // for positions other than Bottom or Top.
                    Line refLine = LineUtils.NewLineUnbound(wallLeftPoint + FrameHostBottomToTopDirection.Negate() * 1, horizontalDir);


                    var frameDimConfigParams = dimConfig.GetDimensionParameters(frameDimensionType);
                    DimensionType dimType = null;
                    try {
                        dimType = frameDimConfigParams.GetDimensionType(doc);

                        var distanceFromFrame = frameDimConfigParams.GetDimensionDistanceFromFrame(doc, dimType, view, refLine, refArray);

                        switch (frameDimConfigParams.PositionType) {
                            case FrameDimensionPositionType.Bottom:
                                // When no lowest point was supplied, Bottom falls back to the left
                                // beam's start point. Top falls back to the end point (index 1) of
                                // the same curve.
                                if (bottomLowestPoint == null) {
                                    bottomLowestPoint = wallLeftPoint;
                                }
                                refLine = LineUtils.NewLineUnbound(
                                    bottomLowestPoint + FrameHostBottomToTopDirection.Negate() * distanceFromFrame, horizontalDir);
                                break;

                            case FrameDimensionPositionType.Top:
                                if (topBiggestZPoint == null) {
                                    topBiggestZPoint = CurveUtils.GetEndPoint(
                                        LocationUtils.GetLocationCurveCurve(leftBeam), 1);
                                }
                                refLine = LineUtils.NewLineUnbound(
                                    topBiggestZPoint + FrameHostBottomToTopDirection * distanceFromFrame, horizontalDir);
                                break;
                                
                        }
                    }
                    catch { }

                    // A null dimType, whether unresolved or lost to an exception in the try above,
                    // selects the overload that uses the default dimension type.
                    if (dimType == null) {
                        ret = doc.Create.NewDimension(view, refLine, refArray);
                    }
                    else {
                        ret = doc.Create.NewDimension(view, refLine, refArray, dimType);
                    }
                }
            }
            catch { }
            return ret;
        }
        #endregion Across Direction

        #region Beam start reference
        /// <summary>
        /// Appends the Reference of the beam's first center line in the given direction. It returns
        /// true only when such a line exists and carries a reference, and the array is left
        /// untouched otherwise.
        /// </summary>
        private static bool GetCenterReference(XYZ direction, FamilyInstance frameStartBeam, ReferenceArray ra) {
            var ret = LineAndTransform.GetCenterLine(frameStartBeam, direction).FirstOrDefault();

            if (ret != null && ret.L.Reference != null) {
                ra.Append(ret.L.Reference);
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Finds the outermost beams of the wall. The start beam is chosen from all beams of every
        /// frame's Left segment using a left-to-right comparer, and the end beam from every Right
        /// segment using the reversed comparer. Either output is null when no such beams exist.
        /// There is no try, so exceptions reach the caller.
        /// </summary>
        private static void GetWallEndBeams(Document doc, List<TotalFrame> totalWallFrames,
            FrameVectors fv,
            out FamilyInstance frameStartBeam, out FamilyInstance frameEndBeam) {

            // Find returns null for a frame with no left or right segment; such entries are
            // skipped before GetAllBeams.
            var leftEndFrameSegments = totalWallFrames.Select(frame => frame.SideSegments.Find(x => x.Side == FrameSide.Left));
            var rightEndFrameSegments = totalWallFrames.Select(frame => frame.SideSegments.Find(x => x.Side == FrameSide.Right));

            var fic1 = new FIByDirectionComparer(fv.LeftToRight);
            var fic2 = new FIByDirectionComparer(fv.LeftToRight.Negate());

            // The Select queries are lazy, so the segment lookups run only here, when
            // FirstOrDefault enumerates them.
            frameStartBeam = leftEndFrameSegments.Where(x => x != null).SelectMany(x => x.GetAllBeams(doc)).OrderBy(x => x, fic1).FirstOrDefault();

            frameEndBeam = rightEndFrameSegments.Where(x => x != null).SelectMany(x => x.GetAllBeams(doc)).OrderBy(x => x, fic2).FirstOrDefault();


        }

        /// <summary>
        /// Makes the overall width dimension between the end references of beam1 and beam2. Extra
        /// references from lengthened top and bottom beams are added before placement. It returns
        /// null when beam1, beam2 or view is null, or when any step throws.
        /// </summary>
        public Dimension CretateSimpleDimensionsWidth(Document doc, FamilyInstance beam1, FamilyInstance beam2,
            ViewSection view, XYZ vector, FrameDimensionConfig dimConfig, XYZ topBiggestZPoint, XYZ bottomLowestZPoint, FamilyInstance bottomLowestZBeam, FamilyInstance topBiggestZBeam) {

            Dimension ret = null;
            try {
                if (beam1 != null && beam2 != null && view != null) {

                    ReferenceArray ra = GetWallEndsReferences(doc, beam1, beam2, vector);
                    // The lengthened references are appended after the two end references, so
                    // their order in ra is beam ends, then the top beam's, then the bottom beam's.
                    GetLenghtenedReferences(doc, vector, bottomLowestZBeam, topBiggestZBeam, ra);

                    var frameDimConfig = dimConfig.GetDimensionParameters(FrameDimensionType.Horizontal);
                    DimensionType dtSimple = null;
                    // A failed type lookup leaves dtSimple null. It is still passed to the line
                    // calculation, and later selects the default-type overload.
                    try {
                        dtSimple = frameDimConfig.GetDimensionType(doc);
                    }
                    catch { }
                    Line refLine = GetDimensionLineForTotalWidth(doc, beam1, beam2, view, topBiggestZPoint, bottomLowestZPoint,
                        frameDimConfig, dtSimple, ra);

                    if (dtSimple == null) {

                        ret = doc.Create.NewDimension(view, refLine, ra);
                    }
                    else {

                        ret = doc.Create.NewDimension(view, refLine, ra, dtSimple);
                    }
                }
            }
            catch { }
            return ret;
        }

        /// <summary>
        /// Computes the dimension line for the total width. A missing bottom point falls back to
        /// the start of beam1's curve, and a missing top point falls back to the end of beam2's
        /// curve. The configured distance is measured against a trial line through the top point.
        /// </summary>
        private Line GetDimensionLineForTotalWidth(Document doc, FamilyInstance beam1, FamilyInstance beam2,
            ViewSection view, XYZ topBiggestZPoint, XYZ bottomLowestZPoint, FrameDimensionConfigItem config, DimensionType dtSimple, ReferenceArray ra) {
            if (bottomLowestZPoint == null) {
                bottomLowestZPoint = CurveUtils.GetEndPoint(
                                            LocationUtils.GetLocationCurveCurve(beam1), 0);
            }
            if (topBiggestZPoint == null) {
                topBiggestZPoint = CurveUtils.GetEndPoint(
                                    LocationUtils.GetLocationCurveCurve(beam2), 1);
            }

            var horizontalDir = GetHorizontalDimensionDirection(view);

            Line refLine = LineUtils.NewLineUnbound(topBiggestZPoint, horizontalDir);

            var distanceFromFrame = config.GetDimensionDistanceFromFrame(doc, dtSimple, view, refLine, ra);

            // Example: with bottom-to-top (0,0,1), a distance of 2 and a top point at z=10, the
            // line lies at z=12. With Bottom and a bottom point at z=0, it lies at z=-2.
            var vector = FrameHostBottomToTopDirection * distanceFromFrame;
            refLine = LineUtils.NewLineUnbound(topBiggestZPoint + vector, horizontalDir);


            // Any position other than Bottom or Top keeps the line above the top point.
            switch (config.PositionType) {
                case FrameDimensionPositionType.Bottom:
                    refLine = LineUtils.NewLineUnbound(bottomLowestZPoint + vector.Negate(), horizontalDir);
                    break;
                case FrameDimensionPositionType.Top:
                    refLine = LineUtils.NewLineUnbound(topBiggestZPoint + vector, horizontalDir);
                    break;
            }

            return refLine;
        }
        
        /// <summary>
        /// Adds beam-end references for the top beam and then the bottom beam, but only when
        /// IsLengthlened reports that beam as lengthened. The integer result picks the sides: 0
        /// looks along vector, 1 along the negated vector, and 10 along both with the results
        /// merged. Any other value adds nothing.
        /// </summary>
        private void GetLenghtenedReferences(Document doc, XYZ vector, FamilyInstance bottomLowestZBeam, FamilyInstance topBiggestZBeam, 
            ReferenceArray ra) {
            

            try {

                var result1Lenght = 0;

                bool isLast1Lenghtened = IsLengthlened(topBiggestZBeam, out result1Lenght);

                if (isLast1Lenghtened) {
                    ReferenceArray lenghtenedLastRef = null;
                    if (result1Lenght == 0) {
                        lenghtenedLastRef = GetBeamEndsReferences(doc, topBiggestZBeam, vector);
                    }

                    else if (result1Lenght == 1) {

                        lenghtenedLastRef = GetBeamEndsReferences(doc, topBiggestZBeam, vector.Negate());
                    }
                    else if (result1Lenght == 10) {

                        // For 10 the negated-side references are merged into the first array only
                        // when both lookups succeed. If only the first succeeds it is used alone,
                        // and if the first fails nothing is added.
                        lenghtenedLastRef = GetBeamEndsReferences(doc, topBiggestZBeam, vector);

                        var lenghtenedLastRef1 = GetBeamEndsReferences(doc, topBiggestZBeam, vector.Negate());

                        if (lenghtenedLastRef1 != null && lenghtenedLastRef != null) {
                            foreach (Reference refLE in lenghtenedLastRef1) {
                                lenghtenedLastRef.Append(refLE);
                            }
                        }
                    }

                    if (lenghtenedLastRef != null) {
                        foreach (Reference refLE in lenghtenedLastRef) {
                            ra.Append(refLE);
                        }
                    }
                }

                var result2Lenght = 0;
                // The bottom beam is handled exactly like the top beam. Because everything shares
                // one try, an exception here keeps the top beam's references already appended to
                // ra.
                bool isFirst1Lenghtened = IsLengthlened(bottomLowestZBeam, out result2Lenght);

                if (isFirst1Lenghtened) {
                    ReferenceArray lenghtenedFirstRef = null;
                    if (result2Lenght == 0) {
                        lenghtenedFirstRef = GetBeamEndsReferences(doc, bottomLowestZBeam, vector);
                    }
                    else if (result2Lenght == 1) {
                        lenghtenedFirstRef = GetBeamEndsReferences(doc, bottomLowestZBeam, vector.Negate());
                    }
                    else if (result2Lenght == 10) {

                        lenghtenedFirstRef = GetBeamEndsReferences(doc, bottomLowestZBeam, vector);

                        var lenghtenedFirstRef1 = GetBeamEndsReferences(doc, bottomLowestZBeam, vector.Negate());

                        if (lenghtenedFirstRef1 != null && lenghtenedFirstRef != null) {
                            foreach (Reference refLE in lenghtenedFirstRef1) {
                                lenghtenedFirstRef.Append(refLE);
                            }
                        }
                    }

                    if (lenghtenedFirstRef != null) {
                        foreach (Reference refLE in lenghtenedFirstRef) {
                            ra.Append(refLE);
                        }
                    }
                }
            }
            catch { }
        }

    }
}
