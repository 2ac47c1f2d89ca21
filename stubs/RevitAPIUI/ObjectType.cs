// Stand-in for the Revit host (RevitAPIUI): what the user is asked to pick (Selection.PickObject).
namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing = 0, Element = 1, PointOnElement = 2, Edge = 3, Face = 4, LinkedElement = 5, Subelement = 6 }
}
