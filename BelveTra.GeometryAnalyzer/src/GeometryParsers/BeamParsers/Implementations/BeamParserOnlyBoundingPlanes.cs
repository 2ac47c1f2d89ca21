/*
 * A lighter beam parse that stops after the bounding planes. Position vectors are computed under t
 * and replaced by the frame adjuster when the adjuster, FrameVectors and FrameBP are all set. They
 * are then matched with the faces of the visible solids, also taken under t, to parse bounding
 * planes. The result carries only PV, BP and Faces. Null is returned when the vectors, faces or
 * planes are missing, and also when any exception is thrown, after it is written to Debug output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class BeamParserOnlyBoundingPlanes : IBeamParserWithMarkingCollector
    {
        public Func<Element, Transform, List<Solid>> SolidExtractionFunc { get; set; } =
            SolidUtilities.GetVisibleSolids;
        public IValueProvider<Element, IPositionVectorsCalculator> PositionVectorsCalculatorProvider { get; set; }
        public ISolidExtractor SolidsExtractor { get; set; }
        public IValueProvider<List<Solid>, List<FaceInfo>> BeamFacesCollector { get; set; }
        public IBoundingPlanesParser BoundaryPlanesParser { get; set; }
        public IValueProvider<Element, IBoundingFacesParser> BoundaryFacesParserProvider { get; set; }
        public ICutsPrecollector InitialCutsCollector { get; set; }
        public IMarkingInfoCollector MarkingCollector { get; set; }
        
        public PositionVectorsCalculators.PositionVectorsByFrameCorrection.IPositionVectorsByFrameAdjuster BeamPositionVectorsByFrameAdjuster { get; set; }

        public FrameVectorBase FrameVectors { get; set; }

        public BoundingPlanes FrameBP { get; set; }
        public IParsedBeam Parse(Element beam, Transform t)
        {
            try
            {
                var beamPvsOriginal = PositionVectorsCalculatorProvider.Provide(beam).Calculate(beam, t);
                if (beamPvsOriginal == null)
                    return null;
                // No copy is kept here, so the adjusted vectors replace the calculated ones and no
                // element-level vectors are stored in the result.
                var beamPvs = beamPvsOriginal;
                if (BeamPositionVectorsByFrameAdjuster != null && FrameVectors != null && FrameBP != null)
                {
                    beamPvs = BeamPositionVectorsByFrameAdjuster.Provide(new PositionVectorsCalculators.PositionVectorsByFrameCorrection.PositionVectorsByFrameAdjusterArgs(FrameVectors, FrameBP, beam, beamPvs));
                }
                
                var solids = SolidsExtractor.Get(beam, t, SolidExtractionFunc);
                var facesData = BeamFacesCollector.Provide(solids);
                if (CollectionUtils.IsNullOrEmptyIList(facesData))
                    return null;
                // Unlike BeamParser, t is passed to the planes parser here instead of the identity
                // transform.
                var bp = BoundaryPlanesParser.Parse(beamPvs, facesData, t);
                if (bp == null)
                    return null;
                return new ParsedBeam(beam) { PV = beamPvs, BP = bp, Faces = facesData };
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }

            return null;
        }
    }
}
