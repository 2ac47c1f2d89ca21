/*
 * Holds three shared-parameter options and keeps them in an XML file named
 * CreateSharedParametersSettings.xml in application data. OpenSettings reads that file and falls
 * back to the defaults on any failure. Save writes the current values back and silently ignores
 * errors.
 */
using BelveTra.Utilities;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.Utilities
{
    public class SharedParametersSettings
    {
        #region Fields

        /// <summary>
        /// Public fields so XML serialization reads and writes them.
        /// </summary>
        public bool UseGeneral = true;
        public string File = string.Empty;
        public string Group = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Parameterless constructor for the serializer; it keeps the defaults true, empty and
        /// empty.
        /// </summary>
        public SharedParametersSettings()
        {
        }

        public SharedParametersSettings(bool useGeneral, string fileName, string groupName)
        {
            UseGeneral = useGeneral;
            File = fileName;
            Group = groupName;
        }

        #endregion
        #region Methods
        #region Static Methods

        public static SharedParametersSettings OpenSettings()
        {
            SharedParametersSettings settings = null;

            try
            {
                // A read failure or a result of another type leaves settings null.
                settings = AppDomainUtils.ApplicationData
                             .DeserializeXml(typeof(SharedParametersSettings), "CreateSharedParametersSettings.xml") as SharedParametersSettings;
            }
            catch
            {
            }

            // A missing or unreadable file yields defaults rather than null.
            if (settings == null)
            {
                settings = new SharedParametersSettings();
            }

            return settings;
        }
        #endregion
        #region Public Methods

        public void Save()
        {
            try
            {
                // Writes to the same file name that OpenSettings reads.
                AppDomainUtils.ApplicationData
                                        .SerializeXml(this, "CreateSharedParametersSettings.xml");
            }
            catch
            {
            }
        }
        #endregion
        #endregion
    }
}
