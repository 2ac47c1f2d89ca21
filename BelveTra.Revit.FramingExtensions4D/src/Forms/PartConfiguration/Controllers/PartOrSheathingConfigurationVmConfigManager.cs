/*
 * Configuration managers for part or sheathing settings that connect a tree-window view model to
 * GenericConfigManager. The base class gets the repository, form, document, an optional
 * configuration name to activate, and a factory that builds a
 * PartOrSheathingConfigurationTreeWindowVM from the value it is given. The single variant keeps
 * all of that but disables the delete and rename menu items on each refresh.
 */
using BelveTra.CommonControls.UI.TreeConfiguration;
using BelveTra.CommonControls.UI.TreeConfiguration.Configuration;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Repository.Configuration;
using BelveTra.Repository.Repositories.Implementations;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Controllers
{
    public class PartOrSheathingConfigurationVmConfigManager<T> : GenericConfigManager<T, PartOrSheathingConfigurationTreeWindowVM<T>>
    where T : class, IXmlConfiguration, IXmlConfigurationWithPersistance<T>, new()
    {
        public PartOrSheathingConfigurationVmConfigManager(TreeConfigMainWindow form, Document doc, GenericRepository<T> repository,
            string activateConfiguration = "")
            : base(repository, x => new PartOrSheathingConfigurationTreeWindowVM<T>(x), form, doc, activateConfiguration)
        {
        }
    }

    public class SinglePartOrSheathingConfigurationVmConfigManager<T> : PartOrSheathingConfigurationVmConfigManager<T>
        where T : class, IXmlConfiguration, IXmlConfigurationWithPersistance<T>, new()
    {
        public SinglePartOrSheathingConfigurationVmConfigManager(TreeConfigMainWindow form, Document doc, GenericRepository<T> repository,
            string activateConfiguration = "")
            : base(form, doc, repository, activateConfiguration)
        {
        }

        protected override void RefreshControls()
        {
            // The base refresh runs first, so whatever state it gives these menu items is
            // overwritten below and delete and rename end up disabled every time.
            base.RefreshControls();

            // The null checks let a refresh run with no form, or with a form that lacks these menu
            // items.
            if (_form?.TreeConfigDeleteMenuItem != null)
            {
                _form.TreeConfigDeleteMenuItem.IsEnabled = false;
            }

            if (_form?.TreeConfigRenameMenuItem != null)
            {
                _form.TreeConfigRenameMenuItem.IsEnabled = false;
            }
        }
    }
}
