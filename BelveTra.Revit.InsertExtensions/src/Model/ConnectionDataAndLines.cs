/*
 * Pairs one connection with the layout and array lines that were limited for it.
 */
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.InsertExtensions.Model
{
    public class ConnectionDataAndLines
    {
        public ConnectionData Connection { get; set; }
        public LayoutAndArrayLines Lines { get; set; }
    }
}
