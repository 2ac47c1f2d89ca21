/*
 * Adds a typed column to a DataTable for one parameter, unless a column with that name already
 * exists. Two overloads read a Revit Parameter and pick the column type from its StorageType and,
 * for integers, from its data type spec. The third reads a DataRow that describes a parameter
 * through its "Name", "StorageType" and "DisplayUnitType" fields. Columns added without an
 * explicit type are string columns, which is the DataTable default. Each helper only adds columns
 * to the table it receives and never removes or replaces one.
 */
using System;
using System.Linq;

using Microsoft.VisualBasic.CompilerServices;

namespace BelveTra.Revit.Extentions.VB.PelreLiaSerialization
{
    class utilities
    {

        /// <summary>
        /// Unlike AddColumnParameters, this overload also adds a column for ElementId parameters,
        /// stored as text.
        /// </summary>
        public static void AddColumnElements(ref System.Data.DataTable oDataTable, Autodesk.Revit.DB.Parameter oParRevit)
        {
            string Name = oParRevit.Definition.Name;
            if (oDataTable.Columns.Contains(Name) == false)
            {
                switch (oParRevit.StorageType)
                {
                    case Autodesk.Revit.DB.StorageType.String:
                        oDataTable.Columns.Add(Name);
                        break;
                    case Autodesk.Revit.DB.StorageType.Double:
                        oDataTable.Columns.Add(Name, typeof(double));
                        break;
                    case Autodesk.Revit.DB.StorageType.Integer:
                        // An integer parameter becomes a bool column only for the Yes/No spec and
                        // a text column only for the plain Integer spec. An integer parameter with
                        // any other spec adds no column.
                        if (oParRevit.Definition.GetDataType().TypeId == Autodesk.Revit.DB.SpecTypeId.Boolean.YesNo.TypeId)
                            oDataTable.Columns.Add(Name, typeof(bool));
                        else if (oParRevit.Definition.GetDataType().TypeId == Autodesk.Revit.DB.SpecTypeId.Int.Integer.TypeId)
                            oDataTable.Columns.Add(Name);
                        break;
                    case Autodesk.Revit.DB.StorageType.ElementId:
                        oDataTable.Columns.Add(Name);
                        break;
                }
            }
        }


        /// <summary>
        /// Works the same way as the Parameter overload of AddColumnElements, except that ElementId
        /// parameters add no column here.
        /// </summary>
        public static void AddColumnParameters(ref System.Data.DataTable oDataTable ,Autodesk.Revit.DB.Parameter oParRevit)
        {
            string Name = oParRevit.Definition.Name;
            if (oDataTable.Columns.Contains(Name) == false)
            {
                switch (oParRevit.StorageType)
                {
                    case Autodesk.Revit.DB.StorageType.String:
                        oDataTable.Columns.Add(Name);
                        break;
                    case Autodesk.Revit.DB.StorageType.Double:
                        oDataTable.Columns.Add(Name, typeof(double));
                        break;
                    case Autodesk.Revit.DB.StorageType.Integer:
                        if (oParRevit.Definition.GetDataType().TypeId == Autodesk.Revit.DB.SpecTypeId.Boolean.YesNo.TypeId)
                            oDataTable.Columns.Add(Name, typeof(bool));
                        else if (oParRevit.Definition.GetDataType().TypeId == Autodesk.Revit.DB.SpecTypeId.Int.Integer.TypeId)
                            oDataTable.Columns.Add(Name);
                        break;
                }
            }
        }

        public static void AddColumnElements(ref System.Data.DataTable oDataTable, System.Data.DataRow dr)
        {
            // If the name already exists, the empty branch leaves the table unchanged.
            if (oDataTable.Columns.Contains(Conversions.ToString(dr["Name"])))
            {

            }
            else
            {
                // StorageType is matched as text. Any value other than the four handled cases
                // reaches the default branch and adds no column.
                string value = dr["StorageType"].ToString();
                switch (value)
                {
                    case "String":
                        oDataTable.Columns.Add(Conversions.ToString(dr["Name"]));
                        break;
                    case "Double":
                        oDataTable.Columns.Add(Conversions.ToString(dr["Name"]), typeof(double));
                        break;
                    case "Integer":
                        // The false argument makes the comparison case-sensitive. "YesNo" gives a
                        // bool column, "Integer" or "Invalid" gives a text column, and any other
                        // display unit adds no column.
                        if (Operators.ConditionalCompareObjectEqual(dr["DisplayUnitType"], "YesNo", false))
                            oDataTable.Columns.Add(Conversions.ToString(dr["Name"]), typeof(bool));
                        else if (Operators.ConditionalCompareObjectEqual(dr["DisplayUnitType"], "Integer", false))
                        {
                            oDataTable.Columns.Add(Conversions.ToString(dr["Name"]));
                        }
                        else if (Operators.ConditionalCompareObjectEqual(dr["DisplayUnitType"], "Invalid", false))
                        {
                            oDataTable.Columns.Add(Conversions.ToString(dr["Name"]));

                        }
                        break;
                    case "ElementId":
                        oDataTable.Columns.Add(Conversions.ToString(dr["Name"]));
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
