namespace BelveTra.Common.UI
{
    /// <summary>
    /// The Revit main window as owner of the add-in windows (Handle, SetOwner); the same as
    /// <see cref="Ac.ProgressBar.RevitWindowHandle"/>.
    /// </summary>
    public class RevitOwnerWindowHandler : Ac.ProgressBar.RevitWindowHandle
    {
    }
}
