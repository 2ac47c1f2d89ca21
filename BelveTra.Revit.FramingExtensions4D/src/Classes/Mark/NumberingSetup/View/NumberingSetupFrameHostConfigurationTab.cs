/*
 * The frame host numbering setup tab; its TAG is fixed and its caption comes from the framing
 * localization strings rather than the shared ones.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.Tabs;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View
{

	public class NumberingSetupFrameHostConfigurationTab : MouseMoveChangeImageTabBase
	{
		public NumberingSetupFrameHostConfigurationTab()
		{
			TAG = "NumberingSetupFrameHostConfigurationTab";
			DisplayName = FramingLocalizationUtils.GetString("globalCaptionFrameHostNumberingSetup");
		}
	}

}
