/*
 * Holds one sheathing part configuration as a group of nested settings objects and stores it as an
 * XML file in the sheathing parts configuration folder. Persist first refreshes type info on the
 * four layout layers from the static document, then writes the file under a given name or under
 * ConfigurationName. Get reads a file back by name and returns null on any failure. GetConfig
 * builds a predefined instance, and ShowPartConfigurationWindow opens the shared configuration
 * window for this type.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Autodesk.Revit.UI;
using BelveTra.Repository.Configuration;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheetingDimensions;
using BelveTra.SplitExtentions.View;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    public class SheathingConfigurationVM : INotifyPropertyChanged, IXmlConfigurationWithPersistance<SheathingConfigurationVM>, IConfigurationName
    {
        public SheatingDimensions SheatingDimensionSettings { get; set; } = new SheatingDimensions();

        public SheatingLayoutSet SheatingLayoutSettings { get; set; } = new SheatingLayoutSet();

        public CornerConnectionSet LConnectionSettings { get; set; } = new CornerConnectionSet();

        public CornerConnectionSet VConnectionSettings { get; set; } = new CornerConnectionSet();

        public SplitSettingViewModel SplitSettings { get; set; } = new SplitSettingViewModel();

        public TConnectionSet TConnectionSettings { get; set; } = new TConnectionSet();

        public FreeEndConnectionSet FreeEndConnectionSettings { get; set; } = new FreeEndConnectionSet();

        public SheathingAdditionalOpeningOffsetSet AdditionalOpeningOffsets { get; set; } = new SheathingAdditionalOpeningOffsetSet();

        public CncNailingConfiguration CncNailingSettings { get; set; } = CncNailingConfiguration.InitNew();

        public SheatingMarkSet SheatingMarkSettings { get; set; } = new SheatingMarkSet();

        /// <summary>
        /// Each new instance gets a fresh GUID string here.
        /// </summary>
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public string ConfigurationName { get; set; } = "";
        public bool IsPedefinedConfig { get; set; } = false;

        public SheathingConfigurationVM()
        {
           
        }


        public static Result ShowPartConfigurationWindow(Autodesk.Revit.UI.UIApplication uiApp)
        {
            // The result is a nullable bool. Only an explicit true counts as success, so false or
            // null both become Cancelled.
            var res = TMainWindow2PartOrSheathingConfigurationShower.ShowForm<SheathingConfigurationVM>(uiApp, null, true);
            if (res != null && res.Value == true)
                return Result.Succeeded;
            else
                return Result.Cancelled;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public static SheathingConfigurationVM GetConfig()
        {
            SheathingConfigurationVM items = new SheathingConfigurationVM();
            // The four corner cases, inner or outer corner with inner or outer sheathing, each get
            // a new settings object. Init is called only after all four exist.
            items.LConnectionSettings = new CornerConnectionSet();
            items.LConnectionSettings.InnerCornerInnerSheatingSettings = new CornerConnectionSettings();
            items.LConnectionSettings.InnerCornerOuterSheatingSettings = new CornerConnectionSettings();
            items.LConnectionSettings.OuterCornerInnerSheatingSettings = new CornerConnectionSettings();
            items.LConnectionSettings.OuterCornerOuterSheatingSettings = new CornerConnectionSettings();
            items.LConnectionSettings.InnerCornerInnerSheatingSettings.Init();
            items.LConnectionSettings.InnerCornerOuterSheatingSettings.Init();
            items.LConnectionSettings.OuterCornerInnerSheatingSettings.Init();
            items.LConnectionSettings.OuterCornerOuterSheatingSettings.Init();
            items.ConfigurationName = "Test";
            items.IsPedefinedConfig = true;

            // Vertical and horizontal sheet dimensions are replaced with fresh objects, so this
            // config does not reuse the defaults from the field initializers.
            items.SheatingDimensionSettings = new SheatingDimensions();
            items.SheatingDimensionSettings.Vertical = new SheetDimensions();
            items.SheatingDimensionSettings.Horizontal = new SheetDimensions();

            items.TConnectionSettings = new TConnectionSet();
            items.TConnectionSettings.Settings = new CornerConnectionSettings();

            return items;
        }

        /// <summary>
        /// Returns false if the path lookup, directory creation or serialization throws.
        /// UpdateDivisionProfileInfo catches its own exceptions, so a failure there does not make
        /// this return false.
        /// </summary>
        public bool Persist(string name = "")
        {

            try
            {
                UpdateDivisionProfileInfo();
                string partPath = GLOBAL_PARAMETERS.GetSplitSheathingPartsConfigPath();
                // The folder is created first so that the serializer has an existing directory to
                // write into.
                if (!Directory.Exists(partPath))
                {
                    Directory.CreateDirectory(partPath);
                }
                // A blank or whitespace name falls back to ConfigurationName. For example,
                // Persist(" ") with ConfigurationName "Wall A" writes "Wall A.xml", while
                // Persist("B") writes "B.xml".
                if (string.IsNullOrWhiteSpace(name))
                {
                    ApplicationData.SerializeXmlWithPath(this, System.IO.Path.Combine(partPath, this.ConfigurationName + ".xml"));
                }
                else
                {
                    ApplicationData.SerializeXmlWithPath(this, System.IO.Path.Combine(partPath, name + ".xml"));

                }
            }
            catch { return false; }

            // Exceptions above are caught and return false, so this is reached only when the file
            // was written.
            return true;
        }

        public void UpdateDivisionProfileInfo()
        {
            try
            {
                // All four layers run inside one try, so if one throws, the layers after it are
                // not updated. All four use the same static document.
                SheatingLayoutSettings.InnerSheathing.FirstLayer.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic);
                SheatingLayoutSettings.InnerSheathing.SecondLayer.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic);
                SheatingLayoutSettings.OuterSheathing.FirstLayer.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic);
                SheatingLayoutSettings.OuterSheathing.SecondLayer.UpdateTypeInfo(GLOBAL_SETTINGS.DocumentStatic);
            }
            catch { }
        }

        internal static SheathingConfigurationVM Get(string name)
        {
            try
            {
                // Uses the same folder and name + ".xml" pattern as Persist, so Get(name) reads
                // what Persist(name) wrote. The "as" cast yields null if the file holds a
                // different type.
                return ApplicationData.DeserializeXmlFromPath(typeof(SheathingConfigurationVM), Path.Combine(GLOBAL_PARAMETERS.GetSplitSheathingPartsConfigPath(), name + ".xml"), false) as SheathingConfigurationVM;
            }
            catch { }
            // Reached only when reading or deserializing threw, so callers must handle a null
            // result.
            return null;
        }
    }
}
