/*
 * Pairs two Revit vectors as a frame's base plane axes, with the length vector stored as Y and the
 * external vector as X.
 */
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.ValueObjects
{
    public class FrameBasePlaneVectors
    {
        public FrameBasePlaneVectors(XYZ frameLengthVector, XYZ frameExternalVector)
        {
            YVector = frameLengthVector;
            XVector = frameExternalVector;
        }
        public XYZ XVector { get; set; }
        public XYZ YVector { get; set; }
    }
}
