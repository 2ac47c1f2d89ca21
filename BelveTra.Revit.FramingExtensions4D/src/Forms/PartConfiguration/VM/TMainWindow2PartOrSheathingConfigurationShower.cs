using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Common.UI;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.ElementExtentions;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.PartConfiguration;
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM
{
    /// <summary>
    /// Opens the part or sheathing configuration tree window for T (PartConfigurationVM or
    /// SheathingConfigurationVM), like the CNC nailing shower. One window per T can be open.
    /// </summary>
    public static class TMainWindow2PartOrSheathingConfigurationShower
    {
        /// <summary>
        /// Without a repository the stored configurations of T are edited; a given repository (one
        /// part's configuration) is shown with delete and rename turned off. Returns the dialog
        /// result, or null when a window for T is already open.
        /// </summary>
        public static bool? ShowForm<T>(UIApplication uiApp, GenericRepository<T> repository, bool saveConfigOnOkClick)
            where T : class, IXmlConfiguration, IXmlConfigurationWithPersistance<T>, new()
        {
            var shower = new TMainWindow2Shower<PartOrSheathingConfigurationTreeWindowVM<T>>(typeof(T).GUID.ToString(), saveConfigOnOkClick);
            if (shower.WasAlreadyOpened)
                return null;

            // The tab templates must be merged before the configuration is bound.
            ResourceDictionary resourceDictionary = new ResourceDictionary();
            resourceDictionary.Source = new System.Uri("pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/PartConfiguration/View/TabTemplates.xaml", System.UriKind.RelativeOrAbsolute);
            shower.Form.Resources.MergedDictionaries.Add(resourceDictionary);

            Document doc = uiApp.ActiveUIDocument.Document;
            if (repository == null)
                shower.ConfigManager = new PartOrSheathingConfigurationVmConfigManager<T>(shower.Form, doc, PartOrSheathingConfigurationVmRepository<T>.GetRepository());
            else
                shower.ConfigManager = new SinglePartOrSheathingConfigurationVmConfigManager<T>(shower.Form, doc, repository);
            shower.Form.DocHolder = new DocumentContainer(uiApp);
            shower.Form.BindCurrentConfig(shower.ConfigManager.GetCurentConfigVM());
            shower.Form.Width = 1151;
            shower.Form.Height = 700;
            shower.Form.Title = typeof(T) == typeof(SheathingConfigurationVM)
                ? Ac.Mui.Localization.GetString("globalCaptionSheathingConfiguration", "Sheathing Configuration")
                : Ac.Mui.Localization.GetString("globalCaptionPartConfiguration", "Part Configuration");
            ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(shower.Form, "SheathingConfigutationWindowSettings.xml");
            return shower.Form.ShowDialog();
        }
    }
}
