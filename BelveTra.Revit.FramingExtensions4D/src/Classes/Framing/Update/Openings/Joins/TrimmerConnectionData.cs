/*
 * Stores the element a trimmer connects to and the flange width of that joint.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins
{
    public class TrimmerConnectionData
    {
        public Element ConnectsTo;
        public double Flange;
    }
}
