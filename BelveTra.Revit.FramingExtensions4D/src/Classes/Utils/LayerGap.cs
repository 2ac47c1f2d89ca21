/*
 * Holds one gap along a layer: its centre point and its width.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public class LayerGap
    {
        public XYZ MidPoint;
        public double Width;
    }
}
