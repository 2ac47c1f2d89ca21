namespace BelveTra.CommonControls.UI.DialogService
{
    /// <summary>
    /// Kind of a message dialog.
    /// </summary>
    public enum MessageDialogResult
    {
        Ok,
        Error
    }
}
