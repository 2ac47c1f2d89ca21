/*
 * Builds a cut-parsing beam parser set up for the Hundegger machine. The provider keeps the
 * document container passed to its constructor. Each Provide call creates a new BeamParserForCuts
 * whose beam geometry, cut precollection and cut parsing all draw on that same container, and
 * nothing is cached between calls.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.BoundingFaceParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.PositionVectorsCalculators.PositionVectorsByFrameCorrection;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.MachineCutsParsers;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.BeamParsers
{
    public class BeamParserForCutsHundegerProvider : IProvider<IBeamParserForCuts>
    {
        /// <summary>
        /// Shared by the bounding-faces parser factory, the cuts precollector and the Hundegger
        /// cuts parser; it is stored as given, with no null check.
        /// </summary>
        private readonly DocumentContainer _docH;

        public BeamParserForCutsHundegerProvider(DocumentContainer docH)
        {
            _docH = docH;
        }
        /// <summary>
        /// Assembles the cut parser for the Hundegger machine type. It uses the empty adjuster, so
        /// no frame correction happens on this path.
        /// </summary>
        public IBeamParserForCuts Provide()
        {
            // The machine-specific parts are the cuts parser, built for CncType.HundeggerSC1, and
            // the precollector, created with its second argument false; the rest is the general
            // beam parser setup.
            var beamParser = new BeamParserForCuts()
            {
                BeamParser = new BeamParser(new PositionVectorsAdjusterEmpty())
                {
                    PositionVectorsCalculatorProvider = new PositionVectorsCalculatorProviderFactory().Provide(),
                    SolidsExtractor = new JoinedSolidExtractor(),
                    BeamFacesCollector = new FaceInfoCollectorWithJoinedFacesCollector(),
                    BoundaryPlanesParser = new BoundingPlanesParser(),
                    BoundaryFacesParserProvider = new BoundingFacesParserProviderFactory(_docH).Provide(),
                },
                InitialCutsCollector = new CutsPrecollector(_docH, false),
                CutsParser = HundeggerCutsParserNew.CreateHundeggerCutsParser(_docH, CncType.HundeggerSC1),
            };

            return beamParser;
        }
    }
}
