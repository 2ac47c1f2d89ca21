/*
 * Holds the sheathing trimming settings: a list of SheetingTrimmingConfigItem rows keyed by
 * SheetingTrimmingType, plus panel-wide options for round holes, rectangular hole overrides,
 * blocked-area merging and nominal sheathing width. InitNew builds a default list, and AddMissing
 * tops up a loaded list with default rows for the types it lacks. CombineCurvesForSide maps a trim
 * curve category to the row that governs it. Lookups take the first row of a type and return null
 * when none exists, so callers must handle a missing row.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.BlockedAreasLogic;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public class SheetingTrimmingConfig : UiGroupCaption
    {
        private List<SheetingTrimmingConfigItem> _configItems = new List<SheetingTrimmingConfigItem>();
        /// <summary>
        /// Default operation for round holes. Large round holes and overlapping round holes have
        /// their own settings below.
        /// </summary>
        private RoundOvelappingHolesOperationType _roundHolesCommandType = RoundOvelappingHolesOperationType.MP;
        /// <summary>
        /// 200.0 / 12.0 / 25.4 evaluates to about 0.656. The same expression sets the rectangular
        /// hole override size below.
        /// </summary>
        private double _largeRoundHolesDiameter = 200.0 / 12.0 / 25.4;
        private RoundOvelappingHolesOperationType _largeRoundHolesCommandType = RoundOvelappingHolesOperationType.MP;
        /// <summary>
        /// Overlapping round holes default to KB, while the other round-hole defaults are MP.
        /// </summary>
        private RoundOvelappingHolesOperationType _ovelerlappingRoundHolesCommandType = RoundOvelappingHolesOperationType.KB;
        private bool _treatRoundEdgeHolesAsInner = false;

        private bool
            _mergeCloseLoopBlockedAreas = false;

        /// <summary>
        /// 2000.0 / 12.0 / 25.4 evaluates to about 6.562, ten times the large round hole default.
        /// </summary>
        private double _nominalSheathingWidth = 2000.0 / 12.0 / 25.4;
        private double _rectangularHoleTrimOverrideSize = 200.0 / 12.0 / 25.4;
        private TrimmingOperationType _rectangularHoleTrimOverrideSizeCommand = TrimmingOperationType.PAF;

        public SheetingTrimmingConfig()
        {
        }

        public List<SheetingTrimmingConfigItem> ConfigItems
        {
            get => _configItems;
            set => _configItems = value;
        }

        public RoundOvelappingHolesOperationType RoundHolesCommandType
        {
            get => _roundHolesCommandType;
            set => _roundHolesCommandType = value;
        }

        public double LargeRoundHolesDiameter
        {
            get => _largeRoundHolesDiameter;
            set => _largeRoundHolesDiameter = value;
        }

        public RoundOvelappingHolesOperationType LargeRoundHolesCommandType
        {
            get => _largeRoundHolesCommandType;
            set => _largeRoundHolesCommandType = value;
        }

        

        public RoundOvelappingHolesOperationType OvelerlappingRoundHolesCommandType
        {
            get => _ovelerlappingRoundHolesCommandType;
            set => _ovelerlappingRoundHolesCommandType = value;
        }

        public bool TreatRoundEdgeHolesAsInner
        {
            get => _treatRoundEdgeHolesAsInner;
            set => _treatRoundEdgeHolesAsInner = value;
        }

        public bool MergeCloseLoopBlockedAreas
        {
            get => _mergeCloseLoopBlockedAreas;
            set => _mergeCloseLoopBlockedAreas = value;
        }

        public double NominalSheathingWidth
        {
            get => _nominalSheathingWidth;
            set => _nominalSheathingWidth = value;
        }

        public double RectangularHoleTrimOverrideSize
        {
            get => _rectangularHoleTrimOverrideSize;
            set => _rectangularHoleTrimOverrideSize = value;
        }

        public TrimmingOperationType RectangularHoleTrimOverrideSizeCommand
        {
            get => _rectangularHoleTrimOverrideSizeCommand;
            set => _rectangularHoleTrimOverrideSizeCommand = value;
        }

        /// <summary>
        /// Adds five rows, all enabled with PSG and zero tilt. Opening edges, holes and internal
        /// sheathing edges use control code 221; sheathing ends and sides use 111. No
        /// SheetingHoles_Nr5 row is added here, so CombineCurvesForSide returns null for
        /// InnerSideLoop until AddMissing has run.
        /// </summary>
        public static SheetingTrimmingConfig InitNew()
        {
            var result = new SheetingTrimmingConfig();

            result.ConfigItems.Add(new SheetingTrimmingConfigItem(SheetingTrimmingType.OpeningEdges_Nr1,
                true, 221, TrimmingOperationType.PSG, 0d));

            result.ConfigItems.Add(new SheetingTrimmingConfigItem(SheetingTrimmingType.SheetingEnds_Nr2,
                true, 111, TrimmingOperationType.PSG, 0d));

            result.ConfigItems.Add(CreateDefaultSheetingSidesConfigItem());

            result.ConfigItems.Add(CreateDefaultSheetingHolesConfigItem());

            result.ConfigItems.Add(CreateDefaultInternalSheatingSideHolesConfigItem());

            return result;
        }

        /// <summary>
        /// Appends a default row for each of SheetingSides_Nr3, SheetingHoles_Nr4,
        /// SheetingHoles_Nr5 and InternalSheatingEdges_Nr6 that has no row yet, and leaves existing
        /// rows untouched. OpeningEdges_Nr1 and SheetingEnds_Nr2 are not checked. A second call
        /// adds nothing. On a list built by InitNew it adds only the Nr5 row.
        /// </summary>
        internal void AddMissing()
        {
            if (!this.ConfigItems.Any(x=>x.TrimmingType==SheetingTrimmingType.SheetingSides_Nr3))
                this.ConfigItems.Add(CreateDefaultSheetingSidesConfigItem());

            if (!this.ConfigItems.Any(x => x.TrimmingType == SheetingTrimmingType.SheetingHoles_Nr4))
                this.ConfigItems.Add(CreateDefaultSheetingHolesConfigItem());

            if (!this.ConfigItems.Any(x => x.TrimmingType == SheetingTrimmingType.SheetingHoles_Nr5))
                this.ConfigItems.Add(CreateDefaultSheetingSideHolesConfigItem());

            if (!this.ConfigItems.Any(x => x.TrimmingType == SheetingTrimmingType.InternalSheatingEdges_Nr6))
                this.ConfigItems.Add(CreateDefaultInternalSheatingSideHolesConfigItem());
        }


        /// <summary>
        /// The default-row factories are shared by InitNew and AddMissing, so both produce
        /// identical rows. The sides row uses 111; the others use 221.
        /// </summary>
        private static SheetingTrimmingConfigItem CreateDefaultSheetingSidesConfigItem()
        {
            return new SheetingTrimmingConfigItem(SheetingTrimmingType.SheetingSides_Nr3,
                true, 111, TrimmingOperationType.PSG, 0d);
        }

        private static SheetingTrimmingConfigItem CreateDefaultSheetingHolesConfigItem()
        {
            return new SheetingTrimmingConfigItem(SheetingTrimmingType.SheetingHoles_Nr4, true,
                221, TrimmingOperationType.PSG, 0d);
        }

        private static SheetingTrimmingConfigItem
            CreateDefaultSheetingSideHolesConfigItem()
        {
            return new SheetingTrimmingConfigItem(SheetingTrimmingType.SheetingHoles_Nr5,
                true, 221, TrimmingOperationType.PSG, 0d);
        }

        private static SheetingTrimmingConfigItem CreateDefaultInternalSheatingSideHolesConfigItem()
        {
            return new SheetingTrimmingConfigItem(SheetingTrimmingType.InternalSheatingEdges_Nr6,
                true, 221, TrimmingOperationType.PSG, 0d);
        }

        /// <summary>
        /// Top and Bottom share the SheetingEnds_Nr2 row, and Left and Right share
        /// SheetingSides_Nr3. Inner side loops use Nr5, inner loops Nr1, round loops Nr4 and
        /// internal part curves Nr6. Any other category, a missing row, or a null ConfigItems
        /// (whose exception is swallowed) gives null.
        /// </summary>
        public SheetingTrimmingConfigItem CombineCurvesForSide(TrimCategoryEnum trimCurvesCat)
        {
            try
            {
                switch (trimCurvesCat)
                {
                    case TrimCategoryEnum.Bottom:
                        return ConfigItems.Find(x=>x.TrimmingType==SheetingTrimmingType.SheetingEnds_Nr2);

                    case TrimCategoryEnum.Top:
                        return ConfigItems.Find(x => x.TrimmingType == SheetingTrimmingType.SheetingEnds_Nr2);

                    case TrimCategoryEnum.Left:
                        return ConfigItems.Find(x => x.TrimmingType == SheetingTrimmingType.SheetingSides_Nr3);

                    case TrimCategoryEnum.Right:
                        return ConfigItems.Find(x => x.TrimmingType == SheetingTrimmingType.SheetingSides_Nr3);

                    case TrimCategoryEnum.InnerSideLoop:
                        return ConfigItems.Find(x => x.TrimmingType == SheetingTrimmingType.SheetingHoles_Nr5);

                    case TrimCategoryEnum.InnerLoop:
                        return ConfigItems.Find(x => x.TrimmingType == SheetingTrimmingType.OpeningEdges_Nr1);

                    case TrimCategoryEnum.RoundLoop:
                        return ConfigItems.Find(x => x.TrimmingType == SheetingTrimmingType.SheetingHoles_Nr4);

                    case TrimCategoryEnum.InternalPartCurves:
                        return ConfigItems.Find(x => x.TrimmingType == SheetingTrimmingType.InternalSheatingEdges_Nr6);
                }



            }
            catch
            {
                
            }

            return null;
        }
    }
}
