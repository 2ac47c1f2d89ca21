/*
 * Lets the user replace the nested family type held in a family-type parameter of the grid's
 * selected elements. It gathers editable ElementId parameters that currently point to a
 * FamilySymbol and asks for one by name. It then asks for a target type from that symbol's family
 * and writes the new type id into the same-named parameter of each selected element. Both choices
 * go through Pick, which shows a name and value table in a FormShowData dialog.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.BIDGUI.Utils;
using BelveTra.Revit.Extentions.Common.Forms;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
    /// <summary>
    /// Replaces a nested family type of the selected elements: the user picks one of their
    /// family-type parameters, then another type of the family it holds.
    /// </summary>
    public static class ReplaceNestedTypeCommand
    {
        /// <summary>True when the parameter of at least one element was set.</summary>
        public static bool ReplaceNestedType(UIApplication uiApp, DataGridView dataGridView)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            List<Element> elements = BidDataUtils.GetSelectedElements(dataGridView);
            // Parameters are reduced to one per definition name, keeping the first one found in
            // element order.
            var nestedTypeParameters = elements.SelectMany(e => e.Parameters.Cast<Parameter>())
                .Where(p => p.StorageType == StorageType.ElementId && !p.IsReadOnly && doc.GetElement(p.AsElementId()) is FamilySymbol)
                .GroupBy(p => p.Definition.Name).Select(g => g.First()).ToList();
            Parameter parameter = Pick(nestedTypeParameters.Select(p => new KeyValuePair<string, object>(p.Definition.Name, p)), Ac.Mui.Localization.GetString("menuItemReplaceNestedType")) as Parameter;
            if (parameter == null)
                return false;
            // Only the kept parameter's current value decides the family. If two elements hold
            // same-named parameters pointing into families A and B, only A's types are offered
            // when A's element comes first.
            var family = ((FamilySymbol)doc.GetElement(parameter.AsElementId())).Family;
            var types = family.GetFamilySymbolIds().Select(id => doc.GetElement(id)).OfType<FamilySymbol>();
            FamilySymbol newType = Pick(types.Select(t => new KeyValuePair<string, object>(t.Name, t)), family.Name) as FamilySymbol;
            if (newType == null)
                return false;
            bool changed = false;
            foreach (Element element in elements)
            {
                // Each element is looked up again by name because the picked Parameter object
                // belongs to a single element.
                Parameter p = element.LookupParameter(parameter.Definition.Name);
                if (p != null && !p.IsReadOnly && p.StorageType == StorageType.ElementId)
                    changed |= p.Set(newType.Id);
            }
            return changed;
        }

        /// <summary>The value of the row picked in a list of names, or null.</summary>
        static object Pick(IEnumerable<KeyValuePair<string, object>> items, string caption)
        {
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Value", typeof(object));
            foreach (var item in items)
                table.Rows.Add(item.Key, item.Value);
            // An empty list returns null without showing a dialog, which the caller treats like a
            // cancel.
            if (table.Rows.Count == 0)
                return null;
            using (var form = new FormShowData(table.DefaultView, caption, DataGridViewSelectionMode.FullRowSelect, false, new[] { true, false }))
            {
                if (form.ShowDialog() != DialogResult.OK || form.dataGrid.CurrentRow == null)
                    return null;
                // The choice is the row holding the current cell, read back through its bound
                // DataRowView's Value column.
                return ((DataRowView)form.dataGrid.CurrentRow.DataBoundItem)["Value"];
            }
        }
    }
}
