/*
 * Holds nailer marking settings under a UI group caption. InitNew gives one item for vertical
 * nailers and one for horizontal nailers, each created with true and two zeros.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Nailer marking settings, with one item for each nailer layer kind.
    /// </summary>
    public class NailersMarkingConfig : UiGroupCaption
    {
        /// <summary>
        /// Starts empty, so only InitNew fills in the two items.
        /// </summary>
        public List<NailersMarkingConfigItem> ConfigItems { get; set; } = new List<NailersMarkingConfigItem>();

        public static NailersMarkingConfig InitNew()
        {
            var result = new NailersMarkingConfig();
            result.ConfigItems.Add(new NailersMarkingConfigItem(MarkingLayerType.VerticalNailers_Nr1, true, 0, 0));
            result.ConfigItems.Add(new NailersMarkingConfigItem(MarkingLayerType.HorizontalNailers_Nr2, true, 0, 0));
            return result;
        }
    }
}
