/*
 * Holds the framing state of one wall opening, or of a join of openings: the king, trimmer, top
 * and bottom trimmer and cripple stud managers, plus the header, top support header, header and
 * sill frames, and the sill. A constructor reads the opening's size, fetches default framing
 * settings from the frame, builds OpeningInfo from those settings' offsets, and then calls
 * InitOpening to create every part on side curves clipped to the top line. UpdateInfo later
 * rebuilds OpeningInfo from the element or the stored outline, keeps its validity flags, and
 * UpdateInfoBase moves all manager curves to the new geometry. Offset queries add OpeningInfo
 * offsets, trimmer and king widths, and slope shifts that depend on the shaft-like flag and the
 * header and sill rotation flags. Beam queries merge this opening's managers with the join's
 * results, and most of them catch exceptions and return 0, empty lists or null.
 */
using BelveTra.ElementUtils.SystemOpeningUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.Extentions.Serialization;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.JoinedOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Header;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using BelveTra.Utilities.GenericUtils;
using BelveTra.Wpf.UI.UICommandsFramework;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Most members read OpeningInfo, OpeningSettings and the stud managers directly. After the
    /// parameterless constructor, or when a null opening is passed to another constructor, the
    /// managers stay null. That is why many queries test for null or wrap their work in try/catch.
    /// </summary>
    public class FrameOpening
    {
        /// <summary>
        /// XmlIgnore keeps this out of the serialized data, so after deserialization it is back at
        /// RealInFrame whatever value it held before.
        /// </summary>
        [XmlIgnore]
        public BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins.LinesCalculationMode CalculationMode = BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins.LinesCalculationMode.RealInFrame;
        /// <summary>
        /// This is the cache behind OpeningSettings. It stays null until it is assigned or first
        /// read through the property getter.
        /// </summary>
        private BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.DefaultOpeningFrameInfoBase _openingSettings;
        /// <summary>
        /// Only the constructors set this, and only when their opening argument is non-null. The
        /// OpeningSettings getter passes it to OpeningInfo.GetOpening when it builds settings
        /// lazily.
        /// </summary>
        private Autodesk.Revit.DB.Document _doc;

        /// <summary>
        /// This discards the king width that the out overload reports.
        /// </summary>
        public double GetKingPassTrough(Document doc, BelveTra.Revit.FramingExtensions4D.Frame.FrameSide side, BelveTra.Revit.FramingExtensions4D.Classes.Mark.StudType headerStudType, TotalFrame frame)
        {
            double kingB;
            // This passes the call on to the overload that turns the header stud type into the
            // inner or outer king choice. That overload then passes it on to the manager-based
            // static overload.
            return GetKingPassTrough(doc, side, out kingB, headerStudType, frame);
        }

        public double GetKingPassTrough(Document doc, BelveTra.Revit.FramingExtensions4D.Frame.FrameSide side, out double kingB, BelveTra.Revit.FramingExtensions4D.Classes.Mark.StudType headerStudType, TotalFrame frame)
        {
            // The header stud type and the frame's tool settings decide whether headers connect to
            // the inner or the outer king.
            return GetKingPassTrough(doc, side, out kingB, GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(frame?.CommonWallFrameInfo?.ToolsSettings, headerStudType), frame);
        }

        public double GetKingPassTrough(Document doc, BelveTra.Revit.FramingExtensions4D.Frame.FrameSide side, out double kingB, bool connectToInternalKing, TotalFrame frame)
        {
            // The out value has to be assigned on every path. The static overload below assigns it
            // again, and its value is the one the caller gets back.
            kingB = 0;
            // A new manager is built for this call, or null if KingStudsManager is null. The
            // static overload returns 0 for a null manager.
            var customKingManager = GetCustomKingManager(doc, frame);
            return GetKingPassTrough(customKingManager, side, doc, out kingB, connectToInternalKing);
        }

        /// <summary>
        /// Unlike the instance overloads, this one reads frame.CommonWallFrameInfo without a null
        /// check.
        /// </summary>
        public static double GetKingPassTrough(CustomJoinKingStudManager customKingManager, Document doc, BelveTra.Revit.FramingExtensions4D.Frame.FrameSide side, BelveTra.Revit.FramingExtensions4D.Classes.Mark.StudType headerStudType, TotalFrame frame)
        {
            double kingB;
            // This is the same inner or outer choice as the instance overload, but it uses a
            // manager the caller has already built, so repeated queries do not rebuild it.
            return FrameOpening.GetKingPassTrough(customKingManager, side, doc, out kingB, GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(frame.CommonWallFrameInfo.ToolsSettings, headerStudType));
        }

        /// <summary>
        /// A null manager, or a side with no kings, gives 0. When connecting to the internal king,
        /// the offset reaches the centre of the first king, past any extra offset. Otherwise it
        /// reaches the centre of the last king. Example: a first king 0.15 wide with an extra
        /// offset of 0.1 gives 0.175.
        /// </summary>
        public static double GetKingPassTrough(CustomJoinKingStudManager customKingManager, BelveTra.Revit.FramingExtensions4D.Frame.FrameSide side, Document doc, out double kingB, bool connectToInternalKing)
        {
            // kingB stays 0 whenever the method returns 0, so callers can read it without checking
            // the result.
            kingB = 0;
            if (customKingManager != null && customKingManager.HasCount(side))
            {
                double offsetDist = 0;
                if (connectToInternalKing)
                {
                    kingB = customKingManager.GetFirstItemDimension(side);
                    var halfd = kingB / 2;
                    offsetDist = customKingManager.GetAdditionalOffset(side) + halfd;
                }
                else
                {
                    // In the outer branch, kingB is the width of the last king, and the distance
                    // comes straight from the manager's distance to the centre of the last king.
                    // No half width is added here, unlike the inner branch.
                    kingB = customKingManager.GetLastItemDimension(side);
                    offsetDist = customKingManager.GetDistanceToLastKingCenter(side);
                }
                return offsetDist;
            }
            return 0;
        }

        /// <summary>
        /// The result is the trimmer band width plus the king extra offset on that side. Any
        /// exception gives 0.
        /// </summary>
        private double GetSideOffsetForKing(BelveTra.Revit.FramingExtensions4D.Frame.FrameSide side)
        {
            double result = 0.0;
            try
            {
                // Any side value other than Left takes the right-hand branch.
                if (side == FrameSide.Left)
                {
                    result = TrimmerStudsManager.GetOffsetWidth(FrameSide.Left) + KingStudsManager.GetAdditionalOffset(FrameSide.Left);
                }
                else
                {
                    result = TrimmerStudsManager.GetOffsetWidth(FrameSide.Right) + KingStudsManager.GetAdditionalOffset(FrameSide.Right);
                }
            }
            catch
            {
            }
            return result;
        }

        public double GetSideOffsetForKingLeft()
        {
            double result = 0.0;
            try
            {
                // This adds the opening's own left offset to the trimmer and king band. Example: a
                // left offset of 0.1, a trimmer offset width of 0.15 and a king extra offset of
                // 0.05 give 0.3. If OpeningInfo or OffsetInfo is null, the catch returns 0.
                result = OpeningInfo.OffsetInfo.LeftOffset + GetSideOffsetForKing(FrameSide.Left);
            }
            catch
            {
            }
            return result;
        }

        public double GetSideOffsetForKingRight()
        {
            double result = 0.0;
            try
            {
                result = OpeningInfo.OffsetInfo.RightOffset + GetSideOffsetForKing(FrameSide.Right);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// The king extra offset is added only when the trimmer pass-through succeeds or when there
        /// are no trimmers. A failed pass-through adds only its distance. Exceptions give the total
        /// built up so far.
        /// </summary>
        public double GetSideOffsetForTopTrimmerLeft(Document doc, TotalFrame frame, bool includeOpeningOffset = true)
        {
            double distanceToTop = 0;
            try
            {
                if (includeOpeningOffset)
                {
                    distanceToTop = OpeningInfo.OffsetInfo.LeftOffset;
                }
                // HasTrimmers is not tied to a side. If trimmers exist on either side, the left
                // pass-through runs here. The right variant instead tests HasCount for its own
                // side.
                if (HasTrimmers())
                {
                    double tmpd;
                    // Top pass-through distances are measured against the standard header stud
                    // type, not the opening's own header type.
                    var success = TrimmerStudsManager.GetPassThroughDistanceTop(doc, out tmpd, out double dtmp, GLOBAL_SETTINGS.StandartHeaderStudType, FrameSide.Left);
                    distanceToTop += tmpd;
                    if (success)
                    {
                        distanceToTop += GetKingAdditionalOffset(frame, doc, FrameSide.Left);
                    }
                }
                else
                {
                    distanceToTop += GetKingAdditionalOffset(frame, doc, FrameSide.Left);
                }
            }
            catch
            {
            }
            return distanceToTop;
        }

        public double GetKingAdditionalOffset(TotalFrame frame, Document doc, FrameSide side)
        {
            try
            {
                // If KingStudsManager is null, this returns null and the HasCount call below
                // throws. The catch then turns that into 0.
                var customKingManager = GetCustomKingManager(doc, frame);
                if (customKingManager.HasCount(side))
                {
                    return customKingManager.GetAdditionalOffset(side);
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Unlike the left variant, this always includes the opening's right offset and tests the
        /// trimmer count on that side directly.
        /// </summary>
        public double GetSideOffsetForTopTrimmerRight(Document doc, TotalFrame frame)
        {
            double distanceToTop = 0;
            try
            {
                // Plain assignment works here because the total starts at 0. The result matches
                // the += form used in the bottom variants.
                distanceToTop = OpeningInfo.OffsetInfo.RightOffset;
                if (TrimmerStudsManager != null && TrimmerStudsManager.HasCount(FrameSide.Right))
                {
                    double tmpd;
                    var success = TrimmerStudsManager.GetPassThroughDistanceTop(doc, out tmpd, out double dtmp, GLOBAL_SETTINGS.StandartHeaderStudType, FrameSide.Right);
                    distanceToTop += tmpd;
                    if (success)
                    {
                        distanceToTop += GetKingAdditionalOffset(frame, doc, FrameSide.Right);
                    }
                }
                else
                {
                    distanceToTop += GetKingAdditionalOffset(frame, doc, FrameSide.Right);
                }
            }
            catch
            {
            }
            return distanceToTop;
        }

        /// <summary>
        /// This is the bottom counterpart of the top-trimmer offset. The pass-through here does not
        /// depend on a header stud type.
        /// </summary>
        public double GetSideOffsetForBottomTrimmerLeft(Document doc, TotalFrame frame, bool includeOpeningOffset = true)
        {
            double distanceToTop = 0;
            try
            {
                if (includeOpeningOffset)
                {
                    distanceToTop += OpeningInfo.OffsetInfo.LeftOffset;
                }
                if (TrimmerStudsManager != null && TrimmerStudsManager.HasCount(FrameSide.Left))
                {
                    double tmpd;
                    // The bottom pass-through takes no header stud type. Its second out value, a
                    // width, is dropped here but read by GetMostInsideElementsWidthAtBottom.
                    var success = TrimmerStudsManager.GetPassThroughDistanceBottom(doc, out tmpd, out double dtmp, FrameSide.Left);
                    distanceToTop += tmpd;
                    if (success)
                    {
                        distanceToTop += GetKingAdditionalOffset(frame, doc, FrameSide.Left);
                    }
                }
                else
                {
                    distanceToTop += GetKingAdditionalOffset(frame, doc, FrameSide.Left);
                }
            }
            catch
            {
            }
            return distanceToTop;
        }

        public double GetSideOffsetForBottomTrimmerRight(Document doc, TotalFrame frame)
        {
            double distanceToTop = 0;
            try
            {
                // The right offset is added every time, since this method has no
                // includeOpeningOffset flag.
                distanceToTop += OpeningInfo.OffsetInfo.RightOffset;
                if (TrimmerStudsManager != null && TrimmerStudsManager.HasCount(FrameSide.Right))
                {
                    double tmpd;
                    // As on the left, tmpd is added even when success is false. Only the king
                    // extra offset depends on success.
                    var success = TrimmerStudsManager.GetPassThroughDistanceBottom(doc, out tmpd, out double dtmp, FrameSide.Right);
                    distanceToTop += tmpd;
                    if (success)
                    {
                        distanceToTop += GetKingAdditionalOffset(frame, doc, FrameSide.Right);
                    }
                }
                else
                {
                    distanceToTop += GetKingAdditionalOffset(frame, doc, FrameSide.Right);
                }
            }
            catch
            {
            }
            return distanceToTop;
        }

        /// <summary>
        /// With trimmers, the width comes from the bottom pass-through's second out value. Without
        /// trimmers, it is the width of the first king. With neither, it is 0.
        /// </summary>
        public double GetMostInsideElementsWidthAtBottom(Document doc, FrameSide side, TotalFrame frame)
        {
            double result = 0;
            if (HasTrimmers())
            {
                // The success flag is ignored. Only the second out value, the width, is kept. The
                // pass-through distance goes into dtmp and is dropped.
                TrimmerStudsManager.GetPassThroughDistanceBottom(doc, out double dtmp, out result, side);
            }
            else if (HasKingBeams())
            {
                // HasKingBeams has confirmed that KingStudsManager exists, so the manager is
                // non-null here. The frame must still be non-null, because GetCustomKingManager
                // reads its layer width.
                var customKingManager = GetCustomKingManager(doc, frame);
                result = customKingManager.GetFirstItemDimension(side);
            }
            return result;
        }

        internal double GetMostInsideTrimmerElementsWidth(FrameSide side)
        {
            double result = 0;
            if (HasTrimmers())
            {
                // Returns 0 when there are no trimmers, so callers can add the result without
                // checking first.
                result = TrimmerStudsManager.GetFirstItemDimension(side);
            }
            return result;
        }

        internal double GetMostOutsideTrimmerElementsWidth(FrameSide side)
        {
            double result = 0;
            if (HasTrimmers())
            {
                // This is the same as the method above, but it reads the last trimmer item's width
                // instead of the first.
                result = TrimmerStudsManager.GetLastItemDimension(side);
            }
            return result;
        }

        public static FramingBeam GetFirstFramingBeam(VerticalFrameSegment verticalFrameSegment)
        {
            // A null segment gives null. If the beam list is empty, indexing [0] throws, while
            // GetLastFramingBeam returns null through LastOrDefault.
            return verticalFrameSegment?.ProfileCurve.FramingBeamsMngr.FramingBeams[0];
        }

        public static FramingBeam GetLastFramingBeam(VerticalFrameSegment verticalFrameSegment)
        {
            return verticalFrameSegment?.ProfileCurve.FramingBeamsMngr.FramingBeams.LastOrDefault();
        }

        /// <summary>
        /// Beams come back in the order trimmers then kings, from the opening outward. Callers
        /// index into this order. Any exception gives the beams collected so far.
        /// </summary>
        internal List<FamilyInstance> GetTrimmerAndKingBeamsFromInsideOfOpeningToOutside(Document doc, FrameSide side, bool onlyKings = false)
        {
            // If one manager call throws after another has added beams, the catch keeps the beams
            // already collected.
            List<FamilyInstance> result = new List<FamilyInstance>();
            try
            {
                if (side == FrameSide.Left)
                {
                    // With onlyKings set, the trimmers are skipped, so the list holds only kings.
                    if (TrimmerStudsManager != null && !onlyKings)
                    {
                        result.AddRange(TrimmerStudsManager.GetLeftBeams(doc));
                    }
                    if (KingStudsManager != null)
                    {
                        result.AddRange(KingStudsManager.GetLeftBeams(doc));
                    }


                }
                else
                {
                    if (TrimmerStudsManager != null && !onlyKings)
                    {
                        result.AddRange(TrimmerStudsManager.GetRightBeams(doc));
                    }
                    if (KingStudsManager != null)
                    {
                        result.AddRange(KingStudsManager.GetRightBeams(doc));
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetLeftKingAndTrimmers(Document doc)
        {
            // Same as calling the inner method with Left and onlyKings false: trimmers first, then
            // kings.
            return GetTrimmerAndKingBeamsFromInsideOfOpeningToOutside(doc, FrameSide.Left, false);
        }

        public List<FamilyInstance> GetRightKingAndTrimmers(Document doc)
        {
            return GetTrimmerAndKingBeamsFromInsideOfOpeningToOutside(doc, FrameSide.Right, false);
        }

        /// <summary>
        /// The overload with flags asks for a recalculation when the header is not rotated by
        /// slope. The out values are discarded.
        /// </summary>
        public double GetBottomOffsetForTopTrimmer(Document doc, TotalFrame totalWallFrame)
        {
            // These starting values only satisfy the compiler. The call below overwrites both
            // through its out parameters.
            var lEmptyAutoOutVal = 0d;
            var iEmptyAutoOutVal = -1;
            return GetBottomOffsetForTopTrimmer(out lEmptyAutoOutVal, doc, totalWallFrame, out iEmptyAutoOutVal, true);
        }

        /// <summary>
        /// The header offset is measured from the recalculated top offset, so slope shifts are
        /// included.
        /// </summary>
        public double GetBottomOffsetForTopTrimmer(out double lastHeaderElementSideWidth, Document doc, TotalFrame totalWallFrame, out int flangeElementIndex, bool recalculateIfNotRotateBySlope = false)
        {
            // The wrapper bundles this opening with the document and frame for the header helper.
            // The top offset passed in includes the slope recalculation.
            return OpeningHeaderExtensions.GetBottomOffsetForTopTrimmer(new SharedSegmentAndHeader(this, doc, totalWallFrame), GetTopOffset(true), out lastHeaderElementSideWidth, out flangeElementIndex, recalculateIfNotRotateBySlope);
        }

        /// <summary>
        /// This returns null when there is no king manager. A fresh manager is built on every call
        /// from the current layer width and frame vectors, so results follow the current settings.
        /// </summary>
        public CustomJoinKingStudManager GetCustomKingManager(Document doc,
            TotalFrame frame)
        {
            if (KingStudsManager == null)
            {
                return null;
            }

            // The frame is used without a null check, so a null frame throws here. Reading
            // OpeningSettings may build the settings lazily on the first call.
            return new CustomJoinKingStudManager(KingStudsManager, OpeningSettings.CustomKingType,
                doc, frame.GetCurrentLayerWidth(), frame.CommonWallFrameInfo.FrameV, frame);
        }

        /// <summary>
        /// This is created lazily from the current default config as a non-bearing wood window with
        /// an invalid join type. It depends on _doc, which only the constructors set. A
        /// deserialized instance therefore resolves the opening without a document.
        /// </summary>
        public DefaultOpeningFrameInfoBase OpeningSettings
        {
            get
            {
                // The settings are built once and cached. Later changes to the current default
                // config do not reach this opening until the property is set again.
                if (_openingSettings == null)
                {
                    var defaultFrameInfo = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.DefaultConfigurationName.GetCurrentConfig();
                    var element = OpeningInfo.GetOpening(_doc);
                    // The width measured from the element is passed to the settings lookup.
                    double width = FrameOpeningUtils.GetWidth(element);
                    _openingSettings = defaultFrameInfo.GetDefaultOpeningFramingSettings(null, new BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.FrameConfigurationData("", "",
                        BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config.ConfigurationType.Wood,
                        BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.BearingType.NonBearing,
                        BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.WallOpeningType.Window, BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.OpeningOpeningJoinType.Invalid), element, width);
                }
                return _openingSettings;
            }
            set
            {
                // Setting null clears the cache, so the next read builds the settings again from
                // the current default config.
                _openingSettings = value;
            }
        }

        /// <summary>
        /// This zeroes both the manager count and the configured beam count for the side, so later
        /// rebuilds do not bring the kings back. Any side other than Left counts as right.
        /// </summary>
        public void ClearKingStudsOnSide(FrameSide left)
        {
            if (left == FrameSide.Left)
            {
                // KingStudsManager and OpeningSettings.CustomKingType are used without null
                // checks, so both must exist before this is called.
                KingStudsManager.CountLeft = 0;
                OpeningSettings.CustomKingType.CustomKingTypeLeft.NullifyBeamCount();
            }
            else
            {
                OpeningSettings.CustomKingType.CustomKingTypeRight.NullifyBeamCount();
                KingStudsManager.CountRight = 0;
            }
        }

        /// <summary>
        /// These are auto-properties with public setters. The six managers below are all replaced
        /// by InitOpening, and UpdateInfoBase moves their curves.
        /// </summary>
        public string UID { get; set; }
        public MainTrimmerStudManager TrimmerStudsManager { get; set; }
        public KingStudManager KingStudsManager { get; set; }
        public TopTrimmerStudManager TopTrimmerStudsManager { get; set; }
        public BottomTrimmerStudManager BottomTrimmerStudsManager { get; set; }
        /// <summary>
        /// The top and bottom cripple managers share one type. They are told apart only by the
        /// property that holds them and by the settings block each is built from.
        /// </summary>
        public CrippleStudManager TopCrippleStudsManager { get; set; }
        public CrippleStudManager BottomCrippleStudsManager { get; set; }

        /// <summary>
        /// Joined openings compare only with joined openings, and single openings only with single
        /// openings. A mixed pair is never equal.
        /// </summary>
        public bool IsEqualOpenings(FrameOpening otherOpening)
        {
            // When this opening is joined, otherOpening is used before any null test, so a null
            // argument throws here.
            if (IsJoinedOpening() && otherOpening.IsJoinedOpening())
            {
                return IsEqualJoinedOpenings(otherOpening);
            }
            else if (!IsJoinedOpening() && otherOpening != null && !otherOpening.IsJoinedOpening() && otherOpening.OpeningInfo != null && OpeningInfo != null)
            {
                // Single openings are matched by the UID of the opened element or outline only.
                // Geometry and framing are not compared.
                return IsEqualOpenings(otherOpening.OpeningInfo.OpeningUID);
            }
            return false;
        }

        /// <summary>
        /// Every member here must match some member of the other join. Counts are compared first,
        /// so a join cannot match a subset of itself. Members that repeat can still pass.
        /// </summary>
        private bool IsEqualJoinedOpenings(FrameOpening otherOpening)
        {
            if (IsJoinedOpening() && otherOpening.IsJoinedOpening())
            {
                if (JoinedOpening.OpeningsInJoin.Count == otherOpening.JoinedOpening.OpeningsInJoin.Count)
                {
                    // Members are compared with IsEqualOpenings, so nested joins recurse. Example:
                    // a join of A and B equals a join of B and A, because order does not matter. A
                    // join of A and A also equals a join of A and B, because each A finds a match.
                    return JoinedOpening.OpeningsInJoin.All(x => otherOpening.JoinedOpening.OpeningsInJoin.Any(y => x.IsEqualOpenings(y)));
                }
            }
            return false;
        }

        public bool IsEqualOpenings(string openingUid)
        {
            // This is ordinal string equality on the UID. A null OpeningInfo throws, and two null
            // UIDs compare equal.
            return OpeningInfo.OpeningUID == openingUid;
        }

        /// <summary>
        /// This stays empty unless InitOpening receives a FrameInfoOpeningConfig.
        /// </summary>
        public string InitialConfigurationName { get; set; } = "";
        /// <summary>
        /// The outline constructor sets this to true. The element constructors leave it false.
        /// </summary>
        public bool IsProfileOpening { get; set; } = false;

        /// <summary>
        /// This default header has no position curve. InitOpening replaces it with one built on the
        /// top line.
        /// </summary>
        public OpeningHeader OpeningHeader { get; set; } = new OpeningHeader();

        /// <summary>
        /// This default keeps the top support header non-null before InitOpening runs or
        /// deserialization fills it.
        /// </summary>
        public OpeningHeader TopSupportHeader { get; set; } = new OpeningHeader() { HeaderType = OpeningHeaderType.L0Y0X0Y1Z };

        /// <summary>
        /// Both frames start as empty defaults. InitOpening rebuilds them from
        /// OpeningInfo.ProfileOfOpening, one flagged as header and one as sill.
        /// </summary>
        public OpeningHeaderFrame HeaderFrame { get; set; } = new OpeningHeaderFrame();
        public OpeningHeaderFrame SillFrame { get; set; } = new OpeningHeaderFrame();

        /// <summary>
        /// This is null or empty for a single opening. Code in this class treats the opening as
        /// joined only when the member list has entries.
        /// </summary>
        public JoinedFrameOpening JoinedOpening { get; set; }

        /// <summary>
        /// The default is an empty info object. The constructors and every UpdateInfo overload
        /// replace it.
        /// </summary>
        public FrameOpeningInfo OpeningInfo { get; set; } = new FrameOpeningInfo();

        public OpeningInstanceSettings InstanceSettings { get; set; } = new OpeningInstanceSettings();

        /// <summary>
        /// Only the outline constructor and the outline branch of UpdateInfo set this. It is not
        /// serialized, so a deserialized instance has it null until UpdateInfo rebuilds it.
        /// </summary>
        [XmlIgnore]
        public ExtendedOutline OpeningOutline { get; set; }

        /// <summary>
        /// The default sill has no bottom line. InitOpening replaces it.
        /// </summary>
        public OpeningSill OpeningSill { get; set; } = new OpeningSill();

        /// <summary>
        /// This leaves _doc and every stud manager null. Properties with initializers keep their
        /// default objects.
        /// </summary>
        public FrameOpening() { }
        /// <summary>
        /// The order matters. Settings need the opening width, and OpeningInfo needs the settings'
        /// offsets. InitOpening then needs both. A null opening leaves the object with its
        /// defaults.
        /// </summary>
        public FrameOpening(Autodesk.Revit.DB.Element opening, FamilySymbol framingSymbol, TotalFrame frame, HostObjectProfileInLayer wallsProfile, BelveTra.Geometry.DataClasses.ProfileCurveModel profileOfOpening)
        {
            if (opening != null)
            {
                // This is kept so the OpeningSettings getter can resolve the element later if the
                // cache is cleared.
                _doc = opening.Document;
                double width, height;
                // The width feeds the settings lookup below. Both width and height are measured
                // against the host.
                FrameOpeningUtils.GetWidthAndHeight(opening, wallsProfile.Host, out width, out height);
                // The configuration data is always requested as a Window opening type, whatever
                // the element's category.
                var frConfigData = frame.GetFrameConfigurationData(wallsProfile.Host, WallOpeningType.Window);
                OpeningSettings = frame.DefaultFrameInfo.GetDefaultOpeningFramingSettings(frame, frConfigData, opening, width);
                // The info is built from the settings' offsets, so this must follow the settings
                // assignment above.
                OpeningInfo = new FrameOpeningInfo(opening, wallsProfile.ProfilePlane, OpeningSettings.OffsetInfo, profileOfOpening, frame, wallsProfile.Host);

                InitOpening(frame, OpeningSettings, wallsProfile.Host.Document);
            }
        }
        public FrameOpening(Autodesk.Revit.DB.Opening opening, FamilySymbol framingSymbol, TotalFrame frame, HostObjectProfileInLayer wallsProfile, BelveTra.Geometry.DataClasses.ProfileCurveModel profileOfOpening)
        {

            if (opening != null)
            {
                // The cast reaches Element.Document for the document.
                _doc = ((Element)opening).Document;
                double width, height;
                FrameOpeningUtils.GetWidthAndHeight(opening, wallsProfile.Host, out width, out height);
                var frConfigData = frame.GetFrameConfigurationData(wallsProfile.Host, WallOpeningType.Window);
                OpeningSettings = frame.DefaultFrameInfo.GetDefaultOpeningFramingSettings(frame, frConfigData, opening, width);
                // This uses a different FrameOpeningInfo overload from the element constructor. It
                // takes the whole wall profile instead of only its plane.
                OpeningInfo = new FrameOpeningInfo(opening, OpeningSettings.OffsetInfo, wallsProfile, profileOfOpening, frame, wallsProfile.Host);
                InitOpening(frame, OpeningSettings, wallsProfile.Host.Document);
            }
        }

        /// <summary>
        /// Outline-based openings are flagged as profile openings before OpeningInfo is built. The
        /// flag is also set again on OpeningInfo, because later updates branch on it.
        /// </summary>
        public FrameOpening(ExtendedOutline openingOutline, FamilySymbol framingSymbol, TotalFrame frame, FramingHost frameHost, HostObjectProfileInLayer wallsProfile, BelveTra.Geometry.DataClasses.ProfileCurveModel profileOfOpening)
        {
            if (openingOutline != null)
            {
                IsProfileOpening = true;
                _doc = frameHost.Document;
                OpeningOutline = openingOutline;
                double width = 0, height = 0;
                // Width and height are measured along the frame's bottom-to-top and left-to-right
                // vectors, through ref arguments that start at 0.
                openingOutline.GetWidthAndHeight(ref width, ref height, frame.CommonWallFrameInfo.FrameV.BottomToTop, frame.CommonWallFrameInfo.FrameV.LeftToRight);
                var frConfigData = frame.GetFrameConfigurationData(frameHost, BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.WallOpeningType.Window);
                // Openings built from a profile have no element, so the settings are looked up by
                // the generic model category.
                OpeningSettings = frame.GetDefaultFrameInfo().GetDefaultOpeningFramingSettings(frame, frConfigData, (int)BuiltInCategory.OST_GenericModel, width, null);
                OpeningInfo = new FrameOpeningInfo(openingOutline, OpeningSettings.OffsetInfo, wallsProfile, profileOfOpening, frame.CommonWallFrameInfo.FrameHostSlope, frame, wallsProfile.Host);
                OpeningInfo.IsOpeningFromProfile = true;

                // The host document is passed here, the same one stored in _doc above.
                InitOpening(frame, OpeningSettings, frameHost.Document);
            }
        }

        /// <summary>
        /// Shaft-like status must be known before the sill and header get their slope. The side
        /// curves are clipped to the header line before the stud managers copy them. Every manager
        /// gets one segment per side.
        /// </summary>
        public void InitOpening(TotalFrame frame, DefaultOpeningFrameInfoBase defaultOpeningFraming, Document doc)
        {
            try
            {
                // Only FrameInfoOpeningConfig carries a configuration name. Other settings types
                // leave InitialConfigurationName unchanged. A failure is swallowed so that
                // initialisation goes on.
                if (defaultOpeningFraming is BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.FrameInfoOpeningConfig)
                {
                    var fc = defaultOpeningFraming as BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.FrameInfoOpeningConfig;
                    InitialConfigurationName = fc.ConfigurationName;
                }
            }
            catch
            {
            }
            // This runs before the sill and header are created, so it cannot depend on them.
            UpdateIsShaftLikeOpening(OpeningInfo.GetOpening(doc), OpeningInfo.IsOpeningFromProfile, frame.CommonWallFrameInfo.FrameHostSlope);
            // The header position is simply the opening's top line in frame vectors.
            var oLine = GetOpeningHeaderPositionCurve(frame.CommonWallFrameInfo.FrameV);
            OpeningHeader = new OpeningHeader(oLine) { HeaderType = defaultOpeningFraming.HeaderType, IsSkylightLike = defaultOpeningFraming.HeaderIsSkylightLike, RotateBySlope = defaultOpeningFraming.HeaderRotateBySlope };
            // The main header and the top support header share the same line object. They differ
            // in header type only.
            TopSupportHeader = new OpeningHeader(oLine) { HeaderType = defaultOpeningFraming.TopSupportHeaderType };
            HeaderFrame = new OpeningHeaderFrame(OpeningInfo.ProfileOfOpening, isHeader: true);
            SillFrame = new OpeningHeaderFrame(OpeningInfo.ProfileOfOpening, isHeader: false);
            // The sill takes its type, skylight flag and rotation flag from the same settings as
            // the header, but sits on the bottom line.
            OpeningSill = new OpeningSill(OpeningInfo.GetBottomLine(frame.CommonWallFrameInfo.FrameV)) { SillType = defaultOpeningFraming.SillType, IsSkylightLike = defaultOpeningFraming.SillIsSkylightLike, RotateBySlope = defaultOpeningFraming.SillRotateBySlope };
            // In the shown code, this check returns true whenever the sill is not rotated by
            // slope.
            if (IsSillShaftLikeAndMoveVertically())
            {
                OpeningSill.FrameHostSlope = frame.CommonWallFrameInfo.FrameHostSlope;
            }
            if (IsHeaderShaftLikeAndMoveVertically())
            {
                OpeningHeader.FrameHostSlope = frame.CommonWallFrameInfo.FrameHostSlope;
            }
            var leftCurve = OpeningInfo.GetLeftLine(frame.CommonWallFrameInfo.FrameV);
            var rightCurve = OpeningInfo.GetRightLine(frame.CommonWallFrameInfo.FrameV);
            ModifyLeftRightCurveToRepresentHeaderFrame(ref leftCurve, ref rightCurve, oLine);
            // The king manager is sized from the left king definition's beam count only.
            KingStudsManager = new KingStudManager(defaultOpeningFraming.CustomKingType.CustomKingTypeLeft.Definition.GetTotalBeamCount());
            // Each manager gets a new segment with index 0 on each side, built from the same
            // clipped left or right line.
            KingStudsManager.LeftStuds.Segments.Add(new VerticalFrameSegment(leftCurve, 0, FrameSide.Left));
            KingStudsManager.RightStuds.Segments.Add(new VerticalFrameSegment(rightCurve, 0, FrameSide.Right));
            TrimmerStudsManager = new MainTrimmerStudManager(defaultOpeningFraming.CustomTrimmerType.CustomTypeLeft.Definition.GetTotalBeamCount());
            TrimmerStudsManager.LeftStuds.Segments.Add(new VerticalFrameSegment(leftCurve, 0, FrameSide.Left));
            TrimmerStudsManager.RightStuds.Segments.Add(new VerticalFrameSegment(rightCurve, 0, FrameSide.Right));
            // This applies the configured trimmer type to the new manager. The trimmer counts and
            // types are decided by that call, not by the constructor count alone.
            BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.TrimmerVM.UpdateTrimmerManager(TrimmerStudsManager, defaultOpeningFraming.CustomTrimmerType, doc, frame, false, false);
            TopTrimmerStudsManager = new TopTrimmerStudManager(defaultOpeningFraming.CustomTopTrimmerType.Left.Definition.GetTotalBeamCount());
            TopTrimmerStudsManager.LeftStuds.Segments.Add(new VerticalFrameSegment(leftCurve, 0, FrameSide.Left));
            TopTrimmerStudsManager.RightStuds.Segments.Add(new VerticalFrameSegment(rightCurve, 0, FrameSide.Right));
            // Top and bottom trimmers start with a row count of −1 instead of a computed value.
            TopTrimmerStudsManager.RowCount = -1;

            TopCrippleStudsManager = new CrippleStudManager(defaultOpeningFraming.TopCrippleBlock.Settings);
            TopCrippleStudsManager.LeftStuds.Segments.Add(new VerticalFrameSegment(leftCurve, 0, FrameSide.Left));
            TopCrippleStudsManager.RightStuds.Segments.Add(new VerticalFrameSegment(rightCurve, 0, FrameSide.Right));
            // The cripple manager keeps its own wrapper around the clipped left line.
            // UpdateInfoBase replaces it whenever the geometry changes.
            TopCrippleStudsManager.OpeningLeftSideCurve = new BelveTra.Revit.FramingExtensions4D.Classes.Profile.ProfileCurve(leftCurve);

            BottomTrimmerStudsManager = new BottomTrimmerStudManager(defaultOpeningFraming.CustomBottomTrimmerType.Left.Definition.GetTotalBeamCount());
            BottomTrimmerStudsManager.LeftStuds.Segments.Add(new VerticalFrameSegment(leftCurve, 0, FrameSide.Left));
            BottomTrimmerStudsManager.RightStuds.Segments.Add(new VerticalFrameSegment(rightCurve, 0, FrameSide.Right));
            // The rotate flag comes straight from the settings. It applies to the bottom trimmers
            // only.
            BottomTrimmerStudsManager.Rotate180First = defaultOpeningFraming.Rotate180BottomTrimmer;
            // The bottom trimmers get the same −1 row count as the top trimmers.
            BottomTrimmerStudsManager.RowCount = -1;

            BottomCrippleStudsManager = new CrippleStudManager(defaultOpeningFraming.BottomCrippleBlock.Settings);
            BottomCrippleStudsManager.LeftStuds.Segments.Add(new VerticalFrameSegment(leftCurve, 0, FrameSide.Left));
            BottomCrippleStudsManager.RightStuds.Segments.Add(new VerticalFrameSegment(rightCurve, 0, FrameSide.Right));
            BottomCrippleStudsManager.OpeningLeftSideCurve = new BelveTra.Revit.FramingExtensions4D.Classes.Profile.ProfileCurve(leftCurve);
        }

        /// <summary>
        /// Each side line is cut at the point where its unbounded extension meets the unbounded
        /// header line, keeping the start point. A side line without an intersection stays as it
        /// is. Any exception leaves both lines unchanged.
        /// </summary>
        private void ModifyLeftRightCurveToRepresentHeaderFrame(ref Line leftCurve, ref Line rightCurve, Line headerPositionAfterHeaderFrame)
        {
            try
            {
                // Making all three lines unbounded lets the intersection be found even when the
                // header line stops short of a side line or passes its end.
                var uheaderCurve = LineUtils.MakeLineUnbound(headerPositionAfterHeaderFrame);
                var uleftCurve = LineUtils.MakeLineUnbound(leftCurve);
                var urightCurve = LineUtils.MakeLineUnbound(rightCurve);
                var leftIntersection = IntersectionUtils.GetCurvesIntersectionPoint(uheaderCurve, uleftCurve);
                if (leftIntersection != null)
                {
                    // The start point stays and the end moves to the intersection. Example: a left
                    // line from (0,0) to (0,3) with the header at height 2.5 becomes (0,0) to
                    // (0,2.5).
                    leftCurve = LineUtils.NewLineBound(leftCurve.GetEndPoint(0), leftIntersection);
                }
                var rightIntersection = IntersectionUtils.GetCurvesIntersectionPoint(uheaderCurve, urightCurve);
                if (rightIntersection != null)
                {
                    // The right line is clipped in the same way, independently of whether the left
                    // one found an intersection.
                    rightCurve = LineUtils.NewLineBound(rightCurve.GetEndPoint(0), rightIntersection);
                }
            }
            catch
            {

            }
        }

        private Line GetOpeningHeaderPositionCurve(FrameVectorBase fv)
        {
            var oLine = OpeningInfo.GetTopLine(fv);
            return oLine;
        }

        /// <summary>
        /// Shaft-like status is refreshed first, and failures there are ignored. During the
        /// create-openings phase, element-based openings only refresh the geometry of their
        /// managers. Members of a join are refreshed with their own profiles.
        /// </summary>
        public void UpdateInfo(Document doc, TotalFrame frame, HostObjectProfileInLayer wallsProfile, BelveTra.Geometry.DataClasses.ProfileCurveModel profileOfOpening = null, bool createOpeningsPhase = false)
        {
            // Without a profile given, the opening's stored profile is used.
            profileOfOpening = profileOfOpening ?? OpeningInfo.ProfileOfOpening;
            try
            {
                // Element-based openings get the flag from the element. Profile openings, for
                // which GetOpening may give null, get it from the profile flag and host slope.
                UpdateIsShaftLikeOpening(OpeningInfo.GetOpening(doc), OpeningInfo.IsOpeningFromProfile, frame.CommonWallFrameInfo.FrameHostSlope);
            }
            catch
            {
            }
            if (!OpeningInfo.IsOpeningFromProfile)
            {
                if (!createOpeningsPhase)
                {
                    // A full rebuild of OpeningInfo happens only outside the create-openings
                    // phase. Each joined member is then rebuilt from its own element and stored
                    // profile, not the one passed in.
                    UpdateInfo(OpeningInfo.GetOpening(doc), frame, wallsProfile, profileOfOpening);
                    if (IsJoinedOpening())
                    {
                        foreach (var s in GetSingleFrameOpenings())
                        {
                            s.UpdateInfo(s.OpeningInfo.GetOpening(doc), frame, wallsProfile, s.OpeningInfo.ProfileOfOpening);
                        }
                    }
                }
                // UpdateInfoBase runs in both phases, so the manager curves follow the current
                // OpeningInfo even when the info itself was not rebuilt.
                UpdateInfoBase(frame, wallsProfile);
            }
            else
            {
                // Profile openings go to the outline rebuild whatever the value of
                // createOpeningsPhase.
                UpdateInfo(frame, wallsProfile, profileOfOpening);
            }
        }

        public void UpdateIsShaftLikeOpening(Element opening, bool isOpeningFromProfile, double frameHostSlope)
        {
            try
            {
                if (opening is Autodesk.Revit.DB.Opening)
                {
                    // For a Revit Opening, the flag is overwritten with the utility's answer,
                    // which can be true or false.
                    OpeningInfo.IsShaftLikeOpening = SystemOpeningUtilities.IsShaftLikeOpening(opening as Autodesk.Revit.DB.Opening);
                }
                else if (IsShaftLikeOpening(isOpeningFromProfile, frameHostSlope))
                {
                    // Other elements can only have the flag set to true here. A flag that is
                    // already true is not cleared when the test becomes false.
                    OpeningInfo.IsShaftLikeOpening = true;
                }
            }
            catch
            {

            }
        }

        public static bool IsShaftLikeOpening(bool isOpeningFromProfile, double frameHostSlope)
        {
            // Example: a profile opening on a host slope of 0.3 is shaft-like. The same opening on
            // slope 0 is not, and an element-based opening is never shaft-like through this test.
            return (isOpeningFromProfile && !DoubleUtilities.IsDoublesEqual(frameHostSlope, 0));
        }

        /// <summary>
        /// The outline is rebuilt from the stored points, and OpeningInfo is replaced. Validity
        /// flags, extension info and the profile flag are copied over first, because the new info
        /// would otherwise lose them.
        /// </summary>
        public void UpdateInfo(TotalFrame frame, HostObjectProfileInLayer wallsProfile, BelveTra.Geometry.DataClasses.ProfileCurveModel profileOfOpening)
        {
            if (OpeningInfo.IsOpeningFromProfile)
            {
                // These values are read before OpeningInfo is replaced, because the new instance
                // starts without them.
                var upTb = OpeningInfo.IsBottomValid;
                var upTt = OpeningInfo.IsTopValid;
                var upEI = OpeningInfo.ExtensionInfo;

                // The outline is rebuilt from the stored start and end points, and then every
                // stored outline point is copied. This recreates OpeningOutline, which is not
                // serialized.
                OpeningOutline = new ExtendedOutline(new Outline(OpeningInfo.ExtendeOutline.OutLine.StartPoint.GetXYZ(), OpeningInfo.ExtendeOutline.OutLine.EndPoint.GetXYZ()));
                foreach (var point in OpeningInfo.ExtendeOutline.PointsInOutline)
                {
                    OpeningOutline.PointsInOutline.Add(point.GetXYZ());
                }
                OpeningOutline.SetProfileUid(OpeningInfo.ExtendeOutline.OpeningUid);
                // The stored offsets are carried into the new info, so user offsets survive the
                // rebuild. Only the geometry is refreshed.
                OpeningInfo = new FrameOpeningInfo(OpeningOutline, OpeningInfo.OffsetInfo, wallsProfile, profileOfOpening, frame.CommonWallFrameInfo.FrameHostSlope, frame, wallsProfile.Host);
                OpeningInfo.IsBottomValid = upTb;
                OpeningInfo.IsTopValid = upTt;
                OpeningInfo.IsOpeningFromProfile = true;
                OpeningInfo.ExtensionInfo = upEI;

                UpdateInfoBase(frame, wallsProfile);
            }
        }

        /// <summary>
        /// Validity flags and extension info are kept across the rebuild. A null element leaves
        /// everything unchanged.
        /// </summary>
        public void UpdateInfo(Element opening, TotalFrame frame, HostObjectProfileInLayer wallsProfile, BelveTra.Geometry.DataClasses.ProfileCurveModel profileOfOpening)
        {
            if (opening != null)
            {
                var upTb = OpeningInfo.IsBottomValid;
                var upTt = OpeningInfo.IsTopValid;
                var upEI = OpeningInfo.ExtensionInfo;
                if (opening is Autodesk.Revit.DB.Opening)
                {
                    // A Revit Opening uses the overload that takes the whole wall profile. Other
                    // elements use the one that takes the profile plane, matching the two element
                    // constructors.
                    OpeningInfo = new FrameOpeningInfo(opening as Autodesk.Revit.DB.Opening, OpeningInfo.OffsetInfo, wallsProfile, profileOfOpening, frame, wallsProfile.Host);
                }
                else
                {
                    OpeningInfo = new FrameOpeningInfo(opening, wallsProfile.ProfilePlane, OpeningInfo.OffsetInfo, profileOfOpening, frame, wallsProfile.Host);
                }
                OpeningInfo.IsBottomValid = upTb;
                OpeningInfo.IsTopValid = upTt;
                OpeningInfo.ExtensionInfo = upEI;

                // This runs after the replacement so that the shaft-like flag is written onto the
                // new OpeningInfo object.
                UpdateIsShaftLikeOpening(opening, OpeningInfo.IsOpeningFromProfile, frame.CommonWallFrameInfo.FrameHostSlope);
                UpdateInfoBase(frame, wallsProfile);
            }
        }

        /// <summary>
        /// If the header symbol lookup fails, the header line is still set from the top line.
        /// Either way, oLine is assigned before the side curves are clipped.
        /// </summary>
        private void UpdateInfoBase(TotalFrame totalWallFrame, HostObjectProfileInLayer wallsProfile)
        {
            Line oLine;
            try
            {
                // The symbol found here is not used further in this method. A throw from this call
                // sends control to the fallback path.
                var upType = OpeningSettings.GetFramingSymbolHeader(wallsProfile.Host.Document, wallsProfile.GetCurrentLayerWidth(), 1);
                oLine = GetOpeningHeaderPositionCurve(totalWallFrame.CommonWallFrameInfo.FrameV);
                OpeningHeader.TopSegment.ProfileCurve.SetCurve(oLine);
                TopSupportHeader.TopSegment.ProfileCurve.SetCurve(oLine);
            }
            catch
            {
                oLine = OpeningInfo.GetTopLine(totalWallFrame.CommonWallFrameInfo.FrameV);
                OpeningHeader.TopSegment.ProfileCurve.SetCurve(oLine);
                TopSupportHeader.TopSegment.ProfileCurve.SetCurve(oLine);
            }
            // The sill line is refreshed outside the try, so a failed header symbol lookup does
            // not stop the sill from moving.
            OpeningSill.BottomSegment.ProfileCurve.SetCurve(OpeningInfo.GetBottomLine(totalWallFrame.CommonWallFrameInfo.FrameV));
            if (IsSillShaftLikeAndMoveVertically())
            {
                // The host slope is copied every time the sill is not rotated by slope, as in
                // InitOpening.
                OpeningSill.FrameHostSlope = totalWallFrame.CommonWallFrameInfo.FrameHostSlope;
            }
            if (IsHeaderShaftLikeAndMoveVertically())
            {
                OpeningHeader.FrameHostSlope = totalWallFrame.CommonWallFrameInfo.FrameHostSlope;
            }
            var leftCurve = OpeningInfo.GetLeftLine(totalWallFrame.CommonWallFrameInfo.FrameV);
            var rightCurve = OpeningInfo.GetRightLine(totalWallFrame.CommonWallFrameInfo.FrameV);
            // The side lines are clipped to the same top line the headers were given, so the studs
            // end at the header.
            ModifyLeftRightCurveToRepresentHeaderFrame(ref leftCurve, ref rightCurve, oLine);
            // KingStudsManager is used without a null check and outside any try. An instance
            // without a king manager throws here.
            foreach (var segment in KingStudsManager.LeftStuds.Segments)
            {
                segment.ProfileCurve.SetCurve(leftCurve);
            }
            foreach (var segment in KingStudsManager.RightStuds.Segments)
            {
                segment.ProfileCurve.SetCurve(rightCurve);
            }
            // Every manager is tagged with the current opening UID, so its segments can be traced
            // back to this opening.
            string openingUid = OpeningInfo.OpeningUID;
            KingStudsManager.AttachedToOpeningUid = openingUid;

            if (TrimmerStudsManager != null)
            {
                // Every trimmer segment on a side gets the same line, however many segments the
                // manager holds.
                TrimmerStudsManager.GetLeftSegments().ForEach(vfs => vfs.ProfileCurve.SetCurve(leftCurve));
                TrimmerStudsManager.GetRightSegments().ForEach(vfs => vfs.ProfileCurve.SetCurve(rightCurve));
                TrimmerStudsManager.AttachedToOpeningUid = openingUid;
            }
            // HasValidTopTrimmers only tests that the manager exists, not the configured counts.
            if (HasValidTopTrimmers())
            {
                foreach (var segment in TopTrimmerStudsManager.LeftStuds.Segments)
                {
                    segment.ProfileCurve.SetCurve(leftCurve);
                }
                foreach (var segment in TopTrimmerStudsManager.RightStuds.Segments)
                {
                    segment.ProfileCurve.SetCurve(rightCurve);
                }
                TopTrimmerStudsManager.AttachedToOpeningUid = openingUid;
            }
            if (TopCrippleStudsManager != null)
            {
                // The cripple wrapper is replaced, not updated in place, so it always reflects the
                // clipped left line.
                TopCrippleStudsManager.OpeningLeftSideCurve = new BelveTra.Revit.FramingExtensions4D.Classes.Profile.ProfileCurve(leftCurve);
                foreach (var segment in TopCrippleStudsManager.LeftStuds.Segments)
                {
                    segment.ProfileCurve.SetCurve(leftCurve);
                }
                foreach (var segment in TopCrippleStudsManager.RightStuds.Segments)
                {
                    segment.ProfileCurve.SetCurve(rightCurve);
                }
                TopCrippleStudsManager.AttachedToOpeningUid = openingUid;
            }
            if (BottomTrimmerStudsManager != null)
            {
                foreach (var segment in BottomTrimmerStudsManager.LeftStuds.Segments)
                {
                    segment.ProfileCurve.SetCurve(leftCurve);
                }
                foreach (var segment in BottomTrimmerStudsManager.RightStuds.Segments)
                {
                    segment.ProfileCurve.SetCurve(rightCurve);
                }
                BottomTrimmerStudsManager.AttachedToOpeningUid = openingUid;
            }
            if (BottomCrippleStudsManager != null)
            {
                BottomCrippleStudsManager.OpeningLeftSideCurve = new BelveTra.Revit.FramingExtensions4D.Classes.Profile.ProfileCurve(leftCurve);
                foreach (var segment in BottomCrippleStudsManager.LeftStuds.Segments)
                {
                    segment.ProfileCurve.SetCurve(leftCurve);
                }
                foreach (var segment in BottomCrippleStudsManager.RightStuds.Segments)
                {
                    segment.ProfileCurve.SetCurve(rightCurve);
                }
                BottomCrippleStudsManager.AttachedToOpeningUid = openingUid;
            }
        }

        public static JoinedCrippleSettings GetCrippleData(CrippleStudManager topCrippleStudsManager)
        {
            // The settings come from the given manager's top cripple settings. A null manager
            // throws.
            var crSettings = new JoinedCrippleSettings(topCrippleStudsManager.GetTopCrippleSettings());
            return crSettings;
        }

        /// <summary>
        /// For a joined opening, the member boxes are merged into one min/max span. The points are
        /// ordered along the direction, and each end is widened by the join's side widths. For a
        /// single opening, the width is the opening width plus trimmer and king widths and an
        /// optional 0.01 tolerance. On failure, a zero box that carries only the UID is returned.
        /// </summary>
        public BelveTra.Revit.Extentions.Calculate.Intersections.OrientedXYZBox GetOpeningBox(
          TotalFrame frame,
          Document doc, XYZ direction, double wallThickness, XYZ boxFacingDirection,
          XYZ bottomToTopDirection, bool calculateRealBoxHeight = false, bool calculateRealBoxWidth = true, bool addWidthTolerance = true)
        {
            // This is the fallback box: zero corners with the given facing and direction. It is
            // returned when both branches fail or when OpeningHeader is null.
            var result = new OrientedXYZBox(XYZ.Zero, XYZ.Zero, XYZ.Zero, XYZ.Zero, boxFacingDirection, direction, false);
            try
            {
                if (IsJoinedOpening())
                {
                    XYZ joinedP1 = null, joinedP2 = null;
                    foreach (var opening in JoinedOpening.OpeningsInJoin)
                    {

                        XYZ p1, p2;
                        // Each member box is computed without real width or tolerance and
                        // normalised to min and max corners in model space.
                        opening.GetThisBoxPointsInModel(frame, doc, direction, boxFacingDirection, bottomToTopDirection, out p1, out p2);
                        if (joinedP1 != null && joinedP2 != null)
                        {
                            // JoinPoints does not read the member it is called on. The result
                            // depends only on the four points.
                            opening.JoinPoints(joinedP1, joinedP2, p1, p2, out joinedP1, out joinedP2);
                        }
                        else
                        {
                            joinedP1 = p1;
                            joinedP2 = p2;
                        }
                    }
                    // The points are swapped so joinedP1 is never further along the direction than
                    // joinedP2. The side widths then extend each end outward.
                    var compFunc = new XYZ_ByDirectionComparer(direction);
                    if (compFunc.IsGreater(joinedP1, joinedP2))
                    {
                        SwapUtills.Swap(ref joinedP1, ref joinedP2);
                    }
                    if (calculateRealBoxWidth)
                    {
                        // Example along the x direction: a merged span from 1 to 4, a left side
                        // width of 0.3 and a right side width of 0.2 give 0.7 to 4.2.
                        joinedP1 += direction.Negate() * JoinedOpening.GetSideWidth(doc, FrameSide.Left, frame);
                        joinedP2 += direction * JoinedOpening.GetSideWidth(doc, FrameSide.Right, frame);
                    }
                    // The merged corners are passed as both corner pairs of the box.
                    return new BelveTra.Revit.Extentions.Calculate.Intersections.OrientedXYZBox(joinedP1, joinedP2, joinedP1, joinedP2, boxFacingDirection, direction, false);
                }
                // A null header skips the single-opening branch, so the fallback zero box is
                // returned.
                if (OpeningHeader != null)
                {
                    double width = OpeningInfo.Width;
                    if (calculateRealBoxWidth)
                    {
                        if (TrimmerStudsManager != null)
                        {
                            // Example: an opening 1.0 wide, trimmer offset widths of 0.15 on each
                            // side, king offset widths of 0.1 on each side and the tolerance give
                            // 1.51.
                            width += TrimmerStudsManager.GetOffsetWidth(FrameSide.Left) + TrimmerStudsManager.GetOffsetWidth(FrameSide.Right);
                        }
                        var customKingManager = GetCustomKingManager(doc, frame);
                        if (customKingManager != null)
                        {
                            width += customKingManager.GetOffsetWidth(FrameSide.Left) + customKingManager.GetOffsetWidth(FrameSide.Right);
                        }
                    }
                    if (addWidthTolerance)
                    {
                        width += 0.01;
                    }
                    double hTopOffset = 0, hBottomOffset = 0;
                    if (calculateRealBoxHeight)
                    {
                        try
                        {
                            // A failure here leaves both height offsets at 0 instead of a partial
                            // value.
                            hTopOffset = GetTopOffset(true) + OpeningHeaderExtensions.GetHeaderHeight(new SharedSegmentAndHeader(this, doc, frame));
                            hBottomOffset += GetBottomOffset(true) + OpeningSillExtensions.GetSillHeight(new SharedSegmentAndSill(this, doc, frame));
                        }
                        catch
                        {
                        }
                    }

                    // The left and right offsets travel separately from the width, so OpeningInfo
                    // can place the box relative to the opening.
                    return OpeningInfo.GetOpeningBox(this, frame.CommonWallFrameInfo.FrameV,
                        doc, width, OpeningInfo.OffsetInfo.LeftOffset, OpeningInfo.OffsetInfo.RightOffset,
                        direction, wallThickness, boxFacingDirection, calculateRealBoxHeight, hTopOffset, hBottomOffset);
                }
            }
            catch
            {
            }
            try
            {
                // The UID is copied onto the fallback box, so even a failed box can be traced back
                // to its opening.
                result.OpeningUID = OpeningInfo.OpeningUID;
            }
            catch
            {


            }

            return result;
        }

        /// <summary>
        /// The third item is null for this opening's own segments and the join UID for the join's
        /// segments.
        /// </summary>
        public List<Tuple<VerticalFrameSegment, string, string>> GetAllKingSegmentsWithOpeningUid()
        {
            var result = new List<Tuple<VerticalFrameSegment, string, string>>();
            try
            {
                if (KingStudsManager != null)
                {
                    // This opening's own king segments come first, each carrying the UID the
                    // manager reports.
                    result.AddRange(KingStudsManager.GetAllSegmentsWithOpeningUid().Select(x => new Tuple<VerticalFrameSegment, string, string>(x.Item1, x.Item2, null)));
                }
                if (IsJoinedOpening())
                {
                    // The join's segments follow, each carrying the join's UID as the third item.
                    result.AddRange(JoinedOpening.GetAllKingSegmentsWithOpeningUid().Select(x => new Tuple<VerticalFrameSegment, string, string>(x.Item1, x.Item2, JoinedOpening.OpeningUid)));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<Tuple<VerticalFrameSegment, string, string>> GetAllTrimmerSegmentsWithOpeningUid(bool takeJoinedMiddleTrimmer = true)
        {
            var result = new List<Tuple<VerticalFrameSegment, string, string>>();
            try
            {
                if (TrimmerStudsManager != null)
                {
                    result.AddRange(TrimmerStudsManager.GetAllSegmentsWithOpeningUid().Select(x => new Tuple<VerticalFrameSegment, string, string>(x.Item1, x.Item2, null)));
                }
                if (IsJoinedOpening())
                {
                    // The flag is passed to the join, which decides whether its middle trimmers
                    // are included.
                    result.AddRange(JoinedOpening.GetAllTrimmerSegmentsWithOpeningUid(takeJoinedMiddleTrimmer).Select(x => new Tuple<VerticalFrameSegment, string, string>(x.Item1, x.Item2, JoinedOpening.OpeningUid)));
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Ridges passed in come first, then cripples before trimmers. The bottom parts are left
        /// out when onlyTop is set.
        /// </summary>
        public List<FamilyInstance> GetBeamsForCopingTopBottomTimmerAndCripple(Document doc, bool onlyTop = false, List<FamilyInstance> ridges = null)
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (ridges != null)
                {
                    result.AddRange(ridges);
                }
                result.AddRange(GetTopCrippleBeams(doc));
                result.AddRange(GetTopTrimerBeams(doc));
                if (!onlyTop)
                {
                    result.AddRange(GetBottomCrippleBeams(doc));
                    result.AddRange(GetBottomTrimerBeams(doc));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<VerticalFrameSegment> GetAllKingStudSegments()
        {
            var result = new List<VerticalFrameSegment>();
            if (KingStudsManager != null)
            {
                // The manager's list is taken as the result, and the join's king segments are
                // appended to it, unlike the trimmer method, which replaces them.
                result = KingStudsManager.GetAllSegments();
            }
            if (IsJoinedOpening())
            {
                result.AddRange(JoinedOpening.GetAllKingStudSegments());
            }
            return result;
        }

        /// <summary>
        /// For a joined opening, the join's segments replace the opening's own trimmer segments
        /// instead of being added to them.
        /// </summary>
        public List<VerticalFrameSegment> GetAllTrimmerStudSegments(bool includeJoinedOpeningMostLeftRightTrimmerManagers = true)
        {
            var result = new List<VerticalFrameSegment>();
            if (TrimmerStudsManager != null)
            {
                result = TrimmerStudsManager.GetAllSegments();
            }
            if (IsJoinedOpening())
            {
                result = JoinedOpening.GetAllTrimmerStudSegments(includeJoinedOpeningMostLeftRightTrimmerManagers);
            }

            return result;
        }

        /// <summary>
        /// For a joined opening, the list comes only from the join.
        /// </summary>
        public List<SingleTrimmerStudManager> GetAllTrimmerManagers(bool includeJoinedOpeningMostLeftRightTrimmerManagers = true)
        {
            var result = new List<SingleTrimmerStudManager>();
            if (TrimmerStudsManager != null)
            {
                result.Add(TrimmerStudsManager);
            }
            if (IsJoinedOpening())
            {
                result = JoinedOpening.GetAllTrimmerManagers(includeJoinedOpeningMostLeftRightTrimmerManagers);
            }

            return result;
        }

        public List<FamilyInstance> GetBeamsForCopingTrimmer(Document doc)
        {
            var result = new List<FamilyInstance>();
            if (TrimmerStudsManager != null)
            {
                // Only this opening's trimmers are returned. Unlike GetTrimerBeams, the join's
                // trimmers are not added.
                result = TrimmerStudsManager.GetAllBeams(doc);
            }
            return result;
        }

        /// <summary>
        /// Joined beams are added first. The flags drop kings and trimmers or horizontal parts, but
        /// top and bottom trimmers and cripples are always included.
        /// </summary>
        public List<FamilyInstance> GetAllBeams(Document doc, bool onlyVertical = false, bool excludeKingsTrimmers = false)
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (IsJoinedOpening())
                {
                    // The join's beams come first, filtered by the same two flags.
                    result.AddRange(JoinedOpening.GetAllBeams(doc, onlyVertical, excludeKingsTrimmers));
                }
                if (!excludeKingsTrimmers)
                {
                    if (KingStudsManager != null)
                    {
                        result.AddRange(KingStudsManager.GetAllBeams(doc));
                    }
                    if (TrimmerStudsManager != null)
                    {
                        result.AddRange(TrimmerStudsManager.GetAllBeams(doc));
                    }
                }

                if (!onlyVertical)
                {
                    if (OpeningHeader != null)
                    {
                        // The header is asked for its brace beams as well.
                        result.AddRange(OpeningHeader.GetAllBeams(doc, true));
                    }
                    if (TopSupportHeader != null)
                    {
                        result.AddRange(TopSupportHeader.GetAllBeams(doc));
                    }
                    if (HeaderFrame != null)
                    {
                        result.AddRange(HeaderFrame.GetAllBeams(doc));
                    }
                    if (SillFrame != null)
                    {
                        result.AddRange(SillFrame.GetAllBeams(doc));
                    }
                    // GetSillBeams also adds the join's sill beams when this opening is joined.
                    result.AddRange(GetSillBeams(doc));
                }
                // Top trimmers are added when either side has a configured count, whatever the
                // other flags say.
                if (HasTopTrimmers())
                {
                    result.AddRange(TopTrimmerStudsManager.GetAllBeams(doc));
                }
                if (BottomTrimmerStudsManager != null)
                {
                    result.AddRange(BottomTrimmerStudsManager.GetAllBeams(doc));
                }
                if (BottomCrippleStudsManager != null)
                {
                    result.AddRange(BottomCrippleStudsManager.GetAllBeams(doc));
                }
                if (TopCrippleStudsManager != null)
                {
                    result.AddRange(TopCrippleStudsManager.GetAllBeams(doc));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetTrimerBeams(Document doc) // Vertical Trimmers
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (TrimmerStudsManager != null)
                {
                    result.AddRange(TrimmerStudsManager.GetAllBeams(doc));
                }
                // As in the other getters below, this opening's beams come first and the join's
                // beams are appended.
                if (IsJoinedOpening())
                {
                    result.AddRange(JoinedOpening.GetTrimerBeams(doc));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetTopTrimerBeams(Document doc)
        {
            var result = new List<FamilyInstance>();
            try
            {
                // This tests only that the top trimmer manager exists, unlike GetAllBeams, which
                // uses the configured counts.
                if (HasValidTopTrimmers())
                {
                    result.AddRange(TopTrimmerStudsManager.GetAllBeams(doc));
                }
                if (IsJoinedOpening())
                {
                    result.AddRange(JoinedOpening.GetTopTrimerBeams(doc));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetTopCrippleBeams(Document doc)
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (TopCrippleStudsManager != null)
                {
                    result.AddRange(TopCrippleStudsManager.GetAllBeams(doc));
                    // Cripple ridge beams are gathered only when a top cripple manager exists.
                    if (HeaderFrame != null)
                    {
                        result.AddRange(HeaderFrame.GetTopCrippleRidgeBeams(doc));
                    }
                }
                if (IsJoinedOpening())
                {
                    result.AddRange(JoinedOpening.GetTopCrippleBeams(doc));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetSillBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (HasSills())
                {
                    result.AddRange(OpeningSill.GetAllBeams(doc, getHeaderBraceBeams));
                }
                if (IsJoinedOpening())
                {
                    result.AddRange(JoinedOpening.GetSillBeams(doc, getHeaderBraceBeams));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetBottomCrippleBeams(Document doc)
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (BottomCrippleStudsManager != null)
                {
                    result.AddRange(BottomCrippleStudsManager.GetAllBeams(doc));
                    // The sill frame's ridge beams are added only together with a bottom cripple
                    // manager, as on the header side.
                    if (SillFrame != null)
                    {
                        result.AddRange(SillFrame.GetTopCrippleRidgeBeams(doc));
                    }
                }
                if (IsJoinedOpening())
                {
                    result.AddRange(JoinedOpening.GetBottomCrippleBeams(doc));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetBeamsBelowSillBeams(Document doc)
        {
            var result = new List<FamilyInstance>();
            try
            {
                // Bottom trimmers come first, then bottom cripples, each including the join's
                // beams.
                result.AddRange(GetBottomTrimerBeams(doc));
                result.AddRange(GetBottomCrippleBeams(doc));
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetBeamsAboveHeaderBeams(Document doc)
        {
            var result = new List<FamilyInstance>();
            try
            {
                // Top trimmers come first, then top cripples and header frame ridge beams.
                result.AddRange(GetTopTrimerBeams(doc));
                result.AddRange(GetTopCrippleBeams(doc));
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetBottomTrimerBeams(Document doc)
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (BottomTrimmerStudsManager != null)
                {
                    result.AddRange(BottomTrimmerStudsManager.GetAllBeams(doc));
                }
                if (IsJoinedOpening())
                {
                    result.AddRange(JoinedOpening.GetBottomTrimerBeams(doc));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetHeaderBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (OpeningHeader != null)
                {
                    result.AddRange(OpeningHeader.GetAllBeams(doc, getHeaderBraceBeams));
                }
                if (IsJoinedOpening())
                {
                    result.AddRange(JoinedOpening.GetHeaderBeams(doc, getHeaderBraceBeams));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetTopSupportHeaderBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (TopSupportHeader != null)
                {
                    result.AddRange(TopSupportHeader.GetAllBeams(doc, getHeaderBraceBeams));
                }
                if (IsJoinedOpening())
                {
                    result.AddRange(JoinedOpening.GetTopSupportHeaderBeams(doc, getHeaderBraceBeams));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetHeaderFrameBeams(Document doc)
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (HeaderFrame != null)
                {
                    result.AddRange(HeaderFrame.GetAllBeams(doc));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetHeaderAndHeaderFrameBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            // The list from GetHeaderBeams is a new list built in that method, so appending the
            // frame beams to it is local to this call.
            var result = GetHeaderBeams(doc, getHeaderBraceBeams);
            result.AddRange(GetHeaderFrameBeams(doc));
            return result;
        }

        /// <summary>
        /// Brace beams are the difference between the header beams with braces and the header beams
        /// without them, matched by element id.
        /// </summary>
        public List<FamilyInstance> GetHeaderBraceBeams(Document doc)
        {
            var allBeams = GetHeaderBeams(doc);
            var allBeamsWithoutBrace = GetHeaderBeams(doc, false);
            // Example: ids 1, 2 and 3 with braces and ids 1 and 2 without give the beam with id 3.
            return allBeams.Where(x => allBeamsWithoutBrace.All(y => y.Id != x.Id)).ToList();
        }

        public List<FamilyInstance> GetSillFrameBeams(Document doc)
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (SillFrame != null)
                {
                    result.AddRange(SillFrame.GetAllBeams(doc));
                }
            }
            catch
            {
            }
            return result;
        }

        public List<FamilyInstance> GetSillAndSillFrameBeams(Document doc, bool getHeaderBraceBeams = true)
        {
            var result = GetSillBeams(doc, getHeaderBraceBeams);
            result.AddRange(GetSillFrameBeams(doc));
            return result;
        }

        /// <summary>
        /// This is the sill counterpart of the brace difference, also matched by element id.
        /// </summary>
        public List<FamilyInstance> GetSillBraceBeams(Document doc)
        {
            var allBeams = GetSillBeams(doc);
            var allBeamsWithoutBrace = GetSillBeams(doc, false);
            return allBeams.Where(x => allBeamsWithoutBrace.All(y => y.Id != x.Id)).ToList();
        }

        public List<FamilyInstance> GetKingBeams(Document doc)
        {
            var result = new List<FamilyInstance>();
            try
            {
                if (KingStudsManager != null)
                {
                    result.AddRange(KingStudsManager.GetAllBeams(doc));
                }
                if (IsJoinedOpening())
                {
                    result.AddRange(JoinedOpening.GetKingBeams(doc));
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Each inner list holds a left/right pair. Trimmers that span sill to header are left out,
        /// unless there are no other trimmers and no left kings. Left and right are paired by
        /// index. The last pair holds the first beam of each king side, and a side that is missing
        /// is skipped.
        /// </summary>
        public List<List<FamilyInstance>> GetMostInsideTrimmerOrKingStuds(Document doc)
        {
            var result = new List<List<FamilyInstance>>();
            try
            {
                if (doc != null)
                {
                    if (TrimmerStudsManager != null)
                    {
                        try
                        {
                            // Trimmers of the sill-to-header type are filtered out of the first
                            // attempt.
                            var filterTr = new Predicate<TrimmerStudManager>(x => x.TrimmersType != TrimmerType.SillToHeader);
                            var mostInsideLeftTrimmers = TrimmerStudsManager.GetLeftBeams(doc, filterTr);
                            var mostInsideRightTrimmers = TrimmerStudsManager.GetRightBeams(doc, filterTr);
                            // KingStudsManager is used here without a null check. A null manager
                            // throws, and the inner catch leaves the trimmer pairs out.
                            if (!mostInsideLeftTrimmers.Any() && !KingStudsManager.GetLeftBeams(doc).Any())
                            {
                                mostInsideLeftTrimmers = TrimmerStudsManager.GetLeftBeams(doc);
                                mostInsideRightTrimmers = TrimmerStudsManager.GetRightBeams(doc);
                            }
                            // The right list is indexed by the left index. Example: three left and
                            // two right trimmers add two pairs, and then the catch stops the loop.
                            for (int i = 0; i < mostInsideLeftTrimmers.Count; i++)
                            {
                                List<FamilyInstance> pairFamilyInstances = new List<FamilyInstance>();
                                pairFamilyInstances.Add(mostInsideLeftTrimmers[i]);
                                pairFamilyInstances.Add(mostInsideRightTrimmers[i]);
                                result.Add(pairFamilyInstances);
                            }
                        }
                        catch
                        {
                        }
                    }
                    if (KingStudsManager != null)
                    {
                        try
                        {
                            var pairFamilyInstances = new List<FamilyInstance>();
                            var segment = KingStudsManager.GetLeftSegment();
                            if (segment != null)
                            {
                                // If a segment has no beams, First throws and the catch drops the
                                // whole king pair, including a left beam already found.
                                pairFamilyInstances.Add(segment.GetAllBeams(doc).First());
                            }
                            segment = KingStudsManager.GetRightSegment();
                            if (segment != null)
                            {
                                pairFamilyInstances.Add(segment.GetAllBeams(doc).First());
                            }
                            result.Add(pairFamilyInstances);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Kings are tried first, and the last beam that passes the filter is taken. If none is
        /// found, trimmers are used. Failures give null.
        /// </summary>
        public FamilyInstance GetMostOutsideTrimmerOrKingStud(Document doc, FrameSide side, Func<FamilyInstance, bool> additionalFilter)
        {
            FamilyInstance result = null;
            try
            {
                if (doc != null)
                {
                    if (additionalFilter == null)
                    {
                        // A null filter is replaced by one that accepts every beam.
                        additionalFilter = e => true;
                    }
                    if (IsJoinedOpening())
                    {
                        if (side == FrameSide.Left)
                        {
                            // The last beam in the manager's list that passes the filter is taken.
                            // Null managers along the chain give null, and then the trimmers are
                            // tried.
                            result = JoinedOpening?.LeftKingManager?.GetAllBeams(doc).Where(additionalFilter).LastOrDefault();
                            if (result == null)
                            {
                                result = JoinedOpening?.LeftTrimmerManager?.GetAllBeams(doc).Where(additionalFilter).LastOrDefault();
                            }
                        }
                        else
                        {
                            result = JoinedOpening?.RightKingManager?.GetAllBeams(doc).Where(additionalFilter).LastOrDefault();
                            if (result == null)
                            {
                                result = JoinedOpening?.RightTrimmerManager?.GetAllBeams(doc).Where(additionalFilter).LastOrDefault();
                            }
                        }
                    }
                    else
                    {
                        if (KingStudsManager != null)
                        {
                            if (side == FrameSide.Left)
                            {
                                result = KingStudsManager.GetLeftBeams(doc).Where(additionalFilter).LastOrDefault();
                            }
                            else
                            {
                                result = KingStudsManager.GetRightBeams(doc).Where(additionalFilter).LastOrDefault();
                            }
                        }
                        // Trimmers are tried only when the kings gave no beam. A throw here is
                        // caught so that the king result, if any, is kept.
                        if (TrimmerStudsManager != null && result == null)
                        {
                            try
                            {
                                if (side == FrameSide.Left)
                                {
                                    result = TrimmerStudsManager.GetLeftBeams(doc).Where(additionalFilter).LastOrDefault();
                                }
                                else
                                {
                                    result = TrimmerStudsManager.GetRightBeams(doc).Where(additionalFilter).LastOrDefault();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }


        /// <summary>
        /// This mirrors the outside search. Trimmers come first and the first beam that passes is
        /// taken, with kings as the fallback.
        /// </summary>
        public FamilyInstance GetMostInsideTrimmerOrKingStud(Document doc, FrameSide side, Func<FamilyInstance, bool> additionalFilter = null)
        {
            FamilyInstance result = null;
            try
            {
                if (doc != null)
                {
                    if (additionalFilter == null)
                    {
                        additionalFilter = e => true;
                    }
                    if (IsJoinedOpening())
                    {
                        if (side == FrameSide.Left)
                        {
                            // This is the mirror of the outside search. The first matching trimmer
                            // is taken, then the first matching king.
                            result = JoinedOpening?.LeftTrimmerManager?.GetAllBeams(doc).Where(additionalFilter).FirstOrDefault();
                            if (result == null)
                            {
                                result = JoinedOpening?.LeftKingManager?.GetAllBeams(doc).Where(additionalFilter).FirstOrDefault();
                            }
                        }
                        else
                        {
                            result = JoinedOpening?.RightTrimmerManager?.GetAllBeams(doc).Where(additionalFilter).FirstOrDefault();
                            if (result == null)
                            {
                                result = JoinedOpening?.RightKingManager?.GetAllBeams(doc).Where(additionalFilter).FirstOrDefault();
                            }
                        }
                    }
                    else
                    {
                        if (TrimmerStudsManager != null)
                        {
                            try
                            {
                                if (side == FrameSide.Left)
                                {
                                    result = TrimmerStudsManager.GetLeftBeams(doc).Where(additionalFilter).FirstOrDefault();
                                }
                                else
                                {
                                    result = TrimmerStudsManager.GetRightBeams(doc).Where(additionalFilter).FirstOrDefault();
                                }
                            }
                            catch
                            {
                            }
                        }
                        // Kings are tried only when the trimmers gave no beam.
                        if (KingStudsManager != null && result == null)
                        {
                            if (side == FrameSide.Left)
                            {
                                result = KingStudsManager.GetLeftBeams(doc).Where(additionalFilter).FirstOrDefault();
                            }
                            else
                            {
                                result = KingStudsManager.GetRightBeams(doc).Where(additionalFilter).FirstOrDefault();
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        public bool HasSills()
        {
            return OpeningSill != null;
        }

        public bool HasSillBeams(Document doc)
        {
            // This also counts the join's sill beams, because GetSillBeams adds them.
            return OpeningSill != null && GetSillBeams(doc).Any();
        }

        /// <summary>
        /// A joined opening uses the sill of the first shared segment only. Any null along the way
        /// gives null.
        /// </summary>
        internal FamilyInstance GetMostBottomSillBeam(Document doc)
        {
            if (IsJoinedOpening())
            {
                // A joined opening reads the sill of the first shared segment only. A null at any
                // point gives null.
                return JoinedOpening?.SillPool?.SharedSegments?.FirstOrDefault()?.Sill?.GetMostBottomSillBeam(doc);
            }
            else
            {
                // Single openings use their own sill without a null check.
                return OpeningSill.GetMostBottomSillBeam(doc);
            }
        }

        internal FamilyInstance GetMostTopSillBeam(Document doc)
        {
            if (IsJoinedOpening())
            {
                return JoinedOpening?.SillPool?.SharedSegments?.FirstOrDefault()?.Sill?.GetMostTopSillBeam(doc);
            }
            else
            {
                return OpeningSill.GetMostTopSillBeam(doc);
            }
        }

        internal FamilyInstance GetMostBottomHeaderBeam(Document doc)
        {
            if (IsJoinedOpening())
            {
                // For a join, the first shared header segment gives its first header beam.
                return JoinedOpening?.HeaderPool?.SharedSegments?.FirstOrDefault()?.Header?.GetFirstHeaderBeam(doc);
            }
            else
            {
                return OpeningHeader.GetFirstHeaderBeam(doc);
            }
        }

        internal FamilyInstance GetMostTopTopBeam(Document doc)
        {
            if (IsJoinedOpening())
            {
                // The true flag is passed to GetLastHeaderBeam for both joined and single
                // openings.
                return JoinedOpening?.HeaderPool?.SharedSegments?.FirstOrDefault()?.Header?.GetLastHeaderBeam(doc, true);
            }
            else
            {
                return OpeningHeader.GetLastHeaderBeam(doc, true);
            }
        }

        public bool HasTrimmers()
        {
            // This needs both a manager and a positive report from the manager's own HasTrimmers.
            return TrimmerStudsManager != null && TrimmerStudsManager.HasTrimmers();
        }

        public bool HasTrimmerBeams(Document doc)
        {
            try
            {
                // If building the trimmer list throws, the result is false.
                return GetTrimerBeams(doc).Count > 0;
            }
            catch
            {
            }
            return false;
        }

        public bool HasKingBeams()
        {
            return HasKingBeams(FrameSide.Left) || HasKingBeams(FrameSide.Right);
        }

        /// <summary>
        /// This tests the configured king count, not beams that exist in the model.
        /// </summary>
        public bool HasKingBeams(FrameSide side)
        {
            return KingStudsManager != null && OpeningSettings.CustomKingType.HasCount(side);
        }

        internal bool HasValidTopTrimmers()
        {
            return TopTrimmerStudsManager != null;
        }

        internal bool HasTopTrimmers()
        {
            return HasTopTrimmers(FrameSide.Left) || HasTopTrimmers(FrameSide.Right);
        }

        internal bool HasTopTrimmers(FrameSide side)
        {
            // The configured top trimmer count for the side decides this, not beams in the model.
            return TopTrimmerStudsManager != null && OpeningSettings.CustomTopTrimmerType.HasCount(side);
        }

        internal bool HasBottomTrimmers(Document doc)
        {
            return HasBottomTrimmers(FrameSide.Left) || HasBottomTrimmers(FrameSide.Right);
        }

        internal bool HasBottomTrimmers(FrameSide side)
        {
            return TopTrimmerStudsManager != null && OpeningSettings.CustomBottomTrimmerType.HasCount(side);
        }

        /// <summary>
        /// The box is built without real width or tolerance, using a fixed thickness of 5. The
        /// transformed corners are normalised to min and max before the transform is applied, so
        /// JoinPoints can merge boxes component by component.
        /// </summary>
        public void GetThisBoxPointsInModel(TotalFrame totalWallFrame,
          Document doc, XYZ leftToRight, XYZ facing,
            XYZ bottomtoTop, out XYZ PPP1, out XYZ PPP2)
        {
            // No real height, no real width and no tolerance are used, so the box spans the
            // opening plus its side offsets only.
            var openingBox = GetOpeningBox(totalWallFrame, doc,
                leftToRight, 5, facing, bottomtoTop, false, false, false);

            openingBox.GetBoxPointsTransformed(out var PP1, out var PP2);
            var minPoint = PointUtils.GetXYZMinFromMany(new[] { PP1, PP2 });
            PP2 = PointUtils.GetXYZMaxFromMany(new[] { PP1, PP2 });
            PP1 = minPoint;
            var tf = openingBox.GetTransform();
            PPP1 = tf.OfPoint(PP1);
            PPP2 = tf.OfPoint(PP2);
        }

        /// <summary>
        /// The result is the axis-aligned bounding box of the four points.
        /// </summary>
        public void JoinPoints(XYZ firstP1, XYZ firstP2, XYZ secondP1, XYZ secondP2, out XYZ p1, out XYZ p2)
        {
            // Example: (0,0,0)–(1,1,1) merged with (2,−1,0)–(3,0,1) gives (0,−1,0)–(3,1,1).
            p1 = PointUtils.GetXYZMinFromMany(new[] { secondP1, secondP2, firstP1, firstP2 });
            p2 = PointUtils.GetXYZMaxFromMany(new[] { secondP1, secondP2, firstP1, firstP2 });

        }

        /// <summary>
        /// The flag is not used in this method. A single opening returns a list containing only
        /// itself.
        /// </summary>
        internal List<FrameOpening> GetSingleFrameOpenings(bool prioritizeWindows = false)
        {
            if (IsJoinedOpening())
            {

                // The join's own list is returned, not a copy, so changes to it change the join.
                return JoinedOpening.OpeningsInJoin;
            }
            return new List<FrameOpening>() { this };
        }

        /// <summary>
        /// A join with an empty member list counts as a single opening.
        /// </summary>
        internal bool IsJoinedOpening()
        {
            return JoinedOpening != null && JoinedOpening.OpeningsInJoin != null && JoinedOpening.OpeningsInJoin.Count > 0;
        }

        /// <summary>
        /// Categories not listed here fall back to the rectangular wall opening category. Failures
        /// fall back the same way.
        /// </summary>
        public BuiltInCategory GetOpeningCategory(Document doc)
        {
            // This is the value returned when the element is missing, has another category or
            // throws.
            var resultCat = BuiltInCategory.OST_SWallRectOpening;
            try
            {
                var element = OpeningInfo.GetOpening(doc);
                if (element != null)
                {
                    var elementCat = (BuiltInCategory)element.Category.Id.IntegerValue;
                    // Doors, windows, shaft openings and one further category given by its raw id
                    // keep their own category.
                    if ((elementCat == BuiltInCategory.OST_Doors ||
                        elementCat == BuiltInCategory.OST_Windows || elementCat == (BuiltInCategory)(-2000897)) ||
                        elementCat == BuiltInCategory.OST_ShaftOpening)
                    {
                        resultCat = elementCat;
                    }
                }
            }
            catch
            {
            }
            return resultCat;
        }

        /// <summary>
        /// Profile openings and generic-model elements are not standard. A missing element counts
        /// as standard, and an exception counts as not standard.
        /// </summary>
        public bool IsStandartRevitOpening(Document doc)
        {
            try
            {
                if (OpeningInfo.IsOpeningFromProfile)
                {
                    return false;
                }
                var element = OpeningInfo.GetOpening(doc);
                // A null category here throws, and the catch makes the opening count as not
                // standard.
                if (element != null && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
                {
                    return false;
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// This reads SkylightOpeningInfo without a null check. The overload it calls checks for
        /// null, but only after this read.
        /// </summary>
        public double GetTopOffset(bool addRecalculatedOffsets = true)
        {
            return GetTopOffset(OpeningInfo.SkylightOpeningInfo.FrameHostSlope, addRecalculatedOffsets);
        }

        /// <summary>
        /// The slope is in radians and is passed to Math.Tan. A rotated shaft-like header uses this
        /// slope. The skylight branch instead reads the stored host slope.
        /// </summary>
        public double GetTopOffset(double slope, bool addRecalculatedOffsets = true)
        {
            if (addRecalculatedOffsets)
            {
                // The two shifts below apply only when SkylightOpeningInfo exists. Otherwise the
                // stored top offset is returned unchanged.
                if (OpeningInfo?.SkylightOpeningInfo != null)
                {
                    if (IsHeaderShaftLikeButMoveAsRotated())
                    {
                        // This shifts the header by half the layer width times the tangent of the
                        // slope. Example: a layer width of 0.5 at 45° adds 0.25 to the top offset.
                        double addHalf = (OpeningInfo.SkylightOpeningInfo.CurrentLayerWidth / 2) * Math.Tan(slope);
                        return OpeningInfo.OffsetInfo.TopOffset + addHalf;
                    }
                    else if (CanApplyHeaderSkylightMove() && !DoubleUtilities.IsDoublesEqual(OpeningInfo.SkylightOpeningInfo.FrameHostSlope, 0))
                    {
                        // Math.Tan(π/2 − slope) is the cotangent of the host slope, so a shallow
                        // slope pushes the header far up. Example: a distance of 0.5 at a 45°
                        // slope adds 0.5. The same distance at 30° adds about 0.866.
                        return OpeningInfo.OffsetInfo.TopOffset + (OpeningInfo.SkylightOpeningInfo.DistanceFromCurrentBottomToMeasureLayerTop * Math.Tan(1.5707963267948966 - OpeningInfo.SkylightOpeningInfo.FrameHostSlope));
                    }
                }
            }
            return OpeningInfo.OffsetInfo.TopOffset;
        }

        public double GetBottomOffset(bool addRecalculatedOffsets = true)
        {
            if (addRecalculatedOffsets)
            {
                // Unlike GetTopOffset, OpeningInfo is used here without a null check.
                if (OpeningInfo.SkylightOpeningInfo != null)
                {
                    // A sill that does not rotate by slope on a non-shaft opening also gets the
                    // half-layer shift, not the skylight shift below.
                    if (IsSillShaftLikeButMoveAsRotated() || IsSillNotShaftLikeAndNotBySlope())
                    {
                        var halfWidth = OpeningInfo.SkylightOpeningInfo.CurrentLayerWidth / 2;
                        // This is the same half-layer shift the header uses. Example: a layer
                        // width of 0.4 at 30° adds about 0.115.
                        double addHalf = halfWidth * Math.Tan(OpeningInfo.SkylightOpeningInfo.FrameHostSlope);
                        return OpeningInfo.OffsetInfo.BottomOffset + addHalf;
                    }
                    else if (CanApplySillSkylightMove() && !DoubleUtilities.IsDoublesEqual(OpeningInfo.SkylightOpeningInfo.FrameHostSlope, 0))
                    {
                        // The sill uses the tangent of the slope, not the cotangent the header
                        // uses. Example: a distance of 0.5 at 30° adds about 0.289 to the bottom
                        // offset.
                        return OpeningInfo.OffsetInfo.BottomOffset + (OpeningInfo.SkylightOpeningInfo.DistanceFromCurrentBottomToMeasureLayerTop * Math.Tan(OpeningInfo.SkylightOpeningInfo.FrameHostSlope));
                    }
                }
            }
            return OpeningInfo.OffsetInfo.BottomOffset;
        }

        public bool CanApplySillSkylightMove()
        {
            // Example: a skylight-like sill on an opening that is not shaft-like can move. The
            // same sill on a shaft-like opening cannot.
            return OpeningSill.IsSkylightLike && !OpeningInfo.IsShaftLikeOpening;
        }

        public bool CanApplyHeaderSkylightMove()
        {
            return OpeningHeader.IsSkylightLike && !OpeningInfo.IsShaftLikeOpening;
        }

        public bool IsSillShaftLikeButMoveAsRotated()
        {
            // The sill and header predicates combine the opening's shaft-like flag with each
            // part's own RotateBySlope flag.
            return OpeningInfo.IsShaftLikeOpening && OpeningSill.RotateBySlope;
        }

        public bool IsSillNotShaftLikeAndNotBySlope()
        {
            // For a sill that is not rotated on an opening that is not shaft-like, GetBottomOffset
            // uses the half-layer shift.
            return !OpeningInfo.IsShaftLikeOpening && !OpeningSill.RotateBySlope;
        }

        public bool IsSillShaftLikeAndMoveVertically()
        {
            if (!OpeningSill.RotateBySlope)
            {
                return true;
            }
            return false;
        }

        public bool IsHeaderShaftLikeButMoveAsRotated()
        {
            return OpeningInfo.IsShaftLikeOpening && OpeningHeader.RotateBySlope;
        }

        /// <summary>
        /// Only shaft-like openings whose header is not rotated take the host slope.
        /// </summary>
        public bool IsHeaderShaftLikeAndMoveVertically()
        {
            if (!OpeningHeader.RotateBySlope)
            {
                return OpeningInfo.IsShaftLikeOpening;
            }
            return false;
        }

        /// <summary>
        /// This is a copy, so the stored offsets stay unchanged. Only top and bottom carry the
        /// slope recalculations.
        /// </summary>
        public OffsetInfo GetOffsetInfoWithRecalculations()
        {
            // The copy constructor duplicates the stored offsets, so changing the result leaves
            // OpeningInfo unchanged.
            var result = new OffsetInfo(OpeningInfo.OffsetInfo);
            result.TopOffset = GetTopOffset(true);
            // The default argument turns the slope recalculation on, the same as the explicit true
            // used for the top offset.
            result.BottomOffset = GetBottomOffset();
            return result;
        }

        public OpeningExtensionInfo GetExtensionInfo()
        {
            if (IsJoinedOpening())
            {
                // A joined opening reports the join's extension info instead of its own.
                return JoinedOpening.ExtensionInfo;
            }
            return OpeningInfo.ExtensionInfo;
        }
    }
}
