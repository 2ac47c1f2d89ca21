/*
 * Wraps a framing family instance together with an oriented box built once, in the constructor,
 * from the instance's location curve, face offsets and height. The stored box is then used to test
 * beam lines for intersection and to draw it into a document. Any failure while building, testing
 * or drawing is swallowed.
 */
using Autodesk.Revit.DB;

using BelveTra.Revit.Extentions.Calculate.Intersections;

using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

using BelveTra.Geometry;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Bounding
{
    public class OrientedBoundingBoxFromElement
    {
        /// <summary>
        /// Set only by the constructor; it is not recalculated if the element changes afterwards,
        /// and it is null if calculation failed.
        /// </summary>
        OrientedXYZBox _box;

        public FamilyInstance Element;

        public OrientedBoundingBoxFromElement(FamilyInstance element, bool isNotVerticalElement = false)
        {
            Element = element;
            _box = CalculateBox(element, isNotVerticalElement);
        }

        public OrientedXYZBox GetBox()
        {
            return _box;
        }


        /// <summary>
        /// Returns null when any step throws, for example when the element has no location curve.
        /// </summary>
        public OrientedXYZBox CalculateBox(FamilyInstance element, bool isNotVerticalElement = false)
        {
            OrientedXYZBox box = null;
            try
            {
                var pbeamBegPoint = LocationUtils.GetLocationCurveCurve(element).GetEndPoint(0);
                var pbeamEndPoint = LocationUtils.GetLocationCurveCurve(element).GetEndPoint(1);

                BeamOpenClosedFaceUtils.GetFaseSideOffset(element, out double offsetP, out double offsetN);
                double beamHeight = FramingBeamUtils.GetH(element);

                var v2 = LocationUtils.GetVectorOfElementLocationLine(element);

                // это мы ищем, какая у нас сторона для рёбер
                var rebro = v2.CrossProduct(element.FacingOrientation);

                // The two start points are offset along the facing direction by the positive and
                // negative face offsets, and the two end points along rebro by half the height
                // each way. For example, a height of 0.5 puts them 0.25 on either side of the end
                // point.
                box = new OrientedXYZBox(
                    pbeamBegPoint + element.FacingOrientation * offsetP,
                    pbeamBegPoint + element.FacingOrientation.Negate() * offsetN,
                    pbeamEndPoint + rebro * beamHeight / 2,
                    pbeamEndPoint + rebro.Negate() * beamHeight / 2,
                    element.FacingOrientation, rebro, isNotVerticalElement
                    );

               
            }
            catch
            {
            }

            return box;
        }


        /// <summary>
        /// Builds the four edge lines of a beam of type fs placed along line with the desired
        /// facing, then tests the line and those edges against the stored box. Any exception counts
        /// as no intersection.
        /// </summary>
        public bool IsIntersecting(Line line, FamilySymbol fs, XYZ desiredFacingOrienatation, bool includeIntersectionsOnEdge = true)
        {
            try
            {
                OrientedXyzBoxUtils.GetBeamLines(line, fs,
                                desiredFacingOrienatation,
                                out Line l1, out Line l2, out Line l3, out Line l4);

                return OrientedXyzBoxUtils.IsIntersectingBox(_box, line, l1, l2, l3, l4, includeIntersectionsOnEdge);
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Drawing errors are ignored, so a failed draw leaves the document unchanged by this call.
        /// </summary>
        public void Draw(Document doc)
        {
            try
            {
                _box.DrawBox(doc);
            }
            catch
            {
            }
        }



    }
}
