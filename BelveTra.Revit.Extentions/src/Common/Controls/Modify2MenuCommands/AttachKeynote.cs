/*
 * Declares an empty public class in this namespace; it has no members, so it holds no state and
 * runs no code.
 */
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses;
using BelveTra.Revit.Extentions.Utilities;
using Ac.Mui;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using ClosedXML.Excel;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using Document = Autodesk.Revit.DB.Document;

namespace BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands
{
    public class AttachKeynote
    {
    }
}
