/*
 * Describes one named details configuration, made of three hole and detail settings plus the
 * additional details, and writes itself as an XML file into the frame-details configuration
 * folder. Each settings getter creates a default object when none is set and then calls
 * InitAdditionalTabs on it on every read, so values assigned through a setter are prepared as
 * well. The AdditionalDetails getter reads DetailsOnStud, so the stud settings exist before the
 * additional details are filled. Persist is what the repository uses to save, and the file name it
 * picks is the name the repository later lists.
 */
using System;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails;
using System.Xml.Serialization;
using System.IO;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public class FrameDetailsConfiguration : IXmlConfigurationBase, IXmlConfigurationWithPersistance<FrameDetailsConfiguration>
    {
        /// <summary>
        /// Each new instance gets a fresh GUID; when the configuration is read from XML, the stored
        /// value replaces it.
        /// </summary>
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public string ConfigurationName { get; set; } = "";

        #region ignore properties

        /// <summary>
        /// Not written to the XML file, so the flag lives only in memory; the modify-instance flow
        /// sets it on the configuration built from a frame.
        /// </summary>
        [XmlIgnore]
        public bool IsModifyInstanceConfiguration { get; set; }

        #endregion

        /// <summary>
        /// Constructor needed for serialization/deseriazation
        /// </summary>
        public FrameDetailsConfiguration()
        {
        }

        public bool IsPedefinedConfig { get; set; }

        public bool IsValid { get; set; }

        public bool UpdateDetailsWithFrameUpdate { get; set; }

        private VerticalHolesInfo _detailsOnStud;

        public VerticalHolesInfo DetailsOnStud
        {
            get
            {
                if (_detailsOnStud == null)
                {
                    _detailsOnStud = new VerticalHolesInfo(true, true, true);
                }

                // Runs on every read, not only on creation; the flag pair differs per property:
                // true/true here, true/false for plates, false/false for holes.
                _detailsOnStud.InitAdditionalTabs(true, true);
                return _detailsOnStud;
            }
            set { _detailsOnStud = value; }
        }

        private VerticalHolesInfo _detailsOnPlates;

        public VerticalHolesInfo DetailsOnPlates
        {
            get
            {
                if (_detailsOnPlates == null)
                {
                    _detailsOnPlates = new VerticalHolesInfo(true, false, false);
                    
                }
                _detailsOnPlates.InitAdditionalTabs(true, false);
                return _detailsOnPlates;
            }
            set { _detailsOnPlates = value; }
        }

        private VerticalHolesInfo _holesOnPlates;

        public VerticalHolesInfo HolesOnPlates
        {
            get
            {
                if (_holesOnPlates == null)
                {
                    _holesOnPlates = new VerticalHolesInfo();
                }

                _holesOnPlates.InitAdditionalTabs(false, false);
                return _holesOnPlates;
            }
            set { _holesOnPlates = value; }
        }

        #region 6 additional details

        private AdditionalDetails.AdditionalDetails _additionalDetails;

        public AdditionalDetails.AdditionalDetails AdditionalDetails
        {
            get
            {
                if (_additionalDetails == null)
                {
                    _additionalDetails = new AdditionalDetails.AdditionalDetails();
                    // Only runs when the object is first created here; an object assigned through
                    // the setter is padded by the repository after loading instead.
                    _additionalDetails.InitAdditionalTabs(DetailsOnStud);
                }

                return _additionalDetails;
            }
            set { _additionalDetails = value; }
        }

        #endregion

        /// <summary>
        /// The file name comes from name, or from ConfigurationName when name is blank, and an
        /// existing file of that name is overwritten. Returns false when the file could not be
        /// written.
        /// </summary>
        public bool Persist(string name = "")
        {
            try
            {
                string folder = GLOBAL_PARAMETERS.GetFrameDetailsConfigPath();
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // Example: Persist("  ") with ConfigurationName "Wall A" writes "Wall A.xml",
                // while Persist("Copy") writes "Copy.xml".
                if (string.IsNullOrWhiteSpace(name))
                {
                    ApplicationData.SerializeXmlWithPath(this, Path.Combine(folder, ConfigurationName + ".xml"));
                }
                else
                {
                    ApplicationData.SerializeXmlWithPath(this, Path.Combine(folder, name + ".xml"));
                }
            }
            catch
            {
                // Any exception, whether from creating the folder or from serialization, becomes
                // false.
                return false;
            }
            return true;
        }
    }
}
