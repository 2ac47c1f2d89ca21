/*
 * Builds the framing pieces that fill the space between an opening's header top segment and the
 * opening's own top edge. FormHeaderFrameProfile assembles a profile from the opening's top
 * curves, left and right lines and the header top curve, and offsets it with the bottom offset
 * forced to zero. SplitInTriangles then cuts that profile into pieces wherever a sloped curve
 * crosses the header line. The count of child frames on the header frame is matched to the piece
 * count, and each frame is updated with its side offsets, triangle plate fixes and studs.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Header;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    public class HeaderFrameManager
    {
        /// <summary>
        /// Source of the document, datum plane and framing symbols used throughout.
        /// </summary>
        private readonly WallFramingManager _framingManager;
        /// <summary>
        /// The header frame that is updated comes from this opening, while FormHeaderFrameProfile
        /// reads geometry from its fOpening argument.
        /// </summary>
        private readonly FrameOpening _fOpening;

        /// <summary>
        /// Both arguments are only stored; nothing is checked here.
        /// </summary>
        public HeaderFrameManager(WallFramingManager framingManager, FrameOpening fOpening)
        {
            _fOpening = fOpening;
            _framingManager = framingManager;
        }

        /// <summary>
        /// Does nothing unless fOpening, its OpeningInfo and its ProfileOfOpening are all non-null.
        /// Piece 0 maps to the header frame itself and piece k (k ≥ 1) to ChildFrames[k - 1], so
        /// the child list must end up holding one fewer frame than there are pieces.
        /// </summary>
        public void FormHeaderFrameProfile(FrameOpening fOpening,
                                            ComplexHeaderUpdater headerFrameUpdater,
                                            RidgeBlock crippleRidgeBlock)
        {
            if (fOpening?.OpeningInfo?.ProfileOfOpening != null)
            {
                var doc = _framingManager.FrameHost.Document;

                FrameDatumPlane _fv = _framingManager.DatumPlane;

                var profileOfOpening = fOpening.OpeningInfo.ProfileOfOpening;
                // The opening's top curves are the lower boundary of the header frame, which is
                // why they are taken as the bottom curves.
                var bottomCurves = profileOfOpening.TopCurves;
                var leftLine = fOpening.OpeningInfo.GetLeftLine(_fv);
                var rightLine = fOpening.OpeningInfo.GetRightLine(_fv);

                var topCurve = fOpening.OpeningHeader.TopSegment.ProfileCurve.GetCurve();
                var profile = new ProfileCurveModel(bottomCurves,
                                                    new List<Curve> { leftLine },
                                                    new List<Curve> { rightLine },
                                                    new List<Curve> { topCurve });

                var offsetInfo = fOpening.GetOffsetInfoWithRecalculations();
                // The bottom edge stays on the opening's top curves. Only the sides and top are
                // offset.
                offsetInfo.BottomOffset = 0;

                ProfileCurveModelOffseter.OffsetProfileCurveModel(profile, offsetInfo, _fv);

                // Splitting runs before the header beam is tested. With no beam it still runs, but
                // its result is replaced just below.
                var profileList = SplitInTriangles(fOpening, doc, bottomCurves, _fv, topCurve, profile);

                var headerBeam = fOpening.OpeningHeader.GetFirstHeaderBeam(doc);

                bool headerExists = headerBeam != null;
                // Without a header beam the whole offset profile becomes a single piece, marked
                // with neither start nor end in a triangle.
                if (!headerExists)
                {
                    profileList = new List<ProfileCurveModelWithTriangleData>(new[]{new ProfileCurveModelWithTriangleData(profile.BottomCurves,
                                                                                                                          profile.LeftSideCurves,
                                                                                                                          profile.RightSideCurves,
                                                                                                                          profile.TopCurves)});
                }

                var headerFrame = _fOpening.HeaderFrame;
                // An empty piece list leaves the child frames untouched, and the update loop below
                // then does nothing.
                if (!(profileList.Count < 1))
                {
                    var singleHeaderFrames = headerFrame.GetSingleHeaderFrames();
                    if (profileList.Count == singleHeaderFrames.Count)
                    {
                    }
                    else if (singleHeaderFrames.Count < profileList.Count)
                    {
                        if (headerFrame.ChildFrames == null)
                        {
                            headerFrame.ChildFrames = new List<OpeningHeaderFrame>();
                        }

                        // Adds children until there are profileList.Count - 1 of them. For
                        // example, with 0 children and 3 pieces, i runs 0 and 1, giving 2
                        // children.
                        for (int i = headerFrame.ChildFrames.Count; i < profileList.Count - 1; i++)
                        {
                            headerFrame.ChildFrames.Add(new OpeningHeaderFrame(profileList[i], true));
                        }
                    }
                    else
                    {
                        // Walks down from the last child while i ≥ profileList.Count - 1, deleting
                        // each child's elements from the document before removing it from the
                        // list. For example, with 4 children and 2 pieces, indices 3, 2 and 1 go
                        // and 1 child remains.
                        for (int i = headerFrame.ChildFrames.Count - 1; !(i < profileList.Count - 1); i--)
                        {
                            FrameDeleter.Delete(headerFrame.ChildFrames[i], doc);
                            headerFrame.ChildFrames.RemoveAt(i);
                        }
                    }
                }

                for (int i = 0; i < profileList.Count; i++)
                {
                    OpeningHeaderFrame headerFrame_i;
                    if (i == 0)
                    {
                        headerFrame_i = headerFrame;
                    }
                    else
                    {
                        headerFrame_i = headerFrame.ChildFrames[i - 1];
                    }

                    // The last matching rule wins. The first piece gets left offsets, the last
                    // gets right offsets, and a lone piece gets both. With 3 pieces, i = 0 gets
                    // left, i = 1 gets null and i = 2 gets right.
                    System.Action<BottomProfileModel> updatingMethod = null;

                    if (i == 0)
                    {
                        updatingMethod = headerFrameUpdater.AddOpeningLeftSideOffsets;
                    }

                    if (i == profileList.Count - 1)
                    {
                        updatingMethod = headerFrameUpdater.AddOpeningRightSideOffsets;
                    }

                    if (profileList.Count == 1)
                    {
                        updatingMethod = headerFrameUpdater.AddOpeningLeftAndRightSideOffsets;
                    }

                    headerFrameUpdater.Update(headerFrame_i, profileList[i], updatingMethod, crippleRidgeBlock);

                    // Created anew for each piece, using only the framing manager.
                    HeaderFrameTopBottomTriangleManager headerFrameTopBottomTriangleManager = new HeaderFrameTopBottomTriangleManager(_framingManager);

                    // A piece that starts where a sloped curve meets the header line has its
                    // leftmost segment's plates adjusted against the header top segment, looking
                    // left to right.
                    if (profileList[i].StartIsInTriangle)
                    {
                        headerFrameTopBottomTriangleManager.FixTopBottomPlatesPositionsForTriangle(headerFrame_i.GetMostLeftSegment(),
                                                                                                fOpening.OpeningHeader.TopSegment,
                                                                                                _fv.LeftToRight, true, false, true);
                    }

                    // The same adjustment is made at the right end, using the reversed horizontal
                    // direction.
                    if (profileList[i].EndIsInTriangle)
                    {
                        headerFrameTopBottomTriangleManager.FixTopBottomPlatesPositionsForTriangle(headerFrame_i.GetMostRightSegment(),
                                                                                                 fOpening.OpeningHeader.TopSegment, _fv.LeftToRight.Negate(), false, false, true);
                    }

                    // Any exception while computing or updating studs for one piece is swallowed,
                    // and the loop moves on to the next piece.
                    try
                    {
                        var vSymbol = _framingManager.FramingSymbols.VerticalStudSymbol.Symbol;
                        MakeshiftHeaderFrameProfile makeshiftheaderProfile = HeaderFrameProfileUtils.FormMakeshiftHeaderFrameProfile(_fOpening,
                                                                                                                                     _framingManager.FrameHost.Document, headerFrame_i);
                        var studsCalculator = new HeaderFrameStudsCalculatorAllignWithOpeningVerticals(_framingManager, vSymbol, makeshiftheaderProfile);

                        VerticalFrameSegmentGroup neededVerticalGroup = studsCalculator.GetNeededVerticalGroup(FrameSide.Left, fOpening);
                        // With no header beam, the calculated group is replaced by an empty
                        // left-side group before the studs are updated.
                        if (!headerExists)
                        {
                            neededVerticalGroup = new VerticalFrameSegmentGroup(FrameSide.Left, 0);
                        }

                        var updater = new HeaderFrameStudUpdater(_framingManager, _fOpening, makeshiftheaderProfile.FindJoinsToOnEnd, headerFrame_i);
                        updater.Update(neededVerticalGroup);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Walks the bottom curves in list order while keeping a working copy of the header top
        /// curve, topCurve_i. Each sloped curve that crosses the working top curve ends or starts a
        /// piece at the crossing point, and the working top curve is then moved to begin at that
        /// point. Sloped curves that do not cross are appended to the current piece. A horizontal
        /// curve only moves the working top curve, and only when it lies on the topCurve argument.
        /// Horizontal curves that do not lie on it are dropped.
        /// </summary>
        private static List<ProfileCurveModelWithTriangleData> SplitInTriangles(FrameOpening fOpening,
                                                        Document _doc, List<Curve> bottomCurves,
                                                        FrameDatumPlane _fv, Curve topCurve, ProfileCurveModel profile)
        {
            var res = new List<ProfileCurveModelWithTriangleData>();
            var curve_i_profile = new ProfileCurveModelWithTriangleData(new List<Curve>(), new List<Curve>(),
                                                                        new List<Curve>(), new List<Curve>());
            var headerBeam = fOpening.OpeningHeader.GetFirstHeaderBeam(_doc);
            // A missing header beam leaves targetLine null, and the caller calls this before
            // testing for one.
            var targetLine = headerBeam?.GetLocationCurveLineAsCopy();

            // Cloned so that trimming the working top curve never touches the header segment's
            // curve.
            var topCurve_i = fOpening.OpeningHeader.TopSegment.ProfileCurve.GetCurve().Clone();
            var topCurve_iVector = topCurve_i.GetVectorOfCurve();

            foreach (var extraCurve_i in bottomCurves)
            {
                // Curves parallel to the horizontal, in either direction, take the else branch
                // below.
                bool vectorFound = _fv.LeftToRight.IsVectorsEqualAnySide(extraCurve_i.GetVectorOfCurve());

                if (!vectorFound)
                {
                    var intr_point = extraCurve_i.GetCurvesIntersectionPoint(topCurve_i);
                    if (intr_point != null)
                    {
                        bool currentIsLeftCripple = false;

                        XYZ headerIntersectionPoint = null;
                        if (targetLine != null)
                            headerIntersectionPoint = extraCurve_i.GetCurvesIntersectionPoint(targetLine);

                        var currentVector = extraCurve_i.GetVectorOfCurve();

                        Curve bottomCurve_i = null;
                        var firstPoint = CurveUtils.GetEndPoint(extraCurve_i, 0);
                        var secondPoint = CurveUtils.GetEndPoint(extraCurve_i, 1);
                        // If the curve's own direction points from its start to the crossing, the
                        // part before the crossing is kept and the piece ends there. Otherwise the
                        // part after the crossing is kept and the piece starts there, which is the
                        // left-cripple case.
                        if (currentVector.IsVectorsEqual(firstPoint.GetVector(intr_point)))
                        {
                            bottomCurve_i = firstPoint.NewLineBound(intr_point);
                        }
                        else
                        {
                            bottomCurve_i = intr_point.NewLineBound(secondPoint);
                            currentIsLeftCripple = true;
                        }

                        // StartIsInTriangle stays true once any curve of the piece set it, while
                        // EndIsInTriangle reflects only the latest crossing curve.
                        curve_i_profile.StartIsInTriangle = curve_i_profile.StartIsInTriangle || currentIsLeftCripple;
                        curve_i_profile.EndIsInTriangle = !currentIsLeftCripple;

                        Curve topCurve_i_n = null;
                        var firstPointTopCurve_i = CurveUtils.GetEndPoint(topCurve_i, 0);
                        var secondPointTopCurve_i = CurveUtils.GetEndPoint(topCurve_i, 1);
                        // The top piece is the part of the working top curve lying on the same
                        // side of the crossing as the kept bottom part.
                        if (topCurve_iVector.IsVectorsEqual(firstPointTopCurve_i.GetVector(intr_point)))
                        {
                            topCurve_i_n = firstPointTopCurve_i.NewLineBound(intr_point);
                        }
                        else
                        {
                            topCurve_i_n = intr_point.NewLineBound(secondPointTopCurve_i);
                        }

                        // From here on, crossings are searched only on the part of the header line
                        // past this point.
                        topCurve_i = intr_point.NewLineBound(CurveUtils.GetEndPoint(topCurve_i, 1));

                        curve_i_profile.BottomCurves.Add(bottomCurve_i);
                        curve_i_profile.TopCurves.Add(topCurve_i_n);

                        curve_i_profile.LeftSideCurves.Clear();
                        curve_i_profile.RightSideCurves.Clear();

                        // Each piece's sides are rebuilt at every crossing. The original side line
                        // is reused only when the crossing lies on it, and otherwise a
                        // minimal-length vertical line starts at the crossing.
                        if (profile.LeftSideCurves.FirstOrDefault().IsPointOnCurve(intr_point))
                        {
                            curve_i_profile.LeftSideCurves.Add(profile.LeftSideCurves.FirstOrDefault());
                        }
                        else
                        {
                            curve_i_profile.LeftSideCurves.Add(LineUtils.GetLineOfMinimalLength(_doc, intr_point, _fv.BottomToTop));
                        }

                        if (profile.RightSideCurves.FirstOrDefault().IsPointOnCurve(intr_point))
                        {
                            curve_i_profile.RightSideCurves.Add(profile.RightSideCurves.FirstOrDefault());
                        }
                        else
                        {
                            curve_i_profile.RightSideCurves.Add(LineUtils.GetLineOfMinimalLength(_doc, intr_point, _fv.BottomToTop));
                        }

                        // A piece is closed only when it ends at a crossing. A piece that starts
                        // at a crossing stays open so that the curves that follow join it.
                        if (!currentIsLeftCripple)
                        {
                            res.Add(curve_i_profile);
                            curve_i_profile = new ProfileCurveModelWithTriangleData(new List<Curve>(), new List<Curve>(),
                                                                                    new List<Curve>(), new List<Curve>());
                        }
                    }
                    else
                    {
                        curve_i_profile.BottomCurves.Add(extraCurve_i);
                    }
                }
                else
                {
                    if (extraCurve_i.IsCurvesSubsetOrEqual(topCurve))
                    {
                        var endPoints = CurveUtils.GetEndPoints(extraCurve_i);
                        // The endpoints are ordered along the top curve's direction, so the
                        // working top curve is moved to the far end of this horizontal stretch.
                        endPoints.Sort(new XYZ_ByDirectionComparer(topCurve_iVector));
                        var lastPoint = endPoints.LastOrDefault();
                        if (lastPoint != null)
                        {
                            topCurve_i = lastPoint.NewLineBound(CurveUtils.GetEndPoint(topCurve_i, 1));
                        }
                    }
                }
            }

            // Keeps a trailing piece that was never closed by a crossing, as long as it holds any
            // curve.
            if (curve_i_profile.AllCurves.Any())
            {
                res.Add(curve_i_profile);
            }
            return res;
        }
    }
}
