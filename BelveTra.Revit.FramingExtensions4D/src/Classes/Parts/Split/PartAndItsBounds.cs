/*
 * Holds a Revit Part together with its TwoBoundingPlanes as a simple settable pair; the
 * constructor only stores both references.
 */
using Autodesk.Revit.DB;
using BelveTra.WorkshopDrawings.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split
{
    public class PartAndItsBounds
    {
        public Part Part { get; set; }
        public TwoBoundingPlanes Bounds { get; set; }

        public PartAndItsBounds(Part part, TwoBoundingPlanes bounds)
        {
            Part = part;
            Bounds = bounds;
        }
    }
}
