/*
 * Produces total diagonal dimensions spanning all references of the given elements. Measure
 * gathers every reference from every measurable and derives a measuring direction from the
 * view-relative horizontal and vertical directions. It then asks GetDiagonalTotalMeasurement for
 * one total per mode: bottom-to-top uses the vertical direction, top-to-bottom uses its negation,
 * and Both yields the two in that order. Each total keeps only the first and last reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.GeometryAnalyzer.GeometryParsers;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class DiagonalTotalElementsMeasurementStrategy : IMeasurementStrategy
    {
        private readonly MeasurementDetailsBase _measurementDetails;

        private readonly XYZ _horizontalDirectionByView;
        private readonly XYZ _verticalDirectionByView;

        public DiagonalTotalElementsMeasurementStrategy(MeasurementDetailsBase measurementDetails, XYZ horizontalDirectionByView, XYZ upByView)
        {
            _horizontalDirectionByView = horizontalDirectionByView;
            _verticalDirectionByView = upByView;
            _measurementDetails = measurementDetails;
        }

        public IList<Measurement> Measure(IEnumerable<ElementMeasureBase> measurables)
        {
            List<Measurement> measurements = new List<Measurement>();

            try
            {
                // A null reference list from any measurable makes this step throw; the empty catch
                // then returns an empty list.
                List<KeyValuePair<XYZ, Reference>> all = measurables.SelectMany(x => x.GetAllReferences()?.ToList()).ToList();

                // The cross product of the horizontal and vertical directions is normal to the
                // plane they span; it is passed to GetDiagonalTotalMeasurement as its upDir.
                XYZ directionForDiagonalMeasure = _horizontalDirectionByView.CrossProduct(_verticalDirectionByView).Normalize();
                XYZ directionForRightLineExtendsLeftLine = VectorUtils.GetVectorBetweenVectors(_horizontalDirectionByView, _verticalDirectionByView);

                if (_measurementDetails.TotalDiagonalDimensionMode == TotalDiagonalDimensionMode.Both ||
                    _measurementDetails.TotalDiagonalDimensionMode == TotalDiagonalDimensionMode.BottomToTop)
                {
                    measurements.Add(
                        GetDiagonalTotalMeasurement(directionForRightLineExtendsLeftLine, 
                            directionForDiagonalMeasure, all)
                        );
                }

                if (_measurementDetails.TotalDiagonalDimensionMode == TotalDiagonalDimensionMode.TopToBottom ||
                    _measurementDetails.TotalDiagonalDimensionMode == TotalDiagonalDimensionMode.Both)
                {
                    // Negating the vertical direction also flips the cross product, so the
                    // top-to-bottom total is built in the mirrored frame.
                    var inverted = _verticalDirectionByView.Negate();

                    directionForDiagonalMeasure = _horizontalDirectionByView.CrossProduct(inverted).Normalize();
                    directionForRightLineExtendsLeftLine = VectorUtils.GetVectorBetweenVectors(_horizontalDirectionByView, inverted);
                    
                measurements.Add(GetDiagonalTotalMeasurement(directionForRightLineExtendsLeftLine, 
                        directionForDiagonalMeasure, all));
                }

                // Totals that failed inside GetDiagonalTotalMeasurement come back null and are
                // removed here.
                measurements.RemoveAll(x => x == null);
            }
            catch { }

            return measurements;
        }

        private static Measurement GetDiagonalTotalMeasurement(XYZ diagonalDirection, XYZ upDir, List<KeyValuePair<XYZ, Reference>> all)
        {
            try
            {
                // All references are ordered in this scratch measurement. totalMeasurement, built
                // from its OrderDirection and Direction, copies only its FirstMeasure and
                // LastMeasure with their references.
                Measurement newMeasurement = new Measurement(diagonalDirection, 
                    diagonalDirection.CrossProduct(upDir).Normalize());

                all.ForEachExt(x => newMeasurement.Add(x.Key, x.Value));
                Measurement totalMeasurement = new Measurement(newMeasurement.OrderDirection, newMeasurement.Direction);
                totalMeasurement.Add(newMeasurement.FirstMeasure, newMeasurement[newMeasurement.FirstMeasure]);
                totalMeasurement.Add(newMeasurement.LastMeasure, newMeasurement[newMeasurement.LastMeasure]);

                // Projecting the last point onto the plane through the first point with normal
                // upDir keeps the measure line in that plane, so the line runs from the first
                // point toward the projected last one.
                newMeasurement.LastMeasureNonProjected = 
                    ProjectionUtils.PointProjectionOnPlane(PlaneUtils.NewPlane(upDir, 
                    newMeasurement.FirstMeasureNonProjected), newMeasurement.LastMeasureNonProjected);

                totalMeasurement.MeasureLine = LineUtils.NewLineUnbound(newMeasurement.FirstMeasureNonProjected, 
                    VectorUtils.GetVector(newMeasurement.FirstMeasureNonProjected, newMeasurement.LastMeasureNonProjected));               

                totalMeasurement.Tag = "DiagonalTotalInTab";
                totalMeasurement.SimplifiedDimensionPositionOnSide = BelveTra.WorkshopDrawings.TextNote.PositionType.Outside;

                return totalMeasurement;
            }
            catch { }

            // Reached only when building the total threw, so a failure gives null rather than a
            // partial total.
            return null;
        }
    }
}
