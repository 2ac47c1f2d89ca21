/*
 * Holds the siding trimming settings as a list of SidingTrimmingConfigItem rows plus a flag for
 * merging close-loop blocked areas. InitNew builds the six default rows, and GetConfig returns the
 * row for a given trimming type.
 */
using System.Collections.Generic;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public class SidingTrimmingConfig : UiGroupCaption
    {
        private List<SidingTrimmingConfigItem> _configItems = new List<SidingTrimmingConfigItem>();
        private bool _mergeCloseLoopBlockedAreas = false;

        public SidingTrimmingConfig()
        {
        }

        public List<SidingTrimmingConfigItem> ConfigItems
        {
            get => _configItems;
            set => _configItems = value;
        }

        public bool MergeCloseLoopBlockedAreas
        {
            get => _mergeCloseLoopBlockedAreas;
            set => _mergeCloseLoopBlockedAreas = value;
        }

        public static SidingTrimmingConfig InitNew()
        {
            var result = new SidingTrimmingConfig();
            // The three opening-edge rows use control code 121 and the three panel-end rows use
            // 211. All six are enabled with PSG and zero tilt.
            result.ConfigItems.Add(new SidingTrimmingConfigItem(SidingTrimmingType.OpeningTopEdge_Nr1,
                true, 121, TrimmingOperationType.PSG, 0d));
            result.ConfigItems.Add(new SidingTrimmingConfigItem(SidingTrimmingType.OpeningSideEdges_Nr2,
                true, 121, TrimmingOperationType.PSG, 0d));
            result.ConfigItems.Add(new SidingTrimmingConfigItem(SidingTrimmingType.OpeningBottomEdge_Nr3,
                true, 121, TrimmingOperationType.PSG, 0d));
            result.ConfigItems.Add(new SidingTrimmingConfigItem(SidingTrimmingType.VerticalPanelTopEnd_Nr4,
                true, 211, TrimmingOperationType.PSG, 0d));
            result.ConfigItems.Add(new SidingTrimmingConfigItem(SidingTrimmingType.VerticalPanelBottomEnd_Nr5,
                true, 211, TrimmingOperationType.PSG, 0d));
             result.ConfigItems.Add(new SidingTrimmingConfigItem(SidingTrimmingType.HorizontalPanelEnds,
                true, 211, TrimmingOperationType.PSG, 0d));
            return result;
        }

        /// <summary>
        /// Returns the first row of the requested type, or null if there is none. There is no
        /// try/catch here, so a null ConfigItems throws.
        /// </summary>
        public SidingTrimmingConfigItem GetConfig(SidingTrimmingType configType)
        {
            return this.ConfigItems.Find(x => x.TrimmingType == configType);
        }
    }
}
