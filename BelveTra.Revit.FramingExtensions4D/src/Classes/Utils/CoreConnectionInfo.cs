/*
 * For one wall, computes the adjusted core connection points at its start and end and the
 * lengthening values used for V-joins, all inside the constructor. Each end's join is classified
 * through WallCoreConnectionUtilities. The code then decides whether to treat that end as a
 * 90-degree connection and derives stud widths from the frame's side family symbol offsets. It
 * gets the core points from WallJoinInfo.CalculateCoreToCorePoint, then writes LengthenV,
 * LengthenAnalyticalLines and the other V-join values into the two WallJoinInfo objects in place.
 * Callers read these objects through CoreStartInfo and CoreEndInfo. Most frame lookups sit in
 * empty catch blocks, so a failed query keeps the default taken from the arguments instead of
 * stopping construction.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.ElementUtils;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// Construction does all the work. The properties only expose the results and can be
    /// overwritten by callers afterwards.
    /// </summary>
    public class CoreConnectionInfo
    {
        #region Fields

        /// <summary>
        /// "Real" points come from CalculateCoreToCorePoint's out parameter. The other two are its
        /// return values, and the distance between each pair gives LengthenV for V-joins.
        /// </summary>
        private XYZ _realCoreStart;
        private XYZ _realCoreEnd;
        private XYZ _coreStart;
        private XYZ _coreEnd;
        /// <summary>
        /// These objects are mutated by this class after creation: SetV, and the lengthening fields
        /// set in the constructor and the V-join helpers.
        /// </summary>
        private WallJoinInfo _coreStartInfo;
        private WallJoinInfo _coreEndInfo;
        private bool _isCoreStart90DegreeConnection;
        private bool _isCoreEnd90DegreeConnection;

        #endregion

        #region Properties

        public XYZ RealCoreStart
        {
            get => _realCoreStart;
            set => _realCoreStart = value;
        }

        public XYZ RealCoreEnd
        {
            get => _realCoreEnd;
            set => _realCoreEnd = value;
        }

        public bool IsCoreStart90DegreeConnection
        {
            get => _isCoreStart90DegreeConnection;
            set => _isCoreStart90DegreeConnection = value;
        }

        public bool IsCoreEnd90DegreeConnection
        {
            get => _isCoreEnd90DegreeConnection;
            set => _isCoreEnd90DegreeConnection = value;
        }

        public WallJoinInfo CoreStartInfo
        {
            get => _coreStartInfo;
            set => _coreStartInfo = value;
        }

        public WallJoinInfo CoreEndInfo
        {
            get => _coreEndInfo;
            set => _coreEndInfo = value;
        }

        public XYZ CoreStart
        {
            get => _coreStart;
            set => _coreStart = value;
        }

        public XYZ CoreEnd
        {
            get => _coreEnd;
            set => _coreEnd = value;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// offset doubles as a switch. When it is 0, the offsets and widths passed to the core
        /// point calculation are forced to 0, while the "not nullified" widths still carry the
        /// frame-derived values. applyOffsets false skips the frame symbol lookup altogether.
        /// </summary>
        public CoreConnectionInfo(
            Wall wall,
            HostObjectProfileInLayer walls0Profile,
            TotalFrame frame,
            double verticalStudB,
            double offset = 0,
            bool validForLenghtenAnalyticalLines = false,
            bool applyOffsets = true)
        {
            _isCoreStart90DegreeConnection = _isCoreEnd90DegreeConnection = true;

            // Picks which location-curve end index counts as the framing start, so the join
            // lookups below match the framing direction.
            GetWallStartEndPoints(wall, out int start, out int end);

            _coreStartInfo =
                WallCoreConnectionUtilities.GetWallJoinTypeExtendedRefactored(wall.Document, wall,
                    walls0Profile, start, verticalStudB);
            _coreEndInfo =
                WallCoreConnectionUtilities.GetWallJoinTypeExtendedRefactored(wall.Document, wall,
                    walls0Profile, end, verticalStudB);
            
            // SetV runs only on an end that is neither 90-degree nor 0/180-degree by
            // WallJoinInfo's checks. It must run before the re-evaluation below, which reads the
            // possibly changed join info.
            IsCoreStart90DegreeConnection = WallJoinInfo.Is90DegreeConnection(_coreStartInfo);
            if (!IsCoreStart90DegreeConnection)
            {
                if (!WallJoinInfo.IsZeroOr180DegreeConnection(_coreStartInfo))
                {
                    _coreStartInfo.SetV();
                }
            }

            IsCoreEnd90DegreeConnection = WallJoinInfo.Is90DegreeConnection(_coreEndInfo);
            if (!IsCoreEnd90DegreeConnection)
            {
                if (!WallJoinInfo.IsZeroOr180DegreeConnection(_coreEndInfo))
                {
                    _coreEndInfo.SetV();
                }
            }
            
            // Final classification with the second argument set to true. A V join type always
            // overrides it to non-90 just after.
            IsCoreStart90DegreeConnection = WallJoinInfo.Is90DegreeConnection(_coreStartInfo, true);
            IsCoreEnd90DegreeConnection = WallJoinInfo.Is90DegreeConnection(_coreEndInfo, true);

            if (_coreEndInfo._wall0JoinType.IsVJoin())
            {
                IsCoreEnd90DegreeConnection = false;
            }

            if (_coreStartInfo._wall0JoinType.IsVJoin())
            {
                IsCoreStart90DegreeConnection = false;
            }

            // Both widths start from verticalStudB and keep it when there is no frame,
            // applyOffsets is false, or the frame has no side segments.
            var bStart = verticalStudB;
            var bEnd = verticalStudB;

            var offset0 = offset;
            var offset1 = offset;

            try
            {
                if (frame != null && applyOffsets)
                {
                    if (frame?.SideSegments != null && frame.SideSegments.Any())
                    {
                        offset0 = GetFrameSideFamilySymbolOffset(wall, walls0Profile, frame,
                            _coreStartInfo._wall0JoinType, FrameSide.Left);
                        // Width is twice the side symbol offset: an offset of 0.1 gives bStart =
                        // 0.2. If a lookup throws, the values assigned up to that point stay.
                        bStart = offset0 * 2;

                        offset1 = GetFrameSideFamilySymbolOffset(wall, walls0Profile, frame,
                            _coreEndInfo._wall0JoinType, FrameSide.Right);
                        bEnd = offset1 * 2;
                    }
                }
            }
            catch
            {
                // ignored
            }

            // Copies taken before the offset == 0 reset, so the widths survive for
            // LengthenAnalyticalLines and the V-join helpers. Example: offset 0 with a frame
            // offset of 0.1 gives bStart = 0 but bStartPointNotNulified = 0.2.
            var bStartPointNotNulified = bStart;
            var bEndPointNotNulified = bEnd;

            if (offset == 0)
            {
                offset0 = offset1 = 0;
                bStart = bEnd = 0;

                try
                {
                    if (frame != null)
                    {
                        // A first virtual beam at either frame end also clears that end's kept
                        // width. This happens only when offset is 0.
                        if (frame.GetLeftEndFrameSegment().EndType.IsFirstVirtualBeam())
                        {
                            bStartPointNotNulified = 0;
                        }

                        if (frame.GetRightEndFrameSegment().EndType.IsFirstVirtualBeam())
                        {
                            bEndPointNotNulified = 0;
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }

            // Both flags default to true and stay true if the lookups below throw. They take
            // CutEndByConnectionAngle from the end segment's connection config. When the end
            // segment cannot be found, they use the config picked from the default wall frame for
            // this join type.
            var TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_start = true;
            var TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_end = true;
            if (frame != null)
            {
                try
                {
                    EndFrameSegment endFrameSegmentStart = null;
                    try
                    {
                        endFrameSegmentStart = frame.GetLeftEndFrameSegment();
                    }
                    catch
                    {
                        // ignored
                    }

                    if (endFrameSegmentStart == null)
                    {
                        TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_start = EndFrameSegment
                            .PickConnectionConfig(frame.GetDefaultFrameInfo().DefaultWallFrame,
                                _coreStartInfo._wall0JoinType).PlatesSplitInfo.CutEndByConnectionAngle;
                    }
                    else
                    {
                        TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_start =
                            endFrameSegmentStart.ConnectionConfig.PlatesSplitInfo.CutEndByConnectionAngle;
                    }
                }
                catch
                {
                    // ignored
                }
                // Same lookup for the right (end) segment, with its own try, so a failure at one
                // end does not affect the other.
                try
                {
                    EndFrameSegment endFrameSegmentEnd = null;
                    try
                    {
                        endFrameSegmentEnd = frame.GetRightEndFrameSegment();
                    }
                    catch
                    {
                        // ignored
                    }

                    if (endFrameSegmentEnd == null)
                    {
                        TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_end = EndFrameSegment
                            .PickConnectionConfig(frame.GetDefaultFrameInfo().DefaultWallFrame,
                                _coreEndInfo._wall0JoinType).PlatesSplitInfo.CutEndByConnectionAngle;
                    }
                    else
                    {
                        TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_end =
                            endFrameSegmentEnd.ConnectionConfig.PlatesSplitInfo.CutEndByConnectionAngle;
                    }
                }
                catch
                {
                    // ignored
                }
            }

            // Needs the final 90-degree flags and the resolved offsets and widths, so it must stay
            // after all the steps above. The otherHalfH outputs are used only by the V-join
            // helpers at the end.
            _coreStart = _coreStartInfo.CalculateCoreToCorePoint(walls0Profile, IsCoreStart90DegreeConnection, out _realCoreStart, out var otherHalfHStart, offset0, bStart, validForLenghtenAnalyticalLines);
            _coreEnd = _coreEndInfo.CalculateCoreToCorePoint(walls0Profile, IsCoreEnd90DegreeConnection, out _realCoreEnd, out var otherHalfHEnd, offset1, bEnd, validForLenghtenAnalyticalLines);

            // For a non-90 V-join, LengthenV is the gap between the adjusted and the real core
            // point. LengthenAnalyticalLines then adds half the kept width or subtracts half the
            // current width, depending on the global setting. Example: LengthenV 0.3 and a kept
            // width of 0.2 give 0.4 with the setting on.
            if (!IsCoreStart90DegreeConnection && _coreStartInfo._wall0JoinType.IsVJoin())
            {
                _coreStartInfo.VJoinData.LengthenV = Math.Abs(_coreStart.DistanceTo(_realCoreStart));

                if (GLOBAL_SETTINGS.TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE)
                {
                    _coreStartInfo.LengthenAnalyticalLines =
                        _coreStartInfo.VJoinData.LengthenV + bStartPointNotNulified / 2;
                }
                else
                {
                    _coreStartInfo.LengthenAnalyticalLines =
                        _coreStartInfo.VJoinData.LengthenV - bStart / 2;
                }
            }

            if (!IsCoreEnd90DegreeConnection && _coreEndInfo._wall0JoinType.IsVJoin())
            {
                _coreEndInfo.VJoinData.LengthenV = Math.Abs(_coreEnd.DistanceTo(_realCoreEnd));
                if (GLOBAL_SETTINGS.TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE)
                {
                    _coreEndInfo.LengthenAnalyticalLines =
                        _coreEndInfo.VJoinData.LengthenV + bEndPointNotNulified / 2;
                }
                else
                {
                    _coreEndInfo.LengthenAnalyticalLines =
                        _coreEndInfo.VJoinData.LengthenV - bEnd / 2;
                }
            }

            // An end whose config does not cut by connection angle ends with no lengthening,
            // whatever was computed above.
            if (!TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_start)
            {
                _coreStartInfo.VJoinData.LengthenV = 0;
                _coreStartInfo.LengthenAnalyticalLines = 0;
            }

            if (!TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_end)
            {
                _coreEndInfo.VJoinData.LengthenV = 0;
                _coreEndInfo.LengthenAnalyticalLines = 0;
            }

            // Runs last, so for non-mitered V-joins it replaces every lengthening value set above.
            MakeVJoinsNonMitteredIfNeeded(frame, bStartPointNotNulified, bEndPointNotNulified,
                TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_start,
                TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_end,
                otherHalfHStart, otherHalfHEnd);
        }

        /// <summary>
        /// Does nothing without a frame. Otherwise the start and end WallJoinInfo objects are
        /// handled separately, each with its own width, flag and otherHalfH.
        /// </summary>
        private void MakeVJoinsNonMitteredIfNeeded(TotalFrame totalWallFrame,
            double bCoreEndPointNotNulified, double bCoreEndNotNulifieed,
            bool TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_start,
            bool TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_end,
            double otherHalfHStart, double otherHalfHEnd)
        {
            if (totalWallFrame != null)
            {
                MakeVJoinsNonMitteredIfNeeded(otherHalfHStart, totalWallFrame,
                    bCoreEndPointNotNulified, TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_start,
                    _coreStartInfo);
                MakeVJoinsNonMitteredIfNeededXX(otherHalfHEnd, totalWallFrame,
                    bCoreEndNotNulifieed, TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_end,
                    _coreEndInfo);
            }
        }

        /// <summary>
        /// Handles the end connection. It clears all four lengthening values of a non-mitered
        /// V-join, and they stay at zero unless this is the wood tool and the end flag is true.
        /// This variant takes the plate width from the bottom plate; the start variant uses the
        /// frame's current layer width.
        /// </summary>
        private void MakeVJoinsNonMitteredIfNeededXX(double otherHalfH,
            TotalFrame frame, double bCoreEndPointNotNulified,
            bool TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_end, WallJoinInfo coreEndPointInfo)
        {
            if (coreEndPointInfo.IsVJoinAndNonMittered())
            {
                coreEndPointInfo.LengthenAnalyticalLines = 0;
                coreEndPointInfo.VJoinData.LengthenV = 0;
                coreEndPointInfo.VJoinData.LengthenSolidV = 0;
                coreEndPointInfo.VJoinData.LengthenPlateVOpposite = 0;

                if (GLOBAL_STATE.IsWoodTool() && TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_end)
                {
                    var bottomPlatePositiveOffset = true;
                    var h = PlateFrameExtensionUtils.GetBottom_Plate_h(frame);

                    // h2 is the full width from the other wall's half width, and h1 is half of
                    // this plate width. Example: otherHalfH 0.25 and h 0.3 give h2 = 0.5 and h1 =
                    // 0.15.
                    var h2 = otherHalfH * 2;
                    var h1 = h / 2;

                    double angleBetweenTwoWallsOriginal;
                    double t;
                    coreEndPointInfo.GetAngleBetweenWalls(out angleBetweenTwoWallsOriginal, out t);
                    
                    // The same push-distance call made twice, differing only in the last argument.
                    // The first result becomes LengthenV.
                    double bStart = coreEndPointInfo.GetPushDistanceForVConnection
                        (otherHalfH, bCoreEndPointNotNulified, bottomPlatePositiveOffset, h1, t, angleBetweenTwoWallsOriginal, false);

                    double bEnd = coreEndPointInfo.GetPushDistanceForVConnection
                        (otherHalfH, bCoreEndPointNotNulified, bottomPlatePositiveOffset, h1, t, angleBetweenTwoWallsOriginal, true);

                    var alfa2 = coreEndPointInfo.AngleBetweenWalls / 2;
                    var newAngle = TopBottomVJoinExtender.RecalculateJoinAngleT(alfa2);

                    newAngle = t * 2;
                    
                    // The move delta for the opposite side uses h2, and the delta for this side
                    // uses h. Both use twice the t from GetAngleBetweenWalls.
                    var ystart2 = TopBottomVJoinExtender.CalculateVMoveDelta(newAngle, h2, coreEndPointInfo._wall0JoinType, false);
                    var yend2 = TopBottomVJoinExtender.CalculateVMoveDelta(newAngle, h, coreEndPointInfo._wall0JoinType, true);

                    if (!TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_end)
                    {
                        if (WallJoinTypeUtils.IsFVJoin(coreEndPointInfo._wall0JoinType))
                        {
                            coreEndPointInfo.VJoinData.LengthenSolidV =
                                bStart - ystart2;
                            coreEndPointInfo.VJoinData.LengthenPlateVOpposite =
                                Math.Sqrt(Math.Pow(Math.Abs(yend2), 2) - Math.Pow(h1, 2)) + bCoreEndPointNotNulified / 2;
                        }
                        else
                        {
                            coreEndPointInfo.VJoinData.LengthenSolidV =
                                Math.Sqrt(Math.Pow(ystart2, 2) - Math.Pow(h1, 2)) + bCoreEndPointNotNulified / 2;
                            coreEndPointInfo.VJoinData.LengthenPlateVOpposite =
                                bEnd - yend2;
                        }
                    }
                    else
                    {
                        // The solid lengthening is the size of the start delta, made negative for
                        // an FV join and positive otherwise.
                        coreEndPointInfo.VJoinData.LengthenV = bStart;
                        ystart2 = Math.Abs(ystart2);
                        if (WallJoinTypeUtils.IsFVJoin(coreEndPointInfo._wall0JoinType))
                        {
                            coreEndPointInfo.VJoinData.LengthenSolidV = -ystart2;
                        }
                        else
                        {
                            coreEndPointInfo.VJoinData.LengthenSolidV = ystart2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the start connection with the same steps as the end variant, using the frame's
        /// current layer width as h. A non-mitered V-join keeps zero lengthening unless this is the
        /// wood tool and the start flag is true.
        /// </summary>
        private void MakeVJoinsNonMitteredIfNeeded(double otherHalfH,
            TotalFrame frame, double bCoreEndPointNotNulified,
            bool TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_start, WallJoinInfo coreEndPointInfo)
        {
            if (coreEndPointInfo.IsVJoinAndNonMittered())
            {
                coreEndPointInfo.LengthenAnalyticalLines = 0;
                coreEndPointInfo.VJoinData.LengthenV = 0;
                coreEndPointInfo.VJoinData.LengthenSolidV = 0;
                coreEndPointInfo.VJoinData.LengthenPlateVOpposite = 0;

                if (GLOBAL_STATE.IsWoodTool() && TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_start)
                {
                    var bottomPlatePositiveOffset = true;
                    var h = frame.GetCurrentLayerWidth();

                    var h2 = otherHalfH * 2;
                    var h1 = h / 2;

                    double angleBetweenTwoWallsOriginal;
                    double t;
                    coreEndPointInfo.GetAngleBetweenWalls(out angleBetweenTwoWallsOriginal, out t);
                    
                    double bStart = coreEndPointInfo.GetPushDistanceForVConnection
                        (otherHalfH, bCoreEndPointNotNulified, bottomPlatePositiveOffset, h1, t, angleBetweenTwoWallsOriginal, false);

                    double bEnd = coreEndPointInfo.GetPushDistanceForVConnection
                        (otherHalfH, bCoreEndPointNotNulified, bottomPlatePositiveOffset, h1, t, angleBetweenTwoWallsOriginal, true);

                    var alfa2 = coreEndPointInfo.AngleBetweenWalls / 2;
                    var newAngle = TopBottomVJoinExtender.RecalculateJoinAngleT(alfa2);

                    newAngle = t * 2;
                    
                    var ystart2 = TopBottomVJoinExtender.CalculateVMoveDelta(newAngle, h2, coreEndPointInfo._wall0JoinType);
                    var yend2 = TopBottomVJoinExtender.CalculateVMoveDelta(newAngle, h, coreEndPointInfo._wall0JoinType, true);

                    if (!TOP_BOTTOM_PLATES_TO_MIDDLE_OF_SIDE_FOR_V_JOINS_start)
                    {
                        if (WallJoinTypeUtils.IsFVJoin(coreEndPointInfo._wall0JoinType))
                        {
                            coreEndPointInfo.VJoinData.LengthenSolidV =
                                bStart - ystart2;
                            coreEndPointInfo.VJoinData.LengthenPlateVOpposite =
                                Math.Sqrt(Math.Pow(Math.Abs(yend2), 2) - Math.Pow(h1, 2)) +
                                bCoreEndPointNotNulified / 2;
                        }
                        else
                        {
                            coreEndPointInfo.VJoinData.LengthenSolidV =
                                Math.Sqrt(Math.Pow(ystart2, 2) - Math.Pow(h1, 2)) +
                                bCoreEndPointNotNulified / 2;
                            coreEndPointInfo.VJoinData.LengthenPlateVOpposite =
                                bEnd + yend2;
                        }
                    }
                    else
                    {
                        coreEndPointInfo.VJoinData.LengthenV = bStart;
                        ystart2 = Math.Abs(ystart2);
                        if (WallJoinTypeUtils.IsFVJoin(coreEndPointInfo._wall0JoinType))
                        {
                            coreEndPointInfo.VJoinData.LengthenSolidV = -ystart2;
                        }
                        else
                        {
                            coreEndPointInfo.VJoinData.LengthenSolidV = ystart2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the wall start/end location curve points
        /// </summary>
        /// <param name="wall">Document wall in question</param>
        /// <param name="start">start point index</param>
        /// <param name="end">end point index</param>
        public static void GetWallStartEndPoints(Wall wall, out int start, out int end)
        {
            start = 0;
            end = 1;

            // If the framing direction does not match the location line, the indices swap: a wall
            // drawn opposite to its framing direction gives start = 1, end = 0.
            var wallDir = wall.GetHostObjectStartToEndDirectionFraming();
            var wallLocDir = LocationUtils.GetVectorOfElementLocationLine(wall);
            if (!wallDir.IsAlmostEqualTo(wallLocDir))
            {
                start = 1;
                end = 0;
            }
        }

        /// <summary>
        /// Returns the side family symbol offset for one side of the frame, or 0.0 when every
        /// lookup fails.
        /// </summary>
        public static double GetFrameSideFamilySymbolOffset(HostObject frameHost,
            HostObjectProfileInLayer walls0Profile,
            TotalFrame frame, WallJoinType joinType, FrameSide frameSide)
        {
            try
            {
                // The side-specific offset is used only when there is more than one side segment
                // and the segment on that side has the requested join type. Otherwise, or if that
                // lookup throws, the default wall frame's offset for the join type is used.
                if (frame?.SideSegments != null && frame.SideSegments.Count > 1)
                {
                    var end = frame.SideSegments.FirstOrDefault(x => x.Side == frameSide);
                    if (end != null && end.JoinType == joinType)
                    {
                        return FrameEndUtils.GetSideFamilySymbolOffset(frameSide, frame, walls0Profile,
                            frameHost.Document, 0);
                    }
                }
            }
            catch
            {
                // ignored
            }

            try
            {
                return frame.DefaultFrameInfo.DefaultWallFrame.GetSideFamilySymbolOffset(joinType,
                    frameHost.Document, walls0Profile, frame);
            }
            catch
            {
                return 0.0;
            }
        }

        #endregion
    }
}
