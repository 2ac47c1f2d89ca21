/*
 * Builds a transform toward the XZ plane from the beam's Right and Front position vectors and
 * passes it to the vectors' own GetTransformTo; exceptions are swallowed, so callers never see a
 * failure.
 */
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.HelperClasses
{
    public class PositionVectorsAppliedTransformCalculatorXYZ: IPositionVectorsAppliedTransformCalculator
    {
        public void ApplyTransform(PositionVectors pv)
        {
            try
            {
                var shifter = TransformUtils.GetTransformToXZPlane(pv.Right, pv.Front, null);
                pv.GetTransformTo(shifter);
            }
            catch(Exception e)
            {

            }
        }
    }
}
