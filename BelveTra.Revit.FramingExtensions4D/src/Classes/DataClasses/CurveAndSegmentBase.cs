/*
 * Holds the curve, a free-form Tag and the EndLengthen plane shared by every curve-and-segment
 * class derived from it.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public class CurveAndSegmentBase
    {
        public Curve C { get; set; }

        public string Tag { get; set; }

        public EndLengthen CurvePlane;
    }
}
