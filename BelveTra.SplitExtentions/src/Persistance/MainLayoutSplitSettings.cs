using Autodesk.Revit.DB;
using BelveTra.Utilities.AppDomainUtils;
using System.Xml.Serialization;

namespace BelveTra.SplitExtentions.Persistance
{
    /// <summary>
    /// How a host face is split into main panels: by ridges (with offsets), by segments and by
    /// hosted elements; also where the layout curves go. Saved per display unit system.
    /// </summary>
    public class MainLayoutSplitSettings
    {
        public DisplayUnit DisplayUnitSystem { get; set; }

        public bool PlaceLayoutOnBottomFace { get; set; }
        public bool UseFamilyForLayoutCurves { get; set; }
        public bool SplitBySegmentsAdditionally { get; set; }
        public bool SplitByBottomRidges { get; set; }
        public bool SplitByTopRidges { get; set; }
        public double SplitByBottomRidgesOffset { get; set; }
        public double SplitByTopRidgesOffset { get; set; }

        public SplitByElementsSettings SplitByElementsConfig { get; set; } = new SplitByElementsSettings();

        [XmlIgnore]
        public string PanelWindowTitle { get; set; }

        [XmlIgnore]
        public bool AllPropertiesValid { get; private set; } = true;

        public MainLayoutSplitSettings()
        {
        }

        public MainLayoutSplitSettings(DisplayUnit displayUnitSystem)
        {
            DisplayUnitSystem = displayUnitSystem;
        }

        public static string GetFileName(DisplayUnit displayUnitSystem)
        {
            return "MainLayoutSplitSettings" + displayUnitSystem + ".xml";
        }

        /// <summary>
        /// The ridge offsets are lengths: neither may be negative.
        /// </summary>
        public void ValidateProperties()
        {
            AllPropertiesValid = SplitByBottomRidgesOffset >= 0 && SplitByTopRidgesOffset >= 0;
        }

        public void Save()
        {
            ApplicationData.SerializeXml(this, GetFileName(DisplayUnitSystem));
        }

        public MainLayoutSplitSettings Dupblicate()
        {
            var copy = (MainLayoutSplitSettings)MemberwiseClone();
            copy.SplitByElementsConfig = SplitByElementsConfig?.Dupblicate();
            return copy;
        }
    }
}
