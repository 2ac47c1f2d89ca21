using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// A plane given by its normal and a point on it (a planar face of a member).
    /// </summary>
    public class PlannarFaceData
    {
        public XYZ Normal { get; }

        public XYZ Origin { get; }

        public PlannarFaceData(XYZ normal, XYZ origin)
        {
            Normal = normal;
            Origin = origin;
        }
    }

    /// <summary>
    /// The two opposite faces that bound a member on its two sides.
    /// </summary>
    public class TwoBoundingPlanesOfElement
    {
        public PlannarFaceData Side1 { get; }

        public PlannarFaceData Side2 { get; }

        public TwoBoundingPlanesOfElement(PlannarFaceData side1, PlannarFaceData side2)
        {
            Side1 = side1;
            Side2 = side2;
        }
    }
}
