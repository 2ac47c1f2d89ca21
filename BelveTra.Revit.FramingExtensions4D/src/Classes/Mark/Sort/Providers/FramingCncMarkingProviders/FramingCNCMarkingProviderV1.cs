/*
 * Builds a FramingCncMarking whose setup depends on whether the global state reports floor mode,
 * roof mode or neither. Every branch passes the UI document from the stored container, a host type
 * and four strategy objects. The bounding-plane beam parser, the V1 intersecting-beam collector
 * and the hosted-detail-item marking-info collector are the same in all branches. Only the host
 * type and the connected-beam collector change. Each call to Provide creates new instances, so
 * nothing is shared between calls.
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
    public class FramingCNCMarkingProviderV1 : IProvider<FramingCncMarking>
    {
        /// <summary>
        /// The container is not null-checked here, so a null container only fails when Provide
        /// reads UiDoc.
        /// </summary>
        private DocumentContainer _docH;

        public FramingCNCMarkingProviderV1(DocumentContainer docH)
        {
            _docH = docH;
        }

        public FramingCncMarking Provide()
        {
            // Floor is tested before roof, so if both checks report true, the floor setup wins.
            if (GLOBAL_STATE.IsFloor())
            {
                return new FramingCncMarking(_docH.UiDoc, HostType.SummTopFromFloor, new BeamParserOnlyBoundigPlanesProvider(), 
                    new ConnectedParsedBeamsCollectorByLocationCurveAndBoundingPlanes(), 
                    new IntersectingBeamsCollectorByBoundingPlanesV1(), 
                    new MarkingInfoCollectorByHostedDetailItem());
            }
            else if (GLOBAL_STATE.IsRoof())
            {
                // The roof setup differs from floor in its host type and in finding connected
                // beams from location-line intersections at the beam ends.
                return new FramingCncMarking(_docH.UiDoc, HostType.SummTopFromRoof, new BeamParserOnlyBoundigPlanesProvider(),
                    new ConnectedParsedBeamsCollectorByLocationLineIntersectionsAtEnds(),
                    new IntersectingBeamsCollectorByBoundingPlanesV1(), 
                    new MarkingInfoCollectorByHostedDetailItem());
            }
            else return new FramingCncMarking(_docH.UiDoc, HostType.JointDetailItemHost, new BeamParserOnlyBoundigPlanesProvider(), 
                new ConnectedParsedBeamsCollectorByLocationCurveAndBoundingPlanes(), 
                new IntersectingBeamsCollectorByBoundingPlanesV1(), 
                new MarkingInfoCollectorByHostedDetailItem());
        }
    }
}
