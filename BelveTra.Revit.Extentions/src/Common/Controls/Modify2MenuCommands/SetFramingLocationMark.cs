/*
 * Checks whether a selection suits the framing location-mark command, and turns a DataGridView
 * selection into an element list, a category and a parameter name. The menu check accepts only
 * structural framing and walls from the active document. The grid reader picks one of four paths
 * by the shape of the selection. Each path fills elements and category through its ref arguments.
 * When the selected column cannot take a string, it falls back to the category's text parameter
 * from GetTextParameter with "BID".
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
  public class SetFramingLocationMark
  {
    /// <summary>
    /// Returns false as soon as any element lacks one of the three location-mark parameters; an
    /// empty list returns true. The | operator evaluates all three null tests, which changes
    /// nothing here since the lookups have already run.
    /// </summary>
    private bool CheckSetFramingLocationMark(List<Element> elems)
    {
      foreach (var elem in elems)
      {
        var lm = ParameterUtilsAc.GetParameter(elem, "Location Mark");
        var slm = ParameterUtilsAc.GetParameter(elem, "Start Location Mark");
        var elm = ParameterUtilsAc.GetParameter(elem, "End Location Mark");
        if (lm == null | slm == null | elm == null)
          return false;
      }

      return true;
    }

    /// <summary>
    /// True only when every element is in the active UI document, has a category and is structural
    /// framing or a wall. One inactive document or uncategorised element ends the loop with false,
    /// and an empty list gives false because count must be non-zero.
    /// </summary>
    public static bool SetSetFramingLocationMarkMenu(List<Element> elements, UIApplication uiApp)
    {
      int count = 0;
      foreach (var element in elements)
      {
        if (!DocumentUtils.IsActiveUIDocument(uiApp, element.Document))
          return false;

        if (element.Category == null)
          return false;
        if (
          element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming ||
          element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Walls
          )
          count++;
      }
      if (count == elements.Count && count != 0)
        return true;
      else return false;
    }

    #region DataGridView to list

    /// <summary>
    /// Returns true when a category is known for the selection, and false on any exception, on
    /// mixed categories or when no category is found. A category passed in by the caller counts as
    /// the first one, so a preset category that differs from the selected elements makes the
    /// multi-row paths return false.
    /// </summary>
    public static bool SetFramingLocationMarkGetDataFromDataGrid(ref Category category, ref string parameterName,
      ref List<Element> elements, ref DataGridView dg, Document doc)
    {
      // if one or more cells are selected in DataGridView dg
      try
      {
        // One cell: its column name is the candidate parameter and its row's Id cell gives the
        // element, so elements ends up holding at most that one element.
        if (dg.SelectedCells.Count == 1)
        {
          var isElementsClear = false;

          // Seach string writable (start and end) parameter value
          // and suggesion
          Element element = null;
          elements = new List<Element>();
          parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;
          element = CollectorUtils.GetElement(doc, (int) dg.Rows[dg.SelectedCells[0].RowIndex].Cells["Id"].Value);
          if (element.Category != null)
            category = element.Category;
          var storageType = StorageType.None;

          if (element != null)
          {
            var param = ParameterUtilsAc.GetParameter(element, parameterName);
            if (param != null)
            {
              // A parameter that is not a string, or is read-only, is still added to elements but
              // sets the flag that swaps the column name for the fallback parameter below.
              if (param.StorageType != StorageType.String)
                isElementsClear = true;

              if (storageType == StorageType.None)
                storageType = param.StorageType;

              if (param.StorageType != storageType)
                isElementsClear = true;

              if (!param.IsReadOnly)
              {
                category = element.Category;
                elements.Add(element);
              }
              else
              {
                elements.Add(element);
                isElementsClear = true;
              }
            }
          }

          if (category != null)
          {
            // No element here means the row's element had no parameter with the column's name,
            // which also triggers the fallback.
            if (elements.Count == 0)
              isElementsClear = true;

            if (isElementsClear)
            {
              parameterName =
                InstaceTextParametersGetter.GetTextParameter(doc, category, "BID", null);
              return true;
            }
            else
              return true;
          }
          else
            return false;
        }
        else if (dg.SelectedRows.Count == 1 || DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
        {
          // A whole row, or several cells of one row: no column is chosen, so the parameter name
          // comes straight from the category of the row's element and elements stays empty.
          Element element = null;
          elements = new List<Element>();
          element = CollectorUtils.GetElement(doc, (int)dg.Rows[dg.SelectedCells[0].RowIndex].Cells["Id"].Value);
          if (element.Category != null)
            category = element.Category;

          if (category != null)
          {
            parameterName = InstaceTextParametersGetter.GetTextParameter(doc, category, "BID", null);
            return true;
          }
          else
            return false;
        }
        else if (DgvUtils.IsSelectedCellsOnSameColumn(dg.SelectedCells))
        {
          // Several cells in one column: every row's element must share one category, and a single
          // non-string or read-only value on any row switches all rows to the fallback parameter.
          Element element = null;
          var isElementsClear = false;

          elements = new List<Element>();
          parameterName = dg.Columns[dg.SelectedCells[0].ColumnIndex].Name;

          var selected = DgvUtils.GetSelectedRows(dg);
          foreach (var cell in selected)
          {
            element = CollectorUtils.GetElement(doc, (int)cell.Cells["Id"].Value);
            if (element.Category != null)
              if (category == null)
                category = element.Category;
              else if (category.Id != element.Category.Id)
                return false;

            var storageType = StorageType.None;

            if (element != null)
            {
              var param = ParameterUtilsAc.GetParameter(element, parameterName);
              if (param != null)
              {
                if (param.StorageType != StorageType.String)
                  isElementsClear = true;

                if (storageType == StorageType.None)
                  storageType = param.StorageType;

                if (param.StorageType != storageType)
                  isElementsClear = true;

                if (!param.IsReadOnly)
                {
                  category = element.Category;
                  elements.Add(element);
                }
                else
                {
                  elements.Add(element);
                  isElementsClear = true;
                }
              }
            }
          }

          if (category != null)
          {
            if (elements.Count == 0)
              isElementsClear = true;

            if (isElementsClear)
            {
              parameterName =
                InstaceTextParametersGetter.GetTextParameter(doc, category, "BID", null);
              return true;
            }
            else
              return true;
          }
          else
            return false;
        }
        else if (dg.SelectedRows.Count > 1 || !DgvUtils.IsSelectedCellsOnSameRow(dg.SelectedCells))
        {
          // Cells spread over rows and columns: only elements with a category are collected, they
          // must share it, and the parameter name always comes from GetTextParameter.
          var isElementsClear = false;

          Element element = null;
          elements = new List<Element>();

          var selected = DgvUtils.GetSelectedRows(dg);
          foreach (var cell in selected)
          {
            element = CollectorUtils.GetElement(doc, (int)cell.Cells["Id"].Value);
            if (element.Category != null)
            {
              elements.Add(element);
              if (category == null)
                category = element.Category;
              else if (category.Id != element.Category.Id)
                return false;
            }
          }

          if (category != null)
          {
            parameterName = InstaceTextParametersGetter.GetTextParameter(doc, category, "BID", null);
            return true;
          }
          else
            return false;
        }
      }
      catch
      {
        return false;
      }
      // Reached when no path matched the selection.
      return false;
    }

    #endregion
  }
}
