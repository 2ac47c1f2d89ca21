using System;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common
{
    /// <summary>
    /// Plate sizes of a frame, read from the plate joints (blocks) of its configuration or of a
    /// single plate segment: plate counts, rows, heights and the flange and centre of the last
    /// connectable plate.
    /// </summary>
    public static class PlateFrameExtensionUtils
    {
        #region Heights

        /// <summary>Height of the frame's level top plate joint.</summary>
        public static double GetTop_Plate_h(this TotalFrame frame) => TopProfileInsertLineCalculator.GetBlockHeight(frame, GLOBAL_SETTINGS.DocumentStatic, null);

        /// <summary>Height of the frame's level bottom plate joint.</summary>
        public static double GetBottom_Plate_h(this TotalFrame frame) => BottomProfileInsertLineCalculator.GetBlockHeight(frame, GLOBAL_SETTINGS.DocumentStatic, null);

        /// <summary>Top plates and top cover together.</summary>
        public static double GetTopPlateTotalHeight(this TotalFrame frame, Document doc) =>
            TopProfileInsertLineCalculator.GetBlockHeight(frame, doc, null) + GetBlockHeight(frame, doc, null, StudType.TopCover);

        /// <summary>Bottom plates and bottom pad together.</summary>
        public static double GetBottomPlateTotalHeight(this TotalFrame frame, Document doc) =>
            BottomProfileInsertLineCalculator.GetBlockHeight(frame, doc, null) + GetBlockHeight(frame, doc, null, StudType.BottomPad);

        /// <summary>
        /// How far beams are searched beyond the frame ends when they are cut: the higher of the
        /// top and bottom plate joints, with cover and pad when withPadAndCover is set.
        /// </summary>
        public static double GetCutOnEndsSearchDistance(this TotalFrame frame, bool withPadAndCover = true)
        {
            var doc = GLOBAL_SETTINGS.DocumentStatic;
            if (withPadAndCover) return Math.Max(frame.GetTopPlateTotalHeight(doc), frame.GetBottomPlateTotalHeight(doc));
            return Math.Max(frame.GetTop_Plate_h(), frame.GetBottom_Plate_h());
        }

        #endregion

        #region Counts

        public static int GetTopPlateCount(this TotalFrame frame, ProfileSegment segment) => GetPlateCount(frame, segment, StudType.TopStud);

        public static int GetBottomPlateCount(this TotalFrame frame, ProfileSegment segment) => GetPlateCount(frame, segment, StudType.BottomStud);

        /// <summary>Number of beams the segment's plate joint places (0 without a joint).</summary>
        public static int GetPlateCount(this TotalFrame frame, ProfileSegment segment, StudType plateType) =>
            GetBlock(frame, segment, plateType)?.Definition?.GetTotalBeamCount() ?? 0;

        /// <summary>
        /// Number of plate rows: each beam opens a new row unless its item joins the previous one,
        /// as CustomJoinToBeamsBinder.BindRowNumbersToFramingBeams numbers them.
        /// </summary>
        public static int GetPlateRowCount(this TotalFrame frame, ProfileSegment segment, StudType plateType)
        {
            var items = GetBlock(frame, segment, plateType)?.Definition?.Items;
            if (items == null) return 0;
            return items.Where(x => x.JoinItemDefinition != null && x.JoinItemDefinition.AllignType != JoinItemAllignType.JoinWithPrevious)
                        .Sum(x => x.JoinItemDefinition.Count);
        }

        #endregion

        #region Last connectable element

        public static double GetLastConnectableElementFlangeTopPlate(this TotalFrame frame, ProfileSegment topSegment, Document doc, bool takeRealSizeNotRecalculated = true) =>
            ProfileInsertLineCalculator.GetLastConnectableElementFlange(frame, doc, GetBlock(frame, topSegment, StudType.TopStud));

        public static double GetLastConnectableElementFlangeBottomPlate(this TotalFrame frame, Document doc, ProfileSegment bottomSegment, bool takeRealSizeNotRecalculated = true) =>
            BottomProfileInsertLineCalculator.GetLastConnectableElementFlange(frame, doc, bottomSegment, takeRealSizeNotRecalculated);

        /// <summary>From the centre of the last connectable top plate up to the top of the top plate joint.</summary>
        public static double GetTopPlateExtendDistanceFromLastConnectableCenterToTop(this TotalFrame frame, ProfileSegment segment) =>
            ProfileInsertLineCalculator.GetToLastConnectableMidPoint(frame, GLOBAL_SETTINGS.DocumentStatic, GetBlock(frame, segment, StudType.TopStud));

        /// <summary>From the centre of the last connectable bottom plate down to the bottom of the bottom plate joint.</summary>
        public static double GetBottomPlateExtendDistanceFromLastConnectableCenterToBottom(this TotalFrame frame, ProfileSegment segment) =>
            ProfileInsertLineCalculator.GetToLastConnectableMidPoint(frame, GLOBAL_SETTINGS.DocumentStatic, GetBlock(frame, segment, StudType.BottomStud));

        #endregion

        private static CustomConnectionBase GetBlock(TotalFrame frame, ProfileSegment segment, StudType plateType) =>
            PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, frame, plateType)?.Block;

        /// <summary>Full custom dimension of the top cover or bottom pad joint, 0 without a joint or when the analysis fails.</summary>
        private static double GetBlockHeight(TotalFrame frame, Document doc, ProfileSegment segment, StudType plateType)
        {
            try
            {
                var block = GetBlock(frame, segment, plateType);
                if (block == null) return 0;
                return new CustomJoinDimensionAnalyzer(block, frame.GetCurrentLayerWidth(), doc).GetCustomDimension(XYZ.BasisX, XYZ.BasisY, false);
            }
            catch
            {
                return 0;
            }
        }
    }
}
