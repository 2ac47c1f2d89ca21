/*
 * Holds the membrane nailing settings as a list of MembraneNailingConfigItem rows, one per edge
 * position. InitNew supplies the default rows.
 */
using System.Collections.Generic;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    public class MembraneNailingConfig : UiGroupCaption
    {
        private List<MembraneNailingConfigItem> _configItems = new List<MembraneNailingConfigItem>();

        public MembraneNailingConfig()
        {
        }

        public List<MembraneNailingConfigItem> ConfigItems
        {
            get => _configItems;
            set => _configItems = value;
        }

        public static MembraneNailingConfig InitNew()
        {
            // These defaults are shared by both rows. The spacing is exactly twice the edge
            // offset: 0.1640419947 = 2 × 0.0820209973.
            double offsetFromEdge = 0.0820209973;
            double nailingSpacing = 0.1640419947;
            int nailingTypeDevice = 10;

            var result = new MembraneNailingConfig();
            // Only the top-edge row is enabled by default. The vertical-edge row is created with
            // Perform false but the same offset, spacing and device index, so switching it on
            // needs no further edits.
            result.ConfigItems.Add(new MembraneNailingConfigItem(MembraneNailingOffsetType.FromTopEdge_Nr1,
                true, offsetFromEdge, nailingSpacing, nailingTypeDevice));
            result.ConfigItems.Add(new MembraneNailingConfigItem(MembraneNailingOffsetType.VerticalEdge_Nr2,
                false, offsetFromEdge, nailingSpacing, nailingTypeDevice));
            return result;
        }
    }
}
