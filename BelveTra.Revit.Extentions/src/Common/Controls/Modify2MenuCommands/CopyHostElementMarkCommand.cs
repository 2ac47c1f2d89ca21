/*
 * Turns a selection in a Windows Forms DataGridView of Revit elements into a target category, a
 * parameter name and a list of elements, and copies each element's host Mark into that parameter.
 * Every grid reader branches the same way on the shape of the selection: one cell, one row, cells
 * in one column, or anything else. Each reader maps every row back to an element through
 * BidDataUtils.GetElementFromDataGridRow and hands its results back through ref and out arguments,
 * so no state is kept between calls. The readers differ in how they judge a parameter usable, and
 * in whether they open the text-parameter chooser themselves or only raise a chooseNewParameter
 * flag for the caller. The parameter name and element list they produce are the inputs
 * CopyHostElementMark takes, while SetCopyHostElementMarkMenu separately checks that every
 * selected element lies in the active document and has a host.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.BIDGUI.Utils;

using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
    /// <summary>
    /// Static helpers behind the "copy host mark" menu entry: checking that it applies, reading the
    /// targets from the grid, and writing the host's Mark into a parameter on each hosted element.
    /// </summary>
    public class CopyHostElementMarkCommand
    {        
        /// <summary>
        /// Writes the host element's Mark into the named parameter of every element that has it.
        /// Elements without the parameter, without a non-empty host Mark, or whose lookup or Set
        /// throws are skipped silently, so one bad element does not stop the rest. Returns true if
        /// at least one element was written; an empty list returns false.
        /// </summary>
        public static bool CopyHostElementMark(string parameterName, List<Element> elements)
        {
            // Stays false until a Set call completes, and the return value depends on it alone.
            // Example: with three elements where the first lacks the parameter, the second's host
            // Mark is empty and the third's host Mark is "W-1", only the third is written and the
            // method returns true.
            bool parameterCopied = false;            
            foreach (Element oElement in elements)
            {
                try
                {
                    string hostValue = null;
                    // The name is looked up on the element itself. A null result means the element
                    // has no such parameter, and it is skipped before its host is read.
                    Parameter oParameter = oElement.GetParameter(parameterName);
                    if (oParameter == null)
                    {
                        continue;
                    }

                    // Host data is resolved per element, so elements in one call may have
                    // different hosts and each gets its own host's Mark.
                    ElementInfoCS ecs = ElementInfoCS.GetHostData(oElement);

                    // If GetHostData yields no host data or no host element, this dereference
                    // throws and the catch below skips the element, the same as for any other
                    // failure.
                    hostValue = ecs.HostElement.GetParameterValueString(BuiltInParameter.ALL_MODEL_MARK);
                    
                    // An empty host Mark is never copied, so an existing value is not overwritten
                    // with a blank.
                    if (!string.IsNullOrEmpty(hostValue))
                    {
                        // Parameter.Set writes into the Revit document, which the API allows only
                        // inside an open transaction; without one the call throws and the element
                        // is skipped. The bool that Set returns is not read, so parameterCopied
                        // records only that Set was called without an exception.
                        oParameter.Set(hostValue);
                        parameterCopied = true;
                    }
                }
                catch (Exception)
                {
                    // Swallowing every exception keeps the loop going. The caller learns only the
                    // overall true or false, never which elements were skipped.
                    continue;
                }
            }
            // Example: an empty list, or one where every element was skipped, leaves
            // parameterCopied false and yields false.
            if (parameterCopied)
            {
                return true;
            }
            else
            {
                return false;
            }
        }        

        /// <summary>
        /// Reads the category, target parameter and elements from the grid selection. There are
        /// four cases: one cell, one row, several cells in one column, or any other multi-row
        /// selection. When the clicked column cannot be used, the parameter is picked through the
        /// text-parameter chooser instead. Returns false when no category can be settled or when
        /// rows of different categories are mixed.
        /// </summary>
        public static bool CopyHostElementMarkGetDataFromDataGrid(ref Category category, ref string parameterName, ref List<Autodesk.Revit.DB.Element> elements, ref System.Windows.Forms.DataGridView dg, Document doc)
        {
            try
            {
                // Set to true whenever the clicked column cannot be written; the branches then
                // replace parameterName with the chooser's answer.
                bool chooseNewParameter = false;
                Element oElement = null;
                // A new list replaces the caller's through the ref argument. category is not
                // reset, so a non-null category passed in is the one the multi-row branches
                // compare rows against.
                elements = new List<Element>();

                // A single cell names both the row and the column, so the column name is taken as
                // the parameter to fill.
                if (dg.SelectedCells.Count == 1)
                {
                    // The column's Name property is looked up as a parameter name on the element,
                    // so a column whose Name matches no parameter leaves elements empty and leads
                    // to the chooser.
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    System.Windows.Forms.DataGridViewRow currentRow = dg.Rows[dg.SelectedCells[0].RowIndex];
                    // A null result here makes the Category read in NewMethod throw, and the catch
                    // returns false.
                    oElement = BidDataUtils.GetElementFromDataGridRow(currentRow, doc);
                    // NewMethod takes the element's category and adds the element only when it has
                    // the named parameter. It flags the chooser when that parameter is not a
                    // writable string.
                    NewMethod(ref category, parameterName, elements, ref chooseNewParameter, oElement);

                    // An element without a category leaves category as it came in. If that is
                    // null, the chooser has nothing to be scoped to, so the method returns false.
                    if (category != null)
                    {
                        // No usable element was collected, so there is nothing to fill in the
                        // clicked column and a parameter must be chosen.
                        if (elements.Count == 0)
                        {
                            chooseNewParameter = true;
                        }
                        if (chooseNewParameter)
                        {
                            // The chooser's result replaces the column name, and true is returned
                            // whatever string comes back, so the caller sees the chosen name
                            // rather than the clicked column.
                            parameterName = InstaceTextParametersGetter.GetTextParameter(doc, category, "BID");
                            return true;
                        }
                        else
                        {                            
                            return true;
                        }
                    }
                    else
                    {                                                
                        return false;
                    }
                }
                else if (dg.SelectedRows.Count == 1 || DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    // A fully selected row also selects its cells, so the first selected cell's
                    // RowIndex identifies the row. If this branch is reached with no cell
                    // selected, the index throws and the catch returns false.
                    System.Windows.Forms.DataGridViewRow currentRow = dg.Rows[dg.SelectedCells[0].RowIndex];
                    oElement = BidDataUtils.GetElementFromDataGridRow(currentRow, doc);
                    
                    // A row selection names no column, so only the element and its category are
                    // taken here.
                    if (oElement.Category != null)
                    {
                        elements.Add(oElement);
                        category = oElement.Category;
                    }
                    if (category != null)
                    {
                        // In this case the parameter is always picked through the chooser, scoped
                        // to the row's category.
                        parameterName = InstaceTextParametersGetter.GetTextParameter(doc, category, "BID");
                        return true;
                    }
                    else
                    {                        
                        return false;
                    }
                }
                else if (DgvUtils.IsSelectedCellsOnSameColumn(dg.SelectedCells))
                {
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;                    
                    // Each selected row becomes one candidate element, checked both for its
                    // category and for the clicked column's parameter.
                    var selectedRows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in selectedRows)
                    {
                        // A row that resolves to no element makes the Category read below throw,
                        // and the catch returns false for the whole selection.
                        oElement = BidDataUtils.GetElementFromDataGridRow(row, doc);

                        /// Proverka na odinakovu kategoriu
                        if (oElement.Category != null)
                        {
                            // The first row that has a category fixes it, unless a category was
                            // passed in.
                            if (category == null)
                            {
                                category = oElement.Category;
                            }
                            else
                            {
                                // Rows from different categories are rejected outright, because
                                // one parameter choice has to fit them all.
                                if (category.Id != oElement.Category.Id)
                                {
                                    return false;
                                }
                            }
                        }

                        /// Proverka na nalichie nuzhnogo parametra
                        StorageType parameterStorageType = StorageType.None;
                        if (oElement != null)
                        {
                            Parameter oParameter = oElement.GetParameter(parameterName);
                            // Rows lacking the column's parameter are neither added nor flagged,
                            // so they drop out of the result.
                            if (oParameter != null)
                            {
                                // The Mark is text, so a parameter of any other storage type
                                // cannot hold it and the chooser is requested.
                                if (!(oParameter.StorageType == StorageType.String))
                                {
                                    chooseNewParameter = true;
                                }

                                if (parameterStorageType == StorageType.None)
                                {
                                    parameterStorageType = oParameter.StorageType;
                                }
                                if(!(oParameter.StorageType == parameterStorageType))
                                {
                                    chooseNewParameter = true;
                                }

                                // A read-only parameter still keeps the element in the list, but
                                // it forces a new parameter to be chosen.
                                if (oParameter.IsReadOnly)
                                {
                                    elements.Add(oElement);
                                    chooseNewParameter = true;
                                }
                                else
                                {
                                    category = oElement.Category;
                                    elements.Add(oElement);
                                }
                            }
                        }
                    }
                    // Example: three wall rows under a writable string column named Comments leave
                    // chooseNewParameter false, so the method returns true with parameterName
                    // Comments and three elements. If one of those parameters were read-only, the
                    // chooser would pick the name instead.
                    if (category != null)
                    {
                        // An empty list here means no row had the column's parameter. The chooser
                        // then names one, but elements stays empty and true is still returned.
                        if (elements.Count == 0)
                        {
                            chooseNewParameter = true;
                        }
                        if (chooseNewParameter)
                        {
                            parameterName = InstaceTextParametersGetter.GetTextParameter(doc, category, "BID");
                            return true;
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else
                    {                        
                        return false;
                    }
                }
                else if (dg.SelectedRows.Count > 1 || !DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    // Cells spread over several rows and columns name no single column. Every
                    // categorized row is collected, and the chooser always decides the parameter.
                    var selectedRows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in selectedRows)
                    {
                        oElement = BidDataUtils.GetElementFromDataGridRow(row, doc);

                        /// Proverka na odinakovu kategoriu
                        if (oElement.Category != null)
                        {
                            // The element is added before the category test, so when a mismatch
                            // returns false the caller's list already holds the rows read so far.
                            elements.Add(oElement);
                            if (category == null)
                            {
                                category = oElement.Category;
                            }
                            else
                            {
                                if (category.Id != oElement.Category.Id)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    if (category != null)
                    {
                        // Example: two door rows give category Doors and the chooser is scoped to
                        // it, while a door row followed by a window row returns false at the
                        // mismatch.
                        parameterName = InstaceTextParametersGetter.GetTextParameter(doc, category, "BID");
                        return true;
                    }
                    else
                    {                        
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception, such as a null element from a row or an empty selection, ends the
                // call with false; category and elements may already have been changed by then.
                return false;
            }

            return false;
        }

        /// <summary>
        /// Unlike the first overload, this one does not open the chooser itself. It reports through
        /// chooseNewParameter that the caller must pick one. A parameter counts as usable only if
        /// it has the needed storage type and is writable.
        /// </summary>
        public static bool CopyHostElementMarkGetDataFromDataGridREFACTORED(out bool chooseNewParameter, ref Category category, ref string parameterName, ref List<Autodesk.Revit.DB.Element> elements, ref System.Windows.Forms.DataGridView dg, Document doc, StorageType neededStorageType)
        {
            try
            {
                // The language requires an out argument to be assigned before any return, and this
                // first assignment covers every early return in the try.
                chooseNewParameter = false;
                Element oElement = null;                
                Parameter oParameter = null;                
                // Only the list is replaced. category keeps the caller's value, and the multi-row
                // branches compare rows against it.
                elements = new List<Element>();

                if (dg.SelectedCells.Count == 1)
                {
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    System.Windows.Forms.DataGridViewRow currentRow = dg.Rows[dg.SelectedCells[0].RowIndex];
                    oElement = BidDataUtils.GetElementFromDataGridRow(currentRow, doc);

                    // A row that resolves to no element gives false, with elements left empty.
                    if (oElement != null)
                    {
                        oParameter = oElement.GetParameter(parameterName);

                        elements.Add(oElement);

                        // A missing or unusable parameter does not reject the element; it only
                        // asks the caller for another parameter.
                        if (!IsParameterValid(oParameter, neededStorageType))
                        {
                            category = oElement.Category;
                            chooseNewParameter = true;
                        }

                        if (oElement.Category != null)
                        {
                            category = oElement.Category;
                        }
                        // When the element has no category, category is either set to null (if the
                        // parameter was unusable) or left as passed in, and true is still
                        // returned.
                        return true;
                    }
                    return false;
                }
                else if (dg.SelectedRows.Count == 1 || DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    System.Windows.Forms.DataGridViewRow currentRow = dg.Rows[dg.SelectedCells[0].RowIndex];
                    oElement = BidDataUtils.GetElementFromDataGridRow(currentRow, doc);

                    if (oElement != null)
                    {
                        // No column is selected, so chooseNewParameter is always raised and the
                        // caller must supply the parameter. category may be null if the element
                        // has none.
                        category = oElement.Category;
                        elements.Add(oElement);
                        chooseNewParameter = true;
                        return true;
                    }
                    return false;
                }
                else if (DgvUtils.IsSelectedCellsOnSameColumn(dg.SelectedCells))
                {
                    // The clicked column names the parameter that is tested on every row.
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    var selectedRows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in selectedRows)
                    {
                        oElement = BidDataUtils.GetElementFromDataGridRow(row, doc);

                        if (oElement != null)
                        {
                            oParameter = oElement.GetParameter(parameterName);
                            // The element is added before the category test, so a later mismatch
                            // returns false with the list partly filled.
                            elements.Add(oElement);

                            if (category == null)
                            {
                                category = oElement.Category;
                            }
                            else
                            {
                                // This reads oElement.Category without a null check, so an element
                                // without a category here ends in the catch and returns false.
                                if (category.Id.IntegerValue != oElement.Category.Id.IntegerValue)
                                {
                                    return false;
                                }
                            }

                            // One unusable row flags the chooser for the whole selection. Example:
                            // a Comments column over two rows, writable on one and read-only on
                            // the other, keeps both elements, sets chooseNewParameter to true and
                            // returns true.
                            if (!IsParameterValid(oParameter, neededStorageType))
                            {
                                chooseNewParameter = true;
                            }
                        }
                    }

                    // Every row may resolve to null, and then nothing can be written.
                    if (elements.Count == 0)
                    {
                        return false;
                    }                    
                    return true;
                }
                else if (dg.SelectedRows.Count > 1 || !DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    // Cells across several rows and columns name no parameter, so only the
                    // elements and a shared category are collected.
                    var selectedRows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in selectedRows)
                    {
                        oElement = BidDataUtils.GetElementFromDataGridRow(row, doc);

                        if (oElement != null)
                        {
                            if (category == null)
                            {
                                category = oElement.Category;
                            }
                            else
                            {
                                if (category.Id.IntegerValue != oElement.Category.Id.IntegerValue)
                                {
                                    return false;
                                }
                            }
                            // Here the element is added only after its category passes, unlike in
                            // the column branch.
                            elements.Add(oElement);
                        }
                    }

                    if (elements.Count == 0)
                    {
                        return false;
                    }
                    // Raised unconditionally, since no column was chosen.
                    chooseNewParameter = true;                        
                    return true;
                }
            }
            catch
            {
                // The language does not count an assignment made inside try as definite in the
                // catch, so the out value is set again before returning.
                chooseNewParameter = false;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Overload that compares parameter data types by ForgeTypeId. It can also fall back to
        /// type parameters, and it can allow mixed categories; in that case category holds only the
        /// first row's category.
        /// </summary>
        public static bool CopyHostElementMarkGetDataFromDataGridREFACTORED(out bool chooseNewParameter, 
            ref Category category, 
            ref string parameterName, 
            ref List<Autodesk.Revit.DB.Element> elements, 
            ref System.Windows.Forms.DataGridView dg, 
            Document doc, 
            ForgeTypeId neededParameterType, 
            bool checkForSingleCategory = true,
            bool checkForTypeParameters = false)
        {
            try
            {
                // Defaults to false; only an unusable parameter or a selection without a single
                // column raises it.
                chooseNewParameter = false;
                Element oElement = null;
                Parameter oParameter = null;
                elements = new List<Element>();

                if (dg.SelectedCells.Count == 1)
                {
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    System.Windows.Forms.DataGridViewRow currentRow = dg.Rows[dg.SelectedCells[0].RowIndex];
                    oElement = BidDataUtils.GetElementFromDataGridRow(currentRow, doc);

                    if (oElement != null)
                    {
                        // The instance parameter is tried first; the type is consulted only when
                        // this returns null and the caller asked for it.
                        oParameter = oElement.GetParameter(parameterName);

                        // Non-short-circuit '&', but both operands are plain bools, so behavior
                        // matches '&&'.
                        if ((oParameter == null) & checkForTypeParameters)
                        {
                            // A parameter found on the element's type is shared by every instance
                            // of that type, so writing it changes all of them, not just this row's
                            // element.
                            oParameter = oElement.GetTypeParameter(parameterName);
                        }

                        elements.Add(oElement);

                        // Validity is judged by the ForgeTypeId data type rather than the storage
                        // type, so two parameters both stored as strings but with different data
                        // types are told apart.
                        if (!IsParameterValid(oParameter, neededParameterType))
                        {
                            category = oElement.Category;
                            chooseNewParameter = true;
                        }

                        if (oElement.Category != null)
                        {
                            category = oElement.Category;
                        }
                        // True is returned with the element listed even when the chooser is
                        // needed; the flag, not the return value, tells the caller to ask.
                        return true;
                    }
                    return false;
                }
                else if (dg.SelectedRows.Count == 1 || DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    System.Windows.Forms.DataGridViewRow currentRow = dg.Rows[dg.SelectedCells[0].RowIndex];
                    oElement = BidDataUtils.GetElementFromDataGridRow(currentRow, doc);

                    if (oElement != null)
                    {
                        category = oElement.Category;
                        elements.Add(oElement);
                        chooseNewParameter = true;
                        return true;
                    }
                    return false;
                }
                else if (DgvUtils.IsSelectedCellsOnSameColumn(dg.SelectedCells))
                {
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    var selectedRows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in selectedRows)
                    {
                        oElement = BidDataUtils.GetElementFromDataGridRow(row, doc);

                        if (oElement != null)
                        {
                            oParameter = oElement.GetParameter(parameterName);

                            if ((oParameter == null) & checkForTypeParameters)
                            {
                                oParameter = oElement.GetTypeParameter(parameterName);
                            }

                            elements.Add(oElement);

                            if (category == null)
                            {
                                category = oElement.Category;
                            }
                            else
                            {
                                // With checkForSingleCategory false, rows of other categories are
                                // accepted and category stays the first one seen.
                                if (checkForSingleCategory == true)
                                {
                                    if (category.Id.IntegerValue != oElement.Category.Id.IntegerValue)
                                    {
                                        return false;
                                    }
                                }
                            }

                            // Each row is tested on its own, so one row whose parameter is
                            // missing, read-only or of another data type flags the chooser for all
                            // of them.
                            if (!IsParameterValid(oParameter, neededParameterType))
                            {
                                chooseNewParameter = true;
                            }
                        }
                    }

                    // If every row resolves to no element, there is nothing to fill and false is
                    // returned.
                    if (elements.Count == 0)
                    {
                        return false;
                    }
                    return true;
                }
                else if (dg.SelectedRows.Count > 1 || !DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    var selectedRows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in selectedRows)
                    {
                        oElement = BidDataUtils.GetElementFromDataGridRow(row, doc);

                        if (oElement != null)
                        {
                            if (category == null)
                            {
                                category = oElement.Category;
                            }
                            else
                            {
                                // Without the flag, a row whose element has no category is also
                                // accepted, because the comparison that would read its Category is
                                // skipped.
                                if (checkForSingleCategory == true)
                                {
                                    if (category.Id.IntegerValue != oElement.Category.Id.IntegerValue)
                                    {
                                        return false;
                                    }
                                }
                            }
                            elements.Add(oElement);
                        }
                    }

                    if (elements.Count == 0)
                    {
                        return false;
                    }
                    chooseNewParameter = true;
                    return true;
                }
            }
            catch
            {
                chooseNewParameter = false;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Overload that leaves the type test to the parameter's own IsParameterValid extension. In
        /// the column case, rows without the named parameter are dropped instead of triggering the
        /// chooser.
        /// </summary>
        public static bool CopyHostElementMarkGetDataFromDataGridREFACTORED(out bool chooseNewParameter, 
            ref Category category, 
            ref string parameterName, 
            ref List<Autodesk.Revit.DB.Element> elements, 
            ref System.Windows.Forms.DataGridView dg, 
            Document doc,
            bool checkForSingleCategory = true,
            bool showMessageIfParameterIsNull = false)
        {
            try
            {
                chooseNewParameter = false;
                Element oElement = null;
                Parameter oParameter = null;
                elements = new List<Element>();

                if (dg.SelectedCells.Count == 1)
                {
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    System.Windows.Forms.DataGridViewRow currentRow = dg.Rows[dg.SelectedCells[0].RowIndex];
                    oElement = BidDataUtils.GetElementFromDataGridRow(currentRow, doc);

                    if (oElement != null)
                    {
                        // Only the instance parameter is looked up; this overload has no
                        // type-parameter fallback.
                        oParameter = oElement.GetParameter(parameterName);
                        elements.Add(oElement);
                        // The message only informs the user, and the call goes on with the null
                        // parameter.
                        if (oParameter == null && showMessageIfParameterIsNull)
                            Utilities.MessageBoxUtilities.ShowMessage("messageParameterDoesNotExist", System.Windows.Forms.MessageBoxIcon.Information);

                        // oParameter may be null here; whether the extension handles null decides
                        // whether this throws into the catch.
                        if (!oParameter.IsParameterValid())
                        {
                            category = oElement.Category;
                            chooseNewParameter = true;
                        }

                        if (oElement.Category != null)
                        {
                            category = oElement.Category;
                        }
                        // True is returned whenever an element was found, with category taken from
                        // the element when it has one.
                        return true;
                    }
                    return false;
                }
                else if (dg.SelectedRows.Count == 1 || DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    System.Windows.Forms.DataGridViewRow currentRow = dg.Rows[dg.SelectedCells[0].RowIndex];
                    oElement = BidDataUtils.GetElementFromDataGridRow(currentRow, doc);

                    if (oElement != null)
                    {
                        category = oElement.Category;
                        elements.Add(oElement);
                        chooseNewParameter = true;
                        return true;
                    }
                    return false;
                }
                else if (DgvUtils.IsSelectedCellsOnSameColumn(dg.SelectedCells))
                {
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    var selectedRows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in selectedRows)
                    {
                        oElement = BidDataUtils.GetElementFromDataGridRow(row, doc);

                        if (oElement != null)
                        {
                            oParameter = oElement.GetParameter(parameterName);

                            // Rows without the column's parameter are left out, so the result may
                            // be a subset of the selection.
                            if (oParameter != null)
                            {
                                // Only rows that have the parameter reach the list and take part
                                // in the category check, so a row of another category without the
                                // parameter does not cause a false return.
                                elements.Add(oElement);

                                if (category == null)
                                {
                                    category = oElement.Category;
                                }
                                else
                                {
                                    if (checkForSingleCategory == true)
                                    {
                                        if (category.Id.IntegerValue != oElement.Category.Id.IntegerValue)
                                        {
                                            return false;
                                        }
                                    }
                                }

                                // The test belongs to the IsParameterValid extension on Parameter,
                                // and its outcome alone decides whether the chooser is flagged.
                                if (!oParameter.IsParameterValid())
                                {
                                    chooseNewParameter = true;
                                }
                            }
                        }
                    }

                    // The list is empty when no resolved row carries the column's parameter; false
                    // then tells the caller that nothing can be filled.
                    if (elements.Count == 0)
                    {
                        return false;
                    }
                    return true;
                }
                else if (dg.SelectedRows.Count > 1 || !DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    var selectedRows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in selectedRows)
                    {
                        oElement = BidDataUtils.GetElementFromDataGridRow(row, doc);

                        if (oElement != null)
                        {
                            if (category == null)
                            {
                                category = oElement.Category;
                            }
                            else
                            {
                                if (checkForSingleCategory == true)
                                {
                                    if (category.Id.IntegerValue != oElement.Category.Id.IntegerValue)
                                    {
                                        return false;
                                    }
                                }
                            }
                            elements.Add(oElement);
                        }
                    }

                    if (elements.Count == 0)
                    {
                        return false;
                    }
                    chooseNewParameter = true;
                    return true;
                }
            }
            catch
            {
                chooseNewParameter = false;
                return false;
            }

            return false;
        }


        /// <summary>
        /// The category is fixed by the caller rather than found from the selection, and rows of
        /// any other category are silently dropped. Returns false only when no row matches.
        /// </summary>
        public static bool CopyHostElementMarkGetDataFromDataGridREFACTOREDaa(out bool chooseNewParameter, Category category, ref string parameterName, ref List<Autodesk.Revit.DB.Element> elements, ref System.Windows.Forms.DataGridView dg, Document doc, ForgeTypeId neededParameterType, bool checkForSingleCategory = true)
        {
            try
            {
                // The category argument is not ref, so the caller's category is never changed; it
                // only filters the rows.
                chooseNewParameter = false;
                Element oElement = null;
                Parameter oParameter = null;
                elements = new List<Element>();

                if (dg.SelectedCells.Count == 1)
                {
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    System.Windows.Forms.DataGridViewRow currentRow = dg.Rows[dg.SelectedCells[0].RowIndex];
                    oElement = BidDataUtils.GetElementFromDataGridRow(currentRow, doc);
                    // A null category argument makes category.Id throw as soon as an element with
                    // a category is checked, and the catch returns false.
                    if (oElement != null)
                    {
                        // Comparing ElementId with '==' depends on the operator overload that the
                        // Revit API defines for ElementId.
                        if ((oElement.Category != null) && (oElement.Category.Id == category.Id))
                        {
                            oParameter = oElement.GetParameter(parameterName);
                            elements.Add(oElement);

                            if (!IsParameterValid(oParameter, neededParameterType))
                            {
                                chooseNewParameter = true;
                            }

                            // True only when the single element belongs to the given category. Any
                            // other element, or one without a category, falls through to false.
                            return true;
                        }
                    }
                    return false;
                }
                else if (dg.SelectedRows.Count == 1 || DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    System.Windows.Forms.DataGridViewRow currentRow = dg.Rows[dg.SelectedCells[0].RowIndex];
                    oElement = BidDataUtils.GetElementFromDataGridRow(currentRow, doc);
                    if (oElement != null)
                    {
                        if ((oElement.Category != null) && (oElement.Category.Id == category.Id))
                        {
                            elements.Add(oElement);
                            // A row selection names no column, so the chooser is always requested.
                            chooseNewParameter = true;
                            return true;
                        }
                    }
                    return false;
                }
                else if (DgvUtils.IsSelectedCellsOnSameColumn(dg.SelectedCells))
                {
                    parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
                    var selectedRows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in selectedRows)
                    {
                        oElement = BidDataUtils.GetElementFromDataGridRow(row, doc);
                        if (oElement != null)
                        {
                            if ((oElement.Category != null) && (oElement.Category.Id == category.Id))
                            {
                                oParameter = oElement.GetParameter(parameterName);
                                // Example: with category Walls and rows for two walls and a floor,
                                // the floor is skipped and the two walls are returned. If none of
                                // the rows were walls, the count check below would return false.
                                elements.Add(oElement);

                                if (!IsParameterValid(oParameter, neededParameterType))
                                {
                                    chooseNewParameter = true;
                                }
                            }
                        }
                    }

                    if (elements.Count == 0)
                    {
                        return false;
                    }
                    return true;
                }
                else if (dg.SelectedRows.Count > 1 || !DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
                {
                    var selectedRows = DgvUtils.GetSelectedRows(dg);
                    foreach (var row in selectedRows)
                    {
                        oElement = BidDataUtils.GetElementFromDataGridRow(row, doc);
                        if (oElement != null)
                        {
                            if ((oElement.Category != null) && (oElement.Category.Id == category.Id))
                            {
                                elements.Add(oElement);
                            }
                        }
                    }

                    if (elements.Count == 0)
                    {
                        return false;
                    }
                    chooseNewParameter = true;
                    return true;
                }
            }
            catch
            {
                chooseNewParameter = false;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Single-element step of the first overload. It sets category and may add the element, and
        /// it flags the chooser when the parameter is not a writable string.
        /// </summary>
        private static void NewMethod(ref Category category, string parameterName, List<Element> elements, ref bool chooseNewParameter, Element oElement)
        {
            if (oElement.Category != null)
            {
                category = oElement.Category;
            }
            StorageType parameterStorageType = StorageType.None;
            if (oElement != null)
            {
                // Without the named parameter the element is neither added nor flagged, which
                // leaves elements empty for the caller's count check.
                Parameter oParameter = oElement.GetParameter(parameterName);
                if (oParameter != null)
                {
                    // A non-string parameter cannot hold the text Mark, so the chooser is
                    // requested, but the element is still added below.
                    if (!(oParameter.StorageType == StorageType.String))
                    {
                        chooseNewParameter = true;
                    }

                    if (parameterStorageType == StorageType.None)
                    {
                        parameterStorageType = oParameter.StorageType;
                    }
                    // parameterStorageType was just set from this same parameter, so this branch
                    // does not run.
                    if (!(oParameter.StorageType == parameterStorageType))
                    {
                        elements.Add(oElement);
                        chooseNewParameter = true;
                    }

                    // Read-only parameters keep the element but force the chooser. Example: a
                    // writable string parameter adds the element once with no flag, while a
                    // read-only string parameter adds it once and raises the flag.
                    if (oParameter.IsReadOnly)
                    {
                        elements.Add(oElement);
                        chooseNewParameter = true;
                    }
                    else
                    {
                        category = oElement.Category;
                        elements.Add(oElement);
                    }
                }
            }
        }

        /// <summary>
        /// A parameter is usable only if it exists, has the exact storage type and is writable.
        /// </summary>
        private static bool IsParameterValid(Parameter oParameter, StorageType needeStorageType)
        {
            // Example: with String needed, an Integer parameter returns false, a read-only String
            // parameter returns false, a writable String parameter returns true, and a null
            // parameter returns false.
            if (oParameter != null)
            {
                if (!(oParameter.StorageType == needeStorageType))
                {
                    return false;
                }
                if (oParameter.IsReadOnly)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as the StorageType version, but applied to the parameter's ForgeTypeId data
        /// type: the parameter must exist, pass the data-type checks and be writable.
        /// </summary>
        private static bool IsParameterValid(Parameter oParameter, ForgeTypeId needeParameterType)
        {
            if (oParameter != null)
            {
                // A family-type target accepts any family-type data type. For any other target the
                // data type must match exactly.
                if (MyUnit.IsFamilyTypeForgeId(needeParameterType) && !MyUnit.IsFamilyTypeForgeId(oParameter.Definition.GetDataType()))
                {
                    return false;
                }
                else if (oParameter.Definition.GetDataType() != needeParameterType)
                {
                    // Two family-type ids, as judged by MyUnit.IsFamilyTypeForgeId, also arrive
                    // here, so two different family-type ids still return false; only an identical
                    // data type gets past both tests.
                    return false;
                }                
                if (oParameter.IsReadOnly)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enables the menu only when every element is in the active UI document and has a host. An
        /// empty list enables it.
        /// </summary>
        public static bool SetCopyHostElementMarkMenu(List<Element> elements, UIApplication uiApp)
        {
            // Each element is checked in turn and the first failure disables the entry, so one
            // element from another document is enough to turn it off.
            foreach (Element e in elements)
            {
                if (!DocumentUtils.IsActiveUIDocument(uiApp, e.Document))
                {
                    return false;
                }

                // GetHostData may give null, or host data with a null HostID; either one disables
                // the entry.
                ElementInfoCS ei = ElementInfoCS.GetHostData(e);
                if (ei == null)
                {
                    return false;
                }
                if (ei.HostID == null)
                {
                    return false;
                }
                
            }
            return true;
        }
    }
}
