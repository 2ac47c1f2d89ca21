/*
 * Sets a plate beam's LEFT_SIDE and RIGHT_SIDE parameters from how its plate segment was split and
 * cut. The segment overload first lets the curve overload clear a side, then regenerates the
 * document. After that it turns on each side whose end is cut by an opening, so an opening flag
 * set later wins over a cleared one.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{
    public static class PlateUpdateMiscUtils
    {
        public static void SetLeftRightParameter(Element beam, ProfileSegment segment, Curve unCutLine = null, BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FramingBeam splitFramingBeam = null)
        {
            SetLeftRightParameter(beam, unCutLine, splitFramingBeam);
            try
            {
                BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(beam.Document);
                if (segment.StartIsCuttedByOpening)
                {
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.LEFT_SIDE, true);
                }
                if (segment.EndIsCuttedByOpening)
                {
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.RIGHT_SIDE, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Clears at most one side. Matching start points of the uncut line and the split beam's
        /// location line clear RIGHT_SIDE; otherwise matching end points clear LEFT_SIDE. Nothing
        /// changes when either optional argument is null or no ends match, and errors are
        /// swallowed.
        /// </summary>
        public static void SetLeftRightParameter(Element beam, Curve unCutLine, BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FramingBeam splitFramingBeam)
        {
            try
            {
                if (beam != null)
                {
                    bool isLeftSet = true;
                    bool isRightSet = true;
                    if (unCutLine != null && splitFramingBeam != null)
                    {
                        Line splitLine = splitFramingBeam.LocationCurve.GetLine();
                        if (PointUtils.IsTwoPointsEqual(CurveUtils.GetEndPoint(unCutLine, 0), CurveUtils.GetEndPoint(splitLine, 0)))
                        {
                            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.RIGHT_SIDE, false);
                        }
                        else if (PointUtils.IsTwoPointsEqual(CurveUtils.GetEndPoint(unCutLine, 1), CurveUtils.GetEndPoint(splitLine, 1)))
                        {
                            FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.LEFT_SIDE, false);
                        }
                    }
                }
            }
            catch { }
        }
    }
}
