/*
 * Measures diagonal elements and adds dimensions to the members that frame into them. Measure
 * first drops measurables rejected by the shared static filter and measures the rest with the base
 * length strategy. Then, for each structural framing element among them, it finds elements whose
 * location curve starts or ends on its own curve and builds a face measure for each from its
 * outside faces. It appends a length measurement at the point where the two location curves meet
 * to the first measurement returned. The side and line direction of those extra measurements
 * follow whether the element points toward the view's up direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils; 
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class DiagonalElementMeasurementStrategy : LengthMeasurementStrategy
    {
        /// <summary>
        /// Shared by every instance; when it is null, all measurables pass.
        /// </summary>
        public static Predicate<Element> AllowDiagonalElementsFilter;
        private readonly View _view;

        public DiagonalElementMeasurementStrategy(MeasureSide side, View view) : base(side)
        {
            _view = view;
        }

        public override IList<Measurement> Measure(IEnumerable<ElementMeasureBase> measurables)
        {
            List<ElementMeasureBase> toMeasure = new List<ElementMeasureBase>();

            foreach (ElementMeasureBase measurable in measurables)
            {
                // Measurables that are not ElementMeasure yield null here and still go to the
                // filter, so they are kept when no filter is set.
                Element element = GetMeasuredElement(measurable);

                if (!AllowDiagonal(element))
                {
                    continue;
                }

                toMeasure.Add(measurable);
            }

            IList<Measurement> measurements = base.Measure(toMeasure);

            foreach (ElementMeasureBase measurable in toMeasure)
            {
                Element element = GetMeasuredElement(measurable);

                // Only structural framing gets the extra dimensions; other kept elements are
                // measured by the base strategy alone.
                if (element == null || !CategoryUtils.IsElementOfCategory(element, BuiltInCategory.OST_StructuralFraming))
                {
                    continue;
                }

                List<Element> intersectingElements = GetIntersectingElements(element);

                if (!intersectingElements.Any())
                {
                    continue;
                }

                XYZ elementLocation = LocationUtils.GetVectorOfElementLocationCurve(element);
                // Side is Left when the element's location vector points toward the view's up
                // direction, as judged by IsVectorPointingToSide with 0 as its last argument, and
                // Right otherwise.
                MeasureSide side = MeasureSide.Left;

                bool alignment = elementLocation.IsVectorPointingToSide(_view.UpDirection, 0);

                if (!alignment)
                {
                    side = MeasureSide.Right;
                }

                bool isAdded = false;

                foreach (Element intersectingElement in intersectingElements)
                {
                    // Revolved faces are dropped before the face measure is built, so only the
                    // remaining outside faces can supply references.
                    IList<FaceAndTransfom> faces = InnerFacesParser.OutsideFaces(intersectingElement, _view)
                        .Where(f => !(f.Face is RevolvedFace)).ToList();

                    ElementMeasureFactoryHelper elementMeasureFactoryHelper = new ElementMeasureFactoryHelper(
                        new ElementOrLinkedElement(intersectingElement, _view.Document),
                        e => faces, _view.RightDirection, _view.UpDirection, _view.Document, _view);

                    ElementWithFaceMeasure
                        intersectingMeasureableElement = new ElementMeasureFactory().Create(elementMeasureFactoryHelper);

                    if (intersectingMeasureableElement == null)
                    {
                        continue;
                    }

                    // Each call measures one intersecting element, picking through
                    // GetHorizontalClosestToPoint the reference nearest to where the two location
                    // curves meet.
                    IList<Measurement> lists = new LengthMeasurementStrategy(side,
                        e => intersectingMeasureableElement.GetHorizontalClosestToPoint(
                            IntersectionUtils.GetCurvesIntersectionPoint(intersectingElement.GetLocationCurveCurve(),
                                element.GetLocationCurveCurve(), null)))
                        .Measure(new List<ElementMeasureBase> { intersectingMeasureableElement });

                    if (lists != null)
                    {
                        isAdded = true;
                        // Extra results are merged into the first measurement from the base
                        // strategy, which assumes base.Measure returned at least one.
                        measurements[0].AddRange(lists);
                    }
                }

                // The first measurement's line is reversed once for each Right-side element, after
                // all its intersecting members are merged, and only when something was added.
                if(!alignment && isAdded)
                    measurements[0].MeasureLine = measurements[0].MeasureLine.ReverseLine();
            }

            return measurements;
        }

        private bool AllowDiagonal(Element element)
        {
            if (AllowDiagonalElementsFilter != null)
            {
                return AllowDiagonalElementsFilter(element);
            }

            return true;
        }

        private static List<Element> GetIntersectingElements(Element element)
        {
            List<Element> intersectingElements = new List<Element>();
            // Bounding-box neighbours are narrowed to those whose location curve has its start or
            // end on this element's curve within 0.001. For example, a brace ending on the beam is
            // kept, while a member crossing it with both ends elsewhere is not.
            List<Element> intersectingByBoundingBox = element.GetElementsByBoundingBoxXYZ(true);
            Curve elementCurve = element.GetLocationCurveCurve();
            // An element without a location curve yields an empty list, which makes Measure skip
            // it.
            if (elementCurve != null)
            {
                foreach (Element intersecting in intersectingByBoundingBox)
                {
                    Curve intersectingCurve = intersecting.GetLocationCurveCurve();

                    if (intersectingCurve == null)
                    {
                        continue;
                    }

                    if (elementCurve.IsOnCurve(intersectingCurve.GetEndPoint(0), 0.001) ||
                        elementCurve.IsOnCurve(intersectingCurve.GetEndPoint(1), 0.001))
                    {
                        intersectingElements.Add(intersecting);
                    }
                }
            }

            return intersectingElements;
        }

        private static Element GetMeasuredElement(ElementMeasureBase measurable)
        {
            Element measure = null;
            if (measurable is ElementMeasure elementMeasure)
            {
                measure = elementMeasure.Element.Instance;
            }

            return measure;
        }
    }
}
