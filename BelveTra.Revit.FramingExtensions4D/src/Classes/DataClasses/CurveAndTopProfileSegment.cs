/*
 * Same shape as the bottom-profile pairing: one constructor stores a curve, its ProfileSegment,
 * the source element and the EndLengthen plane, and Tag stays null unless a caller assigns it.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public class CurveAndTopProfileSegment : CurveAndSegmentBase
    {
        public ProfileSegment Seg { get; set; }

        public Element ElementUsedToGenerateCurve { get; set; }

        public CurveAndTopProfileSegment(Curve c, ProfileSegment seg, Element elementUsedToGenerateCurve, EndLengthen curvePlane)
        {
            C = c;
            Seg = seg;
            ElementUsedToGenerateCurve = elementUsedToGenerateCurve;
            CurvePlane = curvePlane;
        }
    }
}
