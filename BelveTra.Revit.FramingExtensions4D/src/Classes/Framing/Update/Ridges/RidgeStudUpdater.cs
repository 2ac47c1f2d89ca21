/*
 * Builds ridge lines at the top and bottom profile nodes of a framed wall and creates, moves or
 * removes the framing members placed on them. AutoCreateRidgeStuds runs CreateTopRidges, then
 * CreateBottomRidges, then SetHighestRidges. Each builder takes one end of a neighbouring
 * segment's plate insert curve, projects it onto the wall plane and intersects a vertical line
 * through it with the host profile to get the ridge line. CreateUpdateTopRidgeStuds and
 * CreateUpdateBottomRidgeStuds classify a node's ridge as corner or not, and as crossing an
 * opening or not; they then hand it to block, non-stepped or cripple updaters, or place a member
 * themselves through CreateUpdateRidge. Members live in the ridge's FramingBeamsMngr.FramingBeams,
 * addressed by a running index. The update methods and both ridge builders catch and discard every
 * exception, so a failure simply ends the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.DeleteRidge;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Utilities;
using BelveTra.Utilities.Comparers;
using BelveTra.Utilities.GenericUtils;
using BelveTra.Utilities.NumericalUtils;
using BelveTra.Revit.Extentions;
using Autodesk.Revit.DB.Structure;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils.StorageClasses;
using Ac.ProgressBar;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    /// <summary>
    /// _frame, _frameManager, _doc, _fv, _frameHost, _frameLevel and helpers such as
    /// GetInsertCurve, Get, IsRidgeOnCutByOpeningProfileEnds, GetNeededEndPontForProfileNode and
    /// the FixTop/FixBottom...WhenPushedToSide methods come from the base class chain. The base
    /// constructor runs first, so _frameManager is already set when this constructor reads the stud
    /// symbol.
    /// </summary>
    public class RidgeStudUpdater : RidgeUpdaterBase
    {
        #region Private
        /// <summary>
        /// Every member this class creates or relocates uses this symbol. Its GetB() value is also
        /// the unit for the sideways offsets in GetTopRidgeInsertLine, for both top and bottom
        /// ridges.
        /// </summary>
        private readonly FamilySymbol _ridgeSymbol;
        /// <summary>
        /// Insert curves and insert lines are tested against these boxes to decide whether a ridge
        /// crosses an opening. The same list also goes to the base constructor and to the block and
        /// corner cripple updaters.
        /// </summary>
        private readonly List<OrientedXYZBox> _openingBoxes;
        /// <summary>
        /// Readonly and set to true, so CreateUpdateRidge creates a member whenever the ridge has
        /// none at the current slot.
        /// </summary>
        private readonly bool createNewIfMissing = true;
        /// <summary>
        /// May be null; every call made on it goes through the null-conditional operator. It is
        /// handed to the block and corner cripple updaters, and it is told when a corner cripple
        /// ridge finds no opening edge along its cast.
        /// </summary>
        private DeleteRidgeReconnectPlates _deletedRidgeManager;
        #endregion

        #region Public Methods
        /// <summary>
        /// The stud symbol is read from _frameManager, which the base constructor has already
        /// assigned. openingBoxes is stored here as well as passed to the base.
        /// </summary>
        public RidgeStudUpdater(WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes, DeleteRidgeReconnectPlates deletedRidgeManager) : base(frameManager, openingBoxes)
        {
            _deletedRidgeManager = deletedRidgeManager;
            _ridgeSymbol = _frameManager.FramingSymbols.VerticalStudSymbol.Symbol;
            _openingBoxes = openingBoxes;
        }

        /// <summary>
        /// Updates the members on one top node's ridge. It picks the segment beside the node, finds
        /// the neighbour across it and builds the insert curve, then sorts the ridge into one of
        /// three paths. A corner ridge clear of openings goes to RidgeBlockUpdater. A plain ridge
        /// clear of openings goes to NonSteepedRidgeUpdater and gets a plate gap. A ridge whose
        /// insert curve crosses an opening is handled in the loop below. A deleted node only has
        /// its ridge members removed, and a null ridge or ridge curve does nothing.
        /// </summary>
        public void CreateUpdateTopRidgeStuds(Ridge ridge, TopProfileNode profileNode)
        {
            try
            {
                // Starts at -1 because it is pre-incremented when a slot is read, so the first
                // read is slot 0. CreateUpdateRidge receives the same value as totalCounter, which
                // keeps a newly created member in the slot it was looked up from.
                int beamIndex = -1;

                if (ridge != null)
                {
                    // Only a live node whose ridge has a curve gets members. A deleted node with a
                    // curve has them removed in the last branch, and a null curve leaves
                    // everything unchanged.
                    if (ridge.ProfileCurve != null && !profileNode.Deleted)
                    {

                        ProfileSegment topSegment1 = null;
                        var cutDirection = XYZ.BasisX;

                        // A left node cuts start-to-end and prefers its left segment. A missing or
                        // vertical segment (pitch equal to π/2 or 1.5π) is swapped for the right
                        // one only when the right one exists, so topSegment1 can still be vertical
                        // or null afterwards.
                        if (profileNode is TopLeftProfileNode)
                        {
                            cutDirection = _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();

                            topSegment1 = _frame.SearchTopProfileSegment(profileNode.LeftSegmentUID);

                            if (topSegment1 == null || topSegment1.Pitch.IsDoublesEqual(Math.PI / 2) || topSegment1.Pitch.IsDoublesEqual(Math.PI * 1.5))
                            {
                                var seg = _frame.SearchTopProfileSegment(profileNode.RightSegmentUID);

                                if (seg != null)
                                {
                                    topSegment1 = seg;
                                }
                            }
                        }
                        else
                        {
                            // Mirror of the left case: the cut runs end-to-start and the right
                            // segment is preferred, with the left one as the fallback under the
                            // same missing-or-vertical test.
                            cutDirection = _frame.CommonWallFrameInfo.EndToStartDirection.GetXYZ();

                            topSegment1 = _frame.SearchTopProfileSegment(profileNode.RightSegmentUID);

                            if (topSegment1 == null || topSegment1.Pitch.IsDoublesEqual(Math.PI / 2) || topSegment1.Pitch.IsDoublesEqual(Math.PI * 1.5))
                            {
                                var seg = _frame.SearchTopProfileSegment(profileNode.LeftSegmentUID);

                                if (seg != null)
                                {
                                    topSegment1 = seg;
                                }
                            }
                        }

                        // With isCornerRidge false the helper returns topSegment1 itself. A null
                        // topSegment1 throws inside it, and the outer catch then ends the whole
                        // call without touching any member.
                        ProfileSegment segmentForParameterValues = GetSegmentForParameterValues(profileNode, topSegment1, false);

                        if (segmentForParameterValues != null)
                        {
                            topSegment1 = segmentForParameterValues;
                        }

                        // The out value is true when topSegment1 is the node's right segment or
                        // matches neither UID, so the neighbour lies on the left; it drives the
                        // swap below.
                        ProfileSegment otherSegment = GetOtherTopSegment(_frame, profileNode, topSegment1, 
                            out bool otherUpdated);

                        // onLeftOrRight receives which end of topSegment1, 0 or 1, the insert
                        // curve was taken from. It is flipped below whenever the two segments are
                        // swapped.
                        var insertCurve = GetInsertCurve(ridge, profileNode, topSegment1, cutDirection, out int onLeftOrRight);
                        // Stays 2 only for a non-corner ridge clear of openings, and on that path
                        // it reaches the plate gap as CountOfRidgeBeams.
                        int numberOfRidges = 2;

                        bool needsSide = false;
                        // Tested on the insert curve before any sideways offset. The result alone
                        // decides between the cripple counts and the plain or corner counts.
                        bool notInterestectWithOpening = !OrientedXyzBoxUtils.IsLineIntersectingBoxes(insertCurve, _openingBoxes, true);
                        // A ridge counts as a corner ridge when the node asks for a vertical stud
                        // or either neighbouring segment is vertical. A missing otherSegment
                        // counts as not vertical.
                        bool isCornerRidge = profileNode.NeedsVerticalStud || (topSegment1.Pitch.Is90Or270Angle() || (otherSegment != null && otherSegment.Pitch.Is90Or270Angle()));
                        // Count selection, traced case by case. Crossing an opening at a corner
                        // sets needsSide and uses TopCornerCrippleRidgeCount. Crossing an opening
                        // elsewhere uses TopCrippleRidgeCount. A corner clear of openings uses
                        // TopCornerRidgeCount, and anything else stays at 2. needsSide is only
                        // ever true together with isCornerRidge.
                        if (!notInterestectWithOpening)
                        {
                            numberOfRidges = _frame.DefaultFrameInfo.RidgeSettings.RidgeSettings.TopCrippleRidgeCount;
                            needsSide = isCornerRidge;
                            if (needsSide)
                                numberOfRidges = _frame.DefaultFrameInfo.RidgeSettings.RidgeSettings.TopCornerCrippleRidgeCount;
                        }
                        else if (isCornerRidge)
                        {
                            numberOfRidges = _frame.DefaultFrameInfo.RidgeSettings.RidgeSettings.TopCornerRidgeCount;
                        }
                        // Derived from the configured count before corner ridges are excluded, so
                        // the swap below can still happen for a corner ridge whose count is above
                        // 1.
                        bool placeOnTwoSegments = numberOfRidges > 1;

                        ProfileSegment t1 = topSegment1;
                        ProfileSegment t2 = otherSegment;
                        // After this swap t1 is the left neighbour and t2 the right one, matching
                        // SegmentOnLeft and SegmentOnRight in the gap info. onLeftOrRight is
                        // flipped so it names t1's end: 1 becomes (1 + 1) % 2 = 0, and 0 becomes
                        // 1.
                        if (otherUpdated && placeOnTwoSegments && otherSegment != null)
                        {
                            SwapUtills.Swap(ref t1, ref t2);
                            onLeftOrRight = (onLeftOrRight + 1) % 2;
                        }

                        if (isCornerRidge)
                            placeOnTwoSegments = false;
                        
                        // The result is cast with as, so a segment that is not a TopProfileSegment
                        // becomes null here.
                        segmentForParameterValues = FixSegmentForParameterValuesWhenCornerRidge(isCornerRidge, topSegment1, otherSegment, segmentForParameterValues) as TopProfileSegment;

                        // Evaluated with the swapped pair and the flipped end index. When true,
                        // the loop removes the ridge members instead of placing any.
                        var ridgeOnTopOpeningEnds = IsRidgeOnCutByOpeningProfileEnds(onLeftOrRight, t1, t2);

                        XYZ predefinedPushDirection = null;
                        // Corner ridges clear of openings return here after RidgeBlockUpdater.
                        // Plain ridges clear of openings return after NonSteepedRidgeUpdater and a
                        // plate gap using SimpleTopPlateRidge. Only ridges whose insert curve
                        // crosses an opening reach the loop.
                        if (isCornerRidge && !needsSide)
                        {
                            RidgeBlockUpdater ridgeBlockUpdater = new RidgeBlockUpdater(_frameManager, _openingBoxes, _deletedRidgeManager);
                            ridgeBlockUpdater.CreateUpdate(ridge, profileNode,
                               _frame.DefaultFrameInfo.RidgeSettings.SteppedTopPlateRidge,
                                Get(t1, t2, profileNode, _fv.BottomToTop, _fv));
                            return;
                        }
                        else if (!isCornerRidge && notInterestectWithOpening)
                        {
                            var nonsteepedRidgeUpdater = new NonSteepedRidgeUpdater(_frameManager,
                                FrameBoxes.GetBoxes(_frameManager), _frame.DefaultFrameInfo.RidgeSettings.SimpleTopPlateRidge);
                            nonsteepedRidgeUpdater.CreateUpdate(ridge, profileNode);

                            if (!isCornerRidge)
                            {
                                var ridgeGapUpdater =
                                      new PlatesGapWhenRidgesBetweenCustomManager(_frameManager);
                                ridgeGapUpdater.CreateUpdateRidgeGap(new RidgeGapInfo()
                                {
                                    CountOfRidgeBeams = numberOfRidges,
                                    SegmentOnRight = t2,
                                    SegmentOnLeft = t1,
                                    Ridge = ridge,
                                    RidgeBlock = _frame.DefaultFrameInfo.RidgeSettings.SimpleTopPlateRidge
                                });
                            }

                            return;
                        }
                        numberOfRidges = 1;
                        for (int i = 0; i < numberOfRidges; i++)
                        {
                            // With one member and i = 0, the odd-count clause gives true. For two
                            // members, i = 0 is left and i = 1 is right. For three, i = 0 (the
                            // centre) and i = 1 are left and i = 2 is right.
                            bool moveToLeft = (numberOfRidges.IsEven() && i.IsEven()) ||
                                              (numberOfRidges.IsOdd() && (i.IsOdd() || i == 0));

                            // True selects the right-hand segment t2. The insert curve is then
                            // rebuilt on t2 with the cut direction reversed and the opposite end
                            // index, and t2 supplies the parameter values.
                            var aMoveToLeft = !moveToLeft;
                            if (placeOnTwoSegments)
                            {
                                
                                if (aMoveToLeft)
                                {
                                    insertCurve = GetInsertCurve(ridge, profileNode, t2, cutDirection.Negate(), out _, (onLeftOrRight + 1) % 2);
                                    segmentForParameterValues = GetSegmentForParameterValues(profileNode, t2, isCornerRidge);
                                }
                                else
                                {
                                    segmentForParameterValues = GetSegmentForParameterValues(profileNode, t1, isCornerRidge);
                                }
                            }

                            // Shifts the curve sideways by multiples of the symbol width when more
                            // than one member is placed; a single member gets the curve unchanged.
                            var insertLine = GetTopRidgeInsertLine(insertCurve,
                                numberOfRidges, i, predefinedPushDirection);

                            // A side-shifted line is refitted against the plate curve of the
                            // segment it moved towards; a single member keeps its line.
                            if (numberOfRidges > 1)
                            {
                                if (aMoveToLeft)
                                {
                                    insertLine =
                                        FixTopRidgeCurveWhenPushedToSide(insertLine, GetTopSegmentCurve(t2), profileNode.Ridge);
                                }
                                else
                                {
                                    insertLine =
                                       FixTopRidgeCurveWhenPushedToSide(insertLine, GetTopSegmentCurve(t1), profileNode.Ridge);
                                }
                            }

                            FamilyInstance beam = null;

                            try
                            {
                                // Reads the next stored member. A missing slot or a failed lookup
                                // throws, the exception is discarded and beam stays null, which
                                // makes CreateUpdateRidge create a new member.
                                beam = ridge.ProfileCurve.FramingBeamsMngr.FramingBeams[++beamIndex].GetBeam(_doc) as FamilyInstance;
                            }
                            catch { }

                            // A locked member is left exactly as it is. When the ridge sits on the
                            // ends of a profile cut by an opening, the branch below removes its
                            // members instead of placing any.
                            if (!ridgeOnTopOpeningEnds && !beam.IsBeamLocked())
                            {
                                var rotate180 = GetRotate180(placeOnTwoSegments, numberOfRidges, i, moveToLeft);

                                // The side-shifted line is tested again. If it is clear of
                                // openings it is placed directly, with segmentForParameterValues
                                // as the top values and no bottom values.
                                if (!OrientedXyzBoxUtils.IsLineIntersectingBoxes(insertLine, _openingBoxes, true))
                                {
                                    CreateUpdateRidge(ridge, profileNode, beam,
                                        insertLine, segmentForParameterValues, null,
                                        true, true, beamIndex,
                                        rotate180, GetRidgeSide(moveToLeft, numberOfRidges, i));
                                }
                                else if (_frame.DefaultFrameInfo.RidgeSettings.IsTopCrippleOrCornerCripple())
                                {
                                    // Casts downward from the line's end point 1 against openings
                                    // and elements. If the overlay manager or its intersector is
                                    // null, the result is null and the miss branch runs.
                                    var intersecteePoint = OpeningUpdater.OverlayManagerSingelton?.Intersector?.IntersectWithElementOrOpeningEdgeHeader(insertLine.GetEndPoint(1),
                                        _frame.CommonWallFrameInfo.FrameV.BottomToTop.Negate(), string.Empty, StudType.RidgeStud,
                                        _frame.CommonWallFrameInfo.FrameV.Normal, false);

                                    if (intersecteePoint != null)
                                    {
                                        // Corner cripples go to CornerCrippleRidgeUpdaterCustom
                                        // with the stepped top block. Other cripples go to
                                        // TopCrippleRidgeUpdater with the cripple block. Both
                                        // receive the hit point.
                                        if (needsSide)
                                        {
                                            CornerCrippleRidgeUpdaterCustom cornerCrippleRidgeUpdater = new CornerCrippleRidgeUpdaterCustom(_frameManager, _openingBoxes, intersecteePoint, _deletedRidgeManager);
                                            cornerCrippleRidgeUpdater.CreateUpdate(ridge, profileNode,
                                              _frame.DefaultFrameInfo.RidgeSettings.SteppedTopPlateRidge, Get(t1, t2, 
                                              profileNode, _fv.BottomToTop, _fv));
                                        }
                                        else
                                        {
                                            TopCrippleRidgeUpdater topCrippleRidgeUpdater = new TopCrippleRidgeUpdater(_frameManager,
                                                FrameBoxes.GetBoxes(_frameManager), intersecteePoint,
                                                _frame.DefaultFrameInfo.RidgeSettings.CrippleTopPlateRidge);
                                            topCrippleRidgeUpdater.CreateUpdate(ridge, profileNode);
                                        }
                                    }
                                    else
                                    {
                                        // With no hit, only corner cripples report the miss to the
                                        // delete manager, passing the stepped block and the
                                        // current layer width. Any exception there is discarded,
                                        // and no member is removed on this path.
                                        if (needsSide)
                                        {
                                            try
                                            {
                                                _deletedRidgeManager?.CornerCrippleRidgeMissesOpeningBottom(insertCurve, Get(t1, t2, profileNode, _fv.BottomToTop, _fv), _frame.DefaultFrameInfo.RidgeSettings.SteppedTopPlateRidge.Block, _frame.GetCurrentLayerWidth());
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                else
                                {
                                    // The line crosses an opening and the settings allow no
                                    // cripple, so the members on the ridge's profile curve are
                                    // removed.
                                    ridge.ProfileCurve.RemoveAllBeams(_doc);
                                }
                            }
                            else if (ridgeOnTopOpeningEnds)
                            {
                                // This branch calls RemoveAllBeams on the ridge object itself,
                                // whereas the no-cripple branch calls it on the profile curve.
                                ridge.RemoveAllBeams(_doc);
                            }
                        }

                        // needsSide implies isCornerRidge, so this runs for every non-corner ridge
                        // that reached the loop. It uses the cripple block rather than the simple
                        // one.
                        if (!needsSide && !isCornerRidge)
                        {
                            var ridgeGapUpdater =
                                   new PlatesGapWhenRidgesBetweenCustomManager(_frameManager);
                            ridgeGapUpdater.CreateUpdateRidgeGap(new RidgeGapInfo()
                            {
                                CountOfRidgeBeams = numberOfRidges,
                                SegmentOnRight = t2,
                                SegmentOnLeft = t1,
                                Ridge = ridge,
                                RidgeBlock = _frame.DefaultFrameInfo.RidgeSettings.CrippleTopPlateRidge
                            });
                        }
                    }
                    else if (ridge.ProfileCurve != null && profileNode.Deleted)
                    {
                        ridge.RemoveAllBeams(_doc);
                    }                    
                }
            }
            catch { }
        }

        /// <summary>
        /// Finds the segment across the node from topSegment1. If topSegment1 is the left segment,
        /// the node's right segment is used and otherIsOnLeft becomes false. If it is the right
        /// segment, the left one is used and the flag stays true. When the node lacks that UID, the
        /// next or previous entry in the top plate segment list stands in. A topSegment1 that
        /// matches neither UID gives null with the flag true.
        /// </summary>
        private static ProfileSegment GetOtherTopSegment(TotalFrame frame, TopProfileNode profileNode, 
            ProfileSegment topSegment1, out bool otherIsOnLeft)
        {
            ProfileSegment topSegment2 = null;

            otherIsOnLeft = true;

            if (topSegment1.UID == profileNode.LeftSegmentUID)
            {
                otherIsOnLeft = false;
                topSegment2 = frame.SearchTopProfileSegment(profileNode.RightSegmentUID);

                if (topSegment2 == null)
                {
                    var segs = frame.GetTopPlateSegments();
                    int i1 = segs.FindIndex(x => x.UID == topSegment1.UID);

                    // An index past either end of the list throws; the exception is discarded and
                    // the result stays null.
                    try
                    {
                        topSegment2 = segs[i1 + 1];
                    }
                    catch { }
                }
            }
            else if (topSegment1.UID == profileNode.RightSegmentUID)
            {
                topSegment2 = frame.SearchTopProfileSegment(profileNode.LeftSegmentUID);

                if (topSegment2 == null)
                {
                    var segs = frame.GetTopPlateSegments();
                    int i1 = segs.FindIndex(x => x.UID == topSegment1.UID);

                    try
                    {
                        topSegment2 = segs[i1 - 1];
                    }
                    catch { }
                }
            }

            return topSegment2;
        }

        /// <summary>
        /// Picks the segment whose values drive the member. For a corner ridge, the non-vertical
        /// neighbour wins. Then, for any ridge with both neighbours, a neighbour passing
        /// Is0Or360Angle gives way to the other one unless that other is vertical. Later checks
        /// override earlier ones, so two flat neighbours yield topSegment1, and so do two vertical
        /// ones. Example: pitches 0 and 0.6 yield the 0.6 segment, in either order.
        /// </summary>
        private static ProfileSegment FixSegmentForParameterValuesWhenCornerRidge(bool isCornerRidge,
            ProfileSegment topSegment1,
            ProfileSegment topSegment2,
            ProfileSegment segmentForParameterValues)
        {
            if (isCornerRidge)
            {
                if (topSegment1.Pitch.Is90Or270Angle() && topSegment2 != null)
                {
                    segmentForParameterValues = topSegment2;
                }

                if (topSegment2 != null && topSegment2.Pitch.Is90Or270Angle())
                {
                    segmentForParameterValues = topSegment1;
                }
            }

            if (topSegment1 != null && topSegment2 != null)
            {

                if (topSegment1.Pitch.Is0Or360Angle() && !topSegment2.Pitch.Is90Or270Angle())
                {
                    segmentForParameterValues = topSegment2;
                }

                if (topSegment2.Pitch.Is0Or360Angle() && !topSegment1.Pitch.Is90Or270Angle())
                {
                    segmentForParameterValues = topSegment1;
                }
            }

            return segmentForParameterValues;
        }

        /// <summary>
        /// Center is returned only for the first member of an odd count; otherwise moveToLeft picks
        /// Left or Right. For three members: i = 0 is Center, i = 1 is Left and i = 2 is Right.
        /// </summary>
        private FrameSide GetRidgeSide(bool moveToLeft, int numberOfRidges, int i)
        {
            bool needsMiddle = numberOfRidges.IsOdd() && i == 0;

            if (!needsMiddle)
            {
                if (moveToLeft)
                {
                    return FrameSide.Left;
                }
                else
                    return FrameSide.Right;
            }
            else
                return FrameSide.Center;
        }

        /// <summary>
        /// Outside the steel tool, or when not placing on two segments, the result is the Rotate180
        /// setting. Otherwise numeral counts which pair the member belongs to, and an even numeral
        /// switches to Rotate180Second. The two negations cancel for left members and leave one
        /// negation for right members, so right members get the opposite of the chosen setting.
        /// </summary>
        private bool GetRotate180(bool placeOnTwoSegments, int numberOfRidges,
            int i, bool moveToLeft)
        {
            bool rotate = _frame.GetDefaultFrameInfo().RidgeSettings.RidgeSettings.Rotate180;

            if (placeOnTwoSegments && GLOBAL_STATE.IsSteelTool())
            {
                // Traced: i = 0 gives 1 and i = 1 gives 1. i = 2 gives 2 for four members and 1
                // for three. i = 3 gives 2. Members therefore come in pairs that alternate between
                // the two settings.
                int numeral;
                if (i == 0)
                {
                    numeral = 1;
                }
                else if (i.IsEven())
                {
                    if (numberOfRidges.IsEven())
                    {
                        numeral = i / 2 + 1;
                    }
                    else
                    {
                        numeral = i / 2;
                    }
                }
                else
                {
                    numeral = (i + 1) / 2;
                }


                if (numeral.IsEven())
                {
                    rotate = _frame.GetDefaultFrameInfo().RidgeSettings.RidgeSettings.Rotate180Second;
                }

                if (moveToLeft)
                {
                    rotate = !rotate;
                }

                rotate = !rotate;
            }

            return rotate;
        }

        /// <summary>
        /// Keeps currentSegment unless it carries no member and the ridge is a corner. In that case
        /// it tries the node's left segment and, if that still has no member, the right one. A
        /// missing segment throws on GetAllBeams, and the exception is discarded. The result can be
        /// a segment with no member, or null when the right segment is missing. A null
        /// currentSegment throws to the caller.
        /// </summary>
        private ProfileSegment GetSegmentForParameterValues(TopProfileNode profileNode,
            ProfileSegment currentSegment, bool isCornerRidge)
        {
            ProfileSegment segmentForParameterValues = currentSegment;
            var beam = currentSegment.GetAllBeams(_doc).FirstOrDefault();

            if (beam == null && isCornerRidge)
            {
                try
                {
                    segmentForParameterValues =
                    _frame.SearchTopProfileSegment(profileNode.LeftSegmentUID);
                    beam =
                        segmentForParameterValues.GetAllBeams(_doc).FirstOrDefault();
                }
                catch { }

                if (beam == null)
                {
                    try
                    {

                        segmentForParameterValues =
                    _frame.SearchTopProfileSegment(profileNode.RightSegmentUID);
                        beam =
                            segmentForParameterValues.GetAllBeams(_doc).FirstOrDefault();
                    }
                    catch { }
                }
            }

            return segmentForParameterValues;
        }

        /// <summary>
        /// Offsets use B = _ridgeSymbol.GetB() along FrameV.LeftToRight, negated for the left side.
        /// Even count: even i goes left by (i + 1)·B/2 and odd i goes right by i·B/2, so with B =
        /// 0.15, two members sit 0.075 either side and four sit at ±0.075 and ±0.225. Odd count: i
        /// = 0 stays put, while odd i goes left and even i goes right by ((i + 1) / 2)·B with
        /// integer division, so i = 1 and i = 2 sit at −B and +B. A push direction replaces this
        /// with i·B along that vector.
        /// </summary>
        private Line GetTopRidgeInsertLine(Line insertCurve, int numberOfRidges,
            int i, XYZ predefinedPushDirection)
        {
            if (numberOfRidges > 1)
            {
                if (predefinedPushDirection == null)
                {
                    if (numberOfRidges % 2 == 0)
                    {
                        if (i % 2 == 0)
                        {
                            return
                                insertCurve.CreateTransformed(
                                    Transform.CreateTranslation(
                                        _frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate() *
                                        (((i + 1) * _ridgeSymbol.GetB()) / 2))) as Line;
                        }
                        else
                            return
                               insertCurve.CreateTransformed(
                                   Transform.CreateTranslation(
                                       _frame.CommonWallFrameInfo.FrameV.LeftToRight *
                                       ((i * _ridgeSymbol.GetB()) / 2))) as Line;
                    }
                    else
                    {
                        if (i == 0)
                        {
                            return insertCurve;
                        }
                        else if (i % 2 == 1)
                        {
                            return
                                insertCurve.CreateTransformed(
                                    Transform.CreateTranslation(
                                        _frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate() *
                                        ((((i + 1) / 2) * _ridgeSymbol.GetB())))) as Line;
                        }
                        else
                            return
                                insertCurve.CreateTransformed(
                                    Transform.CreateTranslation(
                                        _frame.CommonWallFrameInfo.FrameV.LeftToRight *
                                        ((((i + 1) / 2) * _ridgeSymbol.GetB())))) as Line;
                    }
                }
                else
                {
                    return insertCurve.CreateTransformed(Transform.CreateTranslation(predefinedPushDirection * (i * _ridgeSymbol.GetB()))) as Line;
                }
            }
            else
                return insertCurve;
        }

        /// <summary>
        /// Moves an existing member to insertCurve or creates a new one, then sets shared
        /// parameters, rotation, roof slope and, optionally, the side parameter. An existing member
        /// keeps its slot, and a new one is stored at totalCounter. Returns the member, or null
        /// when none exists after the create step, in which case nothing else is set.
        /// </summary>
        private FamilyInstance CreateUpdateRidge(Ridge ridge,
            ProfileNode profileNode,
            FamilyInstance beam,
            Line insertCurve,
            ProfileSegment segmentForParameterValues,
            ProfileSegment segmentForParameterValuesBottom,
            bool attacesToBottom,
            bool attacesToTop,
            int totalCounter, bool rotate180,
            FrameSide side)
        {
            // Read once and passed to both the relocation call and the creation call.
            bool disallowJoins = _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;

            if (beam != null)
            {
                UtilsWallPlus.AssignLocationCurve(beam, insertCurve, _ridgeSymbol, ridge.ProfileCurve.FramingBeamsMngr, disallowJoins);
            }
            else
            {
                if (createNewIfMissing)
                {
                    beam = BeamCreator.CreateBeam(_frame.GetCreateBeamData(),
                         _frameHost.UniqueId, _doc,
                         _ridgeSymbol, _frameLevel,
                         insertCurve, disallowJoins);

                    // Stored under totalCounter, the index the caller just read, so the next
                    // update finds this member in the same slot.
                    ridge.ProfileCurve.FramingBeamsMngr.FramingBeams[totalCounter] =
                        new FramingBeam(beam, "");
                }

            }

            if (beam != null)
            {
                BeamCreator.SetCenterAndOtherCommonParameters(
                    beam, _frame.GetCreateBeamData(), false);

                // In the steel tool, RotateRidge gets the first attempt, and the rotate180 flag is
                // used only when it reports no rotation. Elsewhere rotate180 always decides.
                if (GLOBAL_STATE.IsSteelTool())
                {
                    bool _rotated = RotateRidge(profileNode, beam);
                    if (!_rotated)
                    {
                        CommonTypeInfoBase.RotateBeamRevit(_frame.GetCreateBeamData(),
                            beam, _frame.CommonWallFrameInfo.FrameV.LeftToRight, rotate180);
                    }
                }
                else
                {
                    CommonTypeInfoBase.RotateBeamRevit(_frame.GetCreateBeamData(), beam,
                        _frame.CommonWallFrameInfo.FrameV.LeftToRight, rotate180);
                }

                // Top nodes pass the segment as top values and fix the top attachment to true.
                // Bottom nodes pass it in the bottom slot and fix the bottom attachment to true.
                // Both callers in this class pass true for both flags.
                if (profileNode is TopProfileNode)
                {
                    BeamCreator.SetRoofSlope(beam,
                        ridge, _frame, ExtendEndsData.GetDefault(), attacesToBottom, true,
                        segmentForParameterValues);
                }
                else
                {
                    BeamCreator.SetRoofSlope(beam,
                       ridge, _frame, ExtendEndsData.GetDefault(), true, attacesToTop,
                       null, segmentForParameterValuesBottom);
                }

                // Written only when the tool setting asks for it; Center comes from GetRidgeSide
                // for the middle member of an odd count.
                if (_frame.CommonWallFrameInfo.ToolsSettings.WriteLeftRightToRightSideRotateType)
                {
                    VerticalFrameSegment.SetSideParameterToBeam(beam, side);
                }
            }

            return beam;
        }
        #endregion


        #region Bottom
        /// <summary>
        /// Bottom counterpart of CreateUpdateTopRidgeStuds with the same flow. It differs in the
        /// segment lookups, the bottom ridge settings and blocks, the negated up vector handed to
        /// Get and the upward cast from the line's end point 0. It also removes the ridge members
        /// when a cripple finds no opening edge.
        /// </summary>
        public void CreateUpdateBottomRidgeStuds(Ridge ridge, BottomProfileNode profileNode)
        {
            try
            {
                int beamIndex = -1;

                if (ridge != null)
                {
                    if (ridge.ProfileCurve != null && !profileNode.Deleted)
                    {

                        ProfileSegment segment = null;
                        var cutDirection = XYZ.BasisX;
                        // Passed by reference; it stays true unless FindOtherSegmentBottom finds
                        // that segment is the node's left one.
                        var otherIsOnLeft = true;

                        // Same preference as the top method, but the vertical test uses
                        // Is90Or270Angle, and the fallback is taken only when the other segment
                        // exists.
                        if (profileNode is BottomLeftProfileNode)
                        {
                            cutDirection = _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                            segment = _frame.SearchBottomProfileSegment(profileNode.LeftSegmentUID);

                            if (segment == null || segment.Pitch.Is90Or270Angle())
                            {
                                var seg = _frame.SearchBottomProfileSegment(profileNode.RightSegmentUID);

                                if (seg != null)
                                {
                                    segment = seg;
                                }
                            }
                        }
                        else
                        {
                            cutDirection = _frame.CommonWallFrameInfo.EndToStartDirection.GetXYZ();
                            segment = _frame.SearchBottomProfileSegment(profileNode.RightSegmentUID);

                            if (segment == null || segment.Pitch.Is90Or270Angle())
                            {
                                var seg = _frame.SearchBottomProfileSegment
                                    (profileNode.LeftSegmentUID);

                                if (seg != null)
                                {
                                    segment = seg;
                                }
                            }
                        }

                        // Returns segment itself because isCornerRidge is false. A null segment
                        // throws, and the outer catch ends the call.
                        ProfileSegment segmentForParameterValues = GetSegmentForParameterValues(profileNode, segment, false);

                        if (segmentForParameterValues != null)
                        {
                            segment = segmentForParameterValues;
                        }
                        ProfileSegment otherSegment = FindOtherSegmentBottom(_frame, profileNode, segment, ref otherIsOnLeft);
                        int onLeftOrRight;

                        var insertCurve = GetInsertCurve(ridge, profileNode, segment, cutDirection, out onLeftOrRight);
                        int numberOfRidges = 2;

                        bool needsSide = false;
                        bool notInterestectWithOpening = !OrientedXyzBoxUtils.IsLineIntersectingBoxes(insertCurve, _openingBoxes, true);
                        bool isCornerRidge = profileNode.NeedsVerticalStud || segment.Pitch.Is90Or270Angle() || (otherSegment != null && otherSegment.Pitch.Is90Or270Angle());
                        // Same count selection as the top method, using the Bottom settings.
                        // Crossing an opening uses the cripple counts, a corner clear of openings
                        // uses BottomCornerRidgeCount, and a plain ridge stays at 2.
                        if (!notInterestectWithOpening)
                        {
                            numberOfRidges = _frame.DefaultFrameInfo.RidgeSettings.RidgeSettings.BottomCrippleRidgeCount;
                            needsSide = isCornerRidge;
                            if (needsSide)
                                numberOfRidges = _frame.DefaultFrameInfo.RidgeSettings.RidgeSettings.BottomCornerCrippleRidgeCount;
                        }
                        else if (isCornerRidge)
                        {
                            numberOfRidges = _frame.DefaultFrameInfo.RidgeSettings.RidgeSettings.BottomCornerRidgeCount;
                        }

                        bool placeOnTwoSegments = numberOfRidges > 1;

                        ProfileSegment s1 = segment;
                        ProfileSegment s2 = otherSegment;
                        // Same swap as the top method: afterwards s1 is the left neighbour, s2 the
                        // right one, and onLeftOrRight names s1's end.
                        if (otherIsOnLeft && placeOnTwoSegments && otherSegment != null)
                        {
                            SwapUtills.Swap(ref s1, ref s2);
                            onLeftOrRight = (onLeftOrRight + 1) % 2;
                        }

                        if (isCornerRidge)
                            placeOnTwoSegments = false;

                        segmentForParameterValues = FixSegmentForParameterValuesWhenCornerRidge(isCornerRidge, segment, otherSegment, segmentForParameterValues) as BottomProfileSegment;

                        var ridgeOnTopOpeningEnds = IsRidgeOnCutByOpeningProfileEnds(onLeftOrRight, s1, s2);

                        XYZ predefinedPushDirection = null;

                        // Corner ridges clear of openings go to RidgeBlockUpdater with the stepped
                        // bottom block and the negated up vector. Plain ridges clear of openings
                        // go to NonSteepedRidgeUpdater and always get a plate gap with the simple
                        // bottom block. Only ridges crossing an opening continue.
                        if (isCornerRidge && !needsSide)
                        {
                            RidgeBlockUpdater ridgeBlockUpdater = new RidgeBlockUpdater(_frameManager, _openingBoxes, _deletedRidgeManager);
                            ridgeBlockUpdater.CreateUpdate(ridge, profileNode,
                                _frame.DefaultFrameInfo.RidgeSettings.SteppedBottomPlateRidge,
                                Get(s1, s2, profileNode, _fv.BottomToTop.Negate(), _fv));
                            return;
                        }
                        else if (!isCornerRidge && notInterestectWithOpening)
                        {
                            var nonsteepedRidgeUpdater = new NonSteepedRidgeUpdater(_frameManager,
                                FrameBoxes.GetBoxes(_frameManager), _frame.DefaultFrameInfo.RidgeSettings.SimpleBottomPlateRidge);
                            nonsteepedRidgeUpdater.CreateUpdate(ridge, profileNode);

                            var ridgeGapUpdater =
                                 new PlatesGapWhenRidgesBetweenCustomManager(_frameManager);
                            ridgeGapUpdater.CreateUpdateRidgeGap(new RidgeGapInfo()
                            {
                                CountOfRidgeBeams = numberOfRidges,
                                SegmentOnRight = s2,
                                SegmentOnLeft = s1,
                                Ridge = ridge,
                                RidgeBlock = _frame.DefaultFrameInfo.RidgeSettings.SimpleBottomPlateRidge
                            });

                            return;
                        }

                        numberOfRidges = 1;
                        for (int i = 0; i < numberOfRidges; i++)
                        {
                            // Same left/right rule as the top loop, written with modulo; one
                            // member at i = 0 counts as a left member.
                            bool moveToLeft = (numberOfRidges % 2 == 0 && i % 2 == 0) ||
                                              (numberOfRidges % 2 == 1 && (i % 2 == 1 || i == 0));
                            var aMoveToLeft = !moveToLeft;
                            if (placeOnTwoSegments)
                            {

                                if (aMoveToLeft)
                                {
                                    insertCurve = GetInsertCurve(ridge, profileNode, s2, cutDirection.Negate(), out _, (onLeftOrRight + 1) % 2);
                                    segmentForParameterValues = GetSegmentForParameterValues(profileNode, s2, isCornerRidge);
                                }
                                else
                                {
                                    segmentForParameterValues = GetSegmentForParameterValues(profileNode, s1, isCornerRidge);
                                }
                            }

                            // The top helper is reused because its offsets run horizontally along
                            // FrameV.LeftToRight and do not depend on top or bottom.
                            var insertLine = GetTopRidgeInsertLine(insertCurve,
                                numberOfRidges, i, predefinedPushDirection);

                            if (numberOfRidges > 1)
                            {
                                if (aMoveToLeft)
                                {
                                    insertLine =
                                        FixBottomRidgeCurveWhenPushedToSide(insertLine, GetBottomSegmentCurve(s2), profileNode.Ridge);
                                }
                                else
                                {
                                    insertLine =
                                       FixBottomRidgeCurveWhenPushedToSide(insertLine, GetBottomSegmentCurve(s1), profileNode.Ridge);
                                }
                            }

                            FamilyInstance beam = null;
                            try
                            {
                                // Same slot read as the top loop; a failed read leaves beam null,
                                // so a new member is created.
                                beam = ridge.ProfileCurve.FramingBeamsMngr.FramingBeams[++beamIndex].GetBeam(_doc) as FamilyInstance;
                            }
                            catch { }

                            if (!ridgeOnTopOpeningEnds && !beam.IsBeamLocked())
                            {

                                var rotate180 = GetRotate180(placeOnTwoSegments, numberOfRidges, i, moveToLeft);

                                if (!OrientedXyzBoxUtils.IsLineIntersectingBoxes(insertLine, _openingBoxes, true))
                                {
                                    // Bottom values travel in the segmentForParameterValuesBottom
                                    // slot, and the top slot is null.
                                    CreateUpdateRidge(ridge, profileNode, beam,
                                        insertLine, null, segmentForParameterValues,
                                        true, true, beamIndex,
                                        rotate180, GetRidgeSide(moveToLeft, numberOfRidges, i));
                                }
                                else if (_frame.DefaultFrameInfo.RidgeSettings.IsBottomCrippleOrCornerCripple())
                                {
                                    // Stays true when the cast finds nothing, so after any corner
                                    // cripple miss report, the ridge profile curve's members are
                                    // removed. The top method leaves them in place in that case.
                                    bool notSet = true;
                                    // Casts upward from the line's end point 0, using the host's
                                    // Fv.Normal rather than the frame's FrameV.Normal.
                                    var intersecteePoint = OpeningUpdater.OverlayManagerSingelton?.Intersector?.IntersectWithElementOrOpeningEdgeHeader(insertLine.GetEndPoint(0),
                                        _frame.CommonWallFrameInfo.FrameV.BottomToTop, string.Empty, StudType.RidgeStud,
                                        _frameHost.Fv.Normal, false);

                                    if (intersecteePoint != null)
                                    {
                                        notSet = false;
                                        if (needsSide)
                                        {
                                            CornerCrippleRidgeUpdaterCustom cornerCrippleRidgeUpdater = new CornerCrippleRidgeUpdaterCustom(_frameManager, _openingBoxes, intersecteePoint, _deletedRidgeManager);
                                            cornerCrippleRidgeUpdater.CreateUpdate(ridge, profileNode,
                                              _frame.DefaultFrameInfo.RidgeSettings.SteppedBottomPlateRidge, Get(s1, s2, 
                                              profileNode, _fv.BottomToTop.Negate(), _fv));
                                        }
                                        else
                                        {
                                            BottomCrippleRidgeUpdater bottomCrippleRidgeUpdater = new BottomCrippleRidgeUpdater(_frameManager,
                                                FrameBoxes.GetBoxes(_frameManager), intersecteePoint,
                                                _frame.DefaultFrameInfo.RidgeSettings.CrippledBottomPlateRidge);
                                            bottomCrippleRidgeUpdater.CreateUpdate(ridge, profileNode);
                                        }
                                    }
                                    else
                                    {
                                        if (needsSide)
                                        {
                                            try
                                            {
                                                _deletedRidgeManager?.CornerCrippleRidgeMissesOpeningBottom(insertCurve, Get(s1, s2, profileNode, _fv.BottomToTop.Negate(), _fv), _frame.DefaultFrameInfo.RidgeSettings.SteppedBottomPlateRidge.Block, _frame.GetCurrentLayerWidth());
                                            }
                                            catch { }
                                        }
                                    }

                                    if (notSet)
                                    {
                                        ridge.ProfileCurve.RemoveAllBeams(_doc);
                                    }
                                }
                            }
                            else if (ridgeOnTopOpeningEnds)
                            {
                                ridge.RemoveAllBeams(_doc);
                            }
                        }


                        // As on top, needsSide implies isCornerRidge, so every non-corner ridge
                        // that reached the loop gets a plate gap with the crippled bottom block.
                        if (!needsSide && !isCornerRidge)
                        {
                            var ridgeGapUpdater =
                                 new PlatesGapWhenRidgesBetweenCustomManager(_frameManager);
                            ridgeGapUpdater.CreateUpdateRidgeGap(new RidgeGapInfo()
                            {
                                CountOfRidgeBeams = numberOfRidges,
                                SegmentOnRight = s2,
                                SegmentOnLeft = s1,
                                Ridge = ridge,
                                RidgeBlock = _frame.DefaultFrameInfo.RidgeSettings.CrippledBottomPlateRidge
                            });
                        }
                    }
                    else if (ridge.ProfileCurve != null && profileNode.Deleted)
                    {
                        ridge.RemoveAllBeams(_doc);
                    }

                }
            }
            catch { }
        }

        /// <summary>
        /// Bottom version of GetOtherTopSegment, using GetBottomPlateSegments(true) for the
        /// fallback. The flag is a ref argument and is only ever set to false, on a left match. The
        /// whole body is wrapped, so any failure, including a null segment, returns null.
        /// </summary>
        private static ProfileSegment FindOtherSegmentBottom(TotalFrame frame,
            BottomProfileNode profileNode, ProfileSegment topSegment1, ref bool otherIsOnLeft)
        {
            ProfileSegment topSegment2 = null;

            try
            {
                if (topSegment1.UID == profileNode.LeftSegmentUID)
                {
                    otherIsOnLeft = false;
                    topSegment2 = frame.SearchBottomProfileSegment(profileNode.RightSegmentUID);

                    if (topSegment2 == null)
                    {
                        var segs = frame.GetBottomPlateSegments(true);
                        int i1 = segs.FindIndex(x => x.UID == topSegment1.UID);

                        try
                        {
                            topSegment2 = segs[i1 + 1];
                        }
                        catch { }
                    }
                }
                else if (topSegment1.UID == profileNode.RightSegmentUID)
                {
                    topSegment2 = frame.SearchBottomProfileSegment(profileNode.LeftSegmentUID);

                    if (topSegment2 == null)
                    {
                        var segs = frame.GetBottomPlateSegments(true);
                        int i1 = segs.FindIndex(x => x.UID == topSegment1.UID);

                        try
                        {
                            topSegment2 = segs[i1 - 1];
                        }
                        catch { }
                    }
                }
            }
            catch { }

            return topSegment2;
        }

        /// <summary>
        /// Same fallback as the top overload, but with bottom segment lookups. The node's left
        /// segment and then its right one are tried, only for a corner ridge whose segment has no
        /// member.
        /// </summary>
        private ProfileSegment GetSegmentForParameterValues(BottomProfileNode profileNode,
            ProfileSegment currentSegment, bool isCornerRidge)
        {
            ProfileSegment segmentForParameterValues = currentSegment;
            var beam = currentSegment.GetAllBeams(_doc).FirstOrDefault();

            if (beam == null && isCornerRidge)
            {
                try
                {
                    segmentForParameterValues =
                    _frame.SearchBottomProfileSegment(profileNode.LeftSegmentUID);
                    beam =
                        segmentForParameterValues.GetAllBeams(_doc).FirstOrDefault();
                }
                catch { }

                if (beam == null)
                {
                    try
                    {

                        segmentForParameterValues =
                    _frame.SearchBottomProfileSegment(profileNode.RightSegmentUID);
                        beam =
                            segmentForParameterValues.GetAllBeams(_doc).FirstOrDefault();
                    }
                    catch { }
                }
            }

            return segmentForParameterValues;
        }
        #endregion

        /// <summary>
        /// Runs the top builder, then the bottom builder, then SetHighestRidges, which reads the
        /// ridge curves both builders have set.
        /// </summary>
        public void AutoCreateRidgeStuds(CurveArray profile)
        {
            CreateTopRidges();

            var all1 = new List<OrientedXYZBox>();
            all1.AddRange(_openingBoxes);


            var b = OrientedXyzBoxUtils.GetRidgeBoxes(_doc, _frame.TopProfileNodes,
                _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                _frame.CommonWallFrameInfo.FrameV.Normal,
                _frameHost);

            all1.AddRange(b);


            CreateBottomRidges();

            SetHighestRidges(_frame);
        }

        /// <summary>
        /// Flags top nodes whose ridge end point lies highest along FrameV.BottomToTop, measured
        /// from the origin, and bottom nodes whose ridge end point lies lowest; both use
        /// IsHighestRidge. Heights are grouped with DoubleEqualityComparer, so every node tied at
        /// the extreme is flagged: top heights 3.0, 4.2 and 4.2 flag both 4.2 nodes. Nodes outside
        /// that group keep whatever flag they had. Nodes without a ridge curve are ignored, and
        /// exceptions are discarded.
        /// </summary>
        public static void SetHighestRidges(TotalFrame frame)
        {
            try
            {
                var nodes = frame?.TopProfileNodes?.Where(n => n.Ridge?.ProfileCurve != null)
                    .Select(n => new { Node = n, Point = n.Ridge.ProfileCurve.GetEndPoint() })
                    .GroupBy(n => PointUtils.GetDistanceInVerctorWithSign(XYZ.Zero, n.Point, frame.CommonWallFrameInfo.FrameV.BottomToTop), new DoubleEqualityComparer())
                    .OrderBy(n => n.Key)
                    .LastOrDefault();

                nodes?.ForEachExt(r => r.Node.IsHighestRidge = true);

                var bottomNodes = frame?.BottomProfileNodes?.Where(n => n.Ridge?.ProfileCurve != null)
                    .Select(n => new { Node = n, Point = n.Ridge.ProfileCurve.GetEndPoint() })
                    .GroupBy(n => PointUtils.GetDistanceInVerctorWithSign(XYZ.Zero, n.Point, frame.CommonWallFrameInfo.FrameV.BottomToTop), new DoubleEqualityComparer())
                    .OrderBy(n => n.Key)
                    .FirstOrDefault();

                bottomNodes?.ForEachExt(r => r.Node.IsHighestRidge = true);
            }
            catch { }
        }

        /// <summary>
        /// Builds or updates the ridge line of each live top node. For each node it takes the
        /// node-side end of a segment's insert curve and adjusts it between sloped and flat plates.
        /// It then projects that point onto the wall plane and intersects a vertical line through
        /// it with the host profile. A user cancel stops the loop at once.
        /// </summary>
        private void CreateTopRidges()
        {
            try
            {
                TopProfileNode leftNode = null;
                TopProfileNode rightNode = null;

                try
                {
                    // FindLast picks the last left and last right node, so only the last right
                    // node can be skipped below, and only while that last left node is live.
                    leftNode = _frame.TopProfileNodes.FindLast(x => x is TopLeftProfileNode);
                    rightNode = _frame.TopProfileNodes.FindLast(x => x is TopRightProfileNode);
                }
                catch { }

                // With fewer than two nodes the method returns before touching any ridge.
                if (_frame.TopProfileNodes.Count < 2)
                {
                    return;
                }

                foreach (var profileNode in _frame.TopProfileNodes)
                {
                    if (profileNode != null && !profileNode.Deleted)
                    {
                        if(leftNode != null && rightNode != null)
                        {
                            if(rightNode.UID == profileNode.UID && !leftNode.Deleted)
                            {
                                // skip because left will take care for calculations on same node
                                continue;
                            }
                        }

                        var dirXyz = _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();

                        TopProfileSegment topSegment1 = null;

                        if (profileNode is TopLeftProfileNode)
                        {
                            topSegment1 = _frame.SearchTopProfileSegment(profileNode.LeftSegmentUID);

                            // A vertical or missing left segment is replaced by the right one even
                            // when that is null, and a null result skips the node. A right node
                            // falls back to its left segment only when the right one is missing,
                            // with no vertical test.
                            if (topSegment1 == null || (topSegment1 != null && 
                                (topSegment1.Pitch.IsDoublesEqual(Math.PI / 2) || 
                                topSegment1.Pitch.IsDoublesEqual(3 * (Math.PI / 2)))))
                            {
                                topSegment1 = _frame.SearchTopProfileSegment(profileNode.RightSegmentUID);
                            }

                        }
                        else
                        {
                            topSegment1 = _frame.SearchTopProfileSegment(profileNode.RightSegmentUID);

                            if (topSegment1 == null)
                            {
                                topSegment1 = _frame.SearchTopProfileSegment(profileNode.LeftSegmentUID);
                            }
                        }
                        

                        if (topSegment1 != null)
                        {
                            int onLeftOrRight = 0;
                            // The plate insert curve from TopProfileInsertLineCalculator replaces
                            // the raw profile line when available, and hasAlObr records that. A
                            // failure in the calculator keeps the profile line.
                            Curve curve = topSegment1.ProfileCurve.GetLine();

                            bool hasAlObr = false;

                            try
                            {
                                var alObr = new TopProfileInsertLineCalculator(_frameManager, 0)
                                    .GetTopInsertCurve(topSegment1, PlateInsertLineType.LastConnectableBeamCenter);

                                if (alObr != null)
                                {
                                    hasAlObr = true;
                                    curve = alObr;
                                }
                            }
                            catch { }


                            var point1 = curve.GetEndPoint(0);
                            var point2 = curve.GetEndPoint(1);

                            var baseAxis = LineUtils.NewLineUnbound(XYZ.Zero, dirXyz);

                            var pointOnAxis1 = baseAxis.GetPointProjected(point1);
                            var pointOnAxis2 = baseAxis.GetPointProjected(point2);

                            // The end index is chosen only when both projections succeed;
                            // otherwise end 0 is used.
                            if(pointOnAxis1 != null && pointOnAxis2 != null)
                            {
                                onLeftOrRight = GetNeededEndPontForProfileNode(profileNode, curve);
                            }

                            var resultPt1 = curve.GetEndPoint(onLeftOrRight);

                            // The plane passes through the start of the host's first profile curve
                            // and has the wall normal. The adjusted point is projected onto it, so
                            // the vertical line lies in the wall plane.
                            var pl = PlaneUtils.NewPlane(_frame.CommonWallFrameInfo.FrameV.Normal,
                                _frameManager.FrameHostProfile.Profile[0].GetEndPoint(0));

                            // May replace the point with a plate intersection. In that case it
                            // clears hasAlObr, so the ridge end comes from the last profile hit
                            // rather than the curve end.
                            resultPt1 = FixTopRidgePointBetweenSlopedNonSloped(_frameManager, 
                                profileNode, topSegment1, onLeftOrRight, resultPt1, ref hasAlObr);
                             
                            resultPt1 = pl.PointProjectionOnPlane(resultPt1);

                            var ptOriginUp = _frame.CommonWallFrameInfo.FrameV.BottomToTop;

                            var ridgeAxis = LineUtils.NewLineUnbound(resultPt1, ptOriginUp);

                            List<XYZ> foundPts = new List<XYZ>();

                            if (ridgeAxis != null)
                            {
                                // Hits of the vertical line with the host profile are sorted by
                                // XYZ_ByDirectionComparer along the up vector and pushed onto the
                                // datum plane. A null axis or no hits leaves foundPts empty.
                                var intersector = ProfileCurveModelIntersectManager.GetIntersectorForRidge(_frameManager.FrameHostProfileCurveModel, _frameManager.DatumPlane);

                                var pts = intersector.Intersect(ridgeAxis, 0);


                                if (pts != null && pts.Count > 0)
                                {
                                    var comp = new XYZ_ByDirectionComparer(ptOriginUp);
                                    pts.Sort(comp);

                                    foundPts = _frameManager.DatumPlane.PushPointsOnPlane(pts);
                                }
                            }

                            // Checked after the intersection and before the node is changed, so a
                            // cancel leaves this node and all later ones as they were.
                            if (Progress.IsShown && Progress.WasTerminatedByUser)
                            {
                                return;
                            }

                            // A ridge needs at least two hits. It starts at the first sorted hit
                            // and ends at the last one. While hasAlObr is true it ends instead at
                            // the insert curve's end point, taken from curve before the adjustment
                            // and the plane projection.
                            if (profileNode.Ridge == null)
                            {
                                if (foundPts.Count >= 2)
                                {
                                    var resultPt2 = foundPts.Last();

                                    if (hasAlObr)
                                    {
                                        resultPt2 = curve.GetEndPoint(onLeftOrRight);
                                    }

                                    profileNode.Ridge = new Ridge(LineUtils.NewLineBound(foundPts.First(),
                                        resultPt2), 0);
                                }
                            }
                            else
                            {
                                if (foundPts.Count >= 2)
                                {
                                    var resultPt2 = foundPts.Last();

                                    if (hasAlObr)
                                    {
                                        resultPt2 = curve.GetEndPoint(onLeftOrRight);
                                    }

                                    profileNode.Ridge.ProfileCurve.SetCurve(
                                    LineUtils.NewLineBound(foundPts.First(), resultPt2));
                                }
                            }

                            // A node still without a ridge, or without any hit, is skipped so the
                            // remaining nodes are still handled.
                            if (profileNode.Ridge == null || foundPts.Count == 0)
                            {
                                continue;
                            }

                            // The ridge's bottom side is linked through the segment the helper
                            // finds at the first hit, and its top side is the segment the ridge
                            // was built from.
                            profileNode.Ridge.BottomUID = ConnectsToTopBottomProfileHelper.
                                GetFromFrame(_frame).GetConnectedBottomSegmentUid(foundPts.First());

                            profileNode.Ridge.TopUID = topSegment1.UID;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Adjusts a ridge point where a flat plate meets a sloped one, only for unsymmetrical
        /// plates and nodes that do not need a vertical stud. When exactly one neighbour is
        /// parallel to FrameV.LeftToRight, that parallel segment's insert curve is intersected with
        /// topSegment's half plane on the needed end: left for 0, right for 1. A hit replaces the
        /// point and clears topSegmentFound; otherwise the point is returned unchanged.
        /// </summary>
        public static XYZ FixTopRidgePointBetweenSlopedNonSloped(WallFramingManager frameManager, TopProfileNode profileNode,
            ProfileSegment topSegment, int neededEndPoint, XYZ point, ref bool topSegmentFound)
        {
            XYZ res = point;
            var isSymmetricalPlates = frameManager.Frame.IsPlatesSymmetrical(StudType.TopStud);
            if (!isSymmetricalPlates && !profileNode.NeedsVerticalStud)
            {
                var s2 = GetOtherTopSegment(frameManager.Frame, profileNode, topSegment, out bool otherIsOnLeft);
                if (s2 != null)
                {
                    #region NextSegHandling

                    var nextIsParallel =
                        s2.IsParallel(frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight);

                    var startIsParallel =
                        topSegment.IsParallel(
                            frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight);

                    if (nextIsParallel != startIsParallel)
                    {
                        Plane plane = topSegment.LeftHalfPlane?.Plane;

                        if (neededEndPoint == 1)
                        {
                            plane = topSegment.RightHalfPlane?.Plane;
                        }

                        if (plane != null)
                        {
                            if (nextIsParallel)
                            {
                                var newPt = new TopProfileInsertLineCalculator(frameManager, 0)
                                    .GetTopInsertCurve(s2, PlateInsertLineType.LastConnectableBeamCenter)

                                    .CurvePlaneIntersection(plane, 
                                    true);
                                 
                                if (newPt != null)
                                {
                                    res = newPt;
                                    topSegmentFound = false;
                                }
                            }
                            else
                            {
                                var newPt = new TopProfileInsertLineCalculator(frameManager, 0)
                                    .GetTopInsertCurve(topSegment, PlateInsertLineType.LastConnectableBeamCenter)
                                    .CurvePlaneIntersection(plane, true);

                                if (newPt != null)
                                {
                                    res = newPt;
                                    topSegmentFound = false;
                                }
                            }
                        }
                    }

                    #endregion
                }
            }
            return res;
        }

        /// <summary>
        /// Bottom twin of the top adjustment. It finds the neighbour with FindOtherSegmentBottom,
        /// takes insert curves from BottomProfileInsertLineCalculator.GetBottomSegmentInsertCurve2,
        /// and applies the same parallel-segment and half-plane rules.
        /// </summary>
        public static XYZ FixBottomRidgePointBetweenSlopedNonSloped(WallFramingManager frameManager, BottomProfileNode profileNode,
           ProfileSegment segment, int neededEndPoint, XYZ point, ref bool topSegmentFound)
        {
            XYZ res = point;
            var isSymmetricalPlates = frameManager.Frame.IsPlatesSymmetrical(StudType.TopStud);
            if (!isSymmetricalPlates && !profileNode.NeedsVerticalStud)
            {
                bool otherIsOnLeft = true;
                var s2 = FindOtherSegmentBottom(frameManager.Frame, profileNode, segment, ref otherIsOnLeft);
                if (s2 != null)
                {
                    #region NextSegHandling

                    var nextIsParallel =
                        s2.IsParallel(frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight);

                    var startIsParallel =
                        segment.IsParallel(
                            frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight);

                    if (nextIsParallel != startIsParallel)
                    {
                        var plane = segment.LeftHalfPlane?.Plane;

                        if (neededEndPoint == 1)
                        {
                            plane = segment.RightHalfPlane?.Plane;
                        }
                            
                        if (plane != null)
                        {
                            if (nextIsParallel)
                            {
                                var newPt = new BottomProfileInsertLineCalculator(frameManager, 0)
                                    .GetBottomSegmentInsertCurve2(s2, PlateInsertLineType.LastConnectableBeamCenter)
                                    .CurvePlaneIntersection(plane,
                                    true);

                                if (newPt != null)
                                {
                                    res = newPt;
                                    topSegmentFound = false;
                                }
                            }
                            else
                            {
                                var newPt = new BottomProfileInsertLineCalculator(frameManager, 0)
                                    .GetBottomSegmentInsertCurve2(segment, PlateInsertLineType.LastConnectableBeamCenter)
                                     .CurvePlaneIntersection(plane,
                                     true);

                                if (newPt != null)
                                {
                                    res = newPt;
                                    topSegmentFound = false;
                                }
                            }
                        }
                    }

                    #endregion
                }
            }
            return res;
        }

        /// <summary>
        /// Bottom counterpart of CreateTopRidges, with the same node skipping, segment choice,
        /// point adjustment, profile intersection and cancel check. The ridge line runs from its
        /// far end to the first hit, and the UID links are the other way round.
        /// </summary>
        private void CreateBottomRidges()
        {
            try
            {
                BottomProfileNode nodeLeft = null;
                BottomProfileNode nodeRight = null;

                try
                {
                    nodeLeft = _frame.BottomProfileNodes.FindLast(x => x is BottomLeftProfileNode);
                    nodeRight = _frame.BottomProfileNodes.FindLast(x => x is BottomRightProfileNode);
                }
                catch { }

                if (_frame.BottomProfileNodes.Count < 2)
                {
                    return;
                }

                foreach (var profileNode in _frame.BottomProfileNodes)
                {
                    if (profileNode != null && !profileNode.Deleted)
                    {
                        if (nodeLeft != null && nodeRight != null)
                        {
                            if (nodeRight.UID == profileNode.UID && !nodeLeft.Deleted)
                            {
                                // skip because left will take care for calculations on same node
                                continue;
                            }
                        }

                        var dirXyz = _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();

                        ProfileSegment topSegment1 = null;

                        if (profileNode is BottomLeftProfileNode)
                        {
                            topSegment1 = _frame.SearchBottomProfileSegment(profileNode.LeftSegmentUID);

                            if (topSegment1 == null || (topSegment1 != null &&
                                (topSegment1.Pitch.IsDoublesEqual(Math.PI / 2) ||
                                topSegment1.Pitch.IsDoublesEqual(3 * (Math.PI / 2)))))
                            {
                                topSegment1 = _frame.SearchBottomProfileSegment(profileNode.RightSegmentUID);
                            }

                        }
                        else
                        {
                            topSegment1 = _frame.SearchBottomProfileSegment(profileNode.RightSegmentUID);

                            if (topSegment1 == null)
                            {
                                topSegment1 = _frame.SearchBottomProfileSegment(profileNode.LeftSegmentUID);
                            }
                        }


                        if (topSegment1 != null)
                        {
                            int onLeftOrRight = 0;
                            Curve curve = topSegment1.ProfileCurve.GetLine();

                            bool hasAlObr = false;

                            try
                            {
                                var alObr = new BottomProfileInsertLineCalculator(_frameManager, 0)
                                    .GetBottomSegmentInsertCurve2(topSegment1, PlateInsertLineType.LastConnectableBeamCenter);

                                if (alObr != null)
                                {
                                    hasAlObr = true;
                                    curve = alObr;
                                }
                            }
                            catch { }


                            var point1 = curve.GetEndPoint(0);
                            var point2 = curve.GetEndPoint(1);

                            var baseAxis = LineUtils.NewLineUnbound(XYZ.Zero, dirXyz);

                            var pointOnAxis1 = baseAxis.GetPointProjected(point1);
                            var pointOnAxis2 = baseAxis.GetPointProjected(point2);

                            if (pointOnAxis1 != null && pointOnAxis2 != null)
                            {
                                onLeftOrRight = GetNeededEndPontForProfileNode(profileNode, curve);
                            }

                            var resultPt1 = curve.GetEndPoint(onLeftOrRight);

                            var pl = PlaneUtils.NewPlane(_frame.CommonWallFrameInfo.FrameV.Normal,
                                _frameManager.FrameHostProfile.Profile[0].GetEndPoint(0));

                            resultPt1 = FixBottomRidgePointBetweenSlopedNonSloped(_frameManager,
                                profileNode, topSegment1, onLeftOrRight, resultPt1, ref hasAlObr);

                            resultPt1 = pl.PointProjectionOnPlane(resultPt1);

                            var ptOriginUp = _frame.CommonWallFrameInfo.FrameV.BottomToTop;

                            var ridgeAxis = LineUtils.NewLineUnbound(resultPt1, ptOriginUp);

                            List<XYZ> foundPts = new List<XYZ>();

                            if (ridgeAxis != null)
                            {
                                var intersector = ProfileCurveModelIntersectManager.GetIntersectorForRidge(_frameManager.FrameHostProfileCurveModel, _frameManager.DatumPlane);

                                var pts = intersector.Intersect(ridgeAxis, 0);


                                if (pts != null && pts.Count > 0)
                                {
                                    var comp = new XYZ_ByDirectionComparer(ptOriginUp);
                                    pts.Sort(comp);

                                    foundPts = _frameManager.DatumPlane.PushPointsOnPlane(pts);
                                }
                            }

                            if (Progress.IsShown && Progress.WasTerminatedByUser)
                            {
                                return;
                            }

                            if (profileNode.Ridge == null)
                            {
                                if (foundPts.Count >= 2)
                                {
                                    var resultPt2 = foundPts.Last();

                                    if (hasAlObr)
                                    {
                                        resultPt2 = curve.GetEndPoint(onLeftOrRight);
                                    }

                                    // Reversed relative to the top builder: the line starts at the
                                    // last hit, or at the insert-curve end, and ends at the first
                                    // hit.
                                    profileNode.Ridge = new Ridge(LineUtils.NewLineBound(resultPt2, foundPts.First()), 0);
                                }
                            }
                            else
                            {
                                if (foundPts.Count >= 2)
                                {
                                    var resultPt2 = foundPts.Last();

                                    if (hasAlObr)
                                    {
                                        resultPt2 = curve.GetEndPoint(onLeftOrRight);
                                    }

                                    profileNode.Ridge.ProfileCurve.SetCurve(
                                        LineUtils.NewLineBound(resultPt2, foundPts.First()));
                                }
                            }

                            if (profileNode.Ridge == null || foundPts.Count == 0)
                            {
                                continue;
                            }

                            // The segment the ridge was built from is its bottom side; the top
                            // side comes from the segment the helper finds connected at the first
                            // hit.
                            profileNode.Ridge.BottomUID = topSegment1.UID;
                            profileNode.Ridge.TopUID = ConnectsToTopBottomProfileHelper.
                               GetFromFrame(_frame).GetConnectedTopSegmentUid(foundPts.First());
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Public, static and writable, so one value is shared across all instances and callers.
        /// </summary>
        public static int NumberOfRidges = 2;
    }
}
