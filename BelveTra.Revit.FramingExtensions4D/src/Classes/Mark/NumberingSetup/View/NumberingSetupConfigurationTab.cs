/*
 * The general numbering setup tab, with a fixed TAG and a caption taken from the shared
 * localization strings.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View
{
	public class NumberingSetupConfigurationTab : MouseMoveChangeImageTabBase
	{
		public NumberingSetupConfigurationTab()
		{
			TAG = "NumberingSetupConfigurationTab";
			DisplayName = Localization.GetString("globalCaptionNumberingSetup");
		}

	}
}
