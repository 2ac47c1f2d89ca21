/*
 * Deletes the tags that GetViewTags returns for the active view and "SmartViewTags", refusing 3D
 * views with an error and Result.Failed. It starts its own transaction only when the document is
 * not already modifiable, so it works both as a standalone command and inside a transaction a
 * caller has already opened.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.Common.Executors;
using BelveTra.Revit.FramingDimensioning.Plugin;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingDimensioning.Plugin.Starts;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions;

namespace BelveTra.Revit.SmartTags.QuickMenu
{
    /// <summary>
    /// Удаление тегов стоек из видов
    /// </summary>
    public class DeleteTagsInView : ICommandStart
    {
        public Result Start(UIApplication uiApp)
        {
            ItemsProvider itemsProvider = ItemsProviderFactory.Create(uiApp);

            if (itemsProvider.ViewProvider.Provide().ViewType == ViewType.ThreeD)
            {
                itemsProvider.Messenger.ShowError(Localization.GetString("messageCannotTagIn3dViews"), Localization.GetString("captionTaggingFailed"));
                return Result.Failed;
            }

            FramingExtensions4D.Classes.WorkShop.ViewTags viewTags = FramingExtensions4D.Classes.WorkShop.ViewTags.GetViewTags(uiApp.ActiveUIDocument.ActiveView, "SmartViewTags");

            // Stays null when the caller's transaction is already open, so that caller keeps
            // ownership of the commit.
            Transaction transaction = null;
            if (!uiApp.ActiveUIDocument.Document.IsModifiable)
            {
                transaction = new Transaction(uiApp.ActiveUIDocument.Document, Localization.GetString("deleteTagsInView"));
                transaction.Start();
            }

            viewTags.DeleteMissingTags(uiApp.ActiveUIDocument.Document);
            viewTags.DeleteTags(uiApp.ActiveUIDocument.Document);

            // Commits only a transaction started here; otherwise the changes land in the caller's
            // open transaction.
            transaction?.Commit();

            return Result.Succeeded;
        }
    }
}
