/*
 * Holds a full part and sheathing configuration as a set of settings objects that are saved to and
 * loaded from XML. The settings window is opened through a shared form shower.
 * InitDisplayAttributes fills in localized captions and image keys for the UI. Persist refreshes
 * layout type data from the current document, then writes the whole object as an XML file in the
 * split-parts configuration folder. Get reads such a file back by name. Errors in saving and
 * loading are swallowed and reported only as false or null.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View;
using BelveTra.Repository;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Configuration.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheetingDimensions;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.SplitExtentions.View;
using BelveTra.Utilities;
using Autodesk.Revit.UI;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    public class PartConfigurationVM : INotifyPropertyChanged, IXmlConfiguration, IConfiguration,
        IXmlConfigurationWithPersistance<PartConfigurationVM>, IConfigurationName
    {
        #region Fields

        /// <summary>
        /// A new identifier is generated for each constructed instance; when an instance is
        /// deserialized, a stored GUID replaces it through the public setter.
        /// </summary>
        private string _GUID = Guid.NewGuid().ToString();

        private string _configurationName = "";
        private bool _IsPedefinedConfig = false;
        /// <summary>
        /// Excluded from the saved XML, so after Get returns this field holds its default and must
        /// be assigned again by the caller.
        /// </summary>
        [XmlIgnore]
        public FrameLayerType Flt;

        #endregion

        #region Properties 		

        /// <summary>
        /// Every settings property is initialized here, so a fresh instance never holds null
        /// settings, and XML lacking an element keeps this default because XmlSerializer constructs
        /// the object first.
        /// </summary>
        public SheatingDimensions SheatingDimensionSettings{get;set;} =new SheatingDimensions();

        public SheathingLayout SheatingLayoutSettings { get; set; } = new SheathingLayout();

        /// <summary>
        /// L and V connections share one type; InitDisplayAttributes tells them apart by passing
        /// false for L and true for V.
        /// </summary>
        public SingleLayerCornerConnectionSet LConnectionSettings { get; set; } = new SingleLayerCornerConnectionSet();

        public SingleLayerCornerConnectionSet VConnectionSettings { get; set; } = new SingleLayerCornerConnectionSet();

        public SingleLayerCornerConnectionSettings TConnectionSettings { get; set; } = new SingleLayerCornerConnectionSettings();

        public SingleLayerFreeEndConnectionSet FreeEndConnectionSettings { get; set; }= new SingleLayerFreeEndConnectionSet();

        /// <summary>
        /// Отступы от начала стены до начала первой доски и oстальные настройки
        /// </summary>
        public SheathingOpeningOffset AdditionalOpeningOffsets { get; set; } = new SheathingOpeningOffset();


        public SplitSettingViewModel SplitSettings { get; set; } = new SplitSettingViewModel();

        public SheathingMarks SheatingMarkSettings { get; set; } = new SheathingMarks();

        public Model.SheathingQualityMarks SheathingQualityMarkSettings { get; set; } = new Model.SheathingQualityMarks();

        /// <summary>
        /// Built through the InitNew factory rather than a constructor.
        /// </summary>
        public CncNailingConfiguration CncNailingSettings { get; set; } = CncNailingConfiguration.InitNew();


        #endregion        
        #region NotifyInterface         
		public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructors 
        public PartConfigurationVM()
        {
           
        }
        #endregion

        #region Public Methods 

        /// <summary>
        /// Only a true dialog result counts as success; a false result or a null one (no value)
        /// both map to Failed.
        /// </summary>
        public static Result ShowPartConfigurationWindow(UIApplication uiApp)
        {
            var res = TMainWindow2PartOrSheathingConfigurationShower.ShowForm<PartConfigurationVM>(uiApp, null, true);
            if(res.HasValue && res.Value)
            {
                return Result.Succeeded;
            }
            else
                return Result.Failed;
        }

        public void InitDisplayAttributes()
        {
            SheatingDimensionSettings.InitDisplayAttributes(true);


            LConnectionSettings.InitDisplayAttributes(false);
            VConnectionSettings.InitDisplayAttributes(true);

            FreeEndConnectionSettings.InitDisplayAttributes();
            TConnectionSettings.InitDisplayAttributes(false);

            // This runs after TConnectionSettings.InitDisplayAttributes, so any caption or image
            // that call set for the connected-wall layer is replaced here.
            TConnectionSettings.LConnectionLayerSettings.DisplayName = Ac.Mui.Localization.GetString("globalCaptionTConnectedWall");
            TConnectionSettings.LConnectionLayerSettings.DisplayImage = "T1";

           

            SheatingLayoutSettings.DisplayName = Ac.Mui.Localization.GetString("globalCaptionPartLayout");
            SheatingLayoutSettings.DisplayImage = "I1";
            // New caption groups are created on every call, replacing any groups present before.
            SheatingLayoutSettings.AttachFreelyUiGroup = new UiGroupCaption();
            SheatingLayoutSettings.AttachToStudsUiGroup = new UiGroupCaption();
            SheatingLayoutSettings.AttachToStudsUiGroup.DisplayImage = "AttachToStud";
            SheatingLayoutSettings.AttachFreelyUiGroup.DisplayImage = "FreeSplit";

            SheatingMarkSettings.DisplayName = Ac.Mui.Localization.GetString("globalCaptionSheathingMark");
            SheatingMarkSettings.DisplayImage = "I1";

            AdditionalOpeningOffsets.DisplayName = Ac.Mui.Localization.GetString("globalCaptionOpening");
            AdditionalOpeningOffsets.DisplayImage = "I1";


        }

        #endregion     

        #region IXmlConfigurationWithPersistance       
        public string GUID
        {
            get { return _GUID; }
            set { _GUID = value; }
        }
        public string ConfigurationName                           
        {
            get { return _configurationName; }
            set
            {
                _configurationName = value;
            }
        }
        public bool IsPedefinedConfig
        {
            get { return _IsPedefinedConfig; }
            set
            {
                _IsPedefinedConfig = value;
            }
        }
        public bool Persist(string name = "")
        {
            try
            {               
                // Type info is refreshed before serializing so the file reflects the current
                // document; failures inside are ignored and saving continues.
                UpdateDivisionProfileInfo();

                string divisionProfilePath = GLOBAL_PARAMETERS.GetSplitPartsConfigPath();

                // The folder is created on first save so the write below does not fail on a
                // missing directory.
                if (!Directory.Exists(divisionProfilePath))
                {
                    Directory.CreateDirectory(divisionProfilePath);
                }

                // An empty or whitespace name saves under ConfigurationName, e.g. "Wall A" becomes
                // "Wall A.xml"; any other name is used for the file without changing
                // ConfigurationName.
                if (string.IsNullOrWhiteSpace(name))
                    {
                        AppDomainUtils.ApplicationData.SerializeXmlWithPath(this, System.IO.Path.Combine(divisionProfilePath, ConfigurationName + ".xml"));
                    }
                    else
                        AppDomainUtils.ApplicationData.SerializeXmlWithPath(this, System.IO.Path.Combine(divisionProfilePath,  name + ".xml"));
                  
                                
            }
            catch
            {
                // Any exception, including from directory creation, yields false with no detail.
                return false;
            }

            return true;

        }
        public void UpdateDivisionProfileInfo()
        {
            try
            {
                // Reads the static document; if it is unavailable the exception is discarded.
                SheatingLayoutSettings.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic);
            }
            catch
            { }
        }

        /// <summary>
        /// Looks up name plus ".xml" in the same folder Persist writes to.
        /// </summary>
        internal static PartConfigurationVM Get(string name)
        {

            try
            {

                string path = Path.Combine(GLOBAL_PARAMETERS.GetSplitPartsConfigPath(), name + ".xml");

               // The as cast yields null when the result is not a PartConfigurationVM.
               return AppDomainUtils.ApplicationData.DeserializeXmlFromPath(typeof(PartConfigurationVM), path, false) as PartConfigurationVM;
                

            }
            catch
            {
                // Any load error, such as a missing file, returns null, so callers must check for
                // null.
                return null;
            }

        }
        #endregion

         
       
        
     }
}
