using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Repository.Data.Factory;
using BelveTra.Repository.Data.Factory.Interfaces;


namespace BelveTra.GeometryAnalyzer.Analyzers.PositionAnalyzers.RafterBeamsHostLookup.RafterHostLookup
{
    /// <summary>
    /// The class that contains logic how to define which roof is hosting concrete beam
    /// </summary>
    public class BeamRoofProvider : Common.ValueProviders.Interfaces.IValueProvider<Element, Element>
    {
        /// <summary>
        /// Document holder whose Doc is read on the first Provide call to load the roofs.
        /// </summary>
        private DocumentContainer _docH;

        /// <summary>
        /// Roofs to search for
        /// </summary>
        private List<Element> _roofs;

        /// <summary>
        /// Provides roofs to loock 
        /// </summary>
        private Common.ValueProviders.Interfaces.IValueProvider<Document, List<Element>> _roofsProvider { get; set; }

        /// <summary>
        /// Beams parser, to get informatin about beams position
        /// </summary>
        private IBeamParserWithMarkingCollector _beamsParser { get; set; }
        
        /// <summary>
        /// Factory that returns a filter object given a beam
        /// </summary>
        private IFactory<ICompositionFilter<Element>, IParsedBeam> _roofBelongsToBeamFilterFactory { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="docH"></param>
        /// <param name="roofsProvider"></param>
        /// <param name="beamsParser"></param>
        /// <param name="roofBelongsToBeamFilterFactory"></param>
        public BeamRoofProvider(
            DocumentContainer docH,
            Common.ValueProviders.Interfaces.IValueProvider<Document, List<Element>> roofsProvider,
            IBeamParserWithMarkingCollector beamsParser,
            IFactory<ICompositionFilter<Element>, IParsedBeam> roofBelongsToBeamFilterFactory)
        {
            _docH = docH;
            _roofsProvider = roofsProvider;
            _beamsParser = beamsParser;

            _roofBelongsToBeamFilterFactory = roofBelongsToBeamFilterFactory;
        }

        /// <summary>
        /// Provide a roof for the given beam
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public Element Provide(Element item)
        {
            // Any exception from parsing, filter building or a roof test makes the result null
            // rather than escaping to the caller.
            try
            {
                // Roofs are loaded once, on first use, and reused for every later beam this
                // instance handles.
                if (_roofs == null)
                {
                    _roofs = _roofsProvider.Provide(_docH.Doc);
                }

                // A non-FamilyInstance becomes null here, and the parser result decides whether
                // any roof is tested. Identity keeps the beam in model coordinates.
                var beam = _beamsParser.Parse(item as FamilyInstance, Transform.Identity);

                if (beam != null)
                {
                    var roofsFilter = _roofBelongsToBeamFilterFactory.Construct(beam);

                    if (roofsFilter != null)
                    {
                        // Every loaded roof is tested against all checks the factory built for
                        // this beam.
                        var roofs = _roofs.FindAll(r => roofsFilter.Belongs(r));

                        // Only an unambiguous match counts. Zero roofs or two or more roofs both
                        // give null.
                        if (roofs.Count == 1)
                        {
                            return roofs[0];
                        }
                    }
                }
            }
            catch { }

            return null;
        }
    }

    /// <summary>
    /// Create value provider that provides a roof for the given element
    /// </summary>
    public class BeamRoofProviderFactory : IFactory<Common.ValueProviders.Interfaces.IValueProvider<Element, Element>>
    {
        /// <summary>
        /// Document container
        /// </summary>
        private DocumentContainer _docH;

        /// <summary>
        /// COnstructor
        /// </summary>
        /// <param name="docH"></param>
        public BeamRoofProviderFactory(
            DocumentContainer docH)
        {
            _docH = docH;
        }

        /// <summary>
        /// Construcr instance of the beam roof provider
        /// </summary>
        /// <returns></returns>
        public Common.ValueProviders.Interfaces.IValueProvider<Element, Element> Construct()
        {
            // A single calculator entry whose predicate accepts every element, so all beams get
            // position vectors from BeamPositionVectorsCalculator.
            IBeamParserWithMarkingCollector beamsParser = new BeamParserOnlyPositionVectors()
            {
                PositionVectorsCalculatorProvider = new PositionVectorsCalculatorsProvider(
                     new List<Tuple<Func<Element, bool>, IPositionVectorsCalculator>>()
                    {
                        new Tuple<Func<Element, bool>, IPositionVectorsCalculator>(
                            element => true,
                            new BeamPositionVectorsCalculator())
                    })
            };
            // Each Construct call returns a new provider with its own roof cache, so roofs are
            // loaded again per provider.
            return new BeamRoofProvider(_docH, new Common.ValueProviders.Implementations.ElementValues.RoofProvider(), beamsParser, new RoofBelongsToBeamFilterFactory());
        }
    }
}
