using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplit
{
    /// <summary>
    /// Stock length and minimal last piece of the automatic plate split, from the tool settings
    /// (maximum and minimum timber length); pieces are measured from the plate's start.
    /// </summary>
    public class AutoSplitSettings
    {
        public double SplitLength { get; }
        public double MinimalTimberLength { get; }
        public int SplitFromEndPoint { get; }

        /// <summary>
        /// Top cover and bottom pad beams (<paramref name="coverOrPad"/>) share the plates' timber lengths.
        /// </summary>
        public AutoSplitSettings(ToolSettings toolSettings, bool coverOrPad = false)
        {
            SplitLength = toolSettings?.MaximumLegthOfTimber ?? 0;
            MinimalTimberLength = toolSettings?.MinimumLegthOfTimberSplit ?? 0;
            SplitFromEndPoint = 0;
        }
    }
}
