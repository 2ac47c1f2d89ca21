/*
 * Lets the user pick one element in a modal category browser limited to a fixed set of categories
 * and to families placed by work plane or by curve. The constructor resolves the given built-in
 * categories against the active document once. PickSymbol configures a new form with that set and
 * the IsAllowedFamily filter, shows it as a dialog and returns the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Forms;
using BelveTra.Revit.Extentions.Forms.Moddles;

namespace BelveTra.Revit.Extentions.Forms.Moddles
{
    public class PredefinedCategoriesProjectFamilyBrowserNonModalWithLinkedDocuments
    {
        #region Fields

        private readonly UIApplication _uiApp;
        private readonly HashSet<ElementId> _categoryIdsHash;
        private string _formCaption;
        readonly List<FamilyPlacementType> _allowedFamilyPlacementTypes = new List<FamilyPlacementType>()
                     { FamilyPlacementType.WorkPlaneBased
                       , FamilyPlacementType.CurveBased
                       , FamilyPlacementType.CurveDrivenStructural
                     };

        #endregion

        #region Public methods

        public PredefinedCategoriesProjectFamilyBrowserNonModalWithLinkedDocuments(UIApplication uiApp, IEnumerable<BuiltInCategory> predefinedCategories, string formCaption)
        {
            _uiApp = uiApp;
            // Resolved once against the document that is active at construction; the form reuses
            // this same set after any document change.
            _categoryIdsHash = MCategoryBrowserForm.FillPredefinedCategories(uiApp.ActiveUIDocument.Document, predefinedCategories);
            _formCaption = formCaption;
        }

        public Element PickSymbol(string formCaption)
        {
            MCategoryBrowserForm mycustomForm = new MCategoryBrowserForm();
            mycustomForm.ShowKeepOldDimensionsCheckBox(false);
            mycustomForm.ReplaceKeepOdlDimensionsWithDocumentCombobox();

            mycustomForm.buttonEditFamilySetVisible(false);
            mycustomForm.buttonCloseVisible(true);
            mycustomForm.buttonOkVisible(true);
            // Returns the same set for any document the form switches to, whatever categories that
            // document holds.
            mycustomForm.DocumentChangedGetCategoriesHash = (document) => { return _categoryIdsHash; };
            mycustomForm.AdditionalFamilyFilter = IsAllowedFamily;
            mycustomForm.Initialize(_uiApp, _categoryIdsHash);

            // The caption passed here replaces the one given to the constructor.
            _formCaption = formCaption;
            mycustomForm.Text = _formCaption;
            mycustomForm.Name = "MCategoryBrowserFormElementType";

            // Any dialog result other than OK returns null.
            if (mycustomForm.ShowDialog() == DialogResult.OK)
                return mycustomForm.GetSelectedElement();
            else
                return null;
        }

        /// <summary>
        /// A curve-based family returns true, a family with any placement type outside the list
        /// returns false, and a null family returns false without its placement type being read.
        /// </summary>
        public bool IsAllowedFamily(Family family)
        {
            return family != null && _allowedFamilyPlacementTypes.Contains(family.FamilyPlacementType);
        }

        #endregion

    }
}
