/*
 * Helpers that classify MeasureSide values and turn the open or solid face side of a structural
 * framing element into a concrete Left or Right. IsReferencePlanes tests membership in the seven
 * reference-plane sides. IsSolidFacesSide decides whether GetCalculatedMeasureSide converts a side
 * at all.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations
{
    public static class MeasureSideUtils
    {
        public static bool IsReferencePlanes(this MeasureSide side)
        {
            return
                side == MeasureSide.MostOutsideReferencePlanes ||
                side == MeasureSide.CenterReferencePlanes ||
                side == MeasureSide.LeftReferencePlane ||
                side == MeasureSide.RightReferencePlane ||
                side == MeasureSide.BottomReferencePlane ||
                side == MeasureSide.TopReferencePlane ||
                side == MeasureSide.SdimReferencePlane;
        }

        /// <summary>
        /// Returns more appropriate for concrete <see cref="ElementMeasure"/> <see cref="MeasureSide"/>
        /// </summary>
        /// <param name="measurement">Measured <see cref="ElementMeasure"/> for which we should determine <see cref="MeasureSide"/></param>
        /// <param name="side">Side given by settings</param>
        /// <param name="measurementDirection">Direction in which we are caring about measurement</param>
        public static MeasureSide GetCalculatedMeasureSide(this ElementMeasure measurement, MeasureSide side, XYZ measurementDirection)
        {
            try
            {
                // Only OpenFaceSide or SolidFaceSide on a structural framing element is converted.
                // Any other side, a null measurement or an element of another category falls
                // through and returns side unchanged.
                if (side.IsSolidFacesSide() && 
                    measurement != null &&
                    ElementUtils.CategoryUtils.IsElementOfCategory(
                        measurement.Element.Instance,
                        BuiltInCategory.OST_StructuralFraming
                    )
                )
                {
                    var orientationForFoundationPlane =
                        measurement.Element?.TransformVectorFromLinkedIfNeeded(
                            (measurement.Element.Instance as FamilyInstance)
                            .GetFacingOrientation()
                        );
                    // The two face sides map to opposite results. When the facing orientation
                    // points to the side of measurementDirection, OpenFaceSide becomes Left and
                    // SolidFaceSide becomes Right. Otherwise OpenFaceSide becomes Right and
                    // SolidFaceSide becomes Left.
                    if (orientationForFoundationPlane.IsVectorPointingToSide(measurementDirection))
                    {
                        if (side == MeasureSide.OpenFaceSide)
                        {
                            return MeasureSide.Left;
                        }
                        return MeasureSide.Right;
                    }

                    if (side == MeasureSide.OpenFaceSide)
                    {
                        return MeasureSide.Right;
                    }
                    return MeasureSide.Left;
                }
            }
            catch
            {
            }
            // Any exception thrown during the checks is swallowed, and the requested side is
            // returned as given.
            return side;
        }

        public static bool IsSolidFacesSide(this MeasureSide side)
        {
            return side == MeasureSide.OpenFaceSide || side == MeasureSide.SolidFaceSide;
        }
    }
}
