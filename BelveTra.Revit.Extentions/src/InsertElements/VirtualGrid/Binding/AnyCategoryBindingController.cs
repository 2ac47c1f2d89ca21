/*
 * Declares AnyCategoryBindingController as a public class with no fields, properties or methods,
 * so it offers only the default constructor.
 */
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Schemas;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.InsertElements.Grouping;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding
{
    public class AnyCategoryBindingController
    {
    }
}
