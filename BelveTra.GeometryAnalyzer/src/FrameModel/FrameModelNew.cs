using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;

namespace BelveTra.GeometryAnalyzer.FrameModel
{
    /// <summary>
    /// The parsed members of one frame, linked to the members they connect to and cross, with the
    /// markings each member gets from them (kept under "Markings").
    /// </summary>
    public class FrameModelNew
    {
        private readonly IBeamParserWithMarkingCollector _beamParser;
        private readonly IConnectedParsedBeamsCollector _connectedBeamsCollector;
        private readonly IConnectedParsedBeamsCollector _intersectingBeamsCollector;
        private readonly IMarkingInfoCollector _topPlatesMarkingsCollector;

        public Element FrameHost { get; }

        public List<IParsedBeam> FrameBeams { get; } = new List<IParsedBeam>();

        public FrameModelNew(IBeamParserWithMarkingCollector beamParser, IConnectedParsedBeamsCollector connectedBeamsCollector,
            IConnectedParsedBeamsCollector intersectingBeamsCollector, IMarkingInfoCollector topPlatesMarkingsCollector, Element frameHost)
        {
            _beamParser = beamParser;
            _connectedBeamsCollector = connectedBeamsCollector;
            _intersectingBeamsCollector = intersectingBeamsCollector;
            _topPlatesMarkingsCollector = topPlatesMarkingsCollector;
            FrameHost = frameHost;
        }

        /// <summary>
        /// Parses the members; those the parser gives nothing for are left out. False when none is parsed.
        /// </summary>
        public bool GenerateFrame(List<FamilyInstance> beams)
        {
            FrameBeams.Clear();
            FrameBeams.AddRange(beams.Select(x => _beamParser.Parse(x, Transform.Identity)).Where(x => x != null));
            return FrameBeams.Any();
        }

        public void CollectConnectedFrameBeams()
        {
            FrameBeams.ForEach(x => x.ConnectedBeams = _connectedBeamsCollector.CollectConnectedBeams(x, FrameBeams));
        }

        public void CollectIntersectingFrameBeams()
        {
            FrameBeams.ForEach(x => x.IntersectingBeams = _intersectingBeamsCollector.CollectConnectedBeams(x, FrameBeams));
        }

        public void CollectMarkingInfo()
        {
            FrameBeams.ForEach(x => x.BeamMarkings(_beamParser.MarkingCollector.CalculateBeamMarkings(x)));
        }

        /// <summary>
        /// The top-most plates also get the markings of the top plates' collector.
        /// </summary>
        public void CollectMarkingInfoForTopPlates(List<FamilyInstance> topMostPlates)
        {
            var ids = new HashSet<int>(topMostPlates.Select(x => x.Id.IntegerValue));
            foreach (var plate in FrameBeams.Where(x => ids.Contains(x.E.Id.IntegerValue)))
            {
                var markings = plate.BeamMarkings();
                markings.AddRange(_topPlatesMarkingsCollector.CalculateBeamMarkings(plate));
                plate.BeamMarkings(markings);
            }
        }
    }
}
