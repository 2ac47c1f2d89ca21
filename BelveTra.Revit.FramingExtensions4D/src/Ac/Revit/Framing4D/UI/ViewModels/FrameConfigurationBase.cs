using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;

namespace Ac.Revit.Framing4D.UI.ViewModels
{
    /// <summary>
    /// A framing, sheathing or part configuration as offered for a layer: its GUID, name and configuration type.
    /// </summary>
    public class FrameConfigurationBase
    {
        public string Guid { get; set; }

        public string Name { get; set; }

        public ConfigurationType Ct { get; set; }

        /// <summary>
        /// The "none" entry: no configuration linked.
        /// </summary>
        public static FrameConfigurationBase GetNone()
        {
            return new FrameConfigurationBase { Guid = string.Empty, Name = "None", Ct = ConfigurationType.NONE };
        }
    }
}
