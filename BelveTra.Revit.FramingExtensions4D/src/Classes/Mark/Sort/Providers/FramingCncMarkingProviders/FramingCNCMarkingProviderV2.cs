/*
 * Builds a FramingCncMarking the same way as FramingCNCMarkingProviderV1, choosing floor, roof or
 * joint-detail-item host setups from the global state. The one difference is the intersecting-beam
 * collector, IntersectingBeamsCollectorByBoundingPlanesV2. The bounding-plane parser and the
 * hosted-detail-item marking-info collector are shared by all three branches. The connected-beam
 * collector uses location-line intersections at the ends only for roof, and location curve plus
 * bounding planes otherwise. Fresh strategy objects are created on every Provide call.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.IntersectingBeamsCollectors;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.MarkingInfoCollectors;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort.Providers.FramingCncMarkingProviders
{
    public class FramingCNCMarkingProviderV2 : IProvider<FramingCncMarking>
    {
        /// <summary>
        /// Only its UiDoc is used, read at each Provide call rather than at construction.
        /// </summary>
        private DocumentContainer _docH;

        public FramingCNCMarkingProviderV2(DocumentContainer docH)
        {
            _docH = docH;
        }

        public FramingCncMarking Provide()
        {
            // Floor takes precedence when both floor and roof checks would pass.
            if (GLOBAL_STATE.IsFloor())
            {
                return new FramingCncMarking(_docH.UiDoc, HostType.SummTopFromFloor, new BeamParserOnlyBoundigPlanesProvider(), 
                    new ConnectedParsedBeamsCollectorByLocationCurveAndBoundingPlanes(), 
                    new IntersectingBeamsCollectorByBoundingPlanesV2(), 
                    new MarkingInfoCollectorByHostedDetailItem());
            }
            else if (GLOBAL_STATE.IsRoof())
            {
                return new FramingCncMarking(_docH.UiDoc, HostType.SummTopFromRoof, new BeamParserOnlyBoundigPlanesProvider(),
                    new ConnectedParsedBeamsCollectorByLocationLineIntersectionsAtEnds(), 
                    new IntersectingBeamsCollectorByBoundingPlanesV2(), 
                    new MarkingInfoCollectorByHostedDetailItem());
            }
            else return new FramingCncMarking(_docH.UiDoc, HostType.JointDetailItemHost, new BeamParserOnlyBoundigPlanesProvider(), 
                new ConnectedParsedBeamsCollectorByLocationCurveAndBoundingPlanes(), 
                new IntersectingBeamsCollectorByBoundingPlanesV2(), 
                new MarkingInfoCollectorByHostedDetailItem());
        }
    }
}
