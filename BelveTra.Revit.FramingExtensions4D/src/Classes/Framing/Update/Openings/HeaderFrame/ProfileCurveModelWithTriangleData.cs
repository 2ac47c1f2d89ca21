using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    /// <summary>
    /// One piece of a header or sill frame profile, and whether it starts or ends in the triangle
    /// under a sloped edge.
    /// </summary>
    public class ProfileCurveModelWithTriangleData : ProfileCurveModel
    {
        public bool StartIsInTriangle { get; set; }

        public bool EndIsInTriangle { get; set; }

        public ProfileCurveModelWithTriangleData(List<Curve> bottomCurves, List<Curve> leftSideCurves, List<Curve> rightSideCurves, List<Curve> topCurves)
            : base(bottomCurves, leftSideCurves, rightSideCurves, topCurves)
        {
        }
    }
}
