/*
 * Finds, for each rafter beam, the single marked roof it sits on and writes that roof's Mark into
 * the beam's "FM HostMemberSortMark" parameter. RafterBeamsRoofLookupFactory wires the lookup:
 * providers for beams and roofs, filters that narrow each list, a parser that turns beams into
 * position vectors, and a factory that builds a per-beam roof test. SearchAndWriteHostId then
 * loads and filters both lists, parses the beams and clears their host marks. It regenerates the
 * document, then tests every remaining roof against each parsed beam. All properties must be set
 * before the search runs, because none of them is null-checked.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Implementations.Filters.ParameterFilters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations.ElementValues;
using BelveTra.Common.ValueProviders.Implementations.Elements;
using BelveTra.Common.ValueProviders.Implementations.Parameters;
using BelveTra.Common.ValueProviders.Implementations.ParameterValues.String;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.BeamPositionAnalyzer.AllRaftersByNama;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Repository.Data.Factory.Interfaces;
using BelveTra.Utilities;


namespace BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.RafterBeamsHostLookup
{
    /// <summary>
    /// Holds its collaborators as settable properties, so the factory or a caller can swap any
    /// provider, filter or parser before calling SearchAndWriteHostId.
    /// </summary>
    public class RafterBeamsRoofLookup : IRafterBeamsRoofLookup
    {
        #region IRafterBeamsRoofLookup

        /// <summary>
        /// Document to operate with
        /// </summary>
        public Document Doc { get; set; }

        /// <summary>
        /// Provide only beams
        /// </summary>
        public IValueProvider<Document, List<Element>> BeamsProvider { get; set; }

        /// <summary>
        /// General beams filter
        /// </summary>
        public IMultiCompositionFilter<Element> MultiRafterBeamsFilter { get; set; }

        /// <summary>
        /// Beam parser
        /// </summary>
        public IBeamParserWithMarkingCollector BeamsParser { get; set; }

        /// <summary>
        /// Provide roofs
        /// </summary>
        public IValueProvider<Document, List<Element>> RoofProvider { get; set; }

        /// <summary>
        /// Enammerate and return all constructors to check whether roof belongs to beam or not
        /// </summary>
        public IFactory<ICompositionFilter<Element>, IParsedBeam> RoofBelongsToBeamFilterFactory { get; set; }

        /// <summary>
        /// Roofs filter
        /// </summary>
        public IMultiCompositionFilter<Element> MultiRoofsFilter { get; set; }

        /// <summary>
        /// Beam host mark parmeter
        /// </summary>
        public IValueGeterAndSetter<Element, Parameter, object> BeamRoofHostMarkParameterProvider { get; set; }

        /// <summary>
        /// roof host mark paramater
        /// </summary>
        public IValueGeterAndSetter<Element, Parameter, object> HostMarkParameterProvider { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="doc"></param>
        public RafterBeamsRoofLookup(Document doc)
        {
            Doc = doc;
        }

        /// <summary>
        /// Search and write host id of
        /// </summary>
        public bool SearchAndWriteHostId()
        {
            // Stays false unless at least one beam gets a host mark written; the early exits on
            // empty beam or roof lists all return false.
            var result = false;

            try
            {
                #region Load beams

                var beams = BeamsProvider.Provide(Doc);

                if (!CollectionUtils.IsNullOrEmptyIList(beams))
                {
                    // Filters the provider's list in place, keeping only beams accepted by the
                    // rafter filter.
                    beams.RemoveAll(x => !MultiRafterBeamsFilter.Belongs(x));

                    if (!CollectionUtils.IsNullOrEmptyIList(beams))
                    {
                        #endregion

                        #region Load roofs

                        //Select roofs with mark
                        var roofs = RoofProvider.Provide(Doc);

                        if (!CollectionUtils.IsNullOrEmptyIList(roofs))
                        {
                            // Keeps only roofs passing MultiRoofsFilter; with the factory's
                            // wiring, these are roofs with a non-empty Mark, so every candidate
                            // has a value to copy.
                            roofs.RemoveAll(x => !MultiRoofsFilter.Belongs(x));

                            if (!CollectionUtils.IsNullOrEmptyIList(roofs))
                            {
                                #endregion

                                // Beams that are not FamilyInstance or that the parser cannot
                                // handle are dropped, so beamsParsed can be shorter than beams.
                                var beamsParsed = ParseElements(beams);

                                if (!CollectionUtils.IsNullOrEmptyIList(beams))
                                {
                                    // Blanks the host mark on every parsed beam first, so a beam
                                    // that later matches no roof, or several, does not keep a mark
                                    // from an earlier run.
                                    beamsParsed.ForEach(b => BeamRoofHostMarkParameterProvider.SetValue(b.E, ""));
                                    beamsParsed.ForEach(b => ParameterUtilsAc.CopyParameter(b.E, BuiltInParameter.STRUCTURAL_FRAME_CUT_LENGTH, "Framing Member Cut Length"));

                                    // Regenerates after the parameter writes so that the model is
                                    // up to date before the geometry-based roof filters run.
                                    Doc.Regenerate();

                                    foreach (var beam in beamsParsed)
                                    {
                                        // A new filter is built for each beam, because the roof
                                        // tests are bound to that beam's parsed geometry.
                                        var roofsFilter = RoofBelongsToBeamFilterFactory.Construct(beam);

                                        // Every filtered roof is tested against the beam. For
                                        // example, with 40 roofs and 200 beams this means 8000
                                        // Belongs calls.
                                        var roofsForBeam = roofs.FindAll(r => roofsFilter.Belongs(r));

                                        // Zero or several matching roofs leave the beam with the
                                        // blank value written above; only an unambiguous single
                                        // roof is recorded.
                                        if (roofsForBeam.Count == 0)
                                        {

                                        }
                                        else if (roofsForBeam.Count == 1)
                                        {
                                            // Reads the roof's Mark and writes it to the beam. A
                                            // true result from any single beam makes the whole
                                            // method return true. For example, if 3 beams are
                                            // parsed and only one has exactly one roof and its
                                            // write succeeds, the result is true.
                                            if (BeamRoofHostMarkParameterProvider.SetValue(beam.E, HostMarkParameterProvider.Provide(roofsForBeam[0])))
                                            {
                                                result = true;
                                            }
                                        }
                                        else    // More than one roof
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { throw; }
            
            return result;
        }

        private List<IParsedBeam> ParseElements(List<Element> beams)
        {
            var list = new List<IParsedBeam>();

            foreach (var beam in beams)
            {
                // Parses each beam with the identity transform, so positions stay in the
                // document's own coordinates.
                var parsedBeam = BeamsParser.Parse(beam as FamilyInstance, Transform.Identity);

                if (parsedBeam != null)
                {
                    list.Add(parsedBeam);
                }
            }

            return list;
        }

        #endregion
    }

    /// <summary>
    /// Factory that returns constructed RafterBeamsRoofLookup
    /// </summary>
    public class RafterBeamsRoofLookupFactory
    {
        /// <summary>
        /// Construct instance of RafterBeamsRoofLookup
        /// </summary>
        /// <returns></returns>
        public static IRafterBeamsRoofLookup Construct(Document doc, StructuralMaterialType beamsMaterialType)
        {
            // Builds a lookup ready for SearchAndWriteHostId, with beams narrowed to the given
            // material type.
            var lookup = new RafterBeamsRoofLookup(doc);

            lookup.BeamsProvider = new StructuralFramingBeamsProvider();
            lookup.MultiRafterBeamsFilter = RaftersPositionAnalyzerFactory.ConstructRaftersFilter(beamsMaterialType);
            // Appends a NotNullParameterFilter on "FM HostMemberSortMark" to the first composition
            // of the rafter filter, so only beams that pass it on the parameter that is later
            // written are kept.
            lookup.MultiRafterBeamsFilter.Filters[0].Filters.Add(new NotNullParameterFilter(new ParameterByParameterNameProvider("FM HostMemberSortMark")));
            // The parser gets a single calculator whose predicate accepts every element, so all
            // beams share BeamPositionVectorsCalculator.
            lookup.BeamsParser = new BeamParserOnlyPositionVectors()
            {
                PositionVectorsCalculatorProvider = new PositionVectorsCalculatorsProvider(
                     new List<Tuple<Func<Element, bool>, IPositionVectorsCalculator>>()
                    {
                        new Tuple<Func<Element, bool>, IPositionVectorsCalculator>(
                            element => true,
                            new BeamPositionVectorsCalculator())
                    })
            };

            lookup.RoofProvider = new RoofProvider();
            lookup.MultiRoofsFilter = ConstructNonEmptyMarkRoofFilter();
            // For each beam, the roof test is an AND of a bounding-box point test, an element
            // intersection test and a test of spheres at both ends of the beam, so a roof must
            // pass all three.
            lookup.RoofBelongsToBeamFilterFactory = new RoofBelongsToBeamFilterFactory();

            // The value copied is the roof's built-in Mark, read through a string value provider.
            lookup.HostMarkParameterProvider = new StringByParamValueProvider(new ParameterByBuiltInProvider(BuiltInParameter.ALL_MODEL_MARK));
            // The target is the beam's named parameter, which the same string provider type both
            // clears and writes.
            lookup.BeamRoofHostMarkParameterProvider = new StringByParamValueProvider(new ParameterByParameterNameProvider("FM HostMemberSortMark"));


            return lookup;
        }

        #region Roof

        /// <summary>
        /// Nests the roof filter as a multi composition holding one AND composition, which in turn
        /// holds the not-empty-Mark filter. This matches the IMultiCompositionFilter shape that
        /// MultiRoofsFilter expects.
        /// </summary>
        public static IMultiCompositionFilter<Element> ConstructNonEmptyMarkRoofFilter()
        {
            var roofsProvider = new Common.Filtering.Implementations.Filters.ParameterFilters.NotEmptyMarkFilterProvider();

            var nonEmptyMarkRoofFilter = roofsProvider.Construct();

            // Name and Guid only label this composition; they take no part in matching.
            var roofsAndFilter = new CompositeElementAndFilter<Element>()
            {
                Name = "Project Roofs",
                Guid = "1EFEACCB-8105-4349-9871-9AE5E3FC6EF2"
            };

            roofsAndFilter.Filters.Add(nonEmptyMarkRoofFilter);

            IMultiCompositionFilter<Element> filter = new MultiCompositeElementFilter()
            {
                Name = "Project Roofs",
                Guid = "9A397B78-24EA-4D8E-9AA8-196AA9F4FD1A"
            };

            filter.Filters.Add(roofsAndFilter);

            return filter;
        }

        #endregion
    }
}
