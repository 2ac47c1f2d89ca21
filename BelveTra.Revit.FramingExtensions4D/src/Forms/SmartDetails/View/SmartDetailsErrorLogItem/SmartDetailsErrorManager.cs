using System;
using System.Data;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem
{
    public static class SmartDetailsErrorManager
    {
        /// <summary>
        /// One row for the reported detail element: its family and type (column 0), its id, the
        /// element it was placed for, and the reason under the given column name (column 3).
        /// </summary>
        public static DataTable CreateDataTableErrorMessages(Tuple<ElementId, Element, SmartDetailsErrorReason> elementWithError,
            string messageColumnName, Element parentElement, SDRule currentRule)
        {
            var table = new DataTable();
            table.Columns.Add("Detail");
            table.Columns.Add("Id");
            table.Columns.Add("Element");
            table.Columns.Add(messageColumnName);
            var detail = elementWithError.Item2 ?? parentElement?.Document?.GetElement(elementWithError.Item1);
            table.Rows.Add(detail != null ? ElementInfoUtils.GetFamilyAndTypeName(detail, false) : "",
                elementWithError.Item1?.IntegerValue.ToString(),
                parentElement != null ? ElementInfoUtils.GetFamilyAndTypeName(parentElement, false) : "",
                elementWithError.Item3.ToString());
            return table;
        }
    }
}
