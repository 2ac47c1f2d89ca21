using System.Windows.Forms;

namespace BelveTra.CommonControls.UI.DialogService
{
    /// <summary>
    /// Shows messages in a message box with an OK button; errors get the error icon.
    /// </summary>
    public class MessageDialogService : IMessageDialogService
    {
        public void ShowOkDialog(string title, string text, MessageDialogResult kind)
        {
            MessageBox.Show(text, title, MessageBoxButtons.OK,
                kind == MessageDialogResult.Error ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }
    }
}
