/*
 * Plain holder for an element's size along three axes, a separate real thickness, and its origin
 * point.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly
{
    public class ElementInDetailViewGabarits
    {
        public double Length { get; set; }
        public double Height { get; set; }
        public double Thickness { get; set; }
        public double RealThickness { get; set; }
        public Autodesk.Revit.DB.XYZ Origin { get; set; }
    }
}
