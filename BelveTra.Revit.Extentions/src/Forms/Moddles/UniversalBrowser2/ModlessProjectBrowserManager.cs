/*
 * Shows the universal type browser form in two ways: as a modal dialog that returns the chosen
 * FamilySymbol, or as a modeless window whose lifetime is driven by Revit events. For the modeless
 * case, ShowModlesProjecBrowser builds and configures the form and subscribes handlers, but does
 * not display it. The Idling handler shows the form on the next idle and later tears everything
 * down once the form is no longer visible. The document and view handlers keep the form's document
 * list in step with Revit while it is open, and close the form when no documents are left.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.Forms.Moddles.UniversalBrowser2
{
  public class ModlessProjectBrowserManager
  {
    /// <summary>
    /// Passed into the form during initialization, so it must be assigned before
    /// ShowModlesProjecBrowser is called to take effect.
    /// </summary>
    public Func<string, string> getCustomGroupingFieldFromTypeName;
    private UIApplication _uiApp;
    private MUniversalTypeBrowserForm catBrowserForm;
    /// <summary>
    /// True from setup until the first idle shows the form; after that, an invisible form means the
    /// window was closed and cleanup should run.
    /// </summary>
    private bool CanShowForm;
    /// <summary>
    /// Holds the same UIApplication as _uiApp; the event subscriptions and unsubscriptions both go
    /// through this field.
    /// </summary>
    private UIApplication revitApp;

    private Action<string> _onModlessEnd = null;

    public ModlessProjectBrowserManager(UIApplication uiApp)
    {
      _uiApp = uiApp;
      revitApp = _uiApp;
    }

    /// <summary>
    /// Unlike the modal variant, this enables drag-drop placement and swaps the keep-dimensions
    /// option for a document combo box.
    /// </summary>
    public void ShowModlesProjecBrowser(Action<string> onModlessStart = null, Action<string> onModlessEnd = null, 
      HashSet<ElementId> familyIdHash = null, Func<ElementId, bool> okCallBack = null)
    {
      this._onModlessEnd = onModlessEnd;

      this.catBrowserForm = new MUniversalTypeBrowserForm();

      this.catBrowserForm.EnableDragDropWithSymbolPlace = true;
      this.catBrowserForm.ShowKeepOldDimensionsCheckBox(false);
      this.catBrowserForm.ReplaceKeepOdlDimensionsWithDocumentCombobox();

      this.catBrowserForm.buttonEditFamilySetVisible(true);
      this.catBrowserForm.buttonCloseVisible(true);
      this.catBrowserForm.buttonOkVisible(true);
      this.catBrowserForm.OK_CALLBACK = okCallBack;


      this.catBrowserForm.InitializeForSpecifiedFamilies(this._uiApp, familyIdHash, getCustomGroupingFieldFromTypeName, null, null);

      this.catBrowserForm.Text = "Pick Truss Type";
      this.catBrowserForm.Name = "MCategoryBrowserFormElementType";


      // The form is shown from the Idling handler rather than here, after this method returns to
      // Revit.
      this.revitApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(this.revitApp_Idling);
      // The start callback receives the form's Name string, the same value later passed to the end
      // callback.
      if (onModlessStart != null) onModlessStart("MCategoryBrowserFormElementType");

      this.revitApp.ViewActivated += new EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>(this.revitApp_ViewActivated);
      this.revitApp.Application.DocumentClosing += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(this.Application_DocumentClosing);
      this.revitApp.Application.DocumentClosed += new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(this.Application_DocumentClosed);
      this.revitApp.Application.DocumentSavedAs += new EventHandler<Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs>(this.Application_DocumentSavedAs);

      CanShowForm = true;


    }

    /// <summary>
    /// Blocks until the dialog closes and returns null on cancel, when no element is selected, or
    /// when the selected id is not a FamilySymbol in the active document.
    /// </summary>
    public static FamilySymbol PromptToSelectFamilySymbol(UIApplication uiApp, string formCaption, HashSet<ElementId> familyIdHash, Func<string, string> getCustomGroupingFieldFromTypeName)
    {
      FamilySymbol result = null;

      MUniversalTypeBrowserForm catBrowserForm = new MUniversalTypeBrowserForm();

      catBrowserForm.ShowKeepOldDimensionsCheckBox(false);

      catBrowserForm.buttonEditFamilySetVisible(true);
      catBrowserForm.buttonCloseVisible(true);
      catBrowserForm.buttonOkVisible(true);


      catBrowserForm.InitializeForSpecifiedFamilies(uiApp, familyIdHash, getCustomGroupingFieldFromTypeName, null, null);

      catBrowserForm.Text = formCaption;


      if (catBrowserForm.ShowDialog() == DialogResult.OK)
      {
        if (catBrowserForm.SelectedElementId != null)
        {
          var el = CollectorUtils.GetElement(uiApp.ActiveUIDocument.Document, catBrowserForm.SelectedElementId);
          return el as FamilySymbol;
        }
      }

      return result;
    }

    /// <summary>
    /// Closes the form if no documents remain; otherwise renames the saved document's entry, which
    /// is keyed by title and hash code.
    /// </summary>
    private void Application_DocumentSavedAs(object sender, Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs e)
    {
      if (this.catBrowserForm != null && this._uiApp.Application.Documents.Size == 0)
      {
        this.catBrowserForm.Close();
      }
      else
      {
        if (this.catBrowserForm != null)
        {
          this.catBrowserForm.RenameDocumentInDTApplicationDocumentsTable(e.Document.Title, e.Document.GetHashCode());
        }
      }
    }

    private void Application_DocumentClosed(object sender, Autodesk.Revit.DB.Events.DocumentClosedEventArgs e)
    {
      try
      {
        // Closing the form here makes it invisible, which the Idling handler then treats as the
        // end of the session.
        if (this.catBrowserForm != null && this._uiApp.Application.Documents.Size == 0)
        {
          this.catBrowserForm.Close();
        }
      }
      catch
      {
      }
    }

    private void Application_DocumentClosing(object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs e)
    {
      try
      {
        if (this.catBrowserForm != null && this._uiApp.Application.Documents.Size == 0)
        {
          this.catBrowserForm.Close();
        }
        else
        {
          // The document object's hash code identifies the combo box entry together with its
          // title.
          int hashCode = e.Document.GetHashCode();
          if (this.catBrowserForm != null)
          {
            this.catBrowserForm.RemoveDocumentFromComboBoxDocuments(e.Document.Title, hashCode);
          }
        }
      }
      catch
      {
      }
    }

    private void revitApp_ViewActivated(object sender, Autodesk.Revit.UI.Events.ViewActivatedEventArgs e)
    {
      Autodesk.Revit.DB.View previousActiveView = e.PreviousActiveView;
      Autodesk.Revit.DB.View currentActiveView = e.CurrentActiveView;
      // Activations with no previous view are skipped, so the document of the first view activated
      // is not added by this handler.
      if (previousActiveView != null && currentActiveView != null)
      {
        int hashCode = currentActiveView.Document.GetHashCode();
        if (this.catBrowserForm != null)
        {
          try
          {
            this.catBrowserForm.AddNewDocumentToComboxDocuments(currentActiveView.Document.Title, hashCode);
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// The first idle after setup shows the form. Any later idle that finds it hidden clears the
    /// form and removes all five handlers, so this runs once per session.
    /// </summary>
    private void revitApp_Idling(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
    {
      if (this.catBrowserForm != null)
      {
        if (!this.catBrowserForm.Visible)
        {
          if (CanShowForm)
          {
            this.CanShowForm = false;
            this.catBrowserForm.Show(new BelveTra.Revit.Extentions.Utilities.FormWrapper());
          }
          else
          {
            this.catBrowserForm = null;
            // Removing a newly built delegate works because delegates compare equal when they
            // share a target and method.
            this.revitApp.ViewActivated -= new EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>(this.revitApp_ViewActivated);
            this.revitApp.Application.DocumentClosing -= new EventHandler<Autodesk.Revit.DB.Events.DocumentClosingEventArgs>(this.Application_DocumentClosing);
            this.revitApp.Application.DocumentClosed -= new EventHandler<Autodesk.Revit.DB.Events.DocumentClosedEventArgs>(this.Application_DocumentClosed);
            this.revitApp.Application.DocumentSavedAs -= new EventHandler<Autodesk.Revit.DB.Events.DocumentSavedAsEventArgs>(this.Application_DocumentSavedAs);
            this.revitApp.Idling -= new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(this.revitApp_Idling);
            if (_onModlessEnd != null) _onModlessEnd("MCategoryBrowserFormElementType");
          }
        }
      }
    }
  }



}
