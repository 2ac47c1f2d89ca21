/*
 * Pairs a Revit curve with a ProfileSegment through an explicit backing field; the constructor
 * sets neither Tag nor CurvePlane, so both start null until a caller assigns them.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public class CurveAndFrameSegment : CurveAndSegmentBase
    {
        private ProfileSegment seg;

        public ProfileSegment Seg
        {
            get { return seg; }
            set { seg = value; }
        }

        public CurveAndFrameSegment(Curve c, ProfileSegment seg)
        {
            C = c;
            this.seg = seg;
        }
    }
}
