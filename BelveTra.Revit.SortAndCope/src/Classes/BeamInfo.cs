/*
 * Holds one beam instance with its location curve and location line, stored as public fields set
 * by the constructor.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.SortAndCope.Classes
{
    public class BeamInfo
    {
        public FamilyInstance Beam;
        public Curve LC;
        public Line LL;

        public BeamInfo(FamilyInstance beam, Curve locationCurve, Line locationLine)
        {
            Beam = beam;
            LC = locationCurve;
            LL = locationLine;
        }
    }
}
