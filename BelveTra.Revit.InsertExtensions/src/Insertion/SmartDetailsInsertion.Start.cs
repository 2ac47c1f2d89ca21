using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Controllers;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.InserdDetailsDialog;

namespace BelveTra.Revit.InsertExtensions.Insertion
{
    // Piece of SmartDetailsInsertion: the start from 013's insert details dialog.
    public static partial class SmartDetailsInsertion
    {
        public const string Title = "Smart Details";

        /// <summary>
        /// Shows the insert details dialog for the selected elements; OK runs the configuration
        /// chosen there on them. Its "..." opens the configuration window in update mode, after
        /// which the dialog reads the configurations again.
        /// </summary>
        public static List<DetailInsertion> ShowInsertDetails(UIApplication uiApp)
        {
            var uiDoc = uiApp.ActiveUIDocument;
            var elements = uiDoc.Selection.GetElementIds().Select(uiDoc.Document.GetElement).ToList();
            var start = new StartInsertingVm(true, uiDoc.Document, ConfigManagerSettings.GetConfigurationPath())
            {
                ShowConfigs = (name, isUpdate) => new SMResult { ShowResult = TMainWindow2PartConfigurationShower.ShowForm(Title, null, uiApp, "", isUpdate, new List<SmartDetailHost>()), Last = name },
                ValidCount = elements.Count(SmartDetailSupportedCategories.IsCategorySupported)
            };
            start.SelectedInfo.TotalCount = elements.Count;
            return new SmartDetailsInsertDetailsWindow(start).ShowDialog() == true ? InsertDetails(elements, start) : new List<DetailInsertion>();
        }

        /// <summary>
        /// Runs the configuration chosen in the insert details dialog (its group and configuration
        /// name) on the elements; nothing when no configuration of that name is found.
        /// </summary>
        public static List<DetailInsertion> InsertDetails(IEnumerable<Element> elements, StartInsertingVm start)
        {
            var choice = start.GroupsAndConfigurations;
            var configuration = choice.ConfigurationsRepository.Configurations.Select(x => x.Item)
                .FirstOrDefault(x => x.ConfigurationName == choice.SelectedConfigurationName);
            return configuration == null ? new List<DetailInsertion>() : InsertDetails(elements, configuration);
        }
    }
}
