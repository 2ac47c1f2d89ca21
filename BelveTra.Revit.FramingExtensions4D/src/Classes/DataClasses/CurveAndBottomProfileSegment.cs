/*
 * Pairs a Revit curve with a ProfileSegment, the element the curve was generated from and an
 * EndLengthen plane; the constructor fills all four, and the inherited Tag stays null until a
 * caller sets it.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public class CurveAndBottomProfileSegment : CurveAndSegmentBase
    {
        public ProfileSegment Seg { get; set; }
        public Element ElementUsedToGenerateCurve { get; set; }

        public CurveAndBottomProfileSegment(Curve c, ProfileSegment seg, Element elementUsedToGenerateCurve, EndLengthen curvePlane)
        {
            C = c;
            Seg = seg;
            CurvePlane = curvePlane;
            ElementUsedToGenerateCurve = elementUsedToGenerateCurve;
        }
    }
}
