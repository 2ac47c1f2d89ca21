/*
 * Holds the mark text and configuration names for one sheathing layer and turns them into stud
 * mark parameters for a given frame layer. The Framing value is read from global tool state at
 * conversion time, not stored on the object.
 */
using Ac.Mui;


using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    /// <summary>
    /// Mark data for one sheathing layer, turned into stud mark parameters for a given frame layer.
    /// </summary>
    public class SheathingMarks : UiGroupCaption
    {
        /// <summary>
        /// FramingLayer and FrameHostLinkFramingType both take the layer description; the
        /// configuration type is always Wood.
        /// </summary>
        public StudMarkParameters ToStudMarkParameters(FrameLayerType flt)
        {
            // A new parameter object is built on each call, so later edits to these properties
            // don't reach parameters already returned. The two configuration names go into
            // AdditionalData under fixed keys, and those keys are the only entries.
            return new StudMarkParameters()
            {
                FramingMember = FramingMember,
                FramingMemberDescription = FramingMemberDescription,
                FramingMemberType = FramingMemberType,
                FramingMemberMark = FramingMemberMark,
                Framing = GLOBAL_STATE.GetToolFrameHostString(),
                FramingLayer = flt.GetDescription(),
                FrameHostLinkFramingType = flt.GetDescription(),
                ConfigurationType = ConfigurationType.Wood,
                CncConfiguration = CncConfiguration,
                AdditionalData = new Dictionary<string, string>() { { "Part Detail Configuration", this.SmartDetailConfiguration }, { "Framing Configuration", this.FramingConfiguration } }
            };
        }

        /// <summary>
        /// These four defaults describe a generic sheathing member marked "SH" until a setter
        /// replaces them.
        /// </summary>
        public string FramingMember { get; set; } = "Framing Sheathing";
        public string FramingMemberDescription { get; set; } = "Sheathing";
        public string FramingMemberType { get; set; } = "Sheathing";
        public string FramingMemberMark { get; set; } = "SH";


        /// <summary>
        /// Empty by default, so an unset configuration reaches the parameters as an empty string,
        /// not null.
        /// </summary>
        public string FramingConfiguration { get; set; } = "";
        public string SmartDetailConfiguration { get; set; } = "";
        public string CncConfiguration { get; set; } = "";

    }

}
