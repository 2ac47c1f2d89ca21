/*
 * Mirrors the framing version for smart assemblies: the dynamic-update settings set a separate
 * global flag and register or unregister the smart assemblies updater for this add-in id, with any
 * error swallowed.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
	public class SmartAssembliesAddinInfo : ToolAddinInfo
	{
		public SmartAssembliesAddinInfo(AddInId addinId) : base(addinId)
		{
			// Applied on construction from the stored settings.
			this.ApplyDynamicSettings();

		}

		public void ApplyDynamicSettings()
		{
			ApplyDynamicSettings(AssembliesDynamicUpateSettings.Get());

		}
		public void ApplyDynamicSettings(AssembliesDynamicUpateSettings settigns)
		{
			try
			{
				GLOBAL_SETTINGS.SA_ENABLE_MAIN_ASSEMBLY_AND_COPIES_MODE = settigns.EnableDynamicUpdate;
				if (settigns.EnableDynamicUpdate)
				{
					SmartAssembliesModifiedUpdater.RegisterUpdater(this.CurrentAddInId);

				}
				else
				{
					SmartAssembliesModifiedUpdater.UnregisterUpdater(this.CurrentAddInId);

				}
			}
			catch { }
		}
	}
}
