// Stand-in for the Revit host (RevitAPI): the elements that generated a geometry object of an element
// (openings, cuts, joins). The stand-in's geometry keeps no such history: no element generated it.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        public ICollection<ElementId> GetGeneratingElementIds(GeometryObject geometryObject) => new List<ElementId>();
    }
}
