/*
 * Treats a group of element measures as one measurable whole. The children are kept in a list and
 * exposed through a read-only view. Each geometric query (vertexes, references, curve ends,
 * farthest point or side along a direction) is answered by walking the children and combining what
 * they return. The constructor fills the list before it calls Initialize.
 * FilterOutElementsWithExcludeFromTotals calls ConstructorInit and Initialize again after it
 * removes children, so whatever the base class sets up there reflects the current set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Compasrison;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.ModelInterfaces;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class ElementsSystemMeasure : ElementMeasureBase
    {
        /// <summary>
        /// Backing list for MeasureElements; Add and the filter change it, while callers only see
        /// the read-only wrapper.
        /// </summary>
        private List<ElementMeasureBase> _measureElements;

        /// <summary>
        /// Converts each Revit element into a face measure with measureProvider and passes the
        /// resulting sequence to the main constructor.
        /// </summary>
        public ElementsSystemMeasure(IEnumerable<Element> elements, Func<Element, ElementWithFaceMeasure> measureProvider, XYZ viewX, XYZ viewY)
            : this(elements.Select(e => measureProvider(e)), viewX, viewY)
        {
        }

        public ElementsSystemMeasure(IEnumerable<ElementMeasureBase> measureElements, XYZ viewX, XYZ viewY) : base(viewX, viewY)
        {
            // A system with no children is rejected: null and empty input both raise
            // ArgumentException instead of producing an empty system.
            if (measureElements == null || !measureElements.Any())
            {
                throw new ArgumentException("Count of elements must be greater than 0");
            }

            _measureElements = new List<ElementMeasureBase>();
            // The children must be in place before Initialize, because the overrides below iterate
            // MeasureElements and would fail on a null collection.
            Add(measureElements);
            Initialize();
        }

        public ReadOnlyCollection<ElementMeasureBase> MeasureElements { get; private set; }

        /// <summary>
        /// Flattens the tree: each child contributes its own inner measurables, so a nested system
        /// yields the leaf measures of its children rather than itself.
        /// </summary>
        public override IEnumerable<ElementMeasure> GetInnerMeasurables()
        {
            foreach (var elementMeasureBase in MeasureElements)
            {
                foreach (var innerMeasureable in elementMeasureBase.GetInnerMeasurables())
                {
                    yield return innerMeasureable;
                }
            }
        }

        /// <summary>
        /// Appends the children and refreshes the read-only MeasureElements view over the backing
        /// list.
        /// </summary>
        public void Add(IEnumerable<ElementMeasureBase> measurables)
        {
            _measureElements.AddRange(measurables);
            MeasureElements = _measureElements.AsReadOnly();
        }

        public void Add(ElementMeasureBase measurable)
        {
            Add(new[] {measurable});
        }

        public void FilterOutElementsWithExcludeFromTotals()
        {
            try
            {
                // Removes only ElementWithFaceMeasure children whose element has the boolean
                // parameter "Exclude from Total Measure" set, or whose element's super component
                // (taken as a FamilyInstance) has it set; other measure types stay.
                int removedCount = _measureElements.RemoveAll(x => (x is ElementWithFaceMeasure) && 
                                                                   (((x as ElementWithFaceMeasure).Element.Instance).GetParameterValueAsBooleanNotNullableInstanceOrType("Exclude from Total Measure") || 
                                                                    ((x as ElementWithFaceMeasure).Element.Instance as FamilyInstance).GetSuperComponentFromElement().GetParameterValueAsBooleanNotNullableInstanceOrType( "Exclude from Total Measure")));
                // Re-initialization runs only when something was removed, so an unchanged set
                // keeps its existing derived state.
                if (removedCount > 0)
                {
                    MeasureElements = _measureElements.AsReadOnly();
                    ConstructorInit();
                    Initialize();
                }
            }
            catch
            {
            }
        }

        public override Curve GetLocationCurve()
        {
            return LengthCurve;
        }

        /// <summary>
        /// Starts with Left as the candidate and scans the side elements. Each one's farthest point
        /// is projected onto an unbound line along direction and compared with the current best.
        /// Because the test is strictly greater-than, a tie keeps the earlier candidate, with Left
        /// first.
        /// </summary>
        public override ElementWithFaceMeasure GetFarestSide(XYZ direction)
        {
            IComparer<XYZ> comparer = new PointOrderComparer(direction);
            Line heightCurve = Line.CreateUnbound(XYZ.Zero, direction);
            ElementWithFaceMeasure elementWithFaceMeasure = Left;
            XYZ left = elementWithFaceMeasure.GetFarestPoint(direction);
            XYZ leftProjected = heightCurve.GetPointProjected(left);
            foreach (ElementWithFaceMeasure sideElement in GetSideElements())
            {
                XYZ right = sideElement.GetFarestPoint(direction);
                XYZ rightProjected = heightCurve.GetPointProjected(right);
                if (comparer.Compare(rightProjected, leftProjected) > 0)
                {
                    left = right;
                    leftProjected = rightProjected;
                    elementWithFaceMeasure = sideElement;
                }
            }

            return elementWithFaceMeasure;
        }

        /// <summary>
        /// Same scan as GetFarestSide, but returns the winning point instead of its element; the
        /// comparison uses projected points, while the point returned is the unprojected farthest
        /// point.
        /// </summary>
        public override XYZ GetFarestPoint(XYZ direction)
        {
            IComparer<XYZ> comparer = new PointOrderComparer(direction);
            Line heightCurve = Line.CreateUnbound(XYZ.Zero, direction);
            XYZ left = Left.GetFarestPoint(direction);
            XYZ leftProjected = heightCurve.GetPointProjected(left);
            foreach (ElementWithFaceMeasure sideElement in GetSideElements())
            {
                XYZ right = sideElement.GetFarestPoint(direction);
                XYZ rightProjected = heightCurve.GetPointProjected(right);
                if (comparer.Compare(rightProjected, leftProjected) > 0)
                {
                    left = right;
                    leftProjected = rightProjected;
                }
            }

            return left;
        }

        public override IEnumerable<XYZ> GetAllVertexes()
        {
            // Preallocates eight slots per child; the list still grows if children return more.
            var vertexes = new List<XYZ>(MeasureElements.Count * 8);
            foreach (ElementMeasureBase measureElement in MeasureElements)
            {
                vertexes.AddRange(measureElement.GetAllVertexes());
            }

            return vertexes;
        }

        /// <summary>
        /// Merges the children's reference maps. When two children report the same point key, the
        /// first child's reference is kept and later ones are dropped, so the order of
        /// MeasureElements decides which reference wins.
        /// </summary>
        public override IReadOnlyDictionary<XYZ, Reference> GetAllReferences()
        {
            var references = new Dictionary<XYZ, Reference>();

            foreach (ElementMeasureBase measureElement in MeasureElements)
            {
                foreach (KeyValuePair<XYZ, Reference> reference in measureElement.GetAllReferences())
                {
                    if (!references.ContainsKey(reference.Key))
                    {
                        references.Add(reference.Key, reference.Value);
                    }
                }
            }

            return references;
        }

        /// <summary>
        /// A system has no opening measurement of its own; callers receive null.
        /// </summary>
        public override Measurement GetOpeningMeasurements()
        {
            return null;
        }

        /// <summary>
        /// Yields both ends of each child's height curve, lazily and in child order; the length and
        /// width variants below do the same with their curves.
        /// </summary>
        protected override IEnumerable<XYZ> GetHeightVertexes()
        {
            foreach (IMeasurable measureElement in MeasureElements)
            {
                foreach (XYZ point in measureElement.HeightCurve.GetEnds())
                {
                    yield return point;
                }
            }
        }

        protected override IEnumerable<XYZ> GetLengthVertexes()
        {
            foreach (IMeasurable measureElement in MeasureElements)
            {
                foreach (XYZ point in measureElement.LengthCurve.GetEnds())
                {
                    yield return point;
                }
            }
        }

        protected override IEnumerable<XYZ> GetWidthVertexes()
        {
            foreach (IMeasurable measureElement in MeasureElements)
            {
                foreach (XYZ point in measureElement.WidthCurve.GetEnds())
                {
                    yield return point;
                }
            }
        }
    }
}
