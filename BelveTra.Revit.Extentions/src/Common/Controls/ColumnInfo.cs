/*
 * Declares an empty partial UserControl and a plain holder for three strings, set field by field
 * or through one constructor.
 */
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using ClosedXML.Excel;
using Microsoft.Win32;

namespace BelveTra.Revit.Extentions.Common.Controls;

public partial class ElementBrowserModify2 : UserControl
{
}
public class ColumnInfo
{
    public string ColumnName;

    public string UnitTypeName;

    public string Units;

    /// <summary>
    /// Leaves all three fields null until assigned.
    /// </summary>
    public ColumnInfo()
    {
    }

    public ColumnInfo(string columnName, string unitTypeName, string units)
    {
        ColumnName = columnName;
        UnitTypeName = unitTypeName;
        Units = units;
    }
}
