/*
 * Turns a set of elements shown in a Revit view into one SystemMeasurementInfo by following the
 * rules of a MeasureConfiguration. Each Create call first resets the view-dependent state: the
 * view axes, the view plane and the table that maps directions to view types. It then drops split
 * parts and groups the elements by rule category or group id. For each usable rule it filters the
 * elements and converts them into ElementWithFaceMeasure objects. It classifies those as
 * horizontal, vertical, diagonal or section by their direction in the view plane, and yields
 * regular and nearest-element MeasurementInfo objects. Rules that count toward totals also add
 * their ElementsSystemMeasure to a shared list that ends up in the result.
 */
#region Header

using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.Filtering.Implementations.Filters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.Model;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.ElementUtils;
using static BelveTra.ElementUtils.DocumentUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Builders;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination.JoinBetweenTabs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.PartOpening;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers.DimeniosnTypeProviders;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Searchers.ElementFilters;
using BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.Common.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.Common.Model.DTOs.DisplayModels;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Searching;
using BelveTra.Revit.FramingDimensioning.Common.Searching.Filters;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.WorkshopDrawings.TextNote;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using DisplayModel = BelveTra.Common.Model.DisplayModel;
using ElementViewType = BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations.ElementViewType;
using XYZ = Autodesk.Revit.DB.XYZ;

