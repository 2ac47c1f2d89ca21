/*
 * Opens a modeless browser of the active document's element types that are not family symbols, and
 * keeps the browser's document list in step with Revit while it is open. ShowModlesProjecBrowser
 * builds and fills the form and subscribes five handlers, but does not show it; the first Idling
 * event shows it. The document and view handlers add, rename or remove entries keyed by a
 * document's title and hash code. They close the form once no documents remain. When a later
 * Idling event finds the form hidden, the manager drops it and unsubscribes all five handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using System.Drawing;

using BelveTra.Revit.Extentions.Forms;

namespace BelveTra.Revit.Extentions.Forms.Moddles
{
    public class ModlessElementTypeBrowserManager
    {

        #region Fields

        /// <summary>
        /// This field and revitApp both hold the UIApplication passed to the constructor. The
        /// collector and the document count read this one, while event subscriptions go through
        /// revitApp.
        /// </summary>
        Autodesk.Revit.UI.UIApplication _uiApp;
        MElementTypeBrowserForm catBrowserForm;

        /// <summary>
        /// One-shot flag. It is set true at the end of ShowModlesProjecBrowser and cleared when the
        /// Idling handler first shows the form, so a later hidden state means the form has been
        /// closed rather than not yet shown.
        /// </summary>
        bool CanShowForm;
        UIApplication revitApp;

        #endregion

        #region Constructors

        public ModlessElementTypeBrowserManager(Autodesk.Revit.UI.UIApplication uiApp)
        {
            _uiApp = uiApp;
            revitApp = _uiApp;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Needs an active UI document, because the type collection reads
        /// ActiveUIDocument.Document. Calling it again on the same instance creates a new form and
        /// adds each handler a second time.
        /// </summary>
        public void ShowModlesProjecBrowser()
        {
            catBrowserForm = new MElementTypeBrowserForm();
            catBrowserForm.EnableDragDropWithSymbolPlace = true;
            catBrowserForm.EnableMultiSelction();
            catBrowserForm.ShowKeepOldDimensionsCheckBox(false);
            catBrowserForm.ReplaceKeepOdlDimensionsWithDocumentCombobox();
            catBrowserForm.buttonEditFamilySetVisible(true);
            catBrowserForm.buttonCloseVisible(true);
            catBrowserForm.buttonOkVisible(false);

            HashSet<ElementId> categories;
            HashSet<ElementId> elTypesHash;

            RefreshElementTypes(out categories, out elTypesHash);
            catBrowserForm.InitializeForSpecifiedFamilies(_uiApp, categories, elTypesHash, null);

            catBrowserForm.Text = Ac.Mui.Localization.GetString("formProjectFamilyBrowser");

            // The form is only shown from the Idling handler, so it opens once Revit next goes
            // idle rather than inside this call.
            revitApp.Idling += RevitApp_Idling;
            revitApp.ViewActivated += RevitApp_ViewActivated;
            revitApp.Application.DocumentClosing += Application_DocumentClosing;
            revitApp.Application.DocumentClosed += Application_DocumentClosed;
            revitApp.Application.DocumentSavedAs += Application_DocumentSavedAs;
            CanShowForm = true;
        }

        /// <summary>
        /// Collects every element type in the active document except family symbols, and skips
        /// types without a category. For example, a basic wall type and a floor type give two type
        /// ids and two category ids, Walls and Floors, while a loaded door symbol adds nothing.
        /// </summary>
        void RefreshElementTypes(out HashSet<ElementId> categories, out HashSet<ElementId> elTypesHash)
        {
            FilteredElementCollector collector = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document);
            IList<Element> AllElTypes = collector.OfClass(typeof(ElementType)).ToElements();

            categories = new HashSet<ElementId>();
            elTypesHash = new HashSet<ElementId>();

            foreach (var el in AllElTypes)
            {
                if (el != null && el.Category != null)
                {
                    if (!(el is FamilySymbol))
                    {
                        if (!categories.Contains(el.Category.Id))
                            categories.Add(el.Category.Id);
                        elTypesHash.Add(el.Id);
                    }
                }
            }
        }

        void Application_DocumentSavedAs(object sender, Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs e)
        {
            // With no open documents the form is closed; otherwise the form is given the saved
            // document's new title and the hash code of its Document object.
            if (catBrowserForm != null && _uiApp.Application.Documents.Size == 0)
            {
                catBrowserForm.Close();
            }
            else
            {
                if (catBrowserForm != null)
                {
                    catBrowserForm.RenameDocumentInDTApplicationDocumentsTable(e.Document.Title, e.Document.GetHashCode());
                }
            }
        }

        void Application_DocumentClosed(object sender, Autodesk.Revit.DB.Events.DocumentClosedEventArgs e)
        {
            try
            {

                // Only closes the form once the application has no documents left, because the
                // closing handler has already removed the document's entry. Any exception is
                // swallowed.
                if (catBrowserForm != null && _uiApp.Application.Documents.Size == 0)
                {
                    catBrowserForm.Close();
                }
            }
            catch 
            { 
            }
        }

        void Application_DocumentClosing(object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs e)
        {
            try
            {

                if (catBrowserForm != null && _uiApp.Application.Documents.Size == 0)
                {
                    catBrowserForm.Close();
                }
                else
                {
                    // The hash code of the Document object is the key the form's document list
                    // uses for this document; the view and save handlers use the same key.
                    int hash = e.Document.GetHashCode();

                    if (catBrowserForm != null)
                    {
                        catBrowserForm.RemoveDocumentFromComboBoxDocuments(e.Document.Title, hash);
                    }
                }
            }
            catch 
            { 
            }
        }

        void RevitApp_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            Autodesk.Revit.DB.View prevView = e.PreviousActiveView;
            Autodesk.Revit.DB.View currView = e.CurrentActiveView;

            // Runs only when both views exist, so an activation with no previous view adds
            // nothing. On every other switch, including a switch within one document, the current
            // document's title and hash are handed to the form.
            if (prevView != null && currView != null)
            {
                int currHashCode = currView.Document.GetHashCode();

                if (catBrowserForm != null)
                {
                    try
                    {
                        catBrowserForm.AddNewDocumentToComboxDocuments(currView.Document.Title, currHashCode);
                    }
                    catch
                    {
                    }
                }
            }
        }

        void RevitApp_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            // While the form exists, the first hidden state with CanShowForm true shows it with a
            // FormWrapper owner. Any later hidden state, such as after the user closes the form,
            // nulls it and unsubscribes every handler including this one, so the manager goes
            // dormant.
            if (catBrowserForm != null)
            {
                if (!catBrowserForm.Visible)
                {
                    if (CanShowForm)
                    {
                        CanShowForm = false;
                        catBrowserForm.Show(new BelveTra.Revit.Extentions.Utilities.FormWrapper());
                    }
                    else
                    {
                        catBrowserForm = null;

                        revitApp.ViewActivated -= RevitApp_ViewActivated;
                        revitApp.Application.DocumentClosing -= Application_DocumentClosing;
                        revitApp.Application.DocumentClosed -= Application_DocumentClosed;
                        revitApp.Application.DocumentSavedAs -= Application_DocumentSavedAs;
                        revitApp.Idling -= RevitApp_Idling;
                    }
                }
            }
        }

        #endregion

    }
}
