/*
 * Opens Revit's Transfer Project Standards dialog by posting the command; it does nothing for a
 * null application or when the command cannot be posted.
 */
using Autodesk.Revit.UI;
namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject.CopyStandarts
{
    public class OpenRevitTransferProjectsWindow
    {
        public static void Open(UIApplication uiApp)
        {
            if (uiApp != null)
            {
                RevitCommandId id = RevitCommandId.LookupPostableCommandId(PostableCommand.TransferProjectStandards);

                if (uiApp.CanPostCommand(id))
                {
                    uiApp.PostCommand(id);
                }
            }
        }
    }
}
