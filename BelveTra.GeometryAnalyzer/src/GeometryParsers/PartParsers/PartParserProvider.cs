/*
 * Supplies a single shared `IPartParser` that is built lazily. The constructor only stores the
 * document container, the start-plane callback, the cuts precollector, the chained cuts parser,
 * the transform calculator and the left/right-planes flag. The first `Provide` call combines these
 * with newly created helpers (solid extractor, face info collector, bounding planes parser,
 * bounding faces parser, cutting detail faces parser) into a `PartParser`. Every later call
 * returns that same cached instance.
 */
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.HelperClasses;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations.BoundingFaceParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces.CuttingDetailFacesParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.Common.ValueProviders.Interfaces;
using System;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.PartParsers
{
    public class PartParserProvider : IProvider<IPartParser>
    {
        DocumentContainer _docH = null;
        IPartParser _partParser = null;
        Action<ValueObjects.BoundingPlanes> _setStartPlaneFunc = null;
        ICutsPrecollector _initialCutsCollector = null;
        IChainedCutsParser _chainedCutsParser = null;
        IPositionVectorsAppliedTransformCalculator _positionVectorsAppliedTransformCalculator = null;
        bool _leftRightPlanesByLeftSidePosition = false; // Needed for CLT panel parsing by face widths.

        public PartParserProvider(DocumentContainer docH, 
            Action<ValueObjects.BoundingPlanes> setStartPlaneFunc, ICutsPrecollector initialCutsCollector, IChainedCutsParser chainedCutsParser, 
            IPositionVectorsAppliedTransformCalculator positionVectorsAppliedTransformCalculator, bool leftRightPlanesByLeftSidePosition)
        {
            this._docH = docH;
            this._setStartPlaneFunc = setStartPlaneFunc;
            this._initialCutsCollector = initialCutsCollector;
            this._chainedCutsParser = chainedCutsParser;
            this._positionVectorsAppliedTransformCalculator = positionVectorsAppliedTransformCalculator;
            this._leftRightPlanesByLeftSidePosition = leftRightPlanesByLeftSidePosition;
        }

        public IPartParser Provide()
        {
            // The parser is created once; stored collaborators and the flag cannot change later,
            // so the cached parser stays consistent with them.
            if (this._partParser == null)
            {
                // The bounding faces parser comes from a factory built on the same document
                // container. The order of arguments must match the `PartParser` constructor
                // signature.
                this._partParser = new PartParser(_docH,
                    new JoinedSolidExtractor(), new FaceInfoCollectorWithJoinedFacesCollector(), new BoundingPlanesParser(),
                    new BoundingFacesParserProviderFactory(_docH).Provide(), this._setStartPlaneFunc, this._initialCutsCollector, this._chainedCutsParser,
                    new CuttingDetailFacesParserByDetailDelete(_docH), this._positionVectorsAppliedTransformCalculator, 
                    this._leftRightPlanesByLeftSidePosition);
            }

            return this._partParser;
        }
    }
}
