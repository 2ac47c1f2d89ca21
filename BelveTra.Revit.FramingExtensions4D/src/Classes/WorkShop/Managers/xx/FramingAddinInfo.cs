/*
 * Applies the main-assembly-and-copies setting at startup and on demand: the stored tool settings
 * decide a global flag and whether the framing assembly updater is registered with Revit.
 * Overloads take either the startup application object or a document, from which a UIApplication
 * is built.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;


namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.Managers.xx
{
	public class FramingAddinInfo : ToolAddinInfo
	{

		public FramingAddinInfo(AddInId addinId, UIControlledApplication uiApp) : base(addinId)
		{
			// Runs during construction, so the updater state matches the saved settings as soon as
			// this object exists.
			this.ApplyDynamicSettings(uiApp);


		}



		public void ApplyDynamicSettings(UIControlledApplication uiApp)
		{
			this.ApplyDynamicSettings(ToolSettings.GetConfig(), uiApp);


		}

		public void ApplyDynamicSettings(Document doc)
		{
			this.ApplyDynamicSettings(ToolSettings.GetConfig(), doc);
		}

		public void ApplyDynamicSettings(ToolSettings settigns, UIControlledApplication uiApp)
		{
			try
			{
				// The updater is registered before the setting is read; the branch below then
				// registers it again or unregisters it.
				FrameAssemblyModifiedTrigger.RegisterUpdater(this.CurrentAddInId, uiApp);


				GLOBAL_SETTINGS.EnableMainAssemblyAndCopiesMode = settigns.EnableMainAssemblyAndCopiesSystem;
				if (settigns.EnableMainAssemblyAndCopiesSystem)
				{
					FrameAssemblyModifiedTrigger.RegisterUpdater(this.CurrentAddInId, uiApp);


				}
				else
				{
					FrameAssemblyModifiedTrigger.UnregisterUpdater(this.CurrentAddInId, uiApp);

				}


			}
			catch { }
		}


		public void ApplyDynamicSettings(ToolSettings settigns, Document doc)
		{
			try
			{

				// The global flag is set before touching the updater, so it reflects the setting
				// even if the call below throws.
				GLOBAL_SETTINGS.EnableMainAssemblyAndCopiesMode = settigns.EnableMainAssemblyAndCopiesSystem;
				if (settigns.EnableMainAssemblyAndCopiesSystem)
				{
					FrameAssemblyModifiedTrigger.RegisterUpdater(this.CurrentAddInId, new UIApplication(doc.Application));
				}
				else
				{
					FrameAssemblyModifiedTrigger.UnregisterUpdater(this.CurrentAddInId, new UIApplication(doc.Application));

				}



			}
			catch { }
		}



	}
}
