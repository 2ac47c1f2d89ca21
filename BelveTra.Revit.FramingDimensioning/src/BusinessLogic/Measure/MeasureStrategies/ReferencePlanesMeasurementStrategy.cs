/*
 * Collects dimension references from the reference-plane lines of a family instance and its nested
 * elements, using the view, view plane and section setting held by the
 * ModelLineMeasurementStrategy base. GetModelLineReference runs Get on the host element, then on
 * each nested element, and joins the results. Get transforms each referenced line and projects its
 * direction onto the view plane. It keeps the lines parallel to the measure or view direction and
 * returns each kept line's midpoint paired with a reference converted for that element. Two
 * virtual hooks, MeasureOnlyMostDistantPlanes and GetReferencePlaneLines, let subclasses change
 * how many planes are kept and which lines count as reference planes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class ReferencePlanesMeasurementStrategy : ModelLineMeasurementStrategy
    {
        #region Constructor(s)

        public ReferencePlanesMeasurementStrategy(XYZ measureDirection, XYZ measureOrderDirection, View view = null, bool isMeasuringTotal = false, bool isSectionMeasurement = false) : base(measureDirection, measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        {
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Host references come first and nested ones follow. An exception in the host pass makes
        /// the whole result null, while a failure in the nested pass is swallowed and the host
        /// references are returned unchanged.
        /// </summary>
        protected override List<Tuple<XYZ, Reference>> GetModelLineReference(ElementMeasure measurable, XYZ measureDirection)
        {
            try
            {
                List<Tuple<XYZ, Reference>> references = Get(measurable, measureDirection, measurable.Element);

                if (measurable.NestedElements?.Any() ?? false)
                {
                    try
                    {
                        List<Tuple<XYZ, Reference>> nestedReferences =
                            measurable.NestedElements
                            .Select(x => Get(measurable, measureDirection, x))
                            .Where(x => x != null)
                            .SelectMany(x => x)
                            .ToList();

                        if (nestedReferences.Any())
                        {
                            // Get returns null when the host has no matching planes, so a list is
                            // created here to hold results that come only from nested elements.
                            if (references == null)
                                references = new List<Tuple<XYZ, Reference>>();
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
        /// Returns null when no line survives the filters or when any step throws.
        /// </summary>
        private List<Tuple<XYZ,Reference>> Get(ElementMeasure measurable, XYZ measureDirection, ElementOrLinkedElement element)
        {
            try
            {
                var fromElements = element.Instance as FamilyInstance;
                Transform linkTransform = null;
                var viewDirection = measurable.ViewDirection;
                var takeOnlyUsed = true;
                // Each line is paired with the link transform multiplied by its own transform, and
                // with its direction mapped through that combined transform and projected onto the
                // view plane. Lines without a Reference are dropped because they cannot be
                // dimensioned.
                var linkedTransform = element.GetLinkedTransform();
                var analyzedLines =
                    LineUtils.GetLinesAntTransformsAll(element.Instance, out linkTransform,
                        takeOnlyUsed, _view)
                        .Select(tp =>
                            Tuple.Create(tp.Item1, new Tuple<Transform, XYZ>(linkedTransform.Multiply(tp.Item2), GetProjectedDirection(linkedTransform.Multiply(tp.Item2).OfVector(tp.Item1.Direction), _viewPlane))))
                        .Where(x => x.Item1.Reference != null);

                var refs = GetReferencePlaneLines(analyzedLines, fromElements);

                var refsAndFaceNormals = new List<Tuple<Plane, Tuple<Line, Tuple<Transform, XYZ>>>>();
                foreach (var i in refs)
                {
                    var referencedLine = i.Item1.CreateTransformed(i.Item2.Item1) as Line;
                    // The plane contains the line and the view direction. A line parallel to the
                    // view direction gives a zero cross product, so no normal exists and the line
                    // is skipped.
                    var normal = referencedLine.Direction.CrossProduct(viewDirection);

                    if (VectorUtils.IsVectorsEqual(normal, XYZ.Zero))
                        continue;

                    var plane = PlaneUtils.NewPlane(normal, referencedLine.Origin);
                    refsAndFaceNormals.Add(new Tuple<Plane, Tuple<Line, Tuple<Transform, XYZ>>>(plane, i));
                }

                // Outside section measurement, lines whose projected direction is parallel to the
                // measure direction are preferred, and the view direction is the fallback. The
                // section branch below discards this result and reverses that priority.
                var referencesFilteredByMeasureDirection =
                    refsAndFaceNormals
                    .FindAll(l => measureDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);

                if (!referencesFilteredByMeasureDirection.Any())
                {

                    referencesFilteredByMeasureDirection =
                        refsAndFaceNormals
                        .FindAll(l => viewDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);
                }

                if (_isSectionMeasurement)
                {

                    referencesFilteredByMeasureDirection =
                        refsAndFaceNormals
                        .FindAll(l => viewDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);

                    if (!referencesFilteredByMeasureDirection.Any())
                    {

                        referencesFilteredByMeasureDirection =
                            refsAndFaceNormals
                            .FindAll(l => measureDirection.IsParallel(l.Item2.Item2.Item2) && l.Item2.Item1.Reference != null);
                    }
                }

                if (referencesFilteredByMeasureDirection.Any())
                {
                    // With more than two planes, they are ordered by transformed midpoint using a
                    // comparer built from the first plane's normal, and only the two ends of that
                    // order are kept. Four planes therefore become two references, while two or
                    // fewer are returned as they are.
                    if (referencesFilteredByMeasureDirection.Count > 2 && MeasureOnlyMostDistantPlanes())
                    {
                        referencesFilteredByMeasureDirection = referencesFilteredByMeasureDirection
                            .OrderBy(x => x.Item2.Item2.Item1.OfPoint(CurveUtils.GetMiddlePointOfCurve(x.Item2.Item1)),
                                new XYZ_ByDirectionComparer(referencesFilteredByMeasureDirection.First().Item1.Normal)).ToList();

                        referencesFilteredByMeasureDirection =
                            new List<Tuple<Plane, Tuple<Line, Tuple<Transform, XYZ>>>>()
                            { referencesFilteredByMeasureDirection.First(),
                              referencesFilteredByMeasureDirection.Last() };
                    }

                    var referenceConverter = element.GetReferenceConverter();

                    // Each result pairs the line's midpoint, mapped through the combined
                    // transform, with the line's reference passed through the element's converter.
                    return referencesFilteredByMeasureDirection.Select(x =>
                        Tuple.Create(x.Item2.Item2.Item1.OfPoint(CurveUtils.GetMiddlePointOfCurve(x.Item2.Item1))
                        , referenceConverter(x.Item2.Item1.Reference))).ToList();
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Overriding this to return false keeps every filtered plane instead of only the outermost
        /// two.
        /// </summary>
        protected virtual bool MeasureOnlyMostDistantPlanes()
        {
            return true;
        }
        /// <summary>
        /// Keeps the lines whose reference the family instance reports as a named reference plane.
        /// </summary>
        protected virtual List<Tuple<Line, Tuple<Transform, XYZ>>> GetReferencePlaneLines(IEnumerable<Tuple<Line, Tuple<Transform, XYZ>>> lines, FamilyInstance fi)
        {
            return 
                lines.Where(x => fi.GetReferenceType(x.Item1.Reference).IsNamedReferencePlane())
                           .ToList();
        }

        #endregion
    }
}
