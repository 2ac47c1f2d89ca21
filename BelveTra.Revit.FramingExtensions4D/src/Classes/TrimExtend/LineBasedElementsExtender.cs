/*
 * Moves a line-based element so its location line meets another element's location line. It passes
 * both lines and the picked point to LineTrimExtendOnZPlane, then writes the returned line back as
 * the element's location curve.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.TrimExtend
{
    public class LineBasedElementsExtender
    {
        /// <summary>
        /// Extend element to make intersection with other element
        /// </summary>
        public bool TrimExtend(Element elementToExtend, Element extendBoundary, XYZ clickePointOnElementToExtendToRemainInTrimmedLine)
        {
            if (elementToExtend != null && extendBoundary != null)
            {
                Line trimmedSourceLine = new LineTrimExtendOnZPlane().TrimExtend(
                    BelveTra.Geometry.LocationUtils.GetLocationCurveLine(elementToExtend),
                    BelveTra.Geometry.LocationUtils.GetLocationCurveLine(extendBoundary),
                    clickePointOnElementToExtendToRemainInTrimmedLine
                    );
                if (trimmedSourceLine != null)
                {
                    return BelveTra.Geometry.LocationUtils.SetLocationCurveCurve(elementToExtend, trimmedSourceLine);
                }
            }

            // False when either element is null or no line could be built; otherwise it is the
            // result of writing the location.
            return false;
        }
    }
}
