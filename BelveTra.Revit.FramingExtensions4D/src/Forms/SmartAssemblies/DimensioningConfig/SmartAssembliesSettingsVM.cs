using System;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig
{
    /// <summary>
    /// One Smart Assemblies dimensioning configuration, kept as an XML file in the dimensioning
    /// configurations folder and picked by its GUID from a view's dimensioning template.
    /// </summary>
    [Serializable]
    public partial class SmartAssembliesSettingsVM : BindableBase
    {
        private string _configurationName;
        private string _GUID = Guid.NewGuid().ToString();
        private DimensionTypeConfigItem _commonDimensionType = new DimensionTypeConfigItem();

        public string ConfigurationName
        {
            get => _configurationName;
            set => SetProperty(ref _configurationName, value);
        }

        public string GUID
        {
            get => _GUID;
            set => SetProperty(ref _GUID, value);
        }

        /// <summary>
        /// The dimension type the assembly views are dimensioned with.
        /// </summary>
        public DimensionTypeConfigItem CommonDimensionType
        {
            get => _commonDimensionType;
            set => SetProperty(ref _commonDimensionType, value);
        }

        /// <summary>
        /// Writes the configuration to the dimensioning configurations folder as name.xml; an
        /// empty or whitespace name falls back to ConfigurationName. Errors are swallowed.
        /// </summary>
        public bool Persist(string name = "")
        {
            try
            {
                var currentpath = GLOBAL_PARAMETERS.GetDimensioningConfigPath();
                System.IO.Directory.CreateDirectory(currentpath);
                string fileName = string.IsNullOrWhiteSpace(name) ? ConfigurationName : name;
                Utilities.AppDomainUtils.ApplicationData
                    .SerializeXmlWithPath(this, System.IO.Path.Combine(currentpath, fileName + ".xml"));
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// A copy of every saved setting to edit without touching this configuration; it keeps the
        /// GUID, so views that point at this configuration also point at the copy.
        /// </summary>
        public SmartAssembliesSettingsVM GetCopy()
        {
            var copy = Classes.Utils.ObjectCopier.CloneXML(this);
            copy.CommonDimensionType = CommonDimensionType?.GetCopy();
            return copy;
        }
    }
}
