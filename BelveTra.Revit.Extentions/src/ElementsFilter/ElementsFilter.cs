/*
 * Opens the element filtering dialog for the active Revit document and selects the elements the
 * user picks. The form gets a one-row info list holding the document's file name, then loads saved
 * settings from the application data file. If loading fails or yields no filter, it gets a default
 * built from agaChoosedCategories.DefaultValue with a Doors category filter. Progress shows while
 * the project is read and is hidden before the modal dialog opens.
 */
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Text;
using BelveTra.Revit.Extentions;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using System.Windows.Forms;
using Ac.Mui;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.ElementsFilter
{
    public class ElementsFilter
    {
        public static Autodesk.Revit.UI.Result FilterElements(UIApplication uiApp)
        {
            ProgressUtilities.Show(Localization.GetString("messageReadingProject"));
            var captions = new List<string>();
            ElementFilterInfo fi = new ElementFilterInfo();
            fi.Document = InputOutputUtilities.GetFileName(uiApp.ActiveUIDocument.Document.PathName);
            List<ElementFilterInfo> ciList = new List<ElementFilterInfo>();
            ciList.Add(fi);

            // The caption key labels the single info row, whose only set value is the document's
            // file name.
            captions.Add("globalCaptionDocument");
            var form = new FormElementFiltering(uiApp, null, ciList, captions, true, FormElementFiltering.ElementInfoTypeEnum.FromExtentions);

            var fileName = AppDomainUtils.ApplicationData.GetFileName(GlobalConstants.File_FilterFile, false);
            if (!form.LoadSettings(fileName, false) || (form.Filter == null))
            {
                // DefaultValue builds a new instance on each read, so adding the Doors filter here
                // changes nothing shared.
                var catS = agaChoosedCategories.DefaultValue;
                catS.dataFilters.Add(new ElementFilterInfo()
                {
                    Category = uiApp.ActiveUIDocument.Document.Settings.Categories[BuiltInCategory.OST_Doors].Name
                });
                FormElementFiltering.ElementFilterFormSettings st = new FormElementFiltering.ElementFilterFormSettings();
                st.FilterSettings = catS;
                // Only filtering fields get the caption prefix: "Level" becomes
                // "globalCaptionLevel". A name that already contains the prefix is left alone, so
                // it is never prefixed twice.
                foreach (var item in st.FilterSettings.FilteringFields)
                {
                    if(!item.FieldName.Contains("globalCaption"))
                        item.FieldName = "globalCaption" + item.FieldName;
                }

                form.Settings = st;
            }
            HideUnnecessaryButtons(form);
            ProgressUtilities.Hide();
            form.ShowDialog();
            // Elements are selected only when the dialog closes with OK.
            if (form.DialogResult == DialogResult.OK)
                ElementInfoCS.SelectElements(uiApp.ActiveUIDocument, form.SelectedElementsInfo, true);
            return Result.Cancelled;
        }
        static void HideUnnecessaryButtons(FormElementFiltering form)
        {
            form.buttonSaveFile.Visible = false;
            form.buttonLoadFile.Visible = false;
        }
    }
}
