/*
 * Works out where a girder runs between its two side beams for the chosen positioning mode.
 * Provide picks an origin point, a direction and a distance, then passes them to
 * CalculateInsertionLine. That method offsets the origin, builds a plane there perpendicular to
 * the direction, and cuts both side-beam location curves with it. The result holds either a bound
 * line between the two hits or an error message. The two transform helpers derive translations
 * from symbol parameters and the ridge boundary planes, and share no state with the rest.
 */
using Ac.Mui;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Enums;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.SideBeams;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.GirderLocation
{
    /// <summary>
    /// Same positioning modes as the formula-based provider, but distances are used unchanged, with
    /// no cut-offset, width or depth correction.
    /// </summary>
    public class GirderLocationCalculationProvider : IValueProvider<GirderInsertionData, GirderLocationCalculationResult>
    {
        private DocumentContainer _docH;

        public GirderLocationCalculationProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        public GirderLocationCalculationResult Provide(GirderInsertionData girderInsertionData)
        {
            switch (girderInsertionData.Position)
            {
                // The distance runs down from the top-plane origin along the negated normal. It is
                // used exactly as given.
                case PositionBy.VerticalDistanceFromTopRidge:
                    return CalculateInsertionLine(girderInsertionData, girderInsertionData.RidgeBoundary.TopPlane.Origin,
                        girderInsertionData.RidgeBoundary.TopPlane.Normal.Negate(), girderInsertionData.VerticalDistanceFromTopRidge);

                // The distance is measured from the end-plane origin along the negated end-plane
                // normal, so the girder moves away from the ridge end.
                case PositionBy.HorizontalDistanceFromTopRidge:
                    return CalculateInsertionLine(girderInsertionData, girderInsertionData.RidgeBoundary.EndPlane.Origin,
                        girderInsertionData.RidgeBoundary.EndPlane.Normal.Negate(), girderInsertionData.HorizontalDistanceFromTopRidge);

                case PositionBy.VerticalDistanceFromLevel:
                    // Unlike the formula-based variant, this mode moves up from the level point
                    // along the top-plane normal. It uses no sign test and no depth correction. A
                    // missing level counts as elevation 0.
                    return CalculateInsertionLine(girderInsertionData, new XYZ(0, 0, girderInsertionData.ReferenceLevel?.Elevation ?? 0),
                        girderInsertionData.RidgeBoundary.TopPlane.Normal, girderInsertionData.VerticalDistanceFromLevel);

                // The origin is the midpoint of a copy of the reference element's location curve.
                // This call runs outside any try block, so a failure here reaches the caller. The
                // end-plane normal is used without negation.
                case PositionBy.HorizontalDistanceFromElement:
                    return CalculateInsertionLine(girderInsertionData, LocationUtils.GetLocationCurveCurveAsCopy(girderInsertionData.ReferenceElement).GetMiddlePointOfCurve(),
                        girderInsertionData.RidgeBoundary.EndPlane.Normal, girderInsertionData.HorizontalDistanceFromElement);
            }
            // Any mode not listed yields null instead of an error result, so callers must check
            // for null as well as ErrorMessage.
            return null;
        }

        private GirderLocationCalculationResult CalculateInsertionLine(GirderInsertionData girderInsertionData, XYZ origin, XYZ direction, double distance)
        {
            try
            {
                // For example, origin (0, 0, 10), direction (0, 0, -1) and distance 2 give a
                // reference point of (0, 0, 8).
                XYZ refPoint = origin + direction * distance;
                Plane splittingPlane = PlaneUtils.NewPlane(direction, refPoint);
                // Both side beams are cut with the same plane, so the girder line lies in that
                // plane.
                var p1 = IntersectionUtils.CurvePlaneIntersection(girderInsertionData.SideBeams.FromBeam.LC, splittingPlane, false);
                var p2 = IntersectionUtils.CurvePlaneIntersection(girderInsertionData.SideBeams.ToBeam.LC, splittingPlane, false);
                // A line is built only when both beams are hit; one miss is enough to return the
                // localized message.
                if (p1 != null && p2 != null) return new GirderLocationCalculationResult() { LC = LineUtils.NewLineBound(p1, p2) };
                else return new GirderLocationCalculationResult() { ErrorMessage = Localization.GetString("messageRidgeByPredefinedOffsetDoesNotIntersectFromTo", "Invalid offset. Rafters end points could not be found by predefined parameters") };
            }
            catch (Exception e)
            {
                // The full exception text goes into the result, so failures are reported without
                // throwing.
                return new GirderLocationCalculationResult() { ErrorMessage = e.ToString() };
            }
        }

        /// <summary>
        /// For a sloped symbol, this shifts p along the top-plane normal by (B / 2) · tan(slope).
        /// Otherwise it returns identity.
        /// </summary>
        private Transform GetTransformForGirderTypeWithCutOffset(GirderInsertionData girderInsertionData, XYZ p)
        {
            if(girderInsertionData.GirderSymbol.GetParameterValueAsBooleanNotNullable("Sloped"))
            {
                double dstc = p.DistanceTo(ProjectionUtils.PointProjectionOnPlane(girderInsertionData.RidgeBoundary.TopPlane, p));
                double b = BeamUtils.GetB(girderInsertionData.GirderSymbol);
                // For example, B = 0.4 and a slope of 45° give r = 0.2 · 1 = 0.2, which is the
                // length of the shift along the top-plane normal.
                double r = (b / 2) * Math.Tan(girderInsertionData.Datum.SlopeAngle);
                XYZ newP = p + girderInsertionData.RidgeBoundary.TopPlane.Normal * r;
                return Transform.CreateTranslation(newP - p);
            }
            else return Transform.Identity;
        }


        /// <summary>
        /// Translates along the bottom-plane normal by the cut offset. A zero offset, by the
        /// equality test, gives identity.
        /// </summary>
        private Transform GetTransformForSlopedGirderType(GirderInsertionData girderInsertionData, XYZ p)
        {
            //ziskani a nastaveni offsetu jako parametr "Vertical Cut Offset"
            double cut = BeamCreator.GetCutOffset(girderInsertionData.GirderSymbol);
            if (!DoubleUtilities.IsDoublesEqual(0, cut))
            {
                // For example, a cut offset of 0.05 moves the point 0.05 along the bottom-plane
                // normal, and a negative offset moves it the opposite way.
                XYZ v = p + (girderInsertionData.RidgeBoundary.BottomPlane.Normal) * cut;
                return Transform.CreateTranslation(v - p);
            }
            else return Transform.Identity;
        }
    }
}
