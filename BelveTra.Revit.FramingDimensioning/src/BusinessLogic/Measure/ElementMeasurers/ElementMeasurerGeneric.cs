using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Common.Filtering.Implementations.Filters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.DimensionsUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.GeometryAnalyzer.GeometryParsers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Dimensioning;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination.JoinBetweenTabs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Searchers.ElementFilters;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Service;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.Common.Searching.Filters;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.WorkshopDrawings.TextNote.TextNotePossition;
using BelveTra.WorkshopDrawings.Tag.TagAsTextNote;
using BelveTra.WorkshopDrawings.TextNote.TextNoteFormula;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers
{
    /// <summary>
    /// MeasureElementsInner works on a MeasurementManager supplied by the caller and fills it,
    /// while MeasureElement builds a fresh manager inside CreateDimensions for each call.
    /// </summary>
    public class ElementMeasurerGeneric
    {
        /// <summary>
        /// Backing fields for the three public properties. The constructors write these fields
        /// directly, so the null checks in the setters only guard assignments made after
        /// construction.
        /// </summary>
        private IMeasurer _measurer;
        private IDimensioner _dimensioner;
        private IProvider<View> _viewProvider;

        /// <summary>
        /// BaseOffset and Offset both start at 1 in Initialize. BaseOffset seeds the rule used by
        /// MeasureElement(Element) and is also the extra shift for totals in CreateDimensions (2 *
        /// 1 = 2 by default); Offset feeds the MeasurementSorter objects built in MeasureElement
        /// and GetSorterMapper.
        /// </summary>
        public double BaseOffset { get; set; }
        public double Offset { get; set; }
        /// <summary>
        /// Replacing the measurer also changes what IsVertical and IsHorizontal compare against,
        /// since both read its UpDirection and RightDirection.
        /// </summary>
        public IMeasurer Measurer
        {
            get => _measurer;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Dimensioner cannot be null");
                }

                _measurer = value;
            }
        }

        /// <summary>
        /// Used by the public CreateDimensions overload, both for its snap distance and to create
        /// the dimensions; the private overload makes its own Dimensioner for each measurement
        /// instead.
        /// </summary>
        public IDimensioner Dimensioner
        {
            get => _dimensioner;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Dimensioner cannot be null");
                }

                _dimensioner = value;
            }
        }

        /// <summary>
        /// The provider is called again in several methods rather than cached, so a provider that
        /// later returns another view changes where later dimensions, notes and tags go. The
        /// filters built in Initialize keep the provider given at construction, so setting a new
        /// one here does not reach them.
        /// </summary>
        public IProvider<View> ViewProvider
        {
            get => _viewProvider;
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Dimensioner cannot be null");
                }

                _viewProvider = value;
            }
        }

        /// <summary>
        /// Built in Initialize: the parallel-vector comparer wraps the point comparer and decides
        /// direction matches for IsVertical, IsHorizontal and the sorter dictionary in
        /// GetSorterMapper.
        /// </summary>
        private IEqualityComparer<XYZ> _parallelVectorEqualityComparer;
        private IEqualityComparer<XYZ> _pointEqualityComparer;
        /// <summary>
        /// Asked for the document at each use: for element lookups by id, for the formula evaluator
        /// and for creating dimensions.
        /// </summary>
        private readonly IProvider<Document> _docProvider;
        /// <summary>
        /// Maps each IncludeElementsForMeasure mode to a filter: All to a pass-through filter,
        /// Intersecting to the view-intersection filter and NotIntersecting to its inverse.
        /// </summary>
        private IDictionary<IncludeElementsForMeasure, IFilter<ElementWithFaceMeasure>> _elementMeasuresToIncludeMap;

        /// <summary>
        /// Uses the active view of the given UIDocument. The Measurer is handed the view resolved
        /// at construction, while the separate ActiveViewProvider is asked again later, so the two
        /// can differ if the active view changes in between.
        /// </summary>
        public ElementMeasurerGeneric(UIDocument uiDoc) : this(new Measurer(new ActiveViewProvider(uiDoc).Provide()),
            new Dimensioner(uiDoc.Document.Create), new ActiveViewProvider(uiDoc), new QuickProvider<Document>(uiDoc.Document))
        {
        }

        /// <summary>
        /// Same as above but with a caller-chosen view provider; the Measurer still receives only
        /// the view that provider returns at construction time.
        /// </summary>
        public ElementMeasurerGeneric(UIDocument uiDoc, IProvider<View> viewProvider) : this(new Measurer(viewProvider.Provide()),
            new Dimensioner(uiDoc.Document.Create), viewProvider, new QuickProvider<Document>(uiDoc.Document))
        {
        } 
        
        /// <summary>
        /// Writes a measurement's MeasurementSettingsFromDimensionConfig onto a dimension. It is
        /// used right after dimensions are created and again on pieces produced by splitting, since
        /// those are new elements.
        /// </summary>
        readonly IValueSetter<Dimension, MeasurementSettingsFromDimensionConfig> _dimesnionSettingsPersister = new DimensionSettingsPersister();


        /// <summary>
        /// The collaborators are assigned before Initialize runs, because Initialize builds the
        /// view-intersection filters from _viewProvider and would otherwise capture a null
        /// provider.
        /// </summary>
        public ElementMeasurerGeneric(IMeasurer measurer, IDimensioner dimensioner, IProvider<View> viewProvider, IProvider<Document> docProvider)
        {
            _measurer = measurer;
            _dimensioner = dimensioner;
            _viewProvider = viewProvider;
            _docProvider = docProvider;
            
            Initialize();
        }

        /// <summary>
        /// Thin wrapper over MeasureElementsInner that drops the DimensionMeasure paired with each
        /// dimension and returns only the Dimension elements, in the same order.
        /// </summary>
        public IList<Dimension> MeasureElements(
            IEnumerable<ElementOrLinkedElement> elements,
            IFactory<SystemMeasurementInfo, IEnumerable<ElementOrLinkedElement>> elementMeasureBuilder,
            MeasurementManager measurementManager, 
            ISmartDimensionsAvailableParameterFilters parametersProvider,
            out IList<TextNote> createdTextNotes,
            out IList<DimensionAndTag> createdTags,
            bool createTextNotes = true,
            bool createTags = true,
            bool splitDimensions = true,
            Func<View, FourBoundingPlanes, FourBoundingPlanes, ITextNotePossitionStrategy> positionStrategyProvider = null, 
            bool moveOutIntersectedDimensionText = false)
        {
            var createdDimensionsAndSettings = MeasureElementsInner(elements, elementMeasureBuilder, measurementManager,
                parametersProvider,
                out createdTextNotes,
                out createdTags,
                createTextNotes, createTags, splitDimensions, positionStrategyProvider, moveOutIntersectedDimensionText);

            return createdDimensionsAndSettings.Select(x => x.Item1).ToList();
        }




             /// <summary>
             /// Runs the whole pipeline for a set of elements in a fixed order: measure, create
             /// dimensions, create text notes, split, create tags, move overlaid text. Text notes
             /// are made before splitting, so they attach to the unsplit dimensions, while tags
             /// come after and use one dimension per original measurement. Both out lists are
             /// assigned on every normal return, and are empty when their flag is false.
             /// </summary>
             public IList<Tuple<Dimension, DimensionMeasure>> MeasureElementsInner(
            IEnumerable<ElementOrLinkedElement> elements,
            IFactory<SystemMeasurementInfo, IEnumerable<ElementOrLinkedElement>> elementMeasureBuilder,
            MeasurementManager measurementManager, 
            ISmartDimensionsAvailableParameterFilters parametersProvider,
            out IList<TextNote> createdTextNotes,
            out IList<DimensionAndTag> createdTags,
            bool createTextNotes = true,
            bool createTags = true,
            bool splitDimensions = true,
            Func<View, FourBoundingPlanes, FourBoundingPlanes, ITextNotePossitionStrategy> positionStrategyProvider = null, 
            bool moveOutIntersectedDimensionText = false)
        {

            // The view is resolved once here and reused for creating and splitting dimensions;
            // note and tag creation ask the provider again.
            var view = _viewProvider.Provide();
            
            // Measure is an iterator, so nothing is measured yet: measuring, joining and building
            // totals all run when CreateDimensions enumerates this sequence below. Enumerating it
            // a second time would repeat all of that work against the same manager.
            IEnumerable<DimensionMeasure> dimensionMeasures = Measure(elements, elementMeasureBuilder,
                measurementManager);

            // Only measurements with more than one segment become dimensions; a measurement with a
            // single segment, or none, is dropped here.
            var createdDimensions = CreateDimensions(dimensionMeasures.Where(m => m.Measurement.MeasureSegments.Count > 1), view);

            if (createTextNotes)
            {
                // Notes are built from the dimensions as first created, before the splitting below
                // replaces any of them.
                createdTextNotes = CreateTextNotes(measurementManager, createdDimensions, parametersProvider);
            }
            else
            {
                createdTextNotes = new List<TextNote>();
            }

            // split dimensions if setting are splitting to equal segments
            var finalDimensionsMeasures = new List<Tuple<Dimension, DimensionMeasure>>();
            // finalDimensionsMeasures collects every dimension that will be returned, including
            // all split pieces. postSplittingDimensionsMeasures keeps one entry per created
            // dimension for tagging, so a dimension split into three pieces still gets a single
            // tag.
            var postSplittingDimensionsMeasures = new List<Tuple<Dimension, DimensionMeasure>>();
            if (splitDimensions)
            {
                foreach (var createdDimension in createdDimensions)
                {
                    // The null-conditional chain treats a missing measure or missing split
                    // settings as no splitting.
                    if (createdDimension.Item2?.SplitSettings?.SplitDimensionsOnEquality == true)
                    {
                        // Each dimension is split on its own, one at a time, with the split
                        // settings of its own measurement.
                        var splittedDimensions = SplitDimensionOnEqualitySettings.SplitByEquality(
                            new List<Dimension> { createdDimension.Item1 }, view, createdDimension.Item2.SplitSettings);
                        // When splitting yields nothing, the original dimension is kept unchanged
                        // in both lists.
                        if (splittedDimensions.Any())
                        {
                            // Split pieces are fresh dimensions, so the settings that
                            // CreateDimensions stored on the original have to be written onto each
                            // piece again.
                            splittedDimensions.ForEach(dim => _dimesnionSettingsPersister.SetValue(dim, createdDimension.Item2?.Measurement?.MeasurementSettingsFromDimensionConfig));

                            foreach (var splittedDimension in splittedDimensions)
                            {
                                finalDimensionsMeasures.Add(new Tuple<Dimension, DimensionMeasure>(splittedDimension, createdDimension.Item2));
                            }

                            // Only the first piece stands for the original when tags are created.
                            postSplittingDimensionsMeasures.Add(new Tuple<Dimension, DimensionMeasure>(splittedDimensions.FirstOrDefault(), createdDimension.Item2));
                        }
                        else
                        {
                            finalDimensionsMeasures.Add(createdDimension);
                            postSplittingDimensionsMeasures.Add(createdDimension);
                        }
                    }
                    else
                    {

                        if (createdDimension.Item2?.SplitSettings?.UseEqualityFormula == true)
                        {
                            // Without splitting, a dimension can still show the equality display:
                            // the parameter is set when some run of equal segments is long enough.
                            // Example: with MinimumNumberOfEqualSegmentsToSplit of 3, a run whose
                            // Size is 4 passes (4 - 1 = 3), while a run whose Size is 3 does not.
                            if (createdDimension.Item1 != null &&
                                SplitDimensionOnEqualitySettings.GetEqualSegments(createdDimension.Item1).Any(x =>
                                    x.Size - 1 >= createdDimension.Item2.SplitSettings
                                        .MinimumNumberOfEqualSegmentsToSplit))
                                ParameterUtilsAc.SetParameterValue(createdDimension.Item1, BuiltInParameter.DIM_DISPLAY_EQ, 2);
                        }

                        // Unsplit dimensions go into both lists unchanged, whether or not the
                        // equality parameter was set.
                        finalDimensionsMeasures.Add(createdDimension);
                        postSplittingDimensionsMeasures.Add(createdDimension);
                    }
                }

                // From here on the returned list and the text-moving step work on the split
                // pieces, not on the originals.
                createdDimensions = finalDimensionsMeasures;
            }
            else
            {
                // Without splitting, both names refer to the same list, so tags are made for every
                // created dimension.
                postSplittingDimensionsMeasures = createdDimensions;
            }



            if (createTags)
            {
                // Tags receive the list with one entry per original dimension, plus the caller's
                // position strategy provider if one was given.
                createdTags = CreateTagsAsTextNotes(measurementManager, postSplittingDimensionsMeasures, positionStrategyProvider);
            }
            else
            {
                createdTags = new List<DimensionAndTag>();
            }

            if (moveOutIntersectedDimensionText)
            {
                // Runs last, over the same list that is returned, so split pieces are adjusted as
                // well.
                var adjuster = new BelveTra.WorkshopDrawings.Dimensioning.Text.DimensionTextAdjuster();
                createdDimensions.ForEachExt(x => adjuster.MoveOutOverlaidText(x.Item1));
            }


            return createdDimensions;
        }

        /// <summary>
        /// Creates one text note for each created dimension whose measurement has note text and
        /// whose settings ask for notes. Each note is created inside its own try block, so a
        /// failing dimension is skipped while the others go on. An exception outside that block
        /// ends the method and returns the notes created so far.
        /// </summary>
        private IList<TextNote> CreateTextNotes(
            MeasurementManager measurementManager,
            List<Tuple<Dimension, DimensionMeasure>> createdDimensions,
            ISmartDimensionsAvailableParameterFilters documentParametersProvider)
        {
            IList<TextNote> retVal = new List<TextNote>();
            try
            {
                if (createdDimensions.Any())
                {
                    // The measurement bounds are fetched once and shared by every note manager.
                    var bounds = measurementManager.GetBoundOfMesurement();

                    // The formula evaluator is created lazily for the first dimension that needs a
                    // note and then reused, so no evaluator is built when no note is wanted.
                    TextNoteFormulaEvaluator evaluator = null;

                    foreach (var dimension in createdDimensions)
                    {
                        // A null Measurement or a null TextNoteText means this dimension gets no
                        // note.
                        if (dimension.Item2.Measurement?.TextNoteText != null)
                        {
                            if (dimension.Item2.Measurement.MainTextNoteSettings.TextNoteSettings.CreateTextNotes)
                            {
                                if (evaluator is null)
                                {
                                    evaluator = new TextNoteFormuleEvaluatorFactory(_docProvider.Provide(), documentParametersProvider).Create();
                                }

                                try
                                {
                                    // A new note manager is built for each dimension, with the
                                    // note type looked up by id in the current document; a lookup
                                    // result that is not a TextNoteType becomes null through the
                                    // as-cast.
                                    var manager = new TextNoteManagerSmartDimensions(bounds
                                        , _docProvider.Provide().GetElement(dimension.Item2.Measurement.MainTextNoteSettings.TextNoteSettings.TextNoteType.Id) as TextNoteType, _viewProvider.Provide(),
                                        dimension.Item2.Measurement.MainTextNoteSettings.TextNoteSettings,
                                        evaluator,
                                        dimension.Item2.Measurement.RuleCategory,
                                        dimension.Item2.Measurement.RuleGroupId);

                                    var createdText = manager.CreateTextNotesSmartDimensions(
                                        dimension.Item1,
                                        dimension.Item2.Measurement.SimplifiedDimensionPositionOnSide, dimension.Item2.Measurement.MainTextNoteSettings.Formula, dimension.Item2.Measurement.TextNoteText);

                                    // A null result means the manager made no note, so nothing is
                                    // added.
                                    if (createdText != null)
                                    {
                                        retVal.Add(createdText);
                                    }
                                }
                                catch
                                {
                                }
                            }

                        }
                    }
                }
            }
            catch
            {
            }

            return retVal;
        }

        /// <summary>
        /// Creates tag-style text notes for dimensions whose settings ask for tags and pairs each
        /// one with its dimension. One position strategy is built for the whole call and handed to
        /// every manager; it defaults to CounterclockwiseStrategy unless the caller supplies a
        /// provider. The settings read in the if condition sit outside the inner try, so an
        /// exception there reaches the outer handler, which ends the loop and returns the tags made
        /// so far.
        /// </summary>
        private IList<DimensionAndTag> CreateTagsAsTextNotes(
            MeasurementManager measurementManager,
            List<Tuple<Dimension, DimensionMeasure>> createdDimensions, 
            Func<View, FourBoundingPlanes, FourBoundingPlanes, ITextNotePossitionStrategy> positionStrategyProvider = null)
        {
            var retVal = new List<DimensionAndTag>();
            try
            {
               
                if (createdDimensions.Any())
                {

                    // Tag managers group elements by the group id from
                    // ElementGroupingByMeasureConfig.
                    var elemMapper = new Func<Element, int>(e => ElementGroupingByMeasureConfig.GetGroupId(e));


                    var bounds = measurementManager.GetBoundOfMesurement();

                    var detailView = _viewProvider.Provide();
                    // The same bounds object is passed as both bounding arguments, here and to the
                    // caller's provider.
                    ITextNotePossitionStrategy postitionStrategy = new CounterclockwiseStrategy(detailView, bounds, bounds);
                    if (positionStrategyProvider is not null)
                    {
                        // The provider receives the detail view and the bounds, and its result
                        // replaces the default strategy entirely.
                        postitionStrategy = positionStrategyProvider(detailView, bounds, bounds);
                    }

                    foreach (var dimension in createdDimensions)
                    {
                        if (dimension.Item2.Measurement.MainTextNoteSettings.TextNoteSettings.CreateTags)
                        {
                            try
                            {
                                var manager = new TagAsTextNoteManager(bounds, 
                                    detailView, 
                                    dimension.Item2.Measurement.MainTextNoteSettings.TextNoteSettings,
                                    postitionStrategy, 
                                    dimension.Item2.Measurement.RuleCategory, 
                                    dimension.Item2.Measurement.RuleGroupId,
                                    elemMapper);

                                // A lookup result that is not a FamilySymbol becomes null through
                                // the as-cast before it is passed to the manager.
                                var tagType = _docProvider.Provide().GetElement(dimension.Item2.Measurement.TagType?.Id) as FamilySymbol;
                                var createdTextNoteTag = manager.CreateTagAsTextNote(dimension.Item1, 
                                    dimension.Item2.Measurement.SimplifiedDimensionPositionOnSide,
                                    tagType);

                                if (createdTextNoteTag != null)
                                {
                                    // Each tag is stored with the dimension it was made for, which
                                    // is the first split piece when splitting happened.
                                    retVal.Add(new DimensionAndTag(dimension.Item1, createdTextNoteTag));
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return retVal;
        }


        /// <summary>
        /// Measures the element using a rule with the current base offset
        /// </summary>
        public IList<Dimension> MeasureElement(Element element)
        {
            // Only BaseOffset is carried into the new rule; every other rule setting keeps the
            // value a new ElementMeasureRule starts with.
            return MeasureElement(element, new ElementMeasureRule {BaseOffset = BaseOffset});
        }

        /// <summary>
        /// Returns an empty list when the element has no outside faces in the view. Openings are
        /// filled by the face parser through the out argument.
        /// </summary>
        public IList<Dimension> MeasureElement(Element element, ElementMeasureRule rule, View myView = null)
        {
            // An explicitly passed view takes precedence over the provider.
            var view = myView ?? _viewProvider.Provide();

            IList<FaceAndTransfom> openings = null;
            // The parser returns the outside faces and fills openings through the out argument in
            // the same call.
            var faces = InnerFacesParser.OutsideFaces(element, out openings, view);

            if (faces.Count == 0)
            {
                return new List<Dimension>();
            }
            
            // Outside faces are sorted with the rule's base offset and Offset at the view scale.
            var sorter = new MeasurementSorter(rule.BaseOffset, Offset, view.Scale); 
            // Opening dimensions use the opening base offset and Offset with both signs negated,
            // the same sign flip that dimDirection -1 applies in GetSorterMapper.
            var openingsSorter = new MeasurementSorter(-rule.OpeningSettings.BaseOffset, -Offset, view.Scale);   

          

            // Outside faces are measured joined, together with the element and rule, while the
            // openings below are measured with MeasureFaces alone.
            var facesMeasurement = _measurer.MeasureFacesJoined(faces, element, rule);

            var dims = CreateDimensions(facesMeasurement, view, sorter, rule); 

            if(rule.OpeningSettings.IncludeOpenings)
            {
                if(dims == null) dims = new List<Dimension>();

                FacesMeasurement measuremt = _measurer.MeasureFaces(openings);
                // Opening dimensions are appended after the outside-face dimensions and are
                // created with the same rule.
                dims.AddRange(CreateDimensions(measuremt, view, openingsSorter, rule)); 
            }
            

            return dims;
        }

       


        /// <summary>
        /// Creates measurement infos for the elements, measures each info, stamps the info's
        /// settings onto every resulting measurement and stores the measurements back in the info.
        /// ManageMeasurements then joins them and loads them into the manager. The manager's
        /// measurements are yielded first, followed by the totals. As an iterator, the method
        /// starts only when enumerated.
        /// </summary>
        private IEnumerable<DimensionMeasure> Measure(
            IEnumerable<ElementOrLinkedElement> elements,
            IFactory<SystemMeasurementInfo, IEnumerable<ElementOrLinkedElement>> elementMeasuresFactory,
            MeasurementManager measurementManager)
        {
            var systemMeasure = elementMeasuresFactory.Create(elements);
            
            foreach (var measureInfo in systemMeasure.MeasureInfos)
            {
                var measurements = _measurer.Measure(measureInfo);
                measurements.ForEachExt(m =>
                {
                    // Each measurement gets its own copy of the info's settings, so later steps
                    // such as dimension creation, splitting, notes and tags can read them without
                    // the info.
                    m.DimensionType = measureInfo.DimensionType;
                    m.SplitSettings = measureInfo.SplitSettings;
                    m.TagType = measureInfo.TagType;
                    m.TextNoteText = measureInfo.TextNoteText;
                    m.MainTextNoteSettings = measureInfo.MainTextNoteSettings;
                    m.RuleCategory = measureInfo.RuleCategory;
                    m.RuleGroupId = measureInfo.RuleGroupId;
                    m.FlipDimension = measureInfo.FlipDimension;
                    m.AddTotalMeasurementsMode = measureInfo.AddTotalMeasurementsMode;

                    // The settings object is rebuilt for each measurement and also receives the
                    // measurement's Tag; this is the object the persister later writes onto the
                    // dimension.
                    m.MeasurementSettingsFromDimensionConfig = new MeasurementSettingsFromDimensionConfig(
                        measureInfo.VerticalSide,
                        measureInfo.HorizontalSide,
                        measureInfo.TextNoteText,
                        measureInfo.MainTextNoteSettings,
                        false,
                        measureInfo.JoinMeasures,
                        false,
                        measureInfo.SplitSettings, m.Tag);

                    try
                    {
                        // Counts distinct element ids among the segments plus those of duplicate
                        // references that match no segment. Example: segments on elements A, B and
                        // B, with duplicates on C and on a point equal to a segment of A, give A,
                        // B and C, so 3.
                        var refCount = m.MeasureSegments.Select(x => x.Value.ElementId)
                        .Concat(m.DuplicateReferences
                            .Where(d => !m.MeasureSegments.Any(ms => ms.Value.EqualTo(d.Value)))
                            .Select(x => x.Value.ElementId)).Distinct().Count();
                        m.MeasurementSettingsFromDimensionConfig.TotalMeasuredElementWithoutTotal = refCount;
                    }
                    catch
                    {
                        // If the count throws, the sum of segment count and duplicate count is
                        // used instead, which can count an element more than once.
                        m.MeasurementSettingsFromDimensionConfig.TotalMeasuredElementWithoutTotal =
                            m.TotalSegements + m.DuplicateReferences.Count;
                    }
                });
                // The measurements are stored in the info because ManageMeasurements, JoinTo and
                // the joiners read them from there.
                measureInfo.Measurements.AddRange(measurements);
            }

            // Joining must run before the totals are read, because GetTotalMeasurements takes the
            // totals the manager gathered while being filled.
            ManageMeasurements(measurementManager, systemMeasure);

            var totalMeasurements = GetTotalMeasurements(measurementManager, systemMeasure);
            // Every measurement held by the manager is wrapped with its own dimension type, tag
            // type and split settings.
            foreach (var m in measurementManager.AllMeasurements.Select(m =>
                new DimensionMeasure(m, m.DimensionType, m.TagType, m.SplitSettings)))
            {
                yield return m;
            }
            // Totals are yielded last, so their dimensions are created after the regular ones.
            foreach (var m in totalMeasurements.Select(m =>
                new DimensionMeasure(m, m.DimensionType, m.TagType, m.SplitSettings)))
            {
                yield return m;
            }
        }


        /// <summary>
        /// Creates dimensions from calculated measurements. Filters out empty measurements.
        /// </summary>
        public List<Dimension> CreateDimensions(FacesMeasurement faceMeasurement, View view, MeasurementSorter sideSorter, ElementMeasureRule rule)
        {
            // snapDist stays 0 unless the callback runs with the dimensioner's dimension type and
            // reads its snap distance.
            double snapDist = 0;
            Maybe<DimensionType>.Some(_dimensioner.DimensionType).Do(d => { snapDist = d.GetSnapDistance();});

            // A fresh manager is built for each call, oriented by the view's right and up
            // directions.
            var manager = new MeasurementManager(view.RightDirection, view.UpDirection, sideSorter, view);
            // Both totals are registered with the manager before any regular measurement is added.
            manager.AddTotal(faceMeasurement.TotalHorizontal);
            manager.AddTotal(faceMeasurement.TotalVertical);
            if(faceMeasurement.TotalHorizontal != null)
            {
                // Totals of sloped structural framing keep their position; other totals are moved
                // to the sides the rule names.
                if(!faceMeasurement.TotalHorizontal.IsSlopedStrFraming()) manager.MoveToSide(faceMeasurement.TotalHorizontal, rule.VerticalTotalDimensionSide, rule.HorizontalTotalDimensionSide);
            }
            if(faceMeasurement.TotalVertical != null)
            {
                if(!faceMeasurement.TotalVertical.IsSlopedStrFraming()) manager.MoveToSide(faceMeasurement.TotalVertical, rule.VerticalTotalDimensionSide, rule.HorizontalTotalDimensionSide);    
            }
           




            // Each measurement is offset by the sorter using the snap distance, but only those
            // with more than one segment are added to the manager.
            var uniqueMeasurements = faceMeasurement.Measurements?.ToList();
            if (uniqueMeasurements != null)
            {
                uniqueMeasurements.ForEachExt(m=>sideSorter.OffsetDimension(m, snapDist));
                manager.AddRange(uniqueMeasurements.Where(m=>m.TotalSegements > 1));
            }
            
            // The vertical total is dimensioned only when the rule asks for it and it has at least
            // one segment. Its order direction is negative right for Left and right otherwise, and
            // it is offset by an extra 2 * BaseOffset, which is 2 with the default of 1.
            if (rule.MeasureVerticalTotal && faceMeasurement.TotalVertical?.TotalSegements > 0)
            {
                var orderDirection = rule.VerticalTotalDimensionSide == HorizontalDirection.Left ? -view.RightDirection : view.RightDirection;
                // For sloped framing, PickVector chooses between the horizontal total's real
                // measuring direction and the side direction worked out above.
                if(faceMeasurement.TotalHorizontal.IsSlopedStrFraming()) orderDirection = VectorUtils.PickVector(faceMeasurement.TotalHorizontal.RealMeasurementDirectionInSlopedStrFraming, orderDirection);
                sideSorter.OffsetDimension(faceMeasurement.TotalVertical, orderDirection, snapDist, 2*BaseOffset); 
                manager.Add(faceMeasurement.TotalVertical);
            }

            if (rule.MeasureHorizontalTotal && faceMeasurement.TotalHorizontal?.TotalSegements > 0)
            {
                // The horizontal total mirrors this: Bottom points along negative up, anything
                // else along up, and sloped framing picks against the direction perpendicular to
                // its real measuring direction.
                var orderDirection = rule.HorizontalTotalDimensionSide == VerticalDirection.Bottom ? -view.UpDirection : view.UpDirection;
                if(faceMeasurement.TotalHorizontal.IsSlopedStrFraming()) orderDirection = VectorUtils.PickVector(faceMeasurement.TotalHorizontal.PerpendicularToRealMeasurementDirectionInSlopedStrFraming, orderDirection); 
                sideSorter.OffsetDimension(faceMeasurement.TotalHorizontal, orderDirection, snapDist, 2*BaseOffset);
                manager.Add(faceMeasurement.TotalHorizontal);
            }

            // Each unique measurement can yield several dimensions; null results are dropped.
            return manager.UniqueMeasurements
                .SelectMany(m => _dimensioner.CreateDimension(view, m))
                .Where(d => d != null)
                .ToList(); 
        }

        /// <summary>
        /// Creates dimensions for DimensionMeasure objects, pairing each created Dimension with the
        /// measure it came from. A new Dimensioner per measure keeps one measure's dimension type
        /// and split settings from carrying over to the next.
        /// </summary>
        private List<Tuple<Dimension, DimensionMeasure>> CreateDimensions(IEnumerable<DimensionMeasure> measurements, View view)
        {
            Document doc = _docProvider.Provide(); 
            var createdDimensions = new List<Tuple<Dimension, DimensionMeasure>>();
            foreach (var measure in measurements)
            {
                var tempDimensioner = new Dimensioning.Dimensioner(doc.Create);
                // The dimension type is fetched again by id from the current document; when the
                // measure has none, the property is left unset.
                measure.DimensionType.Do(d => tempDimensioner.DimensionType = doc.GetElement(d.Id) as DimensionType);
                tempDimensioner.SplitSettings = measure.SplitSettings;
                // One measurement can give several dimensions; null entries are skipped.
                var newDims = tempDimensioner.CreateDimension(view, measure.Measurement);
                foreach (var newDim in newDims)
                {
                    if (newDim is not null)
                    {
                        createdDimensions.Add(new Tuple<Dimension, DimensionMeasure>(newDim, measure));

                    }
                }
            }

            // Settings are persisted only after all dimensions exist, once for each dimension,
            // including several from the same measure.
            createdDimensions.ForEach(dim => _dimesnionSettingsPersister.SetValue(dim.Item1, dim.Item2?.Measurement?.MeasurementSettingsFromDimensionConfig));

            return createdDimensions;
        }

        /// <summary>
        /// Fills the manager for a whole system. It adds the totals of each total measurable, joins
        /// grid and level measurements into infos that include them, runs the cross-tab join, sorts
        /// every joinable info into one of eight joiners by measuring direction and element
        /// orientation, and hands the joined groups to the manager. Non-joinable infos are then
        /// added one by one; diagonal offsetting and joining everything to the totals come last,
        /// after all measurements are in.
        /// </summary>
        private void ManageMeasurements(MeasurementManager manager, SystemMeasurementInfo systemMeasure)
        {
            // Joiners are named by element orientation, then measuring direction:
            // verticalElementHorizontal collects the horizontal measurements of vertical elements.
            var horizontalElementHorizontalMeasurementsJoiner = new MeasurementsJoiner();
            var verticalElementVerticalMeasurementsJoiner = new MeasurementsJoiner();  
            var verticalElementHorizontalMeasurementsJoiner = new MeasurementsJoiner();
            var horizontalElementVerticalMeasurementsJoiner = new MeasurementsJoiner();
            var sectionElementVerticalMeasurementsJoiner = new MeasurementsJoiner();
            var sectionElementHorizontalMeasurementsJoiner = new MeasurementsJoiner();
            var diagonalElementVerticalMeasurementsJoiner = new MeasurementsJoiner(); 
            var diagonalElementHorizontalMeasurementsJoiner = new MeasurementsJoiner(); 
            // Non-joinable diagonal infos are attached to their host through this joiner near the
            // end.
            var diagonalJoiner = new MeasurementJoinerToHost(_viewProvider.Provide());

            var view = ViewProvider.Provide();

            systemMeasure.TotalMeasurables.ForEachExt(
                measurable =>
                {
                    // Each total measurable contributes its horizontal and vertical totals only
                    // when these have segments.
                    var horizontalMeasurement = measurable.GetHorizontalTotal(view);
                    var verticalMeasurement = measurable.GetVerticalTotal(view);
                    
                    if (horizontalMeasurement.TotalSegements > 0)
                    {
                        manager.AddTotal(horizontalMeasurement);
                    }

                    if (verticalMeasurement.TotalSegements > 0)
                    {
                        manager.AddTotal(verticalMeasurement);
                    }
                });

            // An info counts as a grid or level info by the instance of its first measurable.
            var gridMeasures = systemMeasure.MeasureInfos.FindAll(info => info.Measurables.FirstOrDefault()?.Element?.Instance is Grid).ToList();
            var levelMeasures = systemMeasure.MeasureInfos.FindAll(info => info.Measurables.FirstOrDefault()?.Element?.Instance is Level).ToList();
            // Infos with include settings absorb the grid and level measurements that run in the
            // same direction as their first positive measurement; see JoinTo.
            systemMeasure.MeasureInfos.Where(info=>info.IncludeToMeasureSettings?.HasIncludes() ?? false).ForEachExt(info =>
            {
                var measurement = info.Measurements.FirstOrDefault(m => m.TotalSegements > 0);

                if (measurement is not null)
                {
                    if (info.IncludeToMeasureSettings.IncludeGrids && gridMeasures.Any())
                    {
                        JoinTo(measurement, info, gridMeasures);
                    }

                    if (info.IncludeToMeasureSettings.IncludeLevels && levelMeasures.Any())
                    {
                        JoinTo(measurement, info, levelMeasures);
                    }
                }
            });

            // The cross-tab join runs after the grid and level joins and before infos are sorted
            // into joiners.
            new JoinSameRuleDifferentTabs(this, manager).Join(systemMeasure);

            MeasurementInfo verticalElementVerticalMeasurementInfo = null;
            MeasurementInfo horizontalElementHorizontalMeasurementInfo = null;
            MeasurementInfo horizontalElementVerticalMeasurementInfo = null;
            MeasurementInfo verticalElementHorizontalMeasurementInfo = null;
            MeasurementInfo sectionElementHorizontalMeasurementInfo = null;
            MeasurementInfo sectionElementVerticalMeasurementInfo = null;
            MeasurementInfo diagonalElementHorizontalMeasurementInfo = null;
            MeasurementInfo diagonalElementVerticalMeasurementInfo = null;
            // Decides the order in which joined groups reach the manager. The scan stops at the
            // first joinable info with a positive measurement on a vertical or horizontal element:
            // vertical sets the flag, horizontal leaves it false, and section or diagonal infos
            // are passed over. Example: infos ordered Section, Horizontal, Vertical stop at
            // Horizontal, so the flag stays false.
            bool needsToAddSectionMeasurementsToSeparate = false;
            foreach (var info in systemMeasure.MeasureInfos.Where(info => info.JoinMeasures))
            {
                var measurement = info.Measurements.FirstOrDefault(m => m.TotalSegements > 0);
                if (measurement == null) continue;
                if (info.ElementPositionInView == ElementViewType.Vertical)
                {
                    needsToAddSectionMeasurementsToSeparate = true;
                    break;
                }
                if (info.ElementPositionInView == ElementViewType.Horizontal)
                {
                    break;
                }
            }



            var gridOrLevelJoinedMeasurementInfo = new List<MeasurementInfo>(); 
            var partsJoinedMeasurementInfo = new List<MeasurementInfo>();
            // Sorts joinable infos by their first positive measurement. With
            // JoinSameDirectionDimensionsAcrossCategories set, every vertical measurement goes to
            // the vertical-element vertical joiner and every horizontal one to the
            // horizontal-element horizontal joiner, whatever the element. Otherwise parts and
            // columns, and grids or levels in section, are set aside for the loops below, and the
            // rest go by ElementPositionInView. A measurement whose direction is neither vertical
            // nor horizontal is put in no joiner.
            systemMeasure.MeasureInfos.Where(info=>info.JoinMeasures).ForEachExt(info=>
            {
                var measurement = info.Measurements.FirstOrDefault(m => m.TotalSegements > 0);
                if (measurement is not null)
                {
                    if (IsVertical(measurement.OrderDirection))
                    {
                        if (systemMeasure.JoinSameDirectionDimensionsAcrossCategories)
                        {
                            if (verticalElementVerticalMeasurementInfo == null)
                            {
                                // The first info added to a joiner becomes its representative;
                                // AddJoinedMeasurements takes dimension type and sides from it,
                                // and later infos never replace it.
                                verticalElementVerticalMeasurementInfo = info;
                            }
                            verticalElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                        }
                        else
                        {
                            // Parts and columns are recognised by the instance of the first
                            // measurable, through a type check and
                            // ElementGroupingByMeasureConfig.IsColumn.
                            if (info.Measurables.FirstOrDefault()?.Element?.Instance is global::Autodesk.Revit.DB.Part || ElementGroupingByMeasureConfig.IsColumn(info.Measurables.FirstOrDefault()?.Element?.Instance))
                            {
                                partsJoinedMeasurementInfo.Add(info);
                            }
                            else if ((info.Measurables.FirstOrDefault()?.Element?.Instance is global::Autodesk.Revit.DB.Grid || info.Measurables.FirstOrDefault()?.Element?.Instance is Level) && info.ElementPositionInView == ElementViewType.Section)
                            {
                                gridOrLevelJoinedMeasurementInfo.Add(info);
                            }
                            else if (info.ElementPositionInView == ElementViewType.Vertical)
                            {
                                if (verticalElementVerticalMeasurementInfo == null)
                                {
                                    verticalElementVerticalMeasurementInfo = info;
                                }
                                verticalElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                            else if (info.ElementPositionInView == ElementViewType.Horizontal)
                            {
                                if (horizontalElementVerticalMeasurementInfo == null)
                                {
                                    horizontalElementVerticalMeasurementInfo = info;
                                }
                                horizontalElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                            else if (info.ElementPositionInView == ElementViewType.Section)
                            {
                                if (sectionElementVerticalMeasurementInfo == null)
                                {
                                    sectionElementVerticalMeasurementInfo = info;
                                }
                                sectionElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                            else if (info.ElementPositionInView == ElementViewType.Diagonal)
                            {
                                if (diagonalElementVerticalMeasurementInfo == null)
                                {
                                    diagonalElementVerticalMeasurementInfo = info;
                                }
                                diagonalElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                        }
                    }
                    else if (IsHorizontal(measurement.OrderDirection))
                    {
                        if (systemMeasure.JoinSameDirectionDimensionsAcrossCategories)
                        {
                            if (horizontalElementHorizontalMeasurementInfo == null)
                            {
                                horizontalElementHorizontalMeasurementInfo = info;
                            }
                            horizontalElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                        }
                        else
                        {
                            if (info.Measurables.FirstOrDefault()?.Element?.Instance is global::Autodesk.Revit.DB.Part || ElementGroupingByMeasureConfig.IsColumn(info.Measurables.FirstOrDefault()?.Element?.Instance))
                            {
                                partsJoinedMeasurementInfo.Add(info);
                            }
                            else if ((info.Measurables.FirstOrDefault()?.Element?.Instance is global::Autodesk.Revit.DB.Grid || info.Measurables.FirstOrDefault()?.Element?.Instance is Level) && info.ElementPositionInView == ElementViewType.Section)
                            {
                                gridOrLevelJoinedMeasurementInfo.Add(info);
                            }
                            else if (info.ElementPositionInView == ElementViewType.Horizontal)
                            {
                                if (horizontalElementHorizontalMeasurementInfo == null)
                                {
                                    horizontalElementHorizontalMeasurementInfo = info;
                                }
                                horizontalElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                            else if (info.ElementPositionInView == ElementViewType.Vertical)
                            {
                                if (verticalElementHorizontalMeasurementInfo == null)
                                {
                                    verticalElementHorizontalMeasurementInfo = info;
                                }
                                verticalElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                            else if (info.ElementPositionInView == ElementViewType.Section)
                            {
                                if (sectionElementHorizontalMeasurementInfo == null)
                                {
                                    sectionElementHorizontalMeasurementInfo = info;
                                }
                                sectionElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                            else if (info.ElementPositionInView == ElementViewType.Diagonal)
                            {
                                if (diagonalElementHorizontalMeasurementInfo == null)
                                {
                                    diagonalElementHorizontalMeasurementInfo = info;
                                }
                                diagonalElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                        }
                    }
                }
            });

            // Parts and columns are handled after the other infos so they can join whatever groups
            // already exist: each one is added to every same-direction joiner that has groups,
            // which can be more than one. Only when none of the three has groups does it start the
            // vertical-element vertical joiner (vertical direction) or the horizontal-element
            // horizontal joiner (horizontal direction).
            foreach (var info in partsJoinedMeasurementInfo)
            {
                var measurement = info.Measurements.FirstOrDefault(m => m.TotalSegements > 0);
                if (measurement is not null)
                {
                    if (IsVertical(measurement.OrderDirection))
                    {
                        if (horizontalElementVerticalMeasurementsJoiner.MeasurementsGroups.Any())
                        {
                            if (horizontalElementVerticalMeasurementInfo == null)
                            {
                                horizontalElementVerticalMeasurementInfo = info;
                            }
                            horizontalElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                        }
                        if (sectionElementVerticalMeasurementsJoiner.MeasurementsGroups.Any())
                        {
                            if (sectionElementVerticalMeasurementInfo == null)
                            {
                                sectionElementVerticalMeasurementInfo = info;
                            }
                            sectionElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                        }
                        if (verticalElementVerticalMeasurementsJoiner.MeasurementsGroups.Any())
                        {
                            if (verticalElementVerticalMeasurementInfo == null)
                            {
                                verticalElementVerticalMeasurementInfo = info;
                            }
                            verticalElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                        }
                        if (!horizontalElementVerticalMeasurementsJoiner.MeasurementsGroups.Any() && !sectionElementVerticalMeasurementsJoiner.MeasurementsGroups.Any() && !verticalElementVerticalMeasurementsJoiner.MeasurementsGroups.Any())
                        {
                            if (verticalElementVerticalMeasurementInfo == null)
                            {
                                verticalElementVerticalMeasurementInfo = info;
                            }
                            verticalElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                        }
                    }
                    else if (IsHorizontal(measurement.OrderDirection))
                    {
                        if (verticalElementHorizontalMeasurementsJoiner.MeasurementsGroups.Any())
                        {
                            if (verticalElementHorizontalMeasurementInfo == null)
                            {
                                verticalElementHorizontalMeasurementInfo = info;
                            }
                            verticalElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                        }
                        if (sectionElementHorizontalMeasurementsJoiner.MeasurementsGroups.Any())
                        {
                            if (sectionElementHorizontalMeasurementInfo == null)
                            {
                                sectionElementHorizontalMeasurementInfo = info;
                            }
                            sectionElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                        }
                        if (horizontalElementHorizontalMeasurementsJoiner.MeasurementsGroups.Any())
                        {
                            if (horizontalElementHorizontalMeasurementInfo == null)
                            {
                                horizontalElementHorizontalMeasurementInfo = info;
                            }
                            horizontalElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                        }
                        if (!verticalElementHorizontalMeasurementsJoiner.MeasurementsGroups.Any() && !sectionElementHorizontalMeasurementsJoiner.MeasurementsGroups.Any() && !horizontalElementHorizontalMeasurementsJoiner.MeasurementsGroups.Any())
                        {
                            if (horizontalElementHorizontalMeasurementInfo == null)
                            {
                                horizontalElementHorizontalMeasurementInfo = info;
                            }
                            horizontalElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m => m.TotalSegements > 0).ToList());
                        }
                    }
        }
            }

            // Grids and levels in section come after parts. A vertical one joins the
            // horizontal-element vertical joiner when that has groups, and the section vertical
            // joiner when that has groups or when the horizontal-element joiner had none. Example:
            // with only horizontal-element groups present it lands there alone; with no groups
            // anywhere it starts the section joiner.
            foreach (var info in gridOrLevelJoinedMeasurementInfo)
            {
                var measurement = info.Measurements.FirstOrDefault(m => m.TotalSegements > 0);
                if (measurement is not null)
                {
                    if (IsVertical(measurement.OrderDirection))
                    {
                        if (horizontalElementVerticalMeasurementsJoiner.MeasurementsGroups.Any())
                        {
                            if (horizontalElementVerticalMeasurementInfo == null)
                            {
                                horizontalElementVerticalMeasurementInfo = info;
                            }
                            horizontalElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                        }
                        if (info.ElementPositionInView == ElementViewType.Section)
                        {
                            if (sectionElementVerticalMeasurementsJoiner.MeasurementsGroups.Any())
                            {
                                if (sectionElementVerticalMeasurementInfo == null)
                                {
                                    sectionElementVerticalMeasurementInfo = info;
                                }
                                sectionElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                            else if (!horizontalElementVerticalMeasurementsJoiner.MeasurementsGroups.Any())
                            {
                                if (sectionElementVerticalMeasurementInfo == null)
                                {
                                    sectionElementVerticalMeasurementInfo = info;
                                }
                                sectionElementVerticalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                        }
                    }
                    else if (IsHorizontal(measurement.OrderDirection))
                    {
                        // Horizontal grid and level measurements mirror this with the
                        // vertical-element horizontal joiner and the section horizontal joiner.
                        if (verticalElementHorizontalMeasurementsJoiner.MeasurementsGroups.Any())
                        {
                            if (verticalElementHorizontalMeasurementInfo == null)
                            {
                                verticalElementHorizontalMeasurementInfo = info;
                            }
                            verticalElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                        }
                        if (info.ElementPositionInView == ElementViewType.Section)
                        {
                            if (sectionElementHorizontalMeasurementsJoiner.MeasurementsGroups.Any())
                            {
                                if (sectionElementHorizontalMeasurementInfo == null)
                                {
                                    sectionElementHorizontalMeasurementInfo = info;
                                }
                                sectionElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                            else if (!verticalElementHorizontalMeasurementsJoiner.MeasurementsGroups.Any())
                            {
                                if (sectionElementHorizontalMeasurementInfo == null)
                                {
                                    sectionElementHorizontalMeasurementInfo = info;
                                }
                                sectionElementHorizontalMeasurementsJoiner.AddGroup(info.Measurements.Where(m=>m.TotalSegements>0).ToList());
                            }
                        }
                    }
                }
            }


            // All eight joiners are added in either branch; only their order differs. With the
            // flag set, vertical-element groups go first, starting with their vertical
            // measurements; otherwise horizontal-element horizontal groups lead.
            if (needsToAddSectionMeasurementsToSeparate)
            {
                AddJoinedMeasurements(manager, verticalElementVerticalMeasurementsJoiner,
                    verticalElementVerticalMeasurementInfo);
                AddJoinedMeasurements(manager, horizontalElementVerticalMeasurementsJoiner,
                    horizontalElementVerticalMeasurementInfo);
                AddJoinedMeasurements(manager, verticalElementHorizontalMeasurementsJoiner,
                    verticalElementHorizontalMeasurementInfo);
                AddJoinedMeasurements(manager, horizontalElementHorizontalMeasurementsJoiner,
                    horizontalElementHorizontalMeasurementInfo);
                AddJoinedMeasurements(manager, sectionElementVerticalMeasurementsJoiner,
                    sectionElementVerticalMeasurementInfo);
                AddJoinedMeasurements(manager, sectionElementHorizontalMeasurementsJoiner,
                    sectionElementHorizontalMeasurementInfo);
                AddJoinedMeasurements(manager, diagonalElementVerticalMeasurementsJoiner,
                    diagonalElementVerticalMeasurementInfo);
                AddJoinedMeasurements(manager, diagonalElementHorizontalMeasurementsJoiner,
                    diagonalElementHorizontalMeasurementInfo);
            }
            else
            {
                AddJoinedMeasurements(manager, horizontalElementHorizontalMeasurementsJoiner,
                    horizontalElementHorizontalMeasurementInfo);
                AddJoinedMeasurements(manager, verticalElementHorizontalMeasurementsJoiner,
                    verticalElementHorizontalMeasurementInfo);
                AddJoinedMeasurements(manager, horizontalElementVerticalMeasurementsJoiner,
                    horizontalElementVerticalMeasurementInfo);
                AddJoinedMeasurements(manager, verticalElementVerticalMeasurementsJoiner, 
                    verticalElementVerticalMeasurementInfo);
                AddJoinedMeasurements(manager, sectionElementVerticalMeasurementsJoiner,
                    sectionElementVerticalMeasurementInfo);
                AddJoinedMeasurements(manager, sectionElementHorizontalMeasurementsJoiner,
                    sectionElementHorizontalMeasurementInfo); 
                AddJoinedMeasurements(manager, diagonalElementVerticalMeasurementsJoiner, 
                    diagonalElementVerticalMeasurementInfo);
                AddJoinedMeasurements(manager, diagonalElementHorizontalMeasurementsJoiner,
                    diagonalElementHorizontalMeasurementInfo);
            }


            // Non-joinable infos are added one by one: diagonal ones are first joined to their
            // host, then the manager filters the info's measurements to unique ones, references
            // are trimmed if the info asks, and the rest are added and moved to the info's sides.
            Func<MeasurementInfo, bool> includeToJoined = info => info.JoinMeasures;
            systemMeasure.MeasureInfos.Where(info => !includeToJoined(info)).ForEachExt(info =>
            {
                // Unlike the joined path, the first measurement is taken even if it has no
                // segments when deciding whether the info is diagonal.
                var measurement = info.Measurements.FirstOrDefault();

                if (measurement is not null)
                {
                    if (IsDiagonal(measurement.OrderDirection))
                    {
                        diagonalJoiner.JoinToHost(info);
                    }
                }
                
                IEnumerable<Measurement> uniqueMeasurements = manager.FilterUniqueMeasurements(info.Measurements);
                // The returned list feeds both calls below, so AddRange and MoveToSides see the
                // same trimmed objects.
                uniqueMeasurements = RemoveReferencesFromMeasurementsIfNeeded(uniqueMeasurements, info);
                manager.AddRange(uniqueMeasurements);
                manager.MoveToSides(uniqueMeasurements, info.DimensionType, info.HorizontalSide, info.VerticalSide); 
            });

            // Diagonal measurements are offset by the snap distance of the horizontal dimension
            // type, and only then is everything joined to the totals, once every measurement has
            // been added.
            manager.OffsetDiagonal(systemMeasure.HorizontalDimensionType.GetSnapDistance());
            manager.JoinAllToTotals();
        }

        /// <summary>
        /// Appends, to every positive measurement of the info, all positive measurements of those
        /// grid or level infos whose first positive measurement runs in the same direction. The
        /// parameter is named gridMeasures but receives level infos too. The candidate list does
        /// not depend on the measurement being extended, so each one receives the same list; a
        /// direction that is neither vertical nor horizontal joins nothing.
        /// </summary>
        private void JoinTo(Measurement measurement, MeasurementInfo info, List<MeasurementInfo> gridMeasures)
        {
            if (IsVertical(measurement.OrderDirection))
            {
                foreach (var measurementToJoin in info.Measurements.Where(m=>m.TotalSegements>0))
                {
                    // A grid or level info with no positive measurement gives a null direction,
                    // which IsVertical treats as not vertical, so that info is skipped.
                    var measurementsFromOtherJoin = gridMeasures?.Where(m => IsVertical(m.Measurements.FirstOrDefault(me => me.TotalSegements > 0)?.OrderDirection))
                        ?.SelectMany(x=>x.Measurements).Where(x=>x.TotalSegements > 0).ToList();

                    if (measurementsFromOtherJoin.Any())
                    {
                        measurementToJoin.AddRange(measurementsFromOtherJoin);
                    }
                }
            }
            else if (IsHorizontal(measurement.OrderDirection))
            {
                foreach (var measurementToJoin in info.Measurements.Where(m=>m.TotalSegements>0))
                {
                    var measurementsFromOtherJoin = gridMeasures?.Where(m => IsHorizontal(m.Measurements.FirstOrDefault(me => me.TotalSegements > 0)?.OrderDirection))
                        ?.SelectMany(x=>x.Measurements).Where(x=>x.TotalSegements > 0).ToList();

                    if (measurementsFromOtherJoin.Any())
                    {
                        measurementToJoin.AddRange(measurementsFromOtherJoin);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the measurements into a list and, when the info asks to keep only the two
        /// references closest to start and end, trims each measurement in place. Because trimming
        /// changes the objects themselves, the instances in the returned list are the trimmed ones.
        /// </summary>
        private List<Measurement> RemoveReferencesFromMeasurementsIfNeeded(IEnumerable<Measurement> uniqueMeasurements, MeasurementInfo info)
        {
            var retVal = uniqueMeasurements.ToList();

            if (info.OnlyMeasureTwoReferencesClosestToStartEnd)
            {
                retVal.ForEach(x => x.RemoveSegmentsOnlyMeasureTwoReferencesClosestToStartEnd());
            }

            return retVal;
        }

        /// <summary>
        /// Builds the system totals from what the manager gathered: a horizontal and a vertical
        /// total when their flags are set and the manager returns one, then an optional diagonal
        /// total. The horizontal and vertical totals are moved to their sides before the diagonal
        /// is added, so the diagonal is not moved.
        /// </summary>
        private List<Measurement> GetTotalMeasurements(MeasurementManager measurementManager, SystemMeasurementInfo systemMeasure)
        {
            var retVal = new List<Measurement>();

            if (systemMeasure.AddHorizontalTotal)
            {
                var horizontalTotal = measurementManager.GetHorizontalTotal();
                if (horizontalTotal is not null)
                {
                    horizontalTotal.DimensionType = systemMeasure.HorizontalDimensionType;
                    horizontalTotal.TextNoteText = systemMeasure.HorizontalTextNoteText;
                    horizontalTotal.MainTextNoteSettings = systemMeasure.MainTextNoteSettings;
                    horizontalTotal.MeasurementSettingsFromDimensionConfig = new MeasurementSettingsFromDimensionConfig(
                        systemMeasure.HorizontalTotalDirection, systemMeasure.VerticalTotalDirection,
                        horizontalTotal.TextNoteText, horizontalTotal.MainTextNoteSettings,true);
                    retVal.Add(horizontalTotal);
                }
            }

            if (systemMeasure.AddVerticalTotal)
            {
                var verticalTotal = measurementManager.GetVerticalTotal();
                if (verticalTotal is not null)
                {
                    verticalTotal.DimensionType = systemMeasure.VerticalDimensionType;
                    verticalTotal.TextNoteText = systemMeasure.VerticalTextNoteText;
                    verticalTotal.MainTextNoteSettings = systemMeasure.MainTextNoteSettings;
                    verticalTotal.MeasurementSettingsFromDimensionConfig = new MeasurementSettingsFromDimensionConfig(
                        systemMeasure.HorizontalTotalDirection, systemMeasure.VerticalTotalDirection,
                        verticalTotal.TextNoteText, verticalTotal.MainTextNoteSettings,true);
                    retVal.Add(verticalTotal);
                }
            }

            // Both totals are moved with the horizontal dimension type, whichever direction they
            // measure.
            measurementManager.MoveToSides(retVal, systemMeasure.HorizontalDimensionType, systemMeasure.VerticalTotalDirection,  systemMeasure.HorizontalTotalDirection);

            if (systemMeasure.AddDiagonalTotal)
            {
                // Any exception while building the diagonal total drops just that total; the
                // horizontal and vertical totals already in the list are still returned.
                try
                {
                    // All references of all total measurables are gathered into one measurement,
                    // of which the total keeps only the first and last measures.
                    var refs = systemMeasure.TotalMeasurables.SelectMany(x => x.GetAllReferences().ToList()).ToList();

                    
                    // The order direction comes from VectorUtils, working from the manager's
                    // horizontal and vertical directions; the dimension direction is its cross
                    // product with the up direction, normalised.
                    var vector = VectorUtils.GetVectorBetweenVectors(measurementManager._horizontalDirection,
                        measurementManager._verticalDirection);
                    var measurement = new Measurement(
                        vector, vector.CrossProduct(measurementManager._upDirection).Normalize());

                    refs.ForEachExt(x => measurement.Add(x.Key, x.Value));

                    // The total holds only two references: the first and last measures of the
                    // gathered measurement, with their values.
                    var totalMeasurement = new Measurement(measurement.OrderDirection, measurement.Direction);
                    totalMeasurement.Add(measurement.FirstMeasure, measurement[measurement.FirstMeasure]);
                    totalMeasurement.Add(measurement.LastMeasure, measurement[measurement.LastMeasure]);
                    // The last non-projected point is projected onto the plane PlaneUtils builds
                    // from the up direction and the first point, and the measure line then runs
                    // from the first point toward that projected point.
                    measurement.LastMeasureNonProjected = ProjectionUtils.PointProjectionOnPlane(
                        PlaneUtils.NewPlane(measurementManager._upDirection, measurement.FirstMeasureNonProjected),
                        measurement.LastMeasureNonProjected);
                    totalMeasurement.MeasureLine = LineUtils.NewLineUnbound(measurement.FirstMeasureNonProjected, VectorUtils.GetVector(measurement.FirstMeasureNonProjected, measurement.LastMeasureNonProjected));
                    // The Tag marks this measurement as the diagonal total; its note text comes
                    // from the vertical note text.
                    totalMeasurement.Tag = "DiagonalTotal";
                    totalMeasurement.DimensionType = systemMeasure.DiagonalDimensionType;
                    totalMeasurement.TextNoteText = systemMeasure.VerticalTextNoteText;
                    totalMeasurement.MainTextNoteSettings = systemMeasure.MainTextNoteSettings;
                    totalMeasurement.MeasurementSettingsFromDimensionConfig = new MeasurementSettingsFromDimensionConfig(
                        systemMeasure.HorizontalTotalDirection, systemMeasure.VerticalTotalDirection,
                        totalMeasurement.TextNoteText, totalMeasurement.MainTextNoteSettings,true, false, true, measurement.SplitSettings);

                    // Notes and tags for the diagonal total use the TopMiddle position.
                    totalMeasurement.SimplifiedDimensionPositionOnSide =
                        PositionType.TopMiddle;
                    retVal.Add(totalMeasurement);

                }
                catch { }


            }

            
            return retVal;
        }

        /// <summary>
        /// A null direction also counts as diagonal, since it is neither vertical nor horizontal.
        /// </summary>
        private bool IsDiagonal(XYZ direction)
        {
            return !IsVertical(direction) && !IsHorizontal(direction);
        }

        /// <summary>
        /// Vertical means parallel to the measurer's up direction under the parallel-vector
        /// comparer; a null direction is never vertical.
        /// </summary>
        public bool IsVertical(XYZ direction)
        {
            if (direction != null)
            {
                return _parallelVectorEqualityComparer.Equals(direction, _measurer.UpDirection);
            }
            return false;
        }

        /// <summary>
        /// Same test against the measurer's right direction; a null direction is never horizontal.
        /// </summary>
        public  bool IsHorizontal(XYZ direction)
        {
            if (direction != null)
            {
                return _parallelVectorEqualityComparer.Equals(direction, _measurer.RightDirection);
            }
            return false;
        }

        /// <summary>
        /// Builds one sorter for the view's right direction and one for its up direction, keyed
        /// with the parallel-vector comparer so any direction parallel to either finds its sorter.
        /// dimDirection scales both offsets: with dimDirection -1, Offset 1 and a BaseOffset of 2,
        /// each sorter gets -2 and -1.
        /// </summary>
        private IDictionary<XYZ, MeasurementSorter> GetSorterMapper(View view, ElementMeasureRule settings, int dimDirection = 1)
        {
            var safeOffset = dimDirection * Offset;
            var shiftOffset = dimDirection * settings.BaseOffset;
            return new Dictionary<XYZ, MeasurementSorter>(_parallelVectorEqualityComparer)
            {
                {view.RightDirection, new MeasurementSorter(shiftOffset, safeOffset, view.Scale)},
                {view.UpDirection, new MeasurementSorter(shiftOffset, safeOffset, view.Scale)}
            };
        }

        /// <summary>
        /// Takes the joined groups from one joiner and hands them to the manager grouped by
        /// dimension type id, with -1 for measurements without a type. Type and sides for
        /// MoveToSides come from the joiner's representative info, which the callers set whenever
        /// they add a group while it is still null.
        /// </summary>
        private void AddJoinedMeasurements(MeasurementManager manager, MeasurementsJoiner measurementsJoiner, MeasurementInfo measurementInfo)
        {
            var joined = measurementsJoiner.GetJoined();

            var groupByDimensionType = joined.GroupBy(m => m.DimensionType?.Id.IntegerValue ?? -1);

            foreach (var group in groupByDimensionType)
            {
                var measurements = RemoveReferencesFromMeasurementsIfNeeded(group, measurementInfo);
                manager.AddRange(measurements);
                manager.MoveToSides(measurements, measurementInfo.DimensionType, measurementInfo.HorizontalSide,
                    measurementInfo.VerticalSide);
            }
        }

        /// <summary>
        /// Both offsets default to 1. The parallel comparer is built on the point comparer, and
        /// both intersection filters share the view provider held at this point.
        /// </summary>
        private void Initialize()
        {
            BaseOffset = 1;
            Offset = 1;
            _pointEqualityComparer = new PointEqualityComparer();
            _parallelVectorEqualityComparer = new ParallelVectorEqualityComparer(_pointEqualityComparer);
            _elementMeasuresToIncludeMap = new Dictionary<IncludeElementsForMeasure, IFilter<ElementWithFaceMeasure>>
            {
                { IncludeElementsForMeasure.All, new EmptyFilter<ElementWithFaceMeasure>() },
                { IncludeElementsForMeasure.Intersecting, new ElementsIntersectingViewFilter(_viewProvider) },
                { IncludeElementsForMeasure.NotIntersecting, new InverseFilter<ElementWithFaceMeasure>(new ElementsIntersectingViewFilter(_viewProvider)) }
            };
        }

    }
}
