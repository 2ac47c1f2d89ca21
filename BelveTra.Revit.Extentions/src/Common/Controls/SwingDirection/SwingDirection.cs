/*
 * Reads a door or window selection from a data grid, lets the user set up swing-direction marking
 * in a dialog, and writes a text mark or flip value into a string parameter of each element.
 * SwingDirectionGetDataFromDataGrid fills the category, parameter name and element list through
 * ref arguments, and these match the arguments of the document-level Write. That Write shows
 * FormSDConfig with the SDConfig loaded for the category and parameter. When the dialog returns
 * OK, it saves the config and hands the elements to the list and per-element Write or WriteFlip
 * overloads. SetSetSwingDirectionMenu is a separate check of whether a list holds only doors and
 * windows of the active document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.ProgressBar;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.Common.Controls.SwingDirection.Config;
using BelveTra.Revit.Extentions.Common.Controls.SwingDirection.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.SwingDirection.Forms;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Microsoft.VisualBasic;

namespace BelveTra.Revit.Extentions.Common.Controls.SwingDirection
{
    public class SwingDirection
    {
        /// <summary>
        /// Resolves the grid selection to Revit elements through each row's "Id" cell and returns
        /// true only when they are doors or windows. Which branch runs depends on the shape of the
        /// selection, and any exception thrown inside, such as from a missing "Id" column, makes
        /// the method return false.
        /// </summary>
        public static bool SwingDirectionGetDataFromDataGrid(ref Category category, ref string parameterName, ref List<Element> elements, ref System.Windows.Forms.DataGridView dg, Document doc)
        {
            try
            {
                // A single cell: the column's name is taken as the parameter to write, and it is
                // kept only if that parameter is a writable string on the element.
                if (dg.SelectedCells.Count == 1)
                {
                    bool IsDifferentParameterType = false;
                    Element element = null;
                    elements = new List<Element>();
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    // The Id cell value is unboxed straight to int, so it must hold a boxed int or
                    // the catch below returns false.
                    element = CollectorUtils.GetElement(doc, (int)(dg.Rows[dg.SelectedCells[0].RowIndex].Cells["Id"].Value));
                    if (!(element.Category is null))
                    {
                        category = element.Category;
                    }

                    // Only doors and windows pass; any other category ends the method with false.
                    if (element.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_Doors)
                        || element.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_Windows))
                    { }
                    else return false;
                    
                    StorageType storageType = StorageType.None;
                    if (!(element is null))
                    {
                        Parameter parameter = ParameterUtilsAc.GetParameter(element, parameterName);
                        if (!(parameter is null))
                        {
                            // A non-string or read-only parameter sets the flag that later
                            // replaces parameterName with the name GetTextParameter returns for
                            // the category and "BID".
                            if (parameter.StorageType != StorageType.String)
                            {
                                IsDifferentParameterType = true;
                            }
                            if (storageType == StorageType.None)
                            {
                                storageType = parameter.StorageType;
                            }
                            if (parameter.StorageType != storageType)
                            {
                                IsDifferentParameterType = true;
                            }
                            // The element is added whether or not the parameter is writable; if
                            // the element lacks the parameter it is not added, so elements stays
                            // empty and the column name is returned unchanged.
                            if (!parameter.IsReadOnly)
                            {
                                category = element.Category;
                                elements.Add(element);
                            }
                            else
                            {
                                elements.Add(element);
                                IsDifferentParameterType = true;
                            }
                        }
                    }
                    if (!(category is null))
                    {
                        if (IsDifferentParameterType)
                        {
                            parameterName = InstaceTextParametersGetter.GetTextParameter(doc, category, "BID");
                            return true;
                        }
                        else
                            return true;
                    }
                }
                else
                if (dg.SelectedRows.Count == 1 || DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    // A whole row, or several cells on one row: no single column names a
                    // parameter, so the name always comes from GetTextParameter. Elements is left
                    // empty here, so if it is passed to the document-level Write, that method
                    // collects every element of the category instead.
                    Element element = null;
                    elements = new List<Element>();
                    element = CollectorUtils.GetElement(doc, (int)(dg.Rows[dg.SelectedCells[0].RowIndex].Cells["Id"].Value));
                    if (!(element.Category is null))
                    {
                        category = element.Category;
                    }

                    if (element.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_Doors)
                        || element.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_Windows))
                    { }
                    else return false;
                     
                    if (!(category is null))
                    {
                        parameterName = InstaceTextParametersGetter.GetTextParameter(doc, category, "BID");
                        return true;
                    }
                }
                else
                if (DgvUtils.IsSelectedCellsOnSameColumn(dg.SelectedCells))
                {
                    // Several cells in one column: every selected row must resolve to the same
                    // category, and the column's parameter is checked per element as in the
                    // single-cell case.
                    Element element = null;
                    bool IsDifferentParameterType = false;
                    elements = new List<Element>();
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    List<System.Windows.Forms.DataGridViewRow> rows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in rows)
                    {
                        element = CollectorUtils.GetElement(doc, (int)(row.Cells["Id"].Value));
                        
                        if (!(element.Category is null))
                        {
                            // The first element fixes the category unless the caller passed one
                            // in; a later element of another category, such as a window after a
                            // door, returns false.
                            if (category is null)
                            {
                                category = element.Category;
                            }
                            else
                            if (category.Id != element.Category.Id)
                                return false;
                        }
                        // The same door-or-window gate applies to each row, so one other element
                        // rejects the whole selection.
                        if (element.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_Doors)
                            || element.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_Windows))
                        { }
                        else return false;

                        StorageType storageType = StorageType.None;
                        if (!(element is null))
                        {
                            Parameter parameter = ParameterUtilsAc.GetParameter(element, parameterName);
                            if (!(parameter is null))
                            {
                                if (parameter.StorageType != StorageType.String)
                                {
                                    IsDifferentParameterType = true;
                                }
                                if (storageType == StorageType.None)
                                {
                                    storageType = parameter.StorageType;
                                }
                                if (parameter.StorageType != storageType)
                                {
                                    IsDifferentParameterType = true;
                                }
                                if (!parameter.IsReadOnly)
                                {
                                    category = element.Category;
                                    elements.Add(element);
                                }
                                else
                                {
                                    elements.Add(element);
                                    IsDifferentParameterType = true;
                                }
                            }
                        }

                    }
                    if (!(category is null))
                    {
                        if (IsDifferentParameterType)
                        {
                            parameterName = InstaceTextParametersGetter.GetTextParameter(doc, category, "BID");
                            return true;
                        }
                        else
                            return true;
                    } 
                }
                else
                if (dg.SelectedRows.Count > 1 || !(DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells)))
                {
                    // Any other multi-row selection: elements of one category are collected
                    // without inspecting a column, so the parameter name always comes from
                    // GetTextParameter.
                    bool IsDifferentParameterType = false;
                    Element element = null;
                    elements = new List<Element>();
                    
                    List<System.Windows.Forms.DataGridViewRow> rows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in rows)
                    {
                        element = CollectorUtils.GetElement(doc, (int)(row.Cells["Id"].Value));
                        
                        if (!(element.Category is null))
                        {
                            // Elements are added before the door-or-window check, but one failing
                            // element still returns false for the whole call.
                            elements.Add(element);
                            if (category is null)
                            {
                                category = element.Category;
                            }
                            else
                            if (category.Id != element.Category.Id)
                                return false;
                        }
                        if (element.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_Doors)
                            || element.Category.Id.IntegerValue == Convert.ToInt32(BuiltInCategory.OST_Windows))
                        { }
                        else return false;

                    }

                    if (!(category is null))
                    {
                        parameterName = InstaceTextParametersGetter.GetTextParameter(doc, category, "BID");
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns true only for a non-empty list in which every element is a door or window in the
        /// active UI document. For example, three doors and one wall count 3 of 4 and return false.
        /// An element from another document, or one with no category, returns false at once.
        /// </summary>
        public static bool SetSetSwingDirectionMenu(List<Element> elements, UIApplication uiApp)
        {
            int countElementsOfCategory = 0;
            foreach(Element element in elements)
            {
                if (!DocumentUtils.IsActiveUIDocument(uiApp, element.Document))
                {
                    return false;
                }
                if (element.Category is null)
                {
                    return false;
                }
                if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors ||
                    element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                {
                    countElementsOfCategory++;
                }
                
            }
            if (countElementsOfCategory == elements.Count && countElementsOfCategory != 0)
            return true;
            else return false;
        }

        /// <summary>
        /// Runs the whole marking command: it collects elements if none are given, shows the
        /// configuration dialog, saves the choices and writes each element. It returns false when
        /// no elements exist or the dialog is not confirmed, and true otherwise, even when writing
        /// throws.
        /// </summary>
        public static bool Write(Document document, Category category, string parameterName, ref List<Element> elements,
            string labelMarkLeft = null, string labelMarkRight = null, bool writeHandFlip = false,
            string formCaption = null, bool setFormLocationByMouse = false, bool openTransaction = false)
        {
            FormProgressThread.Finish();
            FormProgressThread.Start(ConfigAppDomain.GetComponentDisplayName());
            FormProgressThread.ProgressStatus(Ac.Mui.Localization.GetString("messageReadingProject"));
            bool isElementsByDocument = false;

            // A null or empty list means every element of the category in the document is used;
            // isElementsByDocument passes this case on to the dialog.
            if (elements is null || elements.Count == 0)
            {
                elements = Common.Controls.SortMarkClasses.SortMarkCommon.GetElementsByCategory(document, category);
                isElementsByDocument = true;
            }

            if (elements.Count == 0)
            {
                Interaction.MsgBox("Elements not found.", MsgBoxStyle.OkOnly, null);
                return false;
            }
            // The per-element writes later use config.ParameterName rather than parameterName, so
            // the parameter written is whatever the config holds after the dialog.
            SDConfig config = SDConfig.Load(category.Name, parameterName);

            // True for any category but doors, such as windows.
            bool IsFormParameter = !(category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors);
            // The progress display is closed before the modal dialog opens and restarted only
            // after the dialog is confirmed.
            FormProgressThread.Finish();
            FormSDConfig form = new FormSDConfig(ref config, isElementsByDocument, elements.Count, IsFormParameter);
     
            if (!String.IsNullOrEmpty(labelMarkLeft))
            {
                form.LabelMarkLeft.Text = labelMarkLeft;
            }
            if (!String.IsNullOrEmpty(labelMarkRight))
            {
                form.LabelMarkRight.Text = labelMarkRight;
            }
            if (!String.IsNullOrEmpty(formCaption))
            {
                form.Text = formCaption;
            }
            form.SetFormLocationByMouse = setFormLocationByMouse;
            form.ShowDialog();
            // A dialog that does not return OK makes the method return false before the config is
            // saved or anything is written.
            if (form.DialogResult != System.Windows.Forms.DialogResult.OK)
                return false;

            form.Close();
            FormProgressThread.Start(ConfigAppDomain.GetComponentDisplayName());

            // Saving comes before the writes, so the chosen settings are kept even if writing then
            // throws.
            config.Save();

            Transaction transaction = null;
            // A transaction is started only when openTransaction is set and a caption is given,
            // with the caption passed to TransactionUtilities.Start; otherwise transaction stays
            // null when handed to Commit and RollBack.
            if (openTransaction)
            if (!String.IsNullOrEmpty(formCaption))
            {
                transaction = TransactionUtilities.Start(document, formCaption);
            }
            try
            {
                FormProgressThread.ProgressStatus(Ac.Mui.Localization.GetString("messgeUpdatingProject"));
                // When writeHandFlip is set, each element gets the flip value from GetFlip instead
                // of the mark from GetMark.
                if (writeHandFlip)
                {
                    
                    WriteFlip(elements, config);
                }
                else
                {
                    Write(elements, config);
                }
                TransactionUtilities.Commit(transaction);
            }
            catch
            {
                // Any exception during writing leads to a rollback and is swallowed, and the
                // method still returns true below.
                TransactionUtilities.RollBack(transaction);
            }
            FormProgressThread.Finish();
            return true;
        }
        /// <summary>
        /// Sizes the progress bar to the element count and steps it once before each element is
        /// written.
        /// </summary>
        public static void Write(List<Element> elements, SDConfig config)
        {
            FormProgressThread.ProgressInit(elements.Count);
            foreach (var element in elements)
            {
                FormProgressThread.ProgressNext();
                Write(element, config);
            }
        }
        /// <summary>
        /// Uses the same progress handling as the list Write, but writes flip values instead of
        /// marks.
        /// </summary>
        public static void WriteFlip(List<Element> elements, SDConfig config)
        {
            FormProgressThread.ProgressInit(elements.Count);
            foreach (var element in elements)
            {
                FormProgressThread.ProgressNext();
                WriteFlip(element, config);
            }
        }
        /// <summary>
        /// Writes the mark only into an existing, writable string parameter named by
        /// config.ParameterName, and skips any other element without a message. The element is cast
        /// with "as FamilyInstance", so an element of another type reaches GetMark as null.
        /// </summary>
        public static  void Write(Element element, SDConfig config)
        {
            Parameter parameter = ParameterUtilsAc.GetParameter(element, config.ParameterName);
            if (!(parameter is null))
            {
                if (!parameter.IsReadOnly)
                if (parameter.StorageType == StorageType.String)
                {
                        string mark = SwingDirectionAnalizer.GetMark(element as FamilyInstance, config);
                        parameter.Set(mark);
                }
            }            
        }
        /// <summary>
        /// Follows the same rules as the element-level Write, with the value taken from GetFlip.
        /// </summary>
        public static void WriteFlip(Element element, SDConfig config)
        {
            Parameter parameter = ParameterUtilsAc.GetParameter(element, config.ParameterName);
            if (!(parameter is null))
            {
                if (!parameter.IsReadOnly)
                if (parameter.StorageType == StorageType.String)
                {
                        string isFlip = SwingDirectionAnalizer.GetFlip(element as FamilyInstance, config);
                        parameter.Set(isFlip);
                }
            }
        }
    }
}
