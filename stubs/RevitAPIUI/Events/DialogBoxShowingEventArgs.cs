// Stand-in for the Revit host (RevitAPIUI): the arguments of the DialogBoxShowing event; a handler
// may answer the dialog in the user's place, and the answer is kept.
namespace Autodesk.Revit.UI.Events
{
    public class DialogBoxShowingEventArgs : System.EventArgs
    {
        public DialogBoxShowingEventArgs(string dialogId) { DialogId = dialogId; }

        public string DialogId { get; }
        public int? Result { get; private set; }

        public bool OverrideResult(int resultCode)
        {
            Result = resultCode;
            return true;
        }
    }

    public class TaskDialogShowingEventArgs : DialogBoxShowingEventArgs
    {
        public TaskDialogShowingEventArgs(string dialogId, string message) : base(dialogId) { Message = message; }

        public string Message { get; }
    }
}
