/*
 * Builds a trimmed or extended copy of a line that ends on a plane through a boundary line. The
 * plane is made from the boundary's start point, its direction and a vector from
 * GetPerpendicularVectorToCurveUp taken with BasisZ. The unbound source line is intersected with
 * that plane, and ExtendLineToPoint moves one end to the hit point.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.TrimExtend
{
    public class LineTrimExtendOnZPlane
    {
        public Line TrimExtend(Line lineToExtend, Line extendBoundary, XYZ clickePointOnElementToExtendToRemainInTrimmedLine)
        {
            int modified = 0;
            if (lineToExtend != null && extendBoundary != null)
            {
                Plane boundaryPlane = GetExtendBoundaryPlane(extendBoundary);
                if(boundaryPlane!=null)
                {
                    // Making the source line unbound lets a hit beyond its current ends be found,
                    // so the line can grow as well as shrink.
                    XYZ intPoint = BelveTra.Geometry.IntersectionUtils.CurvePlaneIntersection(
                        BelveTra.Geometry.LineUtils.MakeLineUnbound(lineToExtend),
                        boundaryPlane,
                        true
                        );
                    
                    if(intPoint!=null)
                    {
                        Line trimExtenedLine = null;
                        // With a picked point, the overload that takes it chooses the end to move;
                        // without one, the two-argument overload is used.
                        if (clickePointOnElementToExtendToRemainInTrimmedLine != null)
                        {
                            trimExtenedLine = BelveTra.Geometry.LineUtils.ExtendLineToPoint(lineToExtend, intPoint, clickePointOnElementToExtendToRemainInTrimmedLine, out modified);
                        }
                        else
                        {
                            trimExtenedLine = BelveTra.Geometry.LineUtils.ExtendLineToPoint(lineToExtend, intPoint);
                        }

                        return trimExtenedLine;
                    }
                }
            }
            
            return null;
        }

        private Plane GetExtendBoundaryPlane(Line exendToLine)
        {
            Plane plane = null;
            // Any exception while building the vector or plane is swallowed, so the method returns
            // null.
            try
            {
                XYZ perpendicularVectorToLine = BelveTra.Geometry.VectorUtils.GetPerpendicularVectorToCurveUp(exendToLine, XYZ.BasisZ);
                // A null or zero vector cannot span a plane, so the plane stays null and
                // TrimExtend returns null.
                if (perpendicularVectorToLine != null && !BelveTra.Geometry.VectorUtils.IsVectorsEqualAnySide(perpendicularVectorToLine, XYZ.Zero))
                {
                    plane = Plane.CreateByOriginAndBasis(exendToLine.GetEndPoint(0), perpendicularVectorToLine, exendToLine.Direction);
                }
            }
            catch
            {
            }

            return plane;
        }
    }
}
