/*
 * Changes the type or family of selected family instances through a category browser dialog.
 * ReplaceTypeForSelection checks the current selection, or prompts for one instance when nothing
 * is selected, and hands the instances to ReplaceElements. That method builds the dialog and lets
 * InitalizeReplaceElementForm configure it from the category of the first instance. After OK, it
 * applies a type change itself only for categories other than windows and doors. Windows and doors
 * are instead wired to controller methods registered as the dialog's OK callback, with window
 * families filtered by an integer built-in parameter.
 */
using BelveTra.Revit.Extentions.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Windows.Forms;
using Ac.Mui;
using System;
using BelveTra.ElementUtils.SelectionFilter;
using FamilyInstanceFilter = BelveTra.ElementUtils.SelectionFilter.FamilyInstanceFilter;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.BID.ReplaceType
{
    public class ReplaceType
    {
        /// <summary>
        /// Built-in parameter whose integer value InitalizeReplaceElementForm compares with
        /// skylightWindowType when filtering window families.
        /// </summary>
        private const BuiltInParameter FamilyTypeParameter = (BuiltInParameter)(-1012843);

        public static Result ReplaceTypeForSelection(UIApplication uiApp)
        {
            List<FamilyInstance> famInstances = new List<FamilyInstance>();
            List<Element> selElements = SelectionUtils.GetSelectionElements(uiApp.ActiveUIDocument);

            // The first element that is not a family instance, or that cannot take a type, stops
            // the command with a warning; nothing is changed in that case.
            foreach (Element elem in selElements)
            {
                if (elem is FamilyInstance)
                {
                    FamilyInstance famInstance = elem as FamilyInstance;
                    if (famInstance.CanHaveTypeAssigned())
                    {
                        famInstances.Add(famInstance);
                    }
                    else
                    {
                        MessageBoxUtilities.ShowMessage("messageFamilyInstanceCantHaveTypeAssigned", MessageBoxIcon.Warning);
                        return Result.Failed;
                    }
                }
                else
                {
                    MessageBoxUtilities.ShowMessage("messageSelectOnlyFamilyInstances", MessageBoxIcon.Warning);
                    return Result.Failed;
                }
            }

            // Only an empty selection leads to the prompt; cancelling it returns null, which
            // leaves the list empty and the result Failed.
            if (famInstances.Count == 0)
            {
                Element selectedElem = SelectionUtils.PromptUserToSelectInModel(uiApp.ActiveUIDocument, ObjectType.Element, new FamilyInstanceFilter(), Localization.GetString("messageSelectFamilyInstance"), true);
                if (selectedElem != null)
                {
                    famInstances.Add(selectedElem as FamilyInstance);
                }
            }
            if (famInstances.Count > 0)
            {
                return ReplaceElements(famInstances, uiApp);
            }
            else
                return Result.Failed;
        }
        /// <summary>
        /// Returns Succeeded when the dialog closes with OK and the type change raises no
        /// exception.
        /// </summary>
        private static Result ReplaceElements(List<FamilyInstance> famInstances, UIApplication uiApp)
        {
            // The progress bar covers the form setup and is hidden before the modal dialog
            // appears.
            Ac.ProgressBar.Progress.Show(ConfigAppDomain.GetComponentDisplayName(), true);
            Ac.ProgressBar.Progress.SetComment(Localization.GetString("globalCaptionProceedingData"));

            CategoryBrowserForm catBrowserForm = new CategoryBrowserForm(null);
            
            bool isFamilyReplacement = InitalizeReplaceElementForm(famInstances, uiApp, catBrowserForm);
            // Only the type-change path gets this caption; windows and doors have theirs set in
            // InitalizeReplaceElementForm.
            if (!isFamilyReplacement)
            {
                catBrowserForm.Text = Localization.GetString("menuItemReplaceElements");
            }

            if (Ac.ProgressBar.Progress.IsShown)
                Ac.ProgressBar.Progress.Hide();

            if (catBrowserForm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // For windows and doors nothing is applied here after OK; those cases rely on
                    // the controller methods given to buttonOkCallBack. A null SelectedElementId
                    // also skips the loop and still returns Succeeded.
                    if (catBrowserForm.SelectedElementId != null && !isFamilyReplacement)
                    {
                        Ac.ProgressBar.Progress.Show(Localization.GetString("globalCaptionProceedingData"), true);
                        foreach (Element famInstance in famInstances)
                        {
                            // Instances are checked one at a time, so if the third of five rejects
                            // the type, the first two keep the new type and the method returns
                            // Failed after the warning.
                            if (famInstance.IsValidType(catBrowserForm.SelectedElementId))
                            {
                                famInstance.ChangeTypeId(catBrowserForm.SelectedElementId);
                            }
                            else
                            {
                                MessageBoxUtilities.ShowMessage("messageFamilyInstanceCantHaveTypeAssigned", MessageBoxIcon.Warning);
                                return Result.Failed;
                            }
                        }
                        if (Ac.ProgressBar.Progress.IsShown)
                            Ac.ProgressBar.Progress.Hide();
                    }
                }
                catch { return Result.Failed; }
                return Result.Succeeded;
            }
            else
                return Result.Failed;
        }

        /// <summary>
        /// Decides the mode from the first instance's category only, so a mixed selection is
        /// configured by whichever instance comes first. Returns true for windows and doors, which
        /// are family replacements, and false for the plain type change.
        /// </summary>
        private static bool InitalizeReplaceElementForm(List<FamilyInstance> famInstances, UIApplication uiApp, CategoryBrowserForm catBrowserForm)
        {
            bool isFamilyReplacement = false;

            if (famInstances[0].Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
            {
                isFamilyReplacement = true;
                List<int> elementIds = GeneralUtils.GetElementIds(famInstances);
                ElementId windowsCatId = new ElementId(BuiltInCategory.OST_Windows);
                System.Windows.Forms.Form tmpForm = new System.Windows.Forms.Form();

                // If isAllSelectedSkylights holds for the selected windows, the dialog lists only
                // families whose FamilyTypeParameter integer equals skylightWindowType. Otherwise
                // those families are excluded and the type name configuration button is shown.
                if (SelectionUtils.isAllSelectedSkylights(elementIds, uiApp))
                {
                    // The controller is initialized before its methods are registered as callbacks
                    // and before it is passed to catBrowserForm.Initialize, and the same temporary
                    // form goes to both.
                    CategoryBrowserController controller = new CategoryBrowserController();
                    controller.Initialize(uiApp, windowsCatId, elementIds, tmpForm);
                    catBrowserForm.buttonOkCallBack(controller.replaceWithSkylightCall);
                    catBrowserForm.cbKeepOldDimensionsCallBack(controller.cbKeepOldDimensionsCheckedChanged);
                    catBrowserForm.Initialize(uiApp, windowsCatId, elementIds, tmpForm, controller);
                    int skylightWindowType = 4;
                    catBrowserForm.IncludeOnlyCategoryFamilyHavingBuiltinParameter(windowsCatId, FamilyTypeParameter, StorageType.Integer, skylightWindowType);
                }
                else
                {
                    CategoryBrowserController controller = new CategoryBrowserController();
                    controller.Initialize(uiApp, windowsCatId, elementIds, tmpForm);
                    catBrowserForm.buttonOkCallBack(controller.replaceWithWindowCall);
                    catBrowserForm.cbKeepOldDimensionsCallBack(controller.cbKeepOldDimensionsCheckedChanged);
                    catBrowserForm.Initialize(uiApp, windowsCatId, elementIds, tmpForm, controller);
                    catBrowserForm.buttonTypeNameConfigurationVisible(true);
                    int skylightWindowType = 4;
                    catBrowserForm.ExcludeCategoryFamilyHavingBuiltinParameter(windowsCatId, FamilyTypeParameter, StorageType.Integer, skylightWindowType);
                }

                catBrowserForm.SetFormCaption(Localization.GetString("menuItemReplaceWindow"));
            }
            else if (famInstances[0].Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
            {
                isFamilyReplacement = true;
                List<int> elementIds = GeneralUtils.GetElementIds(famInstances);
                System.Windows.Forms.Form tmpForm = new System.Windows.Forms.Form();
                CategoryBrowserController controller = new CategoryBrowserController();
                // Doors use the first instance's category id and, unlike the window branches,
                // explicitly show the keep-old-dimensions checkbox.
                controller.Initialize(uiApp, famInstances[0].Category.Id, elementIds, tmpForm);

                catBrowserForm.buttonOkCallBack(controller.replaceWithDoorCall);
                catBrowserForm.cbKeepOldDimensionsCallBack(controller.cbKeepOldDimensionsCheckedChanged);
                catBrowserForm.Initialize(uiApp, famInstances[0].Category.Id, elementIds, tmpForm, controller);
                catBrowserForm.ShowKeepOldDimensionsCheckBox(true);
                catBrowserForm.buttonTypeNameConfigurationVisible(true);

                catBrowserForm.SetFormCaption(Localization.GetString("menuItemReplaceDoor"));
            }
            else
            {
                // Any other category hides the keep-old-dimensions checkbox and the family-set
                // button, and sets the form up for a type change within that category.
                isFamilyReplacement = false;
                catBrowserForm.ShowKeepOldDimensionsCheckBox(false);
                catBrowserForm.buttonEditFamilySetVisible(false);
                catBrowserForm.buttonCloseVisible(true);
                catBrowserForm.buttonOkVisible(true);
                catBrowserForm.InitializeForTypeChange(uiApp, famInstances[0].Category.Id, null);
            }
            return isFamilyReplacement;
        }
    }
}
