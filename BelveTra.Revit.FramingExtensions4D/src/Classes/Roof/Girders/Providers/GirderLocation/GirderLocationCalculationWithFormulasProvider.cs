/*
 * Computes the line along which a girder is inserted between its two side beams. Provide turns the
 * chosen position mode into a start point, a direction and a distance. CalculateInsertionLine then
 * moves the point by that distance, builds a plane through it with the direction as normal, and
 * joins the points where the from and to beams' location curves cross that plane. Distances
 * measured from the top ridge plane are first adjusted by RecalculateDistance for the symbol's cut
 * offset and, for non-sloped symbols, its half width.
 */
using Ac.Mui;
using BelveTra.BimCore.Models.Parameters;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Enums;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Models;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.Parameters;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.SideBeams;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.SplitExtentions.Models;
using Autodesk.Revit.DB;
using System;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.GirderLocation
{
    public class GirderLocationCalculationWithFormulasProvider : IValueProvider<GirderInsertionData, GirderLocationCalculationResult>
    {
        private DocumentContainer _docH;

        public GirderLocationCalculationWithFormulasProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        public GirderLocationCalculationResult Provide(GirderInsertionData girderInsertionData)
        {
            switch (girderInsertionData.Position)
            {
                case PositionBy.VerticalDistanceFromTopRidge:
                    // Measured from the top plane origin against its normal, after the cut offset
                    // and width corrections.
                    return CalculateInsertionLine(girderInsertionData, girderInsertionData.RidgeBoundary.TopPlane.Origin,
                        girderInsertionData.RidgeBoundary.TopPlane.Normal.Negate(),
                        RecalculateDistance(girderInsertionData, girderInsertionData.VerticalDistanceFromTopRidge));

                case PositionBy.HorizontalDistanceFromTopRidge:
                    // The horizontal distance is used as given, measured from the end plane origin
                    // against its normal, with no corrections.
                    return CalculateInsertionLine(girderInsertionData, girderInsertionData.RidgeBoundary.EndPlane.Origin,
                        girderInsertionData.RidgeBoundary.EndPlane.Normal.Negate(), girderInsertionData.HorizontalDistanceFromTopRidge);

                case PositionBy.VerticalDistanceFromLevel:
                    // Starts at the reference level's elevation at X and Y zero; without a level,
                    // elevation 0 is used.
                    XYZ pnt = new XYZ(0, 0, girderInsertionData.ReferenceLevel?.Elevation ?? 0);
                    XYZ p = pnt + girderInsertionData.RidgeBoundary.TopPlane.Normal * girderInsertionData.VerticalDistanceFromLevel;
                    // The sign is -1 when p is reported in front of the top plane along its normal
                    // (tolerance 0.017), so dstc becomes a signed distance from that plane.
                    double sign = PlaneUtils.IsPointInFrontOfPlaneByNormal(p, girderInsertionData.RidgeBoundary.TopPlane, true, 0.017) ? -1 : 1;
                    double dstc = p.DistanceTo(ProjectionUtils.PointProjectionOnPlane(girderInsertionData.RidgeBoundary.TopPlane, p)) * sign;
                    ValueAndParamInfo d = ParametersWithValuesForInsertedGirderProvider.GetBeamSymbolD(_docH, girderInsertionData);
                    ValueAndParamInfo slopeAngle = ParametersWithValuesForInsertedGirderProvider.GetSlopeAngle(girderInsertionData, "Slope_Angle");
                    if (d != null && slopeAngle != null)
                    {
                        // Subtracts half the beam depth stretched by the slope, e.g. D = 0.5 at
                        // 60° gives 0.25 / cos 60° = 0.5. This step is skipped when either
                        // parameter is unavailable.
                        dstc -= ((double)d.Value / 2) / Math.Cos((double)slopeAngle.Value);
                    }
                    return CalculateInsertionLine(girderInsertionData, girderInsertionData.RidgeBoundary.TopPlane.Origin,
                        girderInsertionData.RidgeBoundary.TopPlane.Normal.Negate(), RecalculateDistance(girderInsertionData, dstc));

                case PositionBy.HorizontalDistanceFromElement:
                    // Measured from the midpoint of the reference element's location curve along
                    // the end plane normal, not its negation, and without corrections.
                    return CalculateInsertionLine(girderInsertionData, LocationUtils.GetLocationCurveCurveAsCopy(girderInsertionData.ReferenceElement).GetMiddlePointOfCurve(),
                        girderInsertionData.RidgeBoundary.EndPlane.Normal, girderInsertionData.HorizontalDistanceFromElement);
            }
            // Any other position mode yields null rather than a result carrying an error message.
            return null;
        }

        /// <summary>
        /// Gives the same correction that RecalculateDistance adds, but without a base distance:
        /// the cut offset, minus (b / 2) · tan(slope) for non-sloped symbols. For example, cut 0, b
        /// = 0.2 at 45° gives -0.1.
        /// </summary>
        public double GetOffsetDistance(GirderInsertionData girderInsertionData)
        {
            //ziskani a nastaveni offsetu jako parametr "Vertical Cut Offset" muze byt jak zaporny tak kladny
            double cut = BeamCreator.GetCutOffset(girderInsertionData.GirderSymbol);

            //pokud je symbol rovnobezny tak se meri od nejvyssiho bodu rafty - posunuti nahoru
            //pokud sloped = true tak se meri od osy rafty - posunuti dole podle elevace vrchu rafty
            if (!girderInsertionData.GirderSymbol.GetParameterValueAsBooleanNotNullable("Sloped"))
            {
                //posunuti o polovinu sirky v pripade ze symbol neni sloped
                double b = BeamUtils.GetB(girderInsertionData.GirderSymbol);
                double r = (b / 2) * Math.Tan(girderInsertionData.Datum.SlopeAngle);
                cut -= r;
            }
            
            return cut;
        }

        /// <summary>
        /// Example: distance 1.0 with cut 0.05 gives 1.05 for a sloped symbol; a non-sloped symbol
        /// with b = 0.2 at 45° further subtracts 0.1, giving 0.95.
        /// </summary>
        private double RecalculateDistance(GirderInsertionData girderInsertionData, double verticalDistanceFromTopRidge)
        {
            double distance = verticalDistanceFromTopRidge;
            //ziskani a nastaveni offsetu jako parametr "Vertical Cut Offset"
            double cut = BeamCreator.GetCutOffset(girderInsertionData.GirderSymbol);
            //vypocet jako offset
            distance += cut;

            //pokud je symbol rovnobezny tak se meri od nejvyssiho bodu rafty - posunuti nahoru
            //pokud sloped = true tak se meri od osy rafty - posunuti dole podle elevace vrchu rafty
            if (!girderInsertionData.GirderSymbol.GetParameterValueAsBooleanNotNullable("Sloped"))
            {
                //posunuti o polovinu sirky v pripade ze symbol neni sloped
                double b = BeamUtils.GetB(girderInsertionData.GirderSymbol);
                double r = (b / 2) * Math.Tan(girderInsertionData.Datum.SlopeAngle);
                distance -= r;
            }
            return distance;
        }

        private GirderLocationCalculationResult CalculateInsertionLine(GirderInsertionData girderInsertionData, XYZ origin, XYZ direction, double distance)
        {
            try
            {
                XYZ refPoint = origin + direction * distance;
                // The direction becomes the plane normal, so the cutting plane stands
                // perpendicular to the measuring direction.
                Plane splittingPlane = PlaneUtils.NewPlane(direction, refPoint);
                var p1 = IntersectionUtils.CurvePlaneIntersection(girderInsertionData.SideBeams.FromBeam.LC, splittingPlane, false);
                var p2 = IntersectionUtils.CurvePlaneIntersection(girderInsertionData.SideBeams.ToBeam.LC, splittingPlane, false);
                // Both side beams must cross the plane; otherwise a localized error message is
                // returned instead of a line.
                if (p1 != null && p2 != null) return new GirderLocationCalculationResult() { LC = LineUtils.NewLineBound(p1, p2) };
                else return new GirderLocationCalculationResult() { ErrorMessage = Localization.GetString("messageRidgeByPredefinedOffsetDoesNotIntersectFromTo", "Invalid offset. Rafters end points could not be found by predefined parameters") };
            }
            catch (Exception e)
            {
                // Exceptions, including any raised while building the line, are returned as text
                // in ErrorMessage rather than thrown.
                return new GirderLocationCalculationResult() { ErrorMessage = e.ToString() };
            }
        }
    }
}
