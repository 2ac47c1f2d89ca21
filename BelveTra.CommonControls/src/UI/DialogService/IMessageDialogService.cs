namespace BelveTra.CommonControls.UI.DialogService
{
    /// <summary>
    /// Shows a message to the user.
    /// </summary>
    public interface IMessageDialogService
    {
        void ShowOkDialog(string title, string text, MessageDialogResult kind);
    }
}
