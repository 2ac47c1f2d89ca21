/*
 * Builds one dimension measurement per element in a view from its left and right extremes and,
 * optionally, its location line. Measure splits the input into elements with at least one length,
 * width or height curve and elements with none. The first group is wrapped in an
 * ElementsSystemMeasure built from the right and up directions, and each inner element goes
 * through OrderDimensionLines. The second group goes to the fallback strategy. OrderDimensionLines
 * picks a line to order along, collects points each tied to a reference rule, and projects every
 * point that yields a reference onto a plane through the system center.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    /// <summary>
    /// Strategy to measure elements in given view based to view vertical side.
    /// Sort direction is perpendicalr to given direction and distance from/ton given point calculated
    /// based on specific side strategy for each element
    /// </summary>
    public class ViewMeasurmentStrategy : IMeasurementStrategy
    {
        /// <summary>
        /// Normalized right and up directions, used only to set up the ElementsSystemMeasure.
        /// </summary>
        readonly Autodesk.Revit.DB.XYZ _rightDirection;
        readonly Autodesk.Revit.DB.XYZ _upDirection;
        /// <summary>
        /// Measure direction for each Measurement and the line whose direction orders the points;
        /// both are stored as given, without normalizing.
        /// </summary>
        protected readonly Autodesk.Revit.DB.XYZ _rightDirectionByView; 
        protected readonly Autodesk.Revit.DB.Line _upByView;
        /// <summary>
        /// Receives every element without dimension curves; the shorter constructor supplies
        /// EmptyMeasurementStrategy.
        /// </summary>
        readonly IMeasurementStrategy _onEmptyMeasurablesStrategy;




        /// <summary>
        /// These rule and comparer fields are created in Initialize, after the constructor has
        /// stored the view and the view-based directions.
        /// </summary>
        IEqualityComparer<Autodesk.Revit.DB.XYZ> _pointEqualityComparer;
        IMeasureReferenceRule _standardMeasureReferenceRule;
        IMeasureReferenceRule _locationLineMeasureReferenceRule;
        Autodesk.Revit.DB.View _view;

        /// <summary>
        /// Flags checked separately: LocationLine adds a center point, and Left and Right add line
        /// end points.
        /// </summary>
        MeasureSide _measureFromSide;

        /// <summary>Default strategy constructor</summary>
        /// <param name="rightDirection">Right direction of view</param>
        /// <param name="upDirection">Up direction of view</param> 
        public ViewMeasurmentStrategy(MeasurementDetails details, Autodesk.Revit.DB.View view, Autodesk.Revit.DB.XYZ rightDirection, Autodesk.Revit.DB.XYZ upDirection, Autodesk.Revit.DB.XYZ rightDirectionByView, Autodesk.Revit.DB.Line upByView) :
            this(details.MeasurementsSide, view, rightDirection, upDirection, rightDirectionByView, upByView, new EmptyMeasurementStrategy())
        {
        }

        /// <summary>
        /// Rejects zero right or up directions and null view-based directions, then stores the
        /// values and calls Initialize, which reads _rightDirectionByView, _upByView and _view and
        /// so must come last.
        /// </summary>
        public ViewMeasurmentStrategy(MeasureSide measureFromSide, Autodesk.Revit.DB.View view, XYZ rightDirection, XYZ upDirection, XYZ rightDirectionByView, Autodesk.Revit.DB.Line upByView, IMeasurementStrategy onEmptyMeasurablesStrategy)
        {
            _view = view;
            if (rightDirection.IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.Zero) || upDirection.IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.Zero))
            {
                throw new ArgumentException("Direction cannot be zero");
            }

            if (rightDirection == null)
            {
                throw new ArgumentNullException("rightDirection");
            }

            if (upDirection == null)
            {
                throw new ArgumentNullException("upDirection");
            }

            if (rightDirectionByView == null)
            {
                throw new ArgumentNullException("rightByView");
            }

            if (upByView == null)
            {
                throw new ArgumentNullException("upByView");
            }

            _rightDirection = rightDirection.Normalize();
            _upDirection = upDirection.Normalize();
            _rightDirectionByView = rightDirectionByView;
            _upByView = upByView;
            _measureFromSide = measureFromSide;
            _onEmptyMeasurablesStrategy = onEmptyMeasurablesStrategy;
            Initialize();
        }

        /// <summary>
        /// Get total measurements
        /// </summary>
        /// <param name="measurables">Measurables for which total meaurements needs to be calculated</param>
        /// <returns>Total measurement</returns>
        public virtual IList<Measurement> Measure(IEnumerable<ElementMeasureBase> measurables)
        {
            // Each element lands in exactly one group; both queries are deferred, so the curves
            // are checked again on each enumeration.
            var dimensionLinesMesurables = measurables.Where(m => HasAnyDimensionLine(m));
            var nonDimensionLinesMesurables = measurables.Where(m => !HasAnyDimensionLine(m));

            var measurements = new List<Measurement>();

            // Skipped when no element has curves, so no system measure is built from an empty set.
            if (dimensionLinesMesurables.Any())
            {
                // Transform to system measure
                var systemMeasure = new ElementsSystemMeasure(dimensionLinesMesurables, _rightDirection, _upDirection);
                measurements.AddRange(MeasureDimensionLine(systemMeasure, _measureFromSide, _rightDirectionByView, _upByView));
            }

            // The fallback runs even on an empty sequence, and its results are appended after the
            // dimension-line ones.
            measurements.AddRange(_onEmptyMeasurablesStrategy.Measure(nonDimensionLinesMesurables));
            return measurements;
        }

        IList<Measurement> MeasureDimensionLine(ElementMeasureBase measureSystem, MeasureSide measureSide, XYZ measureDirection, Autodesk.Revit.DB.Line measureOrderLine)
        {
            // Every point of every element is projected onto this plane through the system center,
            // normal to the system view direction, so all points share one level.
            var levelPlane = PlaneUtils.NewPlane(measureSystem.ViewDirection, measureSystem.Center);
            var result = new List<Measurement>();
            foreach (ElementMeasure elementMeasurable in measureSystem.GetInnerMeasurables())
            {
                var innerRebarTotalMeasurement = OrderDimensionLines(elementMeasurable, measureSide, measureDirection, levelPlane, measureOrderLine);
                // Elements for which no reference was found have zero segments and are left out.
                if (innerRebarTotalMeasurement.TotalSegements > 0)
                {
                    result.Add(innerRebarTotalMeasurement);
                }
            }

            return result;
        }

        Measurement OrderDimensionLines(ElementMeasure measurable, MeasureSide measureSide, XYZ measureDirection, Plane levelPlane, Autodesk.Revit.DB.Line tempOrderLine)
        {
            var measurement = new Measurement(tempOrderLine.Direction, measureDirection);
            var references = new Dictionary<XYZ, IMeasureReferenceRule>();

            // Starts from the element's own dimension line parallel to the order direction; when
            // the element HasMeasures, a line spanning its farthest points replaces it.
            var orderLine = measurable.ParallelDimensionLineToDirection(tempOrderLine.Direction);
            if (measurable.HasMeasures)
            {
                orderLine = GetLineMeasurable(measurable, tempOrderLine.Direction);
            }

            // The line is reversed when its direction differs from the order direction, so that
            // end point 0 and end point 1 map consistently to the Left and Right flags; e.g. order
            // (1,0,0) and line (-1,0,0) leads to a reversal.
            if (orderLine != null && !_pointEqualityComparer.Equals(orderLine.Direction, tempOrderLine.Direction))
            {
                orderLine = orderLine.ReverseLine();
            }    

            if (measureSide.HasFlag(MeasureSide.LocationLine))
            {
                // The location-line point is end point 1 of the projected location line, or the
                // element center when there is none.
                var measurePoint = measurable.LocationLineProjected != null ? measurable.LocationLineProjected.GetEndPoint(1) : measurable.Center;
                var measurePointOrdered = orderLine != null ? orderLine.GetPointProjected(measurePoint) : measurePoint;
                references.Add(measurePoint, _locationLineMeasureReferenceRule);
                
            }

            if (orderLine != null)
            {
                // Turns the requested side into Left and/or Right for this element and order
                // direction.
                var calculatedMeasureSide = measurable.GetCalculatedMeasureSide(measureSide, tempOrderLine.Direction);
                if (calculatedMeasureSide.HasFlag(MeasureSide.Left))
                {
                    references.Add(orderLine.GetEndPoint(0), _standardMeasureReferenceRule);
                }

                if (calculatedMeasureSide.HasFlag(MeasureSide.Right))
                {
                    references.Add(orderLine.GetEndPoint(1), _standardMeasureReferenceRule);
                }
            }

            // Transform vimensions to selected direction line
            references.ForEachExt(kvp =>
            {
                // Each point becomes a unit direction from the order line's center, telling the
                // rule which end to look at; e.g. for a line from (0,0,0) to (4,0,0), the point
                // (4,0,0) gives (1,0,0) and (0,0,0) gives (-1,0,0). Without an order line it is
                // null.
                var measureOrderPoint = orderLine != null ? (kvp.Key - orderLine.Center()).Normalize() : null;
                var reference = kvp.Value.GetReference(measurable, measureDirection, measureOrderPoint);
                // Points whose rule finds no reference add nothing to the measurement.
                if (reference != null)
                {
                    measurement.Add(levelPlane.Project(kvp.Key), reference);
                }
            });

            return measurement;
        }

        Autodesk.Revit.DB.Line GetLineMeasurable(ElementMeasure measurable, XYZ direction)
        {
            // The farthest points along +direction and -direction are projected onto an unbound
            // line through the center, giving the element's extent along that direction.
            var line = Autodesk.Revit.DB.Line.CreateUnbound(measurable.Center, direction);
            var point1 = line.GetPointProjected(measurable.GetFarestPoint(direction));
            var point2 = line.GetPointProjected(measurable.GetFarestPoint(-direction));
            // A zero-length extent gives null, so the caller adds no Left or Right points.
            return _pointEqualityComparer.Equals(point1, point2) ? null : Autodesk.Revit.DB.Line.CreateBound(point1, point2);
        }

        bool HasAnyDimensionLine(ElementMeasureBase measurable)
        {
            var lines = new bool[] { measurable.LengthCurve != null, measurable.WidthCurve != null, measurable.HeightCurve != null };
            return lines.Count(b => b) > 0;
        }

        void Initialize()
        {
            // The normal is right-by-view × up-by-view and the plane passes through the origin,
            // which lets LocationLineMeasureReferenceRule project direction vectors onto it
            // directly.
            var levelPlane = PlaneUtils.NewPlane(_rightDirectionByView.CrossProduct(_upByView.Direction), Autodesk.Revit.DB.XYZ.Zero);
            _pointEqualityComparer = new PointEqualityComparer();
            _standardMeasureReferenceRule = new StandardMeasureReferenceRule();
            _locationLineMeasureReferenceRule = new LocationLineMeasureReferenceRule(levelPlane, _view);
        }
    }
}
