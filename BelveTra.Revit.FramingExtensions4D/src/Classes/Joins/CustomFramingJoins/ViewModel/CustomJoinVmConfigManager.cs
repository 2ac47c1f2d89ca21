/*
 * Manages custom join configurations in the tree configuration window. The constructor fetches the
 * repository for one fixed identity (header stud, left-to-right drawing, standard opening, the
 * none configuration type, wood-tool flag from global state) and passes a factory that wraps each
 * CustomJoinVm in a CustomJoinVmTreeWindowVM.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Configuration;
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    public class CustomJoinVmConfigManager : GenericConfigManager<CustomJoinVm, CustomJoinVmTreeWindowVM>
    {
        public CustomJoinVmConfigManager(TreeConfigMainWindow form, Document doc, string activateConfiguration = "") : base(
        CustomJoinVmRepository.GetCustomJoinRepository(new CustomJoinTypeIdentity(StudType.HeaderStud, CustomJoinDrawDirection.LeftToRight, GLOBAL_STATE.IsWoodTool(), FrameOpeningType.StandardOpening, CustomJoinVmRepository.GetNoneConfigurationType(), false)),
        x => new CustomJoinVmTreeWindowVM(x), form, doc, activateConfiguration)
        { }

        /// <summary>
        /// Both repository callbacks have empty bodies, so nothing extra happens when no
        /// configurations exist or after all of them have been read.
        /// </summary>
        protected override void OnNoConfigurationsFound(List<CustomJoinVm> configsFromRepository) { }
        protected override void OnAllConfigurationsWasReadFromRepository(List<CustomJoinVm> configsFromRepository) { }
    }
}