#endregion

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories
{
    /// <summary>
    /// The view-independent helpers are built once, in the constructor. The view-dependent fields
    /// are overwritten at the start of every Create call, so the public methods GetMeasureElements
    /// and GroupElementsByLocDir work against the view of the most recent Create.
    /// </summary>
    public class SystemMeasurementInfoFactoryByConfiguration :
        IFactory<SystemMeasurementInfo, IEnumerable<ElementOrLinkedElement>>
    {
        /// <summary>
        /// Set once in the constructor; every Create call reads its rules and settings from here.
        /// </summary>
        private readonly MeasureConfiguration _configuration;
        /// <summary>
        /// Basis of the current view, copied from View.RightDirection and View.UpDirection by
        /// InitalizeByView.
        /// </summary>
        private XYZ _rightDirection;
        private XYZ _upDirection;
        /// <summary>
        /// Computed as right × up, so it is the normal of _viewPlane; tests for section elements
        /// compare element directions against it.
        /// </summary>
        private XYZ _viewDirection;
        
        /// <summary>
        /// Provide is called again at each use instead of being cached, so the helpers and filters
        /// all read the view the provider returns at that moment.
        /// </summary>
        public readonly IProvider<View> _viewProvider;

        /// <summary>
        /// Keys are the three view axes, looked up through a ParallelVectorEqualityComparer rather
        /// than plain XYZ equality; a direction that matches no key is treated as Diagonal by
        /// GroupElementsByView.
        /// </summary>
        private Dictionary<XYZ, ElementViewType> _elementViewTypeDirection;

        /// <summary>
        /// Rebuilt for each view because it is constructed with the current view direction.
        /// </summary>
        private ElementDirectionProvider _directionProvider;

        /// <summary>
        /// Chooses the post-conversion filter for a rule's IncludeElements setting; it is read with
        /// the indexer, so a setting outside the three keys throws KeyNotFoundException.
        /// </summary>
        private Dictionary<IncludeElementsForMeasure, IFilter<ElementWithFaceMeasure>> _elementMeasuresToIncludeMap;

        /// <summary>
        /// Shared by both measure-info builders, which are created from it in Initialize.
        /// </summary>
        private readonly IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>>
            _equalityComparerRepository;

        private MeasureInfoBuilderByMeasureDetails _measureInfoBuilder;

        private NearestElementMeasureInfoBuilderByMeasureDetails _nearestMeasureInfoBuilder;

        private IGetRepositoryWithMaybe<DisplayModel<IFilterProvider>> _filtersRepository;

        /// <summary>
        /// Supplies the parameter filters for a category id when CreateSearcher builds a rule's
        /// searcher.
        /// </summary>
        private readonly IGetRepositoryWithCategory<IFilterBy<Element, Parameter, object>>
            _availableParameterFiltersRepository;

        public readonly IProvider<Document> _docProvider;
        private Options _facesGetOptions;

        /// <summary>
        /// Plane through the origin spanned by the view's right and up directions; element
        /// directions are projected onto it.
        /// </summary>
        public Plane _viewPlane;
        /// <summary>
        /// Compares points with a precision argument of 3; used to detect a projection that
        /// collapsed to zero.
        /// </summary>
        private IEqualityComparer<XYZ> _pointEqualityComparer;
        /// <summary>
        /// Buckets element measures by their RightDirection inside each view-type group.
        /// </summary>
        private IEqualityComparer<XYZ> _parallelEqualityComparer;
        /// <summary>
        /// Resolves dimension types by id for both the totals and the per-rule measurements.
        /// </summary>
        private IValueProvider<string, DimensionType> _dimensionTypeProvider;

        /// <summary>
        /// Builds the default repositories from the parameter provider. docProvider.Provide() is
        /// called here, during construction, so a document must already be available at this point.
        /// </summary>
        public SystemMeasurementInfoFactoryByConfiguration(
            MeasureConfiguration configuration,
            IProvider<Document> docProvider,
            IProvider<View> viewProvider,
            ISmartDimensionsAvailableParameterFilters parametersProvider
        ) : this(
            configuration,
            new MeasureGroupRepository(parametersProvider),
            new FiltersRepository(),
            new AvailableParameterFiltersRepository(parametersProvider, docProvider.Provide()),
            docProvider,
            viewProvider
        )
        {
        }

        /// <summary>
        /// Stores the dependencies and then runs Initialize.
        /// </summary>
        public SystemMeasurementInfoFactoryByConfiguration(MeasureConfiguration configuration,
            IGetRepositoryWithCategoryAndId<DisplayModel<ElementComparerModel>> equalityComparerRepository,
            IGetRepositoryWithMaybe<DisplayModel<IFilterProvider>> filtersRepository,
            IGetRepositoryWithCategory<IFilterBy<Element, Parameter, object>> availableParameterFiltersRepository,
            IProvider<Document> docProvider,
            IProvider<View> viewProvider
        )
        {
            _configuration = configuration;
            _viewProvider = viewProvider;
            _equalityComparerRepository = equalityComparerRepository;
            _filtersRepository = filtersRepository;
            _availableParameterFiltersRepository = availableParameterFiltersRepository;
            _docProvider = docProvider;

            // Must run after the assignments above, because Initialize reads
            // _equalityComparerRepository, _docProvider and _viewProvider.
            Initialize();
        }

        /// <summary>
        /// Creates two new CachedFactory instances on every call, both keyed by the element's
        /// integer id. Measures are therefore reused only within one call. The normal measures and
        /// the section-diagonal measures are kept in separate factories, because the same element
        /// id can produce a measure of each kind.
        /// </summary>
        public SystemMeasurementInfo Create(IEnumerable<ElementOrLinkedElement> helper)
        {
            return CreateSystemMeasureInfosByConfig(
                _configuration,
                helper,
                new CachedFactory<ElementWithFaceMeasure, ElementMeasureFactoryHelper>(
                    new ElementMeasureFactory(),
                    h => h.Instance.Id.IntegerValue),
                new CachedFactory<ElementWithFaceMeasure, ElementMeasureFactoryHelper>(
                    new ElementMeasureFactory(),
                    h => h.Instance.Id.IntegerValue)
            );
        }

        /// <summary>
        /// For each rule it picks the matching element group, decides whether the rule counts
        /// toward totals, collects its MeasurementInfo objects, and joins them across the rule's
        /// tabs. It then assembles the result from the collected measurements and the
        /// configuration's total settings.
        /// </summary>
        private SystemMeasurementInfo CreateSystemMeasureInfosByConfig(
            MeasureConfiguration measureConfiguration,
            IEnumerable<ElementOrLinkedElement> elements,
            IFactory<ElementWithFaceMeasure, ElementMeasureFactoryHelper> elementMeasureProvider,
            IFactory<ElementWithFaceMeasure, ElementMeasureFactoryHelper> sectionDiagonalElementMeasureProvider)
        {
            // Must come first: every step below reads the view axes, the view plane and the
            // direction table set here.
            InitalizeByView(_viewProvider.Provide());

            // This is a deferred query, so the split-part check runs again each time elements is
            // enumerated: in GroupBy and again inside each rule call, where it is passed as
            // allElementsInView.
            elements = elements.Where(x => !PartUtilities.IsElementPartAndIsPartSplitted(x.Instance));

            List<MeasureRule> measureRules = measureConfiguration.GetRules();
            // Categories equal to -1 are left out of the list given to the grouping comparer.
            IEqualityComparer<ElementGroupingModel> groupingByMeasureGroupConfig =
                new ElementGroupingByMeasureConfig(measureRules.Select(r => r.Category).Where(i => i != -1));
            List<IGrouping<ElementGroupingModel, ElementOrLinkedElement>> groupedElements = elements
                .GroupBy(e => new ElementGroupingModel(e, e.Instance.Category.Id.IntegerValue), groupingByMeasureGroupConfig)
                .ToList();
            // Fallback for totals: when no rule has IncludeIntoTotal, the first rule that finds a
            // matching element group contributes the total. isFirstRule is cleared only after such
            // a rule, because the continue below skips that line. For example, with rules A and B,
            // none marked for totals, and no group for A, rule B supplies the total.
            bool hasAnyTotalElementMeasureRule = measureRules.Any(r => r.CommonDetails.IncludeIntoTotal);
            bool isFirstRule = true;

            List<MeasurementInfo> measurementInfos = new List<MeasurementInfo>();
            List<ElementMeasureBase> totalMeasurables = new List<ElementMeasureBase>();
            // Rules with no measures are still processed when they feed totals or are rebar rules.
            foreach (MeasureRule rule in measureRules.Where(r =>
                         r.HasAnyMeasure() || r.CommonDetails.IncludeIntoTotal || r is RebarMeasureRule))
            {
                // Takes the first group whose key matches either the rule's category or its group
                // id; a rule with no matching group produces nothing.
                IGrouping<ElementGroupingModel,ElementOrLinkedElement> ruleElementsGroup = groupedElements.FirstOrDefault(g => rule.Category == g.Key.GroupId || rule.GroupId == g.Key.GroupId);
                if (ruleElementsGroup == null)
                    continue;
                bool includeIntoTotalInThisRule =
                    rule.CommonDetails.IncludeIntoTotal || !hasAnyTotalElementMeasureRule && isFirstRule;
                // A rebar rule that reaches totals only through the first-rule fallback lets
                // RebarMeasurementStrategy.IncludeToTotal() make the final decision.
                if (rule is RebarMeasureRule && includeIntoTotalInThisRule && !rule.CommonDetails.IncludeIntoTotal)
                {
                    includeIntoTotalInThisRule = RebarMeasurementStrategy.IncludeToTotal();
                }

                // CreateMeasureInfosByRule is an iterator, so nothing runs until ToList below.
                // totalMeasurables is filled during that enumeration, which is why it must happen
                // before the result is built.
                IEnumerable<MeasurementInfo> ruleMeasurementInfos = CreateMeasureInfosByRule(
                    ruleElementsGroup,
                    rule,
                    elementMeasureProvider,
                    sectionDiagonalElementMeasureProvider,
                    totalMeasurables,
                    includeIntoTotalInThisRule,
                    elements);

                List<MeasurementInfo> ruleMeasurementInfosFiltered = ruleMeasurementInfos.ToList();
                
                // Called for its effect on the list; the same list object is then passed to the
                // tab join.
                new SameNearestElementMoveToSides(_viewPlane)
                    .Group(ruleMeasurementInfosFiltered);
                
                // Only the output of the tab join is kept, not the raw list.
                measurementInfos.AddRange(
                    new RuleInterTabJoinDimensionLines(rule)
                        .JoinBetweenRuleTabs(ruleMeasurementInfosFiltered));
                isFirstRule = false;
            }

            // The vertical dimension type is passed before the horizontal one, and the general
            // text note comes from the first rule, or null when the configuration has no rules.
            SystemMeasurementInfo result = new SystemMeasurementInfo(
                totalMeasurables,
                measurementInfos,
                measureConfiguration.Settings.TotalMeasureDetails.MeasureHorizontalTotal,
                measureConfiguration.Settings.TotalMeasureDetails.MeasureVerticalTotal,
                measureConfiguration.Settings.TotalMeasureDetails.MeasureDiagonalTotal,
                _dimensionTypeProvider.Provide(measureConfiguration.Settings.TotalMeasureDetails.VerticalDimensionType
                    .Id),
                _dimensionTypeProvider.Provide(measureConfiguration.Settings.TotalMeasureDetails.HorizontalDimensionType
                    .Id),
                _dimensionTypeProvider.Provide(measureConfiguration.Settings.TotalMeasureDetails.DiagonalDimensionType
                    .Id),
                null,
                null,
                measureConfiguration.Settings.TotalMeasureDetails.VerticalTextNote,
                measureConfiguration.Settings.TotalMeasureDetails.HorizontalTextNote,
                measureRules.FirstOrDefault()?.GeneralTextNoteSettings,
                measureConfiguration.Settings.TotalMeasureDetails.VerticalTotalDimensionSide,
                measureConfiguration.Settings.TotalMeasureDetails.HorizontalTotalDimensionSide,
                measureConfiguration.Settings.JoinSameDirectionDimensionsAcrossCategories
            );
            return result;
        }

        /// <summary>
        /// Pairs a top-level element with the elements grouped under it; NestedElements stays null
        /// until the first AddNested call.
        /// </summary>
        public class NestedElementData
        {
            /// <summary>
            /// Most Parent it can be FamilyInstance with sunken elements or just Element
            /// </summary>
            public ElementOrLinkedElement MostParentElement;

            public List<ElementOrLinkedElement> NestedElements;

            public NestedElementData(ElementOrLinkedElement mostParentElement)
            {
                MostParentElement = mostParentElement;
            }

            /// <summary>
            /// Wraps the FamilyInstance in an ElementOrLinkedElement for the given document.
            /// </summary>
            public NestedElementData(FamilyInstance mostParentElement, Document currentDocument)
            {
                MostParentElement = new ElementOrLinkedElement(mostParentElement, currentDocument);
            }

            /// <summary>
            /// Equality here is by element Id only.
            /// </summary>
            public bool IsMostParentEqual(FamilyInstance element)
            {
                return MostParentElement.Instance.Id == element.Id;
            }

            public bool IsMostParentEqual(ElementOrLinkedElement element)
            {
                return MostParentElement.Instance.Id == element.Instance.Id;
            }

            public void AddNested(ElementOrLinkedElement elementOrLinkedElement)
            {
                if (this.NestedElements == null)
                {
                    NestedElements = new List<ElementOrLinkedElement>();
                }
                NestedElements.Add(elementOrLinkedElement);
            }

            /// <summary>
            /// True only after at least one AddNested call. A group created for a super component
            /// becomes nested immediately, because AddNested follows its creation.
            /// </summary>
            public bool IsNested()
            {
                return NestedElements?.Any() == true;
            }
        }

        /// <summary>
        /// Merges shared nested family instances into one entry per super component, so they can be
        /// measured as a single element.
        /// </summary>
        public class GroupNestedElementsAsSingleElement
        {
            /// <summary>
            /// Order of entries follows the input. For example, with input [P, C1, C2], where C1
            /// and C2 have super component P, the first pass gives [P standalone, P with {C1, C2}]
            /// and the second pass removes the standalone P. When the rule's mode is not
            /// SharedNestedElementsAsMainElement, each element becomes its own entry.
            /// </summary>
            public static IEnumerable<NestedElementData> Group(
                IEnumerable<ElementOrLinkedElement> elements, 
                Document currentDocument,
                MeasureRule rule)
            {
                List<NestedElementData> grouped = new List<NestedElementData>();
                bool anyGrouping = false;
                foreach (ElementOrLinkedElement e in elements)
                {
                    if (e.Instance is FamilyInstance familyInstance &&
                        rule.CommonDetails.NestedElementsConfig.NestedElementsMeasurementType == NestedElementsFiltering.SharedNestedElementsAsMainElement)
                    {
                        // A null result means the instance has no super component, so it stays a
                        // standalone entry.
                        FamilyInstance mostParentElement = SubComponentsUtils.GetSuperComponentFromElement(familyInstance);
                        if (mostParentElement != null)
                        {
                            anyGrouping = true;
                            // Linear search; every child of the same super component is added to
                            // one shared entry.
                            NestedElementData data = grouped.Find(x => x.IsMostParentEqual(mostParentElement));
                            if (data == null)
                            {
                                data = new NestedElementData(mostParentElement, currentDocument);
                                grouped.Add(data);
                            }
                            data.AddNested(e);
                        }
                        else
                        {
                            grouped.Add(new NestedElementData(e));
                        }
                    }
                    else
                    {
                        grouped.Add(new NestedElementData(e));
                    }
                }

                // The clean-up pass runs only if at least one element was grouped under a super
                // component.
                if (anyGrouping)
                {
                    // Iterates backwards so that RemoveAt does not shift the entries not yet
                    // visited.
                    for (int i = grouped.Count - 1; i >= 0; i--)
                    {
                        if (!grouped[i].IsNested())
                        {
                            // Reference inequality excludes the entry itself. A standalone entry
                            // is dropped when another entry already has the same element as its
                            // parent, so the super component is not measured twice.
                            NestedElementData data = grouped.Find(x => x != grouped[i] && x.IsMostParentEqual(grouped[i].MostParentElement));
                            if (data != null)
                            {
                                grouped.RemoveAt(i);
                            }
                        }
                    }
                }

                return grouped;
            }
        }

        /// <summary>
        /// This is an iterator that works in four steps. It filters and converts the rule's
        /// elements and builds one ElementsSystemMeasure from them. It yields a MeasurementInfo for
        /// each measure detail and each bucket of parallel elements. Finally it yields the
        /// nearest-element measurements, one per searched element, each passed through
        /// MeasureNearestElement.
        /// </summary>
        private IEnumerable<MeasurementInfo> CreateMeasureInfosByRule(
            IEnumerable<ElementOrLinkedElement> elements,
            MeasureRule rule,
            IFactory<ElementWithFaceMeasure, ElementMeasureFactoryHelper> elementMeasureProvider,
            IFactory<ElementWithFaceMeasure, ElementMeasureFactoryHelper> sectionDiagonalElementMeasureProvider,
            ICollection<ElementMeasureBase> totalMeasurables,
            bool includeTotal,
            IEnumerable<ElementOrLinkedElement> allElementsInView
        )
        {
            // The rule's parameter-filter searcher; it is applied again to each direction bucket
            // at the two Search calls further down.
            ISearcher<ElementWithFaceMeasure> elementSearcher = CreateSearcherByMeasureRule(rule);

            if (rule is RebarMeasureRule rebarMeasureRule)
            {
                ISearcher<ElementOrLinkedElement> rebarElementsSeacher =
                    elementSearcher as ISearcher<ElementOrLinkedElement>;
                // For rebar rules, the element set is replaced by the result of applying the
                // rule's settings to the rebar that pass its filters. The document is then
                // regenerated before any geometry is read below.
                elements = rebarMeasureRule?.ApplySettings(
                    rebarElementsSeacher.Search(elements), 
                    _viewProvider.Provide());
                
                DocumentRefreshUtils.RegenerateWithRefreshActiveView(_docProvider.Provide());

                // A rebar rule without measures stops here, before the totals step, so it adds
                // nothing to totalMeasurables.
                if (!rebarMeasureRule.HasAnyMeasure())
                    yield break;
            }

            ISearcher<ElementWithFaceMeasure> searcher = 
                new Searcher<ElementWithFaceMeasure>(
                    _elementMeasuresToIncludeMap[rule.CommonDetails.IncludeElements]
                );

            // The order of steps is: material filter, then front/back filter, then conversion to
            // measures (including nested grouping), then the rule's IncludeElements filter.
            List<ElementWithFaceMeasure> filteredElementMeasuresByView = searcher.Search(
                    GetMeasureElements(ApplyAdditionalFilters(elements, rule, _viewProvider.Provide()),
                        elementMeasureProvider,
                        sectionDiagonalElementMeasureProvider,
                        _viewPlane,
                        rule)
                ).ToList();

            if (rule.IsPartOpenings())
                filteredElementMeasuresByView =
                    new PartOpeningHelper().LeaveOnlyOpeningLoopFaceReferences(filteredElementMeasuresByView);

            // With no elements left, the rule adds no total and yields nothing.
            if (filteredElementMeasuresByView.Count == 0)
                yield break;

            ElementsSystemMeasure systemMeasure =
                new ElementsSystemMeasure(filteredElementMeasuresByView, _rightDirection, _upDirection);

            systemMeasure.FilterOutElementsWithExcludeFromTotals();
            
            // Added before the HasAnyMeasure check, so a totals-only rule still contributes its
            // system measure.
            if (includeTotal)
                totalMeasurables.Add(systemMeasure);

            if (!rule.HasAnyMeasure())
                yield break;

            // When no dimension line parallel to the view axis is found, the system measure's
            // LengthCurve or WidthCurve is used instead; either may still be null, which the code
            // after the loops handles.
            Line horizontalLine = systemMeasure.ParallelDimensionLineToDirection(_rightDirection) ?? systemMeasure.LengthCurve;
            Line verticalLine = systemMeasure.ParallelDimensionLineToDirection(_upDirection) ?? systemMeasure.WidthCurve;

            // Rule-level dimension groups; each measure detail gets a fresh list combining these
            // with its own groups.
            IEnumerable<DisplayModel> dimensionGroups = rule.CommonDetails.GroupingConfig.DimensionGroups
                .Select(s => s.SelectedModel);

            DimensionTypeProviderByDetails details = new DimensionTypeProviderByDetails(rule, _dimensionTypeProvider);

            // The outer key is the element's view type; inside each type, elements are bucketed by
            // parallel RightDirection.
            Dictionary<ElementViewType, IEnumerable<IGrouping<XYZ, ElementWithFaceMeasure>>> groupedElementsByLocDir = GroupElementsByLocDir(filteredElementMeasuresByView);

            // Only measure details whose view type actually has elements are processed.
            foreach (MeasureDetails measureDetails in rule.MeasureDetails.Where(m => groupedElementsByLocDir.ContainsKey(m.ViewType)))
            {
                IEnumerable<IGrouping<XYZ, ElementWithFaceMeasure>> groups = groupedElementsByLocDir[measureDetails.ViewType];
                foreach (IGrouping<XYZ, ElementWithFaceMeasure> measureGroup in groups)
                {
                    // The bucket's directions are taken from its first element; the bucket's
                    // comparer treats all its members as parallel.
                    XYZ rightDirection = measureGroup.First().RightDirection;
                    XYZ upDirection = measureGroup.First().UpDirection;
                    

                    List<DisplayModel> dims = dimensionGroups.ToList();
                    dims.AddRange(measureDetails.Grouping.DimensionGroups.Select(s => s.SelectedModel));
                    
                    // Diagonal measurements are never joined, whatever the rule says.
                    bool joinMeasures = rule.CommonDetails.JoinMeasures && measureDetails.ViewType != ElementViewType.Diagonal; 

                    IEnumerable<MeasureInfo> measureInfos = _measureInfoBuilder.Build(
                        measureDetails,
                        _viewProvider.Provide(),
                        rule,
                        dims,
                        _viewPlane,
                        rightDirection,
                        upDirection,
                        _rightDirection,
                        _upDirection,
                        horizontalLine,
                        verticalLine);

                    foreach (MeasureInfo measureInfo in measureInfos)
                    {
                        // Each MeasureInfo gets the bucket narrowed by the rule's searcher.
                        IEnumerable<ElementWithFaceMeasure> currentElements = elementSearcher.Search(measureGroup);

                        // For section elements, both branches pass
                        // SectionElementRotatedMeasureByElement. Only the boolean differs, chosen
                        // by whether the measurement is Diagonal or DiagonalAcross.
                        if (measureInfo.ElementPositionInView == ElementViewType.Section)
                         {

                             if (measureInfo.MeasurementType == MeasurementType.Diagonal ||
                                 measureInfo.MeasurementType == MeasurementType.DiagonalAcross)
                             {
                                 currentElements = new SectionElementDiagonalFilter(
                                     SectionElementRotatedStatus.SectionElementRotatedMeasureByElement, false)
                                         .Search(currentElements);
                             }
                             else
                             {
                                 currentElements = new SectionElementDiagonalFilter(
                                     SectionElementRotatedStatus.SectionElementRotatedMeasureByElement, 
                                     true)
                                         .Search(currentElements);
                             }
                        }

                        // The tag type is looked up in the current document; the as-cast yields
                        // null when the element is not a FamilySymbol.
                        MeasurementInfo mainMeasurementInfo = new MeasurementInfo(
                            currentElements,
                            systemMeasure,
                            measureInfo.MeasurementStrategy,
                            measureInfo.MeasurementJoinStrategy,
                            measureInfo.ElementEqualityComparer,
                            details.Provide(measureInfo.MeasurementDetails),
                            rule.CommonDetails.SplitSettings,
                            _docProvider.Provide()
                                ?.GetElement(measureDetails.TagType
                                    ?.Id) as FamilySymbol,
                            measureInfo.MeasurementDetails.TextNoteText,
                            rule.GeneralTextNoteSettings,
                            measureInfo.MeasurementDetails.VerticalDimensionSide,
                            measureInfo.MeasurementDetails.HorizontalDimensionSide,
                            joinMeasures,
                            includeTotal,
                            measureInfo.ElementPositionInView,
                            measureInfo.MeasurementDetails.OnlyMeasureTwoReferencesClosestToStartEnd,
                            measureInfo.MeasurementDetails.AddTotalMeasurementsMode,
                            rule.CommonDetails.IncludeToMeasureSettings, 
                            rule.ID.ToString(),
                            rule.Category,
                            rule.GroupId,
                            rule.CommonDetails.FlipDimension);
                        
                        yield return mainMeasurementInfo;
                    }
                }
            }
            
            // Falls back to unbound lines through the origin along the view axes, for use by the
            // nearest-element builder.
            if(horizontalLine is null)
                horizontalLine = LineUtils.NewLineUnbound(XYZ.Zero, _rightDirection);

            if(verticalLine is null)
                verticalLine = LineUtils.NewLineUnbound(XYZ.Zero, _upDirection);


            
            // Converts a single element on demand with the same factories and rule, so the same
            // CachedFactory instances serve the near-element cache.
            Func<ElementOrLinkedElement, ElementWithFaceMeasure> getLineByElement = e => GetMeasureElements(
                new List<ElementOrLinkedElement>() { e },
                elementMeasureProvider,
                sectionDiagonalElementMeasureProvider,
                _viewPlane,
                rule).FirstOrDefault();
                
            // Built from every element in the view, not just this rule's, so nearest neighbours
            // can come from other categories.
            var nearElementsCacheManager =  new NearElementsCacheManager(allElementsInView.ToList(), getLineByElement, _viewProvider.Provide());

            MeasureNearDetailsDetails nMeasureDetails = rule.MeasureNearDetails;

            IEnumerable<KeyValuePair<ElementViewType, IEnumerable<IGrouping<XYZ, ElementWithFaceMeasure>>>> groupsForMeasureNear = Enumerable.Empty<KeyValuePair<ElementViewType, IEnumerable<IGrouping<XYZ, ElementWithFaceMeasure>>>>();

            // Collects the view-type groups named by the horizontal and vertical near settings.
            // The second check skips the vertical one when both settings name the same type, so
            // that group is not added twice.
            if (groupedElementsByLocDir.ContainsKey(nMeasureDetails.HorizontalDetails.MeasureElementViewType))
            {
                groupsForMeasureNear = groupsForMeasureNear.Concat(groupedElementsByLocDir.Where(x => x.Key == nMeasureDetails.HorizontalDetails.MeasureElementViewType));
            }

            if (groupedElementsByLocDir.ContainsKey(nMeasureDetails.VerticalDetails.MeasureElementViewType) &&
                nMeasureDetails.HorizontalDetails.MeasureElementViewType !=
                nMeasureDetails.VerticalDetails.MeasureElementViewType)
            {
                groupsForMeasureNear = groupsForMeasureNear.Concat(groupedElementsByLocDir.Where(x => x.Key == nMeasureDetails.VerticalDetails.MeasureElementViewType));
            }
            
            foreach (var elementViewTypeGroup in groupsForMeasureNear)
            {
                ElementViewType elementViewTypeFromKey = elementViewTypeGroup.Key;
                // Near measurements never add totals; the regular loop above already handled the
                // totals.
                includeTotal = false; // if we group by near, there is no need to calculate total many times.
                foreach (var preGroup in elementViewTypeGroup.Value)
                {
                    XYZ rightDirection = preGroup.First().RightDirection;
                    XYZ upDirection = preGroup.First().UpDirection;
                    var nearMeasureInfo = _nearestMeasureInfoBuilder.Build(
                        nMeasureDetails,
                        _viewProvider.Provide(),
                        rule,
                        new List<DisplayModel>(),
                        _viewPlane,
                        rightDirection,
                        upDirection,
                        _rightDirection,
                        _upDirection,
                        horizontalLine,
                        verticalLine);

                    foreach (MeasureInfo measureInfo in nearMeasureInfo)
                    {
                        // A near builder may return infos for either direction; only those whose
                        // MeasureElementViewType equals this group's type are used.
                        if (elementViewTypeFromKey !=
                            (measureInfo.MeasurementDetails as NearestElementMeasurementDetails).MeasureElementViewType)
                            continue;
                        
                        // Each searched element gets its own MeasurementInfo, with joining, the
                        // two-reference limit and the total mode fixed. This is before
                        // MeasureNearestElement pairs it with its nearest neighbour.
                        foreach (var cur2Elements in elementSearcher.Search(preGroup))
                        {
                            MeasurementInfo mainMeasurementInfo =
                                new MeasurementInfo(
                                    new List<ElementWithFaceMeasure>() { cur2Elements },
                                    systemMeasure,
                                    measureInfo.MeasurementStrategy,
                                    measureInfo.MeasurementJoinStrategy,
                                    measureInfo.ElementEqualityComparer,
                                    details.Provide(measureInfo.MeasurementDetails),
                                    rule.CommonDetails.SplitSettings,
                                    _docProvider.Provide()
                                        ?.GetElement(nMeasureDetails.TagType
                                            ?.Id) as FamilySymbol,
                                    measureInfo.MeasurementDetails.TextNoteText,
                                    rule.GeneralTextNoteSettings,
                                    measureInfo.MeasurementDetails.VerticalDimensionSide,
                                    measureInfo.MeasurementDetails.HorizontalDimensionSide,
                                    false,
                                    includeTotal,
                                    measureInfo.ElementPositionInView,
                                    false,
                                    AddTotalMeasurementMode.AddBoth,
                                    rule.CommonDetails.IncludeToMeasureSettings,
                                    rule.ID.ToString(),
                                    rule.Category,
                                    rule.GroupId,
                                    rule.CommonDetails.FlipDimension);

                            // This factory is passed in, so the nearest-element logic can call
                            // back into its public members.
                            foreach (MeasurementInfo nearMeasurementInfo in new MeasureNearestElement(this, nearElementsCacheManager)
                                         .JoinWithNearest(mainMeasurementInfo, measureInfo, rule))
                            {
                                yield return nearMeasurementInfo;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Classifies each measure with GroupElementsByView and then buckets each class by parallel
        /// RightDirection. It depends on _viewPlane and _elementViewTypeDirection from the last
        /// InitalizeByView, and the inner groupings are deferred.
        /// </summary>
        public Dictionary<BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations.ElementViewType, IEnumerable<IGrouping<XYZ, ElementWithFaceMeasure>>> GroupElementsByLocDir(List<ElementWithFaceMeasure> filteredElementMeasuresByView)
        {
            return filteredElementMeasuresByView.GroupBy(m => GroupElementsByView(m.Element, _viewPlane,
                _elementViewTypeDirection)).ToDictionary(g => g.Key,
                g => g.GroupBy(e => e.RightDirection, _parallelEqualityComparer));
        }
        
        private IEnumerable<ElementOrLinkedElement> ApplyAdditionalFilters(IEnumerable<ElementOrLinkedElement> elements,
            MeasureRule rule,
            View view
        )
        {
            // The material filter runs first; its result is then filtered by front or back
            // position in the view.
            return FilterFrontBackInView(FilterByStrMaterial(elements, rule), rule, view);
        }

        /// <summary>
        /// All leaves the elements unchanged, OnlyFront keeps the elements in front, and any other
        /// value keeps the elements that are not in front.
        /// </summary>
        private IEnumerable<ElementOrLinkedElement> FilterFrontBackInView(IEnumerable<ElementOrLinkedElement> elements,
            MeasureRule rule, View view)
        {
            if (rule.CommonDetails.SectionViewAdditionalFilter !=
                MeasureFrontBackElements.All)
            {
                ElementIsFrontInViewSmartDimensionsFeature frontInViewFeature =
                    new ElementIsFrontInViewSmartDimensionsFeature(view);
                if (rule.CommonDetails.SectionViewAdditionalFilter == MeasureFrontBackElements.OnlyFront)
                {
                    return elements.Where(x =>
                        frontInViewFeature.IsElementFrontInView(x));
                }

                return elements.Where(el =>
                    !frontInViewFeature.IsElementFrontInView(el));
            }

            return elements;
        }

        private IEnumerable<ElementOrLinkedElement> FilterByStrMaterial(
            IEnumerable<ElementOrLinkedElement> elements, MeasureRule rule)
        {
            // Filtering applies only when the rule's filter configuration is active; otherwise
            // every element passes.
            if (rule.CommonDetails.FilterElementsConfig.IsFilterActive())
            {
                return elements.Where(x => rule.CommonDetails.FilterElementsConfig.PassesFilter(x.Instance));
            }

            return elements;
        }

        /// <summary>
        /// Each entry from the nested grouping becomes an ElementWithFaceMeasure built from its
        /// outside faces, with revolved faces removed. Its right axis is the element's direction in
        /// the view plane, and its up axis is view direction × that direction. Example: in a plan
        /// view with right (1,0,0), up (0,1,0) and view direction (0,0,1), an element along X gets
        /// right (1,0,0) and up (0,0,1)×(1,0,0) = (0,1,0).
        /// </summary>
        public IList<ElementWithFaceMeasure> GetMeasureElements(IEnumerable<ElementOrLinkedElement> elements,
            IFactory<ElementWithFaceMeasure, ElementMeasureFactoryHelper> elementMeasureFactory,
            IFactory<ElementWithFaceMeasure, ElementMeasureFactoryHelper> sectionDiagonalElementMeasureProvider,
            Plane viewPlane,
            MeasureRule rule)
        {
            List<ElementWithFaceMeasure> elementMeasures = new List<ElementWithFaceMeasure>();

            // Grouping nested elements at this step keeps the existing front and back element
            // behaviour.
            Document doc = _docProvider.Provide();
            //It is done on this step so we can reproduce previous logic for showing front and back element
            IEnumerable<NestedElementData> nestedElementDatas = GroupNestedElementsAsSingleElement.Group(elements, doc, rule);

            foreach (NestedElementData nestedElement in nestedElementDatas)
            {
                View view = _viewProvider.Provide();
                if (!nestedElement.IsNested())
                {
                    ElementOrLinkedElement e = nestedElement.MostParentElement;
                    // The face list is computed once here and returned by the helper's callback.
                    IList<FaceAndTransfom> faces = InnerFacesParser.OutsideFaces(e.Instance,
                        view
                    ).Where(f => !(f.Face is RevolvedFace)).ToList();

                    XYZ viewPlaneIntersectionDirection = GetElementDirectionOnPlaneForElementXDirection(e,
                        viewPlane, _rightDirection, out bool isSection);

                    ElementMeasureFactoryHelper helper = new ElementMeasureFactoryHelper(e, el => faces,
                        viewPlaneIntersectionDirection,
                        _viewDirection.CrossProduct(viewPlaneIntersectionDirection), _docProvider.Provide(), view);

                    ElementWithFaceMeasure elementWithFaceMeasure = elementMeasureFactory.Create(helper);

                    elementMeasures.Add(elementWithFaceMeasure);

                    // Applies when an element counts as a section and its direction equals the
                    // view's right direction, which includes the default-direction fallback. The
                    // element's facing orientation is then tested. For example, a facing of
                    // (0.707,0.707,0) against right (1,0,0) is neither equal nor perpendicular, so
                    // a second measure is added.
                    if (viewPlaneIntersectionDirection.IsVectorsEqual(_rightDirection) && isSection)
                    {
                        viewPlaneIntersectionDirection = e.TransformVectorFromLinkedIfNeeded(
                            VectorUtils.GetFacingOrientation(e.Instance));
                        if (viewPlaneIntersectionDirection != null &&
                            !viewPlaneIntersectionDirection.IsVectorsEqual(_rightDirection) &&
                            !viewPlaneIntersectionDirection.IsVectorsPerpendicular(_rightDirection))
                        {
                            // The measure already added along the view axis is marked as measured
                            // by the view; the one created next, along the facing direction, is
                            // marked as measured by the element.
                            elementWithFaceMeasure.SectionElementRotatedStatus = SectionElementRotatedStatus.SectionElementRotatedButMeasureByView;

                            helper = new ElementMeasureFactoryHelper(e, _ => faces,
                                viewPlaneIntersectionDirection,
                                _viewDirection.CrossProduct(viewPlaneIntersectionDirection), _docProvider.Provide(), view);

                            // Uses the section-diagonal factory, whose cache is separate from the
                            // one that produced the first measure for the same element id.
                            elementWithFaceMeasure =
                                sectionDiagonalElementMeasureProvider.Create(helper);

                            elementWithFaceMeasure.SectionElementRotatedStatus =
                                SectionElementRotatedStatus.SectionElementRotatedMeasureByElement;


                            elementMeasures.Add(elementWithFaceMeasure);
                        }
                    }
                }
                else
                {
                    ElementOrLinkedElement mostParentElement = nestedElement.MostParentElement;
                    // A nested entry measures the faces of all its nested elements plus its
                    // parent's faces, and takes its direction from the parent alone.
                    IList<FaceAndTransfom> faces = nestedElement.NestedElements
                        .SelectMany(x => InnerFacesParser.OutsideFaces(x.Instance,
                            view
                        )).Concat(InnerFacesParser.OutsideFaces(nestedElement.MostParentElement.Instance, 
                            view
                        ))
                        .Where(f => !(f.Face is RevolvedFace)).ToList();

                    XYZ viewPlaneIntersectionDirection = GetElementDirectionOnPlaneForElementXDirection(
                        mostParentElement,
                        viewPlane, _rightDirection, out bool isSection);

                    ElementMeasureFactoryHelper
                        helper = new ElementMeasureFactoryHelper(nestedElement, _ => faces,
                            viewPlaneIntersectionDirection,
                            _viewDirection.CrossProduct(viewPlaneIntersectionDirection), _docProvider.Provide(), view);

                    ElementWithFaceMeasure elementWithFaceMeasure = elementMeasureFactory.Create(helper);

                    elementMeasures.Add(elementWithFaceMeasure);
                }
            }

            return elementMeasures;
        }

        /// <summary>
        /// Uses the rule's category, or the fallback category that
        /// DefaultMeasureConfigurationFactory gives for a rule whose category is invalid, to pick
        /// the available parameter filters.
        /// </summary>
        private ISearcher<ElementWithFaceMeasure>  CreateSearcherByMeasureRule(MeasureRule measureRule)
        {
            return CreateSearcher(measureRule.CommonDetails.Filters, 
                DefaultMeasureConfigurationFactory.GetCategoryForParametersWhenCategoryInvalid(measureRule));
        }

        private ISearcher<ElementWithFaceMeasure> CreateSearcher(TypesFilter filters, int categoryId)
        {
            TypesFilterInstance filterInstance =
                new TypesFilterInstance(
                    filters,
                    _availableParameterFiltersRepository.GetForCatagory(categoryId));

            return new SearcherByFilter(filterInstance);
        }

        /// <summary>
        /// A null direction means Section. Otherwise the direction is projected onto the view plane
        /// and looked up in the axis table, and a miss gives Diagonal. Rebar lying parallel in the
        /// view then overrides the result with ParallelSection, but the null-direction Section
        /// return comes before that check.
        /// </summary>
        private ElementViewType GroupElementsByView(ElementOrLinkedElement e, Plane viewPlane,
            IDictionary<XYZ, ElementViewType> elementViewTypeDirection)
        {
            XYZ locationCurveDirectionInViewPlane = GetElementDirectionOnPlane(e, viewPlane);
            if (locationCurveDirectionInViewPlane is null)
            {
                return ElementViewType.Section;
            }

            // Builds a unit line from the plane origin so that Plane.Project can be applied to it;
            // the projected direction is used as the lookup key.
            Line isLine = Line.CreateBound(viewPlane.Origin, viewPlane.Origin + locationCurveDirectionInViewPlane);
            Line projectedVectorOnPlane = viewPlane.Project(isLine, true);

            ElementViewType elementViewType = ElementViewType.Diagonal;
            if (elementViewTypeDirection.ContainsKey(projectedVectorOnPlane.Direction))
            {
                elementViewType = elementViewTypeDirection[projectedVectorOnPlane.Direction];
            }

            if ((e.Instance is Rebar || e.Instance is RebarInSystem) &&
                RebarMeasureHelper.IsRebarParallelInView(
                    e.Instance,
                    _viewPlane.Normal
                ))
            {
                return ElementViewType.ParallelSection;
            }

            return elementViewType;
        }

        /// <summary>
        /// Prefers a straight location curve, moved into model coordinates for linked elements.
        /// Without one, it builds a line from the element's direction in the plane; without that,
        /// it uses the default direction and flags a section. A line along the view direction also
        /// returns the default and flags a section.
        /// </summary>
        private XYZ GetElementDirectionOnPlaneForElementXDirection(ElementOrLinkedElement element, Plane viewPlane,
            XYZ defaultDirection, out bool isSection)
        {
            isSection = false;
            Line locationCurve = LocationUtils.GetLocationCurveCurve(element.Instance) as Line;

            if (element.LinkedInstance != null)
            {
                locationCurve = element.LinkedInstance.TransformLineToModel(locationCurve);
            }

            if (locationCurve == null)
            {
                XYZ elementDirection = GetElementDirectionOnPlane(element, viewPlane);
                if (elementDirection == null)
                {
                    elementDirection = defaultDirection;
                    isSection = true;
                }

                // A synthetic line from the origin, so that the steps below handle both cases the
                // same way.
                locationCurve = Line.CreateBound(XYZ.Zero, XYZ.Zero + elementDirection);
            }

            if (locationCurve.Direction.IsParallel(_viewDirection))
            {
                isSection = true;
                return defaultDirection; //we cannot get direction from plane with vertical direction
            }


            // The projected line's direction is the element's direction within the view plane.
            return viewPlane.Project(locationCurve).Direction;
        }

        /// <summary>
        /// Returns the provider's direction projected onto the view plane and normalized. If the
        /// projection collapses to zero, the unnormalized original is returned instead. Example: in
        /// plan, a direction of (0,0,1) projects to (0,0,0), so (0,0,1) comes back and the caller
        /// treats it as parallel to the view direction.
        /// </summary>
        private XYZ GetElementDirectionOnPlane(ElementOrLinkedElement element, Plane viewPlane)
        {
            XYZ direction = _directionProvider.Provide(element);

            if (direction is null)
                return direction;

            XYZ elementDirection = direction;
            // A Part not parallel to the view direction is given the view's right direction
            // instead of its own.
            if (element.Instance is Part && !_viewDirection.IsParallel(elementDirection))
            {
                elementDirection = _rightDirection;
            }

            XYZ viewPlaneIntersectionDirection = viewPlane.Project(elementDirection);

            return _pointEqualityComparer.Equals(viewPlaneIntersectionDirection, XYZ.Zero)
                ? elementDirection
                : viewPlaneIntersectionDirection.Normalize();
        }

        /// <summary>
        /// View-independent setup. The include-element filters hold the view provider rather than a
        /// view, so they use the view returned at the time they run.
        /// </summary>
        private void Initialize()
        {
            _facesGetOptions = new Options {ComputeReferences = true};
            _measureInfoBuilder = new MeasureInfoBuilderByMeasureDetails(_equalityComparerRepository);
            _nearestMeasureInfoBuilder =
                new NearestElementMeasureInfoBuilderByMeasureDetails(_equalityComparerRepository);
            // Precision argument of 3, used for both the point comparer and the parallel-vector
            // comparer.
            _pointEqualityComparer = new PointEqualityComparer(3);
            _parallelEqualityComparer = new ParallelVectorEqualityComparer(3);
            _dimensionTypeProvider = new DimensionTypeProvider(_docProvider); 
            _elementMeasuresToIncludeMap = new Dictionary<IncludeElementsForMeasure, IFilter<ElementWithFaceMeasure>>
            {
                {IncludeElementsForMeasure.All, new EmptyFilter<ElementWithFaceMeasure>()},
                {IncludeElementsForMeasure.Intersecting, new ElementsIntersectingViewFilter(_viewProvider)},
                {IncludeElementsForMeasure.NotIntersecting,
                    new InverseFilter<ElementWithFaceMeasure>(new ElementsIntersectingViewFilter(_viewProvider))},
            };
        }

        /// <summary>
        /// Must run before any method that reads the view axes, the plane or the direction table;
        /// CreateSystemMeasureInfosByConfig calls it first.
        /// </summary>
        private void InitalizeByView(View view)
        {
            _rightDirection = view.RightDirection;
            _upDirection = view.UpDirection;
            _viewDirection = _rightDirection.CrossProduct(_upDirection);
            _viewPlane = PlaneUtils.NewPlane(_rightDirection, _upDirection, XYZ.Zero);
            _directionProvider = new ElementDirectionProvider(_viewDirection);
            // The table's comparer wraps the point comparer, so an element direction is looked up
            // by being parallel to one of the three view axes rather than by exact equality.
            _elementViewTypeDirection = new Dictionary<XYZ, ElementViewType>(
                new ParallelVectorEqualityComparer(_pointEqualityComparer))
            {
                {_viewDirection, ElementViewType.Section},
                {_rightDirection, ElementViewType.Horizontal},
                {_upDirection, ElementViewType.Vertical},
            };
        }
    }
}
