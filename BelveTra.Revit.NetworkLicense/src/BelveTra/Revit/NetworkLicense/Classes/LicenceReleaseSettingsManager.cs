using System;
using System.IO;
using System.Xml.Serialization;
using BelveTra.Revit.NetworkLicense.ExtentionFunctions;

namespace BelveTra.Revit.NetworkLicense.Classes
{
    /// <summary>
    /// When an unused seat goes back to the share, read from LicenceReleaseSettings.xml beside the
    /// local user licence; without one, after 60 minutes.
    /// </summary>
    public class LicenceReleaseSettings
    {
        public int ReleaseAfterInactivityMinutes = 60;
        public bool UnlimitedVersion;

        [XmlIgnore]
        public TimeSpan ReleaseAfterInactivity => TimeSpan.FromMinutes(ReleaseAfterInactivityMinutes);
    }

    public static class LicenceReleaseSettingsManager
    {
        public const string FileName = "LicenceReleaseSettings.xml";

        public static LicenceReleaseSettings GetSettings()
        {
            string path = ApplicationData.GetLocalFilePath(FileName);
            if (!File.Exists(path))
                return new LicenceReleaseSettings();
            using (var stream = File.OpenRead(path))
                return (LicenceReleaseSettings)new XmlSerializer(typeof(LicenceReleaseSettings)).Deserialize(stream);
        }

        public static bool IsUnlimitedVersion() => GetSettings().UnlimitedVersion;
    }
}
