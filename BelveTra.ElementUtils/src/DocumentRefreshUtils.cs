/*
 * Wraps Revit model regeneration and active-view redraw in helpers that swallow Revit exceptions
 * instead of passing them to the caller. The regenerate-and-refresh path turns a UIApplication or
 * Document into a UIDocument. It then regenerates that UIDocument's Document before redrawing the
 * active view, so the redraw shows the regenerated state. Every regenerate call reads the static
 * OPTIMIZATION_DISABLE_REGENERATE flag. That flag is shared by the whole process and can switch
 * regeneration off for all callers at once.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace BelveTra.ElementUtils
{
    public static class DocumentRefreshUtils
    {
        /// <summary>
        /// QUICKFIX
        /// RUNNING COMMAND REGENERATE DOCUMENT INDUCES 
        /// RENDERING OF ELEMENTS ON REFRESH INSTRUMENT
        /// HEATLY HUNG THE PROGRAM IF THERE ARE LOTS (114+) OF ADDED LEVELS
        /// W/O OF REGENERATE.
        /// AS AN OPTIMIZATION, REGENERATE COMMAND IS NOT RUN ON 
        /// DOCUMENT REFRESH IF THIS FIELD IS SET TO TRUE
        /// </summary>
        public static bool OPTIMIZATION_DISABLE_REGENERATE = false;

        #region AutoJoinElements
        public static void AutoJoinDocumentElements(Document document)
        {
            try
            {
                if (document != null)
                    document.AutoJoinElements();
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region Regenerate
        public static void RegenerateDocument(this Document document)
        {
            try
            {
                // The flag is checked first, so when it is true nothing is regenerated, even
                // inside an open transaction, while the refresh helpers still redraw the view.
                if (!OPTIMIZATION_DISABLE_REGENERATE)
                {
                    // Document.IsModifiable is false outside an open transaction, where
                    // regenerating would fail, so the call is skipped silently instead.
                    if (document != null && document.IsModifiable)
                    {
                        document.Regenerate();
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        public static void RegenerateDocument(UIApplication uiApp)
        {
            // This line is not inside a try, so a null uiApp or a missing active document throws
            // to the caller.
            RegenerateDocument(uiApp.ActiveUIDocument.Document);
        }
        #endregion

        #region Regenerate and Refresh
        public static void RegenerateWithRefreshActiveView(this UIDocument document)
        {
            try
            {
                // Regeneration must come before the redraw, otherwise the view can show geometry
                // from before the pending changes.
                RegenerateDocument(document.Document);
                document.RefreshActiveView();
            }
            catch (Exception ex)
            {

            }
        }

        public static void RegenerateWithRefreshActiveView(UIApplication uiApp)
        {
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            RegenerateWithRefreshActiveView(uiDoc);
        }

        public static void RegenerateWithRefreshActiveView(this Document document)
        {
            try
            {
                // A UIDocument is built from the database document only to reach its view-refresh
                // method.
                UIDocument uiDoc = new UIDocument(document);
                RegenerateWithRefreshActiveView(uiDoc);
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region Refresh
        public static void RefreshActiveView(this Document document)
        {
            try
            {
                if (document != null)
                    RefreshActiveView(new UIDocument(document));
            }
            catch
            {
            }
        }

        public static void RefreshActiveView(UIDocument uIDocument)
        {
            try
            {
                if (uIDocument != null)
                    uIDocument.RefreshActiveView();
            }
            catch
            {
            }
        }
        #endregion
    }
}
