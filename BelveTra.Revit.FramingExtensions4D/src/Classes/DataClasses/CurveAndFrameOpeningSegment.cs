/*
 * Pairs a Revit curve with an IProfileCurve and the element behind it; the constructor never sets
 * CurvePlane or Tag, so both stay null here.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public class CurveAndFrameOpeningSegment : CurveAndSegmentBase
    {
        public IProfileCurve Seg { get; set; }

        public Element ElementUsedToGenerateCurve { get; set; }

        public CurveAndFrameOpeningSegment(Curve c, IProfileCurve seg, Element elementUsedToGenerateCurve)
        {
            C = c;
            Seg = seg;
            ElementUsedToGenerateCurve = elementUsedToGenerateCurve;
        }
    }
}
