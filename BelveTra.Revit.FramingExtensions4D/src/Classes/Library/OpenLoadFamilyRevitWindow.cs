/*
 * Opens Revit's Load Family dialog by posting the LoadFamilies command. It does nothing when no
 * UIApplication was given or the command cannot be posted right now. Posted commands run after the
 * current API call returns, not immediately.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Library
{
    using Autodesk.Revit.UI;

    public class OpenLoadFamilyRevitWindow
    {
        private readonly UIApplication _uiApp;

        public OpenLoadFamilyRevitWindow(UIApplication uiApp)
        {
            this._uiApp = uiApp;
        }

        public void Open()
        {
            RevitCommandId revitCommandId = RevitCommandId.LookupPostableCommandId(PostableCommand.LoadFamilies);

            if (this._uiApp != null && this._uiApp.CanPostCommand(revitCommandId))
            {
                this._uiApp.PostCommand(revitCommandId);
            }
        }
    }
}
