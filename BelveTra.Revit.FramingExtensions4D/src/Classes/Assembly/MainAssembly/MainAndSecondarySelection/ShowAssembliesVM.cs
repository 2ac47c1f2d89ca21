using BelveTra.Common.Excecutors.AppDomainBasedStatic;
using BelveTra.CommonControls.Models.Commands;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Assembly;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly.MainAndSecondarySelection
{
    /// <summary>
    /// What the assemblies window shows: the Smart Assemblies of the active document, one row per
    /// main assembly with its copies, and the commands of the provider. A chosen row selects and
    /// shows the main assembly and its copies in the model; the model is changed through the
    /// modeless task executor, as the window runs outside a Revit command.
    /// </summary>
    public class ShowAssembliesVM
    {
        private UIDocument _uiDoc;

        public string ModelessDomainName;

        public List<MainAssemblyAndCopies> MainAssembliesAndCopies { get; private set; }

        public List<ActionCommandItem> Commands { get; }

        public ShowAssembliesVM(UIApplication uiApp, ActionCommandProvider commandProvider)
        {
            _uiDoc = uiApp.ActiveUIDocument;
            Commands = commandProvider?.Commands ?? new List<ActionCommandItem>();
            var filter = new FramingAssemblySelectionFilter(false);
            var assemblies = _uiDoc.Document.GetElementsOfCategory(BuiltInCategory.OST_Assemblies)
                .Where(filter.AllowElement).Cast<AssemblyInstance>().ToList();
            MainAssembliesAndCopies = MainAssemblyAndCopiesUtils.Group(assemblies);
        }

        public void SelectMainAndCopies(MainAssemblyAndCopies mainAndCopies)
        {
            var uiDoc = _uiDoc;
            if (uiDoc == null || mainAndCopies == null)
                return;
            TaskExecutor.ExecuteTaskModalOrModless(() =>
            {
                var ids = mainAndCopies.AllAssembliesOfMainType.Select(x => x.Id).ToList();
                uiDoc.Selection.SetElementIds(ids);
                uiDoc.ShowElements(ids);
            }, ModelessDomainName);
        }

        public void RunCommand(ActionCommandItem command)
        {
            var uiDoc = _uiDoc;
            if (uiDoc != null && command?.CommandActionCallback != null)
                TaskExecutor.ExecuteTaskModalOrModless(() => command.CommandActionCallback(uiDoc), ModelessDomainName);
        }

        /// <summary>
        /// The rows belong to the document the window opened on: they are dropped before another
        /// document becomes active.
        /// </summary>
        public void DocumentIsAboutToChange(bool isAboutToChange)
        {
            if (!isAboutToChange)
                return;
            _uiDoc = null;
            MainAssembliesAndCopies = new List<MainAssemblyAndCopies>();
        }
    }
}
