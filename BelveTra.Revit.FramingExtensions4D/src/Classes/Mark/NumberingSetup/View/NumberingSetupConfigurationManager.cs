/*
 * Links the generic tree-configuration manager to numbering setup: configurations come from the
 * document's numbering setup repository, and each one is wrapped in a NumberingSetupTreeWindowVm
 * built for the same document.
 */
using Autodesk.Revit.DB;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.CommonControls.UI.TreeConfiguration.Configuration;
using BelveTra.ElementUtils;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.NumberingSetup.View
{
	public class NumberingSetupConfigurationManager : GenericConfigManager<NumberingSetupConfiguration, NumberingSetupTreeWindowVm>
	{
		public NumberingSetupConfigurationManager(TreeConfigMainWindow form, Document doc, string activateConfiguration = "") :
			base(NumberingSetupRepository.GetRepository(doc), curSettings => new NumberingSetupTreeWindowVm(curSettings, doc), form, doc, activateConfiguration)
		{
		}
	}
}
