/*
 * Holds how far plates are lengthened next to a side cut-out opening, at each end, with the
 * cripple beam for that end. Both ends start as empty instances with zero distance and no beam.
 * This keeps HasConnection false until a real distance is assigned.
 */
using Autodesk.Revit.DB;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening
{
    public class LengthenPlatesNearSideCutOpening
    {
        public LengthenPlateNearSideCutOpening Start { get; set; } = new LengthenPlateNearSideCutOpening();
        public LengthenPlateNearSideCutOpening End { get; set; } = new LengthenPlateNearSideCutOpening();

        /// <summary>
        /// True if either end exists and has a lengthen distance that DoubleUtilities does not
        /// treat as zero. A null end counts as no connection.
        /// </summary>
        public bool HasConnection()
        {
            return (Start != null && !DoubleUtilities.IsZero(Start.LengthenDistance))
                || (End != null && !DoubleUtilities.IsZero(End.LengthenDistance));
        }
    }

    public class LengthenPlateNearSideCutOpening
    {
        public double LengthenDistance { get; set; }
        public Element CrippleBeam { get; set; }

        /// <summary>
        /// Leaves the distance at 0 and the beam null, so this instance adds nothing to
        /// HasConnection.
        /// </summary>
        public LengthenPlateNearSideCutOpening()
        {                
        }

        public LengthenPlateNearSideCutOpening(double lengthenDistance, Element crippleBeam)
        {
            LengthenDistance = lengthenDistance;
            CrippleBeam = crippleBeam;
        }
    }
}
