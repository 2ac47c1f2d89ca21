/*
 * Forces a ConnTypeSettings into a consistent state in place by correcting its CategoryId to match
 * its ConnectionType and then normalising its direction. Validate first applies a fixed category
 * for each LT-join type and for floor perimeter. It then lets the category list from
 * SearchingCategoriesConverter.HackRefactor override that choice. Last, it runs the migrator's
 * static own-nested direction rule, so validated and migrated settings pass through the same
 * direction rule.
 */
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    public class ConnTypeSettingsValidator
    {
        public void Validate(ConnTypeSettings connTypeSettings)
        {
            if (connTypeSettings.ConnectionType == ConnectionType.WallJoins && connTypeSettings.CategoryId != new ElementId(BuiltInCategory.OST_Walls))
            {
                connTypeSettings.CategoryId = new ElementId(BuiltInCategory.OST_Walls);
            }

            if (connTypeSettings.ConnectionType == ConnectionType.PartJoins && connTypeSettings.CategoryId != new ElementId(BuiltInCategory.OST_Parts))
            {
                connTypeSettings.CategoryId = new ElementId(BuiltInCategory.OST_Parts);
            }

            if (connTypeSettings.ConnectionType == ConnectionType.StrFramingJoins && connTypeSettings.CategoryId != new ElementId(BuiltInCategory.OST_StructuralFraming))
            {
                connTypeSettings.CategoryId = new ElementId(BuiltInCategory.OST_StructuralFraming);
            }

            // A column-to-framing join is stored with the connected category, structural framing,
            // not columns; the table in ConnectionEnumUtils maps columns to framing the same way.
            if (connTypeSettings.ConnectionType == ConnectionType.StrColumnToStrFramingJoins && connTypeSettings.CategoryId != new ElementId(BuiltInCategory.OST_StructuralFraming))
            {
                connTypeSettings.CategoryId = new ElementId(BuiltInCategory.OST_StructuralFraming);
            }

            if (connTypeSettings.ConnectionType == ConnectionType.FloorPerimeter && connTypeSettings.CategoryId != new ElementId(BuiltInCategory.OST_Floors))
            {
                connTypeSettings.CategoryId = new ElementId(BuiltInCategory.OST_Floors);
            }

            try
            {
                // Runs after the fixed mappings, so its result wins: if it returns values and none
                // equals CategoryId's integer value, CategoryId becomes the first one. An empty
                // result, or any exception, leaves the category chosen above.
                var enumarator = SearchingCategoriesConverter.HackRefactor(connTypeSettings.ConnectionType, connTypeSettings.ConnectionDirection);
                if (enumarator.Any() && enumarator.All(x => ((int)x) != connTypeSettings.CategoryId.IntegerValue))
                {
                    connTypeSettings.CategoryId = new ElementId(enumarator.FirstOrDefault());
                }
            }
            catch
            {

            }

            MigrateConnectionTypeFromDepricatedVersions.IfOwnNestedLocToTopBottomLeftRight(connTypeSettings);
        }
    }
}
