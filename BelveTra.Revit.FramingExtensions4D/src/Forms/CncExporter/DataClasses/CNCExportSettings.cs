using System.Xml.Serialization;
using BelveTra.ElementExtentions;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.CncExporter.DataClasses
{
    /// <summary>
    /// Settings of the CNC export dialog (WPFCNCExportSettings), kept in CNCExportSettings.xml in
    /// the tool's application data folder.
    /// </summary>
    public class CNCExportSettings
    {
        private const string ConfigFileName = "CNCExportSettings.xml";

        /// <summary>
        /// Document of the running command; set by the dialog, not saved.
        /// </summary>
        [XmlIgnore]
        public DocumentContainer DocHolder;

        public bool SortByPack { get; set; }

        public bool SortByWall { get; set; }

        /// <summary>
        /// Stock length of one log.
        /// </summary>
        public double LogLenght { get; set; }

        public double SawBladeWidth { get; set; }

        /// <summary>
        /// The saved settings, or defaults when there is no readable file.
        /// </summary>
        public static CNCExportSettings OpenConfig()
        {
            try
            {
                if (ApplicationData.DeserializeXml(typeof(CNCExportSettings), ConfigFileName) is CNCExportSettings result)
                {
                    return result;
                }
            }
            catch { }
            return new CNCExportSettings();
        }

        public void SaveConfig()
        {
            ApplicationData.SerializeXml(this, ConfigFileName);
        }
    }
}
