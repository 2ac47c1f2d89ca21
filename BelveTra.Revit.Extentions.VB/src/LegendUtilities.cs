using System.Data;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// Legend components of the quantity legend: the views they can show their family type in, and
    /// the category and view of the ones placed.
    /// </summary>
    internal static class LegendUtilities
    {
        /// <summary>Value (as the component's LEGEND_COMPONENT_VIEW holds it) and Name of each view.</summary>
        internal static DataTable GetLegenComponentViews()
        {
            var table = new DataTable();
            table.Columns.Add("Value", typeof(int));
            table.Columns.Add("Name");
            table.Rows.Add(-8, "Floor Plan");
            table.Rows.Add(-7, "Ceiling Plan");
            table.Rows.Add(-6, "Elevation: Front");
            table.Rows.Add(-5, "Elevation: Back");
            table.Rows.Add(-4, "Elevation: Left");
            table.Rows.Add(-3, "Elevation: Right");
            table.Rows.Add(-2, "Section");
            return table;
        }

        /// <summary>
        /// The category of the family type the first legend component of the set shows, and the
        /// view it shows it in; both stay as given when the set holds no legend component.
        /// </summary>
        internal static void GetLegendComponentCategoryData(Document document, ElementSet components, ref int legCatID, ref int catID)
        {
            foreach (Element component in components)
            {
                Parameter typeParameter = component?.get_Parameter(BuiltInParameter.LEGEND_COMPONENT);
                Element type = typeParameter == null ? null : document.GetElement(typeParameter.AsElementId());
                if (type?.Category == null)
                    continue;
                legCatID = type.Category.Id.IntegerValue;
                catID = component.get_Parameter(BuiltInParameter.LEGEND_COMPONENT_VIEW)?.AsInteger() ?? catID;
                return;
            }
        }
    }
}
