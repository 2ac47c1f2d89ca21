/*
 * Builds the grid table for family symbols: the base ElementsToDataTable fills the columns and
 * rows, and this override then appends two extra columns whose names come from
 * FamilySymbolController.
 */
using BelveTra.Revit.Extentions.Common.Controls;
using System.Collections.Generic;
using System.Data;

namespace BelveTra.Revit.Extentions.InsertElements.ByCategory {
    public class ElementsToDataTable4Symbols : BelveTra.Revit.Extentions.Common.Controls.ElementsToDataTable{
        public ElementsToDataTable4Symbols(bool showProgressBar) : base(showProgressBar) {
        }

        public override DataTable BuildTable(List<ElementExtentions.ElementInfoCS> elements, HashSet<string> hiddenColumns, ref Dictionary<string, ElementExtentions.ParameterInfo> allParameters, ref Dictionary<string, ElementExtentions.ParameterInfo> commonParameters, List<Autodesk.Revit.DB.Document> allDocuments, bool addBidGouping, bool temp, ref Dictionary<string, ElementExtentions.ParameterInfo> groupingFields) {
            var result = base.BuildTable(elements, hiddenColumns, ref allParameters, ref commonParameters, allDocuments, addBidGouping, temp, ref groupingFields);

            // Columns.Add with only a name creates string-typed columns, so rows the base call
            // already produced hold DBNull in both new columns until something fills them.
            result.Columns.Add(FamilySymbolController.HostType_ParameterName);
            result.Columns.Add(FamilySymbolController.InsertRule_ParameterName);

            return result;
        }
    }
}
