/*
 * Opens the validation report as a modeless window owned by Revit. The view model receives the
 * window's tab control so that tab changes steer the export. Window settings are tied to a file,
 * and Show returns immediately.
 */
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.Frames.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Common.UI;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public class ValidationView
    {
        public void Show(PreFrameValidationSettings model, ValidationResultsModel results, Document doc, string title)
        {
            ValidatorReport window = new ValidatorReport();
            ValidationResultsVm vm = new ValidationResultsVm(model, results, window.tabControl, doc)
            {
                Summary = results.Summary,
            };

            window.DataContext = vm;
            window.Width = 600;
            window.Height = 600;
            window.Title = title;
            // The 600 by 600 size set above is only the starting value; settings from this file
            // are bound afterwards.
            ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(window, "FrameValidationReportWindowSettings.xml");
            RevitOwnerWindowHandler.SetOwner(window);
            window.Show();
        }
    }
}
