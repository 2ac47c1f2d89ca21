/*
 * Derives side vectors for a DirectShape from the transform of the first GeometryInstance in its
 * geometry: BasisY becomes TableSide, BasisZ becomes Right with Left as its opposite, and BasisX
 * becomes FenceSideOp. Other elements, missing geometry, or geometry without an instance yield
 * null.
 */
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using BelveTra.Geometry;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class PositionVectorsCalculatorForDirectShape : IPositionVectorsCalculator
    {
        public PositionVectors Calculate(Element element, Transform t)
        {
                if (element is DirectShape directShape)
                {
                    // The geometry is read at the Fine detail level, and a null result ends in
                    // null.
                    GeometryElement geometryElement = GeometryObjectUtils.GetGeometryElement(directShape, null, true, false, ViewDetailLevel.Fine, null);

                    if (geometryElement != null)
                    {
                        // Only the first GeometryInstance counts, since the method returns from
                        // inside the loop; solids or other objects before it are passed over.
                        foreach (GeometryObject item in geometryElement)
                        {
                            if (item is GeometryInstance)
                            {
                                GeometryInstance geometryInstance = item as GeometryInstance;
                            
                                if(geometryInstance != null)
                                {
                               
                                    PositionVectors result = new PositionVectors();

                                    // The basis vectors are used as they come, without
                                    // normalizing.
                                    result.TableSide = geometryInstance.Transform.BasisY;
                                    result.TopSide = result.Back.Negate();
                                    result.Right = geometryInstance.Transform.BasisZ;
                                    result.Left = result.Right.Negate();
                                    result.FenceSideOp = geometryInstance.Transform.BasisX;
                                    result.FenceSide = result.Bottom.Negate();

                                    return result;
                                }
                            }
                        }
                    }
                }

            return null;
        }
    }
}
