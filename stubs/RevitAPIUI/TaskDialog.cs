// Stand-in for the Revit host (RevitAPIUI): Revit's message dialog. It keeps what is set and added.
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002 }
    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Yes = 6, No = 7, CommandLink1 = 1001, CommandLink2 = 1002 }

    public class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }

        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public IDictionary<TaskDialogCommandLinkId, string> CommandLinks { get; } = new Dictionary<TaskDialogCommandLinkId, string>();

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => CommandLinks[id] = mainContent;

        /// <summary>A message with an OK button (a WinForms message box here).</summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            System.Windows.Forms.MessageBox.Show(mainInstruction, title);
            return TaskDialogResult.Ok;
        }
    }
}
