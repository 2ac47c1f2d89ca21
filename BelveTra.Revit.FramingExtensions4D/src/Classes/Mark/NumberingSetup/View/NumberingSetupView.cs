/*
 * Opens the numbering setup configuration window as a modal dialog for the active document.
 * ShowForm creates the window holder under a fixed identifier and attaches a configuration
 * manager. It then hides the tree view, binds the current configuration, sizes and titles the
 * window, and links window settings to a file before showing it. It returns the dialog result, or
 * null after any exception has been shown to the user.
 */
using BelveTra.Common.UI;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.ElementExtentions;
using BelveTra.Repository.Configuration;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View
{
	public class NumberingSetupView : TMainWindow2Shower<NumberingSetupTreeWindowVm>
	{
		public NumberingSetupView() : base("B6B08A2C-1B28-4F72-875B-40965A8DE127")
		{
		}

		public static bool? ShowForm(UIApplication uiApp,string caption)
		{
			var formHolder = new TMainWindow2Shower<NumberingSetupTreeWindowVm>("B6B08A2C-1B28-4F72-875B-40965A8DE127");
			try
			{
				TreeConfigWindowHelper.SetTemplateDictionaries(formHolder.Form);
				formHolder.ConfigManager = new NumberingSetupConfigurationManager(
					formHolder.Form,
					uiApp.ActiveUIDocument.Document);
				formHolder.Form.DocHolder = new DocumentContainer(uiApp);
				formHolder.HideTreeView();
				formHolder.Form.BindCurrentConfig(formHolder.ConfigManager.GetCurentConfigVM());
				formHolder.Form.Width = 780;
				formHolder.Form.Height = 920;
				formHolder.Form.HelpUrl = ConfigAppDomain.GetHelpUrl("");
				formHolder.Form.Title = caption;
				// Each change of selection in the list switches the tab control to index 2; errors
				// while doing so are ignored.
				formHolder.Form.listBox.SelectionChanged += (sender, args) =>
				{
					try
					{
						formHolder.Form.tc.SelectedIndex = 2;
					}
					catch
					{
						// ignored
					}
				};
				ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(formHolder.Form, "NumberingSetupWindowSettings.xml");
				return formHolder.Form.ShowDialog();
			}
			catch (System.Exception e)
			{
				Ac.Gui.Forms.ExceptionHandler.Show(e);
				formHolder.WasAlreadyOpened = false;
			}
			return null;
		}
	}
}
