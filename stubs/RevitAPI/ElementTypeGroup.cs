// Stand-in for the Revit host (RevitAPI): the groups of element types a document keeps a default for
// (Document.GetDefaultElementTypeId).
namespace Autodesk.Revit.DB
{
    public enum ElementTypeGroup { TextNoteType = 0, LinearDimensionType = 7 }
}
