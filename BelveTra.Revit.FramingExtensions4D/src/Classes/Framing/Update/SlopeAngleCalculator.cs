using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Writes each member's slope against the ground (the angle of its location line with the
    /// horizontal plane) into "Slope_Angle", which the plate formulas read.
    /// </summary>
    public static class SlopeAngleCalculator
    {
        public static void SetSlopeWithGround(WallFramingManager frameManager, Document doc)
        {
            SetSlopeWithGround(frameManager, frameManager.Frame.GetAllFrameBeams(doc, false));
        }

        public static void SetSlopeWithGround(WallFramingManager frameManager, List<FamilyInstance> beams)
        {
            foreach (FamilyInstance beam in beams)
            {
                if (beam != null)
                {
                    FramingParameterUtils.SetParameterValue(beam, "Slope_Angle", beam.GetAngleWithHorizontalPlain());
                }
            }
        }
    }
}
