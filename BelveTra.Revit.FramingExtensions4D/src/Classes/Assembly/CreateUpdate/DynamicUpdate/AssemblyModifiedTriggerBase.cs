using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.Extensions;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.DynamicUpdate
{
    /// <summary>
    /// What the assembly updaters share: the elements an updater call reports as added, modified
    /// or deleted, looked up in the document (deleted ones are gone, so they are left out), and
    /// the questions put to the user about a modified assembly (answer "Yes", "No" or "Cancel").
    /// </summary>
    public abstract class AssemblyModifiedTriggerBase
    {
        public static List<Element> GetAddedElements(UpdaterData data, Document doc) => data.GetAddedElements().Where(x => x != null).ToList();

        public static List<Element> GetModifiedElements(UpdaterData data, Document doc) => data.GetModifiedElements().Where(x => x != null).ToList();

        public static List<Element> GetDeletedElements(UpdaterData data, Document doc) => data.GetDeletedElements().Where(x => x != null).ToList();

        /// <summary>"Yes": update the copies to the modified main assembly; "No": recalculate the main assembly; "Cancel": undo.</summary>
        public static string PromptToSelectUpdateOrRecaluclateMain(AssemblyInstance mainAssembly) =>
            Prompt("Main assembly \"" + mainAssembly.AssemblyTypeName + "\" was modified.\n\n"
                + "Yes - update its copies to it.\nNo - recalculate the main assembly.\nCancel - undo the change.");

        /// <summary>"Yes": make the modified copy a new assembly; "No": undo and show the main assembly; "Cancel": undo.</summary>
        public static string PromptToSelectAnswer(AssemblyInstance copy) =>
            Prompt("Assembly \"" + copy.AssemblyTypeName + "\" is a copy of a main assembly and was modified.\n\n"
                + "Yes - make it a new assembly.\nNo - undo the change and show the main assembly.\nCancel - undo the change.");

        private static string Prompt(string text) =>
            MessageBox.Show(text, ConfigAppDomain.GetComponentDisplayName(), MessageBoxButton.YesNoCancel, MessageBoxImage.Question).ToString();
    }
}
