/*
 * A collection of Revit ISelectionFilter implementations for interactive picking. During a pick,
 * Revit asks AllowElement about each candidate element and AllowReference about each sub-element
 * reference. Most classes test one thing about the element: its category, its runtime type, its
 * location curve, an id list, a delegate or its rebar host data. DistinctElementFiler,
 * NestedSelectionFilter, LogicalOrSelectionFilter, LogicalAndSelectionFilter and
 * InverseSelectionFilter wrap other filters, so they can be nested into compound rules. Several
 * classes catch every exception and report it as a rejection, while the logical, inverse and rebar
 * filters let exceptions reach the caller.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI.Selection;
using BelveTra.Geometry;
using System;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.ElementUtils
{
    namespace SelectionFilter
    {
        /// <summary>
        /// Accepts an element only if the optional inner filter accepts it and its UniqueId is not
        /// in the exclusion list. Every reference is accepted.
        /// </summary>
        public class DistinctElementFiler : ISelectionFilter
        {
            private ISelectionFilter _selectionFilter;
            /// <summary>
            /// When the constructor receives a non-null list, it keeps that same list object, so
            /// ids the caller adds to it later are excluded too.
            /// </summary>
            public List<string> UniqueIds = new List<string>();

            public DistinctElementFiler(List<string> exludeIds, ISelectionFilter selectionFilter)
            {
                // A null list leaves the empty default, so nothing is excluded by id.
                if (exludeIds != null)
                    UniqueIds = exludeIds;

                _selectionFilter = selectionFilter;
            }

            public bool AllowElement(Element elem)
            {
                try
                {
                    // The inner filter runs first. A null inner filter adds no condition.
                    if (_selectionFilter != null)
                        if (!_selectionFilter.AllowElement(elem))
                            return false;

                    // The ids are matched case-insensitively by lowering both sides on every call.
                    // For example, the entry "ABC" and an element whose UniqueId is "abc" match,
                    // so the element falls through to false.
                    if (!UniqueIds.Any(guid => guid.ToLower() == elem.UniqueId.ToLower()))
                        return true;
                }
                catch { }

                // Reached when the id matches, or when anything above throws. A null element or a
                // null entry in the list ends up here as a rejection.
                return false;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return true;
            }
        }

        /// <summary>
        /// Accepts any non-null element that has a category, and accepts every reference.
        /// </summary>
        public class ElementFiler : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                try
                {
                    if (elem?.Category != null)
                        return true;
                }
                catch { }

                return false;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return true;
            }
        }

        /// <summary>
        /// Forwards the element test to the wrapped filter. Every reference is rejected.
        /// </summary>
        public class NestedSelectionFilter : ISelectionFilter
        {
            protected ISelectionFilter Filter;

            public NestedSelectionFilter(ISelectionFilter filter)
            {
                Filter = filter;
            }

            /// <summary>
            /// Filter stays null here. Until a derived class assigns it, AllowElement returns
            /// false, because the null dereference is caught.
            /// </summary>
            public NestedSelectionFilter()
            {
            }

            public bool AllowElement(Element elem)
            {
                try
                {
                    // A null element is rejected without calling the wrapped filter.
                    if (elem != null)
                        return Filter.AllowElement(elem);
                }
                catch { }

                return false;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }

        public class PredicateSelectionFilter : ISelectionFilter
        {
            private readonly Predicate<Element> _filter;
            private readonly Func<Reference, XYZ, bool> _referenceFilter;

            /// <summary>
            /// Without a reference delegate, AllowReference accepts every reference.
            /// </summary>
            public PredicateSelectionFilter(Predicate<Element> predicate)
            {
                _filter = predicate;
            }

            public PredicateSelectionFilter(Predicate<Element> predicate, Func<Reference, XYZ, bool> referenceFilter) : this(predicate)
            {
                _referenceFilter = referenceFilter;
            }

            public bool AllowElement(Element elem)
            {
                try
                {
                    // An exception thrown by the predicate counts as a rejection.
                    if (elem != null)
                        return _filter(elem);
                }
                catch { }

                return false;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                if (_referenceFilter != null)
                    return _referenceFilter(reference, position);

                return true;
            }
        }

        public class PredicatesSelectionFilter : ISelectionFilter
        {
            private readonly IEnumerable<Predicate<Element>> _predicates;

            /// <summary>
            /// The sequence is stored as given and enumerated on every AllowElement call, so a lazy
            /// sequence is evaluated again each time.
            /// </summary>
            public PredicatesSelectionFilter(IEnumerable<Predicate<Element>> predicates)
            {
                _predicates = predicates;
            }

            public bool AllowElement(Element elem)
            {
                try
                {
                    if (elem != null)
                        return _predicates.All(predicate => predicate(elem));
                }
                catch { }

                return false;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return true;
            }
        }

        public class SelectionFilterWithNeededCategories : ISelectionFilter
        {
            /// <summary>
            /// Must be assigned before picking. It holds Category.Id.IntegerValue numbers, for
            /// example (int)BuiltInCategory.OST_Walls to accept walls.
            /// </summary>
            public List<int> NeededCatIds;

            public bool AllowElement(Element element)
            {

                if (element?.Category != null)
                {
                    if (NeededCatIds
                        .Contains(element.Category.Id.IntegerValue))
                        return true;
                }

                return false;
            }

            public bool AllowReference(Reference refer, XYZ point)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts an element if any inner filter accepts it. Any stops at the first true result,
        /// and an empty list rejects everything. Inner exceptions are not caught, and references
        /// are rejected whatever the inner filters say.
        /// </summary>
        public class LogicalOrSelectionFilter
            : ISelectionFilter
        {
            
            private readonly List<ISelectionFilter> _filters;

            public LogicalOrSelectionFilter(List<ISelectionFilter> filters)
            {
                _filters = filters;
            }

            public LogicalOrSelectionFilter(params ISelectionFilter[] filters)
            {
                _filters = filters.ToList();
            }

            public bool AllowElement(Element elem)
            {
                return _filters.Any(x => x.AllowElement(elem));
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts an element only if every inner filter accepts it. All stops at the first false
        /// result, and an empty list accepts everything, including null.
        /// </summary>
        public class LogicalAndSelectionFilter : ISelectionFilter
        {
            private readonly List<ISelectionFilter> _filters;

            public LogicalAndSelectionFilter(List<ISelectionFilter> filters)
            {
                _filters = filters;
            }

            public LogicalAndSelectionFilter(params ISelectionFilter[] filters)
            {
                _filters = filters.ToList();
            }

            public bool AllowElement(Element elem)
            {
                return _filters.All(x=>x.AllowElement(elem));
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }

        public class PredefinedElementFilter : ISelectionFilter
        {
            private readonly List<Element> _allowedElements;
            private readonly List<ElementId> _allowedElementsIds;

            /// <summary>
            /// Each constructor sets only one of the two lists. The other stays null, which decides
            /// the branch taken in IsElementAllowed.
            /// </summary>
            public PredefinedElementFilter(List<Element> allowedElements)
            {
                _allowedElements = allowedElements;
            }

            public PredefinedElementFilter(List<ElementId> allowedElementsIds)
            {
                _allowedElementsIds = allowedElementsIds;
            }

            public bool AllowElement(Element element)
            {
                if (element?.Category != null)
                {
                    if (IsElementAllowed(element))
                        return true;
                }

                return false;
            }

            /// <summary>
            /// The element list is checked first, and only by Id, so a different Element object for
            /// the same model element still matches. Each list is scanned linearly.
            /// </summary>
            private bool IsElementAllowed(Element element)
            {
                if (_allowedElements != null)
                {
                    return _allowedElements.Any(x => x.Id == element.Id);
                }

                if (_allowedElementsIds != null)
                {
                    return _allowedElementsIds.Any(x => x == element.Id);
                }

                // Reached only if the constructor was given a null list, in which case every
                // element is rejected.
                return false;
            }

            public bool AllowReference(Reference refer, XYZ point)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts categorized elements whose runtime type is FamilyInstance.
        /// </summary>
        public class FamilyInstanceFilter : ISelectionFilter
        {
            public bool AllowElement(Element element)
            {
                if (element?.Category != null)
                {
                    if (IsElementAllowed(element))
                        return true;
                }

                return false;
            }


            private bool IsElementAllowed(Element element)
            {
                if (element is FamilyInstance)
                    return true;

                return false;
            }

            public bool AllowReference(Reference refer, XYZ point)
            {
                return false;
            }
        }
        

        public class PipeFilter : ISelectionFilter
        {
            public bool AllowElement(Element element)
            {
                if (element != null)
                {
                    if (element.Category == null)
                        return false;

                    // The test compares integer category ids, so only elements in the pipe curve
                    // category pass.
                    if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                        return true;
                }

                return false;
            }

            public bool AllowReference(Reference refer, XYZ point)
            {
                return false;
            }
        }

        public class ElementCategoryFilter : ISelectionFilter
        {
            /// <summary>
            /// The fields are protected, so a subclass that overrides AllowElement can reuse the
            /// configuration.
            /// </summary>
            protected BuiltInCategory[] AllowedCategories;
            protected bool CheckIfElementIsInstance;
            protected Func<Element, bool> AdditionalElementCheck;

            /// <summary>
            /// With this constructor the instance test is off and there is no extra check, so
            /// category membership alone decides.
            /// </summary>
            public ElementCategoryFilter(BuiltInCategory bic)
            {
                AllowedCategories = new BuiltInCategory[] { bic };
            }

            public ElementCategoryFilter(BuiltInCategory[] allowedCategories, bool chekForInstance = false, Func<Element, bool> additionalElementCheck = null)
            {
                AllowedCategories = allowedCategories;
                CheckIfElementIsInstance = chekForInstance;
                AdditionalElementCheck = additionalElementCheck;
            }

            public virtual bool AllowElement(Element element)
            {
                if (element != null)
                {
                    // Element types are rejected before any category test, so a family type never
                    // passes, even when its category is allowed.
                    if (element is ElementType)
                        return false;
                    
                    if (element.Category != null)
                    {
                        // The first matching category decides the result, and later entries are
                        // not examined.
                        foreach (var bic in AllowedCategories)
                        {
                            if ((int)bic == element.Category.Id.IntegerValue)
                            { 
                                bool allowedElement = false;
                                // For example, with chekForInstance set and OST_Walls allowed, a
                                // wall that is not a FamilyInstance gets false here.
                                if (!CheckIfElementIsInstance)
                                {
                                    allowedElement = true;
                                }
                                else if (CheckIfElementIsInstance && element is FamilyInstance)
                                {
                                    allowedElement = true;
                                }

                                // When present, the additional check's result combines with the
                                // instance test, so a non-instance cannot pass with
                                // chekForInstance set.
                                if(AdditionalElementCheck != null)
                                    allowedElement = allowedElement && AdditionalElementCheck(element);

                                return allowedElement;
                            }
                        }
                    }
                }

                return false;
            }

            public bool AllowReference(Reference refer, XYZ point)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts elements that have a category and either a straight-line location curve or the
        /// runtime type Grid, ReferencePlane or Level.
        /// </summary>
        public class CurveDrivenElementsFilter : ISelectionFilter
        {
            public bool AllowElement(Element element)
            {
                if (element?.Category != null)
                {
                    if (IsElementAllowed(element))
                        return true;
                }

                return false;
            }

            private bool IsElementAllowed(Element element)
            {
                // Elements without a LocationCurve yield null here, and arcs or other non-Line
                // curves fail the is test. Both then fall through to the type checks.
                if (
                    (element.Location as LocationCurve)?.Curve is Line)
                    return true;

                if (element is Grid)
                    return true;

                if (element is ReferencePlane)
                    return true;

                if (element is Autodesk.Revit.DB.Level)
                    return true;

                return false;
            }

            public bool AllowReference(Reference refer, XYZ point)
            {
                return false;
            }
        }

        public class ModelLineFilter : ISelectionFilter
        {

            public bool AllowElement(Element element)
            {
                if (element?.Category != null)
                {
                    // Type test on ModelLine, so other model curve kinds are rejected.
                    if (element is ModelLine)
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool AllowReference(Reference refer, XYZ point)
            {
                return false;
            }
        }

        public class ModelCurveFilter : ISelectionFilter
        {
            public bool AllowElement(Element element)
            {
                if (element?.Category != null)
                {
                    // Any element whose runtime type derives from ModelCurve passes, and that
                    // includes model lines.
                    if (element is ModelCurve)
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool AllowReference(Reference refer, XYZ point)
            {
                return false;
            }
        }

        public class LinkedFileDoorWindowSelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                if (elem?.Category != null)
                {
                    // Matches three integer category ids: windows, doors and the literal id on the
                    // last line. References are rejected.
                    if (elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows
                        || elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors
                        || elem.Category.Id.IntegerValue == -2001352)
                        return true;

                }

                return false;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }

            public int BuiltinCategory { get; set; }

           
        }

        public class LocationLineBasedElementSelectionFilter
            : ISelectionFilter
        {
            public bool AllowElement(Element element)
            {
                try
                {
                    // Accepts the element whenever LocationUtils returns a curve. An exception
                    // from that helper counts as a rejection.
                    return LocationUtils.GetLocationCurve(element) != null;
                }
                catch { }

                return false;
            }

            public bool AllowReference(Reference refer, XYZ point)
            {
                return false;
            }
        }

        public class SelectionFilterByCategory : ISelectionFilter
        {
            private List<int> _categories;
            private bool _inverse;
            private bool _allowReference;
            /// <summary>
            /// Stores the caller's list. The inverse flag turns inclusion into exclusion, and
            /// allowReference is what AllowReference returns.
            /// </summary>
            public SelectionFilterByCategory(List<int> categories, bool inverse = false, bool allowReference = false)
            {
                _categories = categories;
                _inverse = inverse;
                _allowReference = allowReference;
            }
            public bool AllowElement(Element elem)
            {
                try
                {
                    // Elements without a category, or with an invalid category id, never pass.
                    // With categories [A], normal mode accepts only A and inverse mode accepts
                    // every category except A. With an empty list, inverse accepts every
                    // categorized element and normal mode accepts none.
                    if (elem?.Category != null && elem.Category.Id != ElementId.InvalidElementId)
                        if (!_inverse && _categories.Any(id => id == elem.Category.Id.IntegerValue)
                            || _inverse && _categories.All(id => id != elem.Category.Id.IntegerValue)
                        )
                            return true;
                }
                catch
                {

                }
                return false;
            }
            public bool AllowReference(Reference reference, XYZ position)
            {
                return _allowReference;
            }
        }

        /// <summary>
        /// Lets every element through, so the decision falls to AllowReference. A reference passes
        /// when FaceUtils resolves it against the stored document to a non-null face.
        /// </summary>
        public class PlanarFaceSelectionFilter : ISelectionFilter
        {
            private readonly Document _doc;

            public PlanarFaceSelectionFilter(Document doc)
            {
                _doc = doc;
            }

            public bool AllowElement(Element elem)
            {
                return true;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return GetFaceFromReference(reference) != null;
            }

            /// <summary>
            /// Public so callers can resolve a picked reference to its face and transform. Each
            /// call resolves it again.
            /// </summary>
            public FaceAndTransfom GetFaceFromReference(Reference r)
            {
                return FaceUtils.GetFaceFromReference(r, _doc);
            }
        }

        /// <summary>
        /// Negates both answers of the wrapped filter. For example, wrapping PipeFilter accepts
        /// every non-pipe element, including null. It also accepts every reference, because
        /// PipeFilter rejects them all.
        /// </summary>
        public class InverseSelectionFilter: ISelectionFilter
        {
            private readonly ISelectionFilter _filter;

            public InverseSelectionFilter(ISelectionFilter filter)
            {
                _filter = filter;
            }

            public bool AllowElement(Element elem)
            {
                return ! _filter.AllowElement(elem);
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return !_filter.AllowReference(reference, position);
            }
        }

        public class RebarHostSelectionFilter: ISelectionFilter
        {
            public bool AllowElement(Element e)
            {
                bool isValidHost = false;
                // No exception handling here. The element passes only when host data exists and
                // reports itself as a valid host.
                var hostData = RebarHostData.GetRebarHostData(e);

                if (hostData != null && hostData.IsValidHost())
                {
                    isValidHost = true;
                }

                return isValidHost;
            }

            public bool AllowReference(Reference r, XYZ p)
            {
                return false;
            }
        }
        
    }
}
