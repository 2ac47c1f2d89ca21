/*
 * Gathers dimension references from the model lines (not reference planes) inside a family
 * instance and its nested elements, and pairs each reference with the midpoint of its line in
 * model coordinates. Get moves each line into model space through the linked and line transforms
 * and records its direction projected onto the view plane. Lines that run along the view direction
 * are dropped. The rest are matched against the measure direction first and the view direction as
 * a fallback, with that order reversed for section measurements, and any failure ends in null
 * rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class AllLinesPerpendicularToMeasureDirectionExceptPerpendicularToViewAndReferencePlanes : ModelLineMeasurementStrategy
    {
        public AllLinesPerpendicularToMeasureDirectionExceptPerpendicularToViewAndReferencePlanes(
            XYZ measureDirection, XYZ measureOrderDirection, View view = null, bool isMeasuringTotal = false,
            bool isSectionMeasurement = false)
            : base(measureDirection, measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        {
        }

        /// <summary>
        /// Host results come first, followed by those of each nested element; a failure while
        /// gathering nested references keeps the host list, while a failure elsewhere returns null.
        /// </summary>
        protected override List<Tuple<XYZ, Reference>> GetModelLineReference(ElementMeasure measurable, XYZ measureDirection)
        {
            try
            {
                var references = Get(measurable, measureDirection, measurable.Element);

                if (measurable.NestedElements?.Any() ?? false)
                {
                    try
                    {
                        var nestedReferences =
                            measurable.NestedElements
                                .Select(x => Get(measurable, measureDirection, x)).Where(x => x != null).SelectMany(x => x)
                                .ToList();
                        if (nestedReferences.Any())
                        {
                            // The host may yield null while its nested elements still give
                            // references, so a list is created to hold them.
                            if (references == null)
                            {
                                references = new List<Tuple<XYZ, Reference>>();
                            }

                            references.AddRange(nestedReferences);
                        }
                    }
                    catch
                    {
                    }
                }

                return references;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Returns null when nothing matches or any step throws, and never an empty list.
        /// </summary>
        private List<Tuple<XYZ, Reference>> Get(
            ElementMeasure measurable, XYZ measureDirection, ElementOrLinkedElement element)
        {
            try
            {
                var fi = element.Instance as FamilyInstance;
                Transform transform;
                var viewDirection = measurable.ViewDirection;
                var setIsParallel = true;
                var elementTransform = element.GetLinkedTransform();
                // Each item keeps the line, its combined transform and its projected direction;
                // for example, in an instance rotated 90 degrees about Z, a line along local X
                // points along world Y before projection, so it can match a measure direction of
                // Y.
                var lines = LineUtils
                    .GetLinesAntTransformsAll(element.Instance, out transform, setIsParallel, _view)
                    .Select(tp =>
                        Tuple.Create(tp.Item1,
                            new Tuple<Transform, XYZ>(elementTransform.Multiply(tp.Item2),
                                GetProjectedDirection(
                                    elementTransform.Multiply(tp.Item2).OfVector(tp.Item1.Direction),
                                    _viewPlane)))
                    )
                    .Where(x => x.Item1.Reference != null);
                
                var enumerable = lines.ToList();
                var perpendicularEnumerable = enumerable
                    .Where(x => fi.GetReferenceType(x.Item1.Reference).IsModelLineInFamilyAndNotReferencePlane());

                var perpendicularLines = perpendicularEnumerable.ToList();

                var planes = new List<Tuple<Plane, Tuple<Line, Tuple<Transform, XYZ>>>>();
                foreach (var tuple in perpendicularLines)
                {
                    // The line is moved into model coordinates so that its direction can be
                    // compared with the view direction.
                    var curve = (Line) tuple.Item1.CreateTransformed(tuple.Item2.Item1);
                    var crossProduct = curve.Direction.CrossProduct(viewDirection);
                    // A zero cross product means the line runs along the view direction, for
                    // example (0,0,1) against (0,0,-1), so it has no extent to measure in the
                    // view.
                    if (VectorUtils.IsVectorsEqual(crossProduct, XYZ.Zero))
                        continue;
                    var plane = PlaneUtils.NewPlane(crossProduct,
                        curve.Origin);
                    planes.Add(new Tuple<Plane, Tuple<Line, Tuple<Transform, XYZ>>>(plane, tuple));
                }

                var findedPlanes = planes.FindAll(l => measureDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);
                if (!findedPlanes.Any())
                {
                    findedPlanes = planes.FindAll(l => viewDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);
                }

                // For sections the lists chosen above are replaced: lines along the view direction
                // are preferred, and the measure direction is the fallback.
                if (_isSectionMeasurement)
                {
                    findedPlanes = planes.FindAll(l => viewDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);
                    if (!findedPlanes.Any())
                    {
                        findedPlanes = planes.FindAll(l => measureDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);
                    }
                }
                
                if (findedPlanes.Any())
                {
                    var referenceConverter = element.GetReferenceConverter();
                    // The line itself is still in local coordinates, so its midpoint is mapped
                    // through the stored transform, and the reference goes through the element's
                    // converter.
                    return findedPlanes.Select(x =>
                            new Tuple<XYZ, Reference>((x.Item2.Item2.Item1).OfPoint(CurveUtils.GetMiddlePointOfCurve(x.Item2.Item1)),
                                referenceConverter((x.Item2.Item1.Reference)))
                        )
                        .ToList();
                }
            }
            catch
            {
            }

            return null;
        }
    }
}
