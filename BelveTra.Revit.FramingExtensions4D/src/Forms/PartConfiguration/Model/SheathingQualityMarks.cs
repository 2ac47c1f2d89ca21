/*
 * Holds the internal and external visual quality and the grain direction of a sheathing group, and
 * maps them to fixed parameter names through GetParameterNameAndValues.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;


using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    public class SheathingQualityMarks : UiGroupCaption
    {
        public string VisualInternalQuality { get; set; } = string.Empty;
        public string VisualExternalQuality { get; set; } = string.Empty;
        public string GrainDirection { get; set; } = string.Empty;


        /// <summary>
        /// Builds a new dictionary on each call with exactly three entries under fixed keys. Values
        /// default to empty strings; a property set to null is passed through as a null value.
        /// </summary>
        public Dictionary<string, string> GetParameterNameAndValues()
        {
            var ret = new Dictionary<string, string>();
            ret.Add("FM_CLT_Visual Q_Int", VisualInternalQuality);
            ret.Add("FM_CLT_Visual Q_Ext", VisualExternalQuality);
            ret.Add("FM_CLT_Grain Dir", GrainDirection);
            return ret;
        }
    }
}
