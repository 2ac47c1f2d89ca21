/*
 * Builds a parsed beam for an element placed in a frame by first orienting the element's position
 * vectors against the frame's vectors and then finding its bounding planes and faces. All geometry
 * is read in the identity transform. When the frame is not flipped, fence and top vectors may be
 * swapped. When it is flipped, a half-turn rotation is chosen from whichever position vector lines
 * up with the frame. Visible solids supply the faces and bounding planes, and the element's
 * original family geometry helps pick the faces handed to the bounding-face parser.
 */
using Autodesk.Revit.DB;

using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;

using System;
using System.Linq;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    /// <summary>
    /// Every injected collaborator and FrameVectors must be assigned before Parse is called,
    /// because only the two extraction delegates have defaults.
    /// </summary>
    public class BeamParserInRegardOfFrameWup : IBeamParserBase
    {
        public IValueProvider<Element, IPositionVectorsCalculator> PositionVectorsCalculatorProvider { get; set; }
        public ISolidExtractor SolidsExtractor { get; set; }
        public IValueProvider<List<Solid>, List<FaceInfo>> BeamFacesCollector { get; set; }
        public IBoundingPlanesParser BoundaryPlanesParser { get; set; }
        public IValueProvider<Element, IBoundingFacesParser> BoundaryFacesParserProvider { get; set; }

        /// <summary>
        /// Visible solids give the faces from which bounding planes are parsed and which end up in
        /// the result's Faces.
        /// </summary>
        public Func<Element, Transform, List<Solid>> SolidExtractionFunc { get; set; } = SolidUtilities.GetVisibleSolids;
        /// <summary>
        /// Original family geometry is used only to decide which visible faces are passed on as
        /// bottomFaces.
        /// </summary>
        public Func<Element, Transform, List<Solid>> SolidOriginalExtractionFunc { get; set; } = SolidUtilities.GetOriginalGeometryForFamilyInstance;

        /// <summary>
        /// Its Fliped flag chooses between the swap path and the rotation path in Parse.
        /// </summary>
        public FrameVectorBase FrameVectors { get; set; }

        /// <summary>
        /// Returns null when position vectors cannot be computed, no faces are collected, bounding
        /// planes cannot be parsed, or any step throws, since the catch swallows every exception.
        /// </summary>
        public IParsedBeam Parse(Element member, Transform t)
        {
            try
            {
                PositionVectors positionVectors = PositionVectorsCalculatorProvider.Provide(member).Calculate(member, Transform.Identity);
                
                if (positionVectors != null)
                {
                    if (!FrameVectors.Fliped)
                    {
                        positionVectors = SwapVectorsByFrame(member, positionVectors, FrameVectors);
                    }
                    else
                    {
                        Transform trRotationToMatch = Transform.Identity;
                        // The three checks run in order and only the first match picks a half-turn
                        // (π) rotation. If none matches, the identity is kept.
                        if (positionVectors.Left.IsVectorsEqualAnySideByPointCompare(FrameVectors.BottomToTop))
                        {
                            // A half-turn about an axis reverses every vector perpendicular to it
                            // and leaves the axis itself unchanged.
                            trRotationToMatch = Transform.CreateRotation(positionVectors.Left, Math.PI);
                        }
                        else if (positionVectors.TopSide.IsVectorsEqualAnySideByPointCompare(FrameVectors.Normal))
                        {
                            trRotationToMatch = Transform.CreateRotation(positionVectors.FenceSide, Math.PI);
                        }
                        else if (positionVectors.FenceSide.IsVectorsEqualAnySideByPointCompare(FrameVectors.Normal))
                        {
                            trRotationToMatch = Transform.CreateRotation(positionVectors.TopSide, Math.PI);
                        }
                        positionVectors.GetTransformTo(trRotationToMatch);
                    }

                    List<Solid> joinedSolids = SolidsExtractor.Get(member, Transform.Identity, SolidExtractionFunc);
                    List<FaceInfo> allFaces = BeamFacesCollector.Provide(joinedSolids);
                    if (!allFaces.IsNullOrEmptyIList())
                    {
                        BoundingPlanes boundaryPlanes = BoundaryPlanesParser.Parse(positionVectors, allFaces, Transform.Identity);
                        if (boundaryPlanes != null)
                        {
                            List<Solid> originalGeometry = SolidsExtractor.Get(member, Transform.Identity, SolidOriginalExtractionFunc);
                            List<FaceInfo> allFacesOriginal = BeamFacesCollector.Provide(originalGeometry);
                            // A visible face info is kept when its F lies on, within 0.0001, or
                            // equals the F of some original-geometry face info, or when the
                            // bounding planes report it on a side plane.
                            List<FaceInfo> bottomFaces = allFaces.FindAll(x =>
                            allFacesOriginal.Any(f => f.F.IsOnFaceByPointDoubleCompare(x.F, 0.0001) || f.F.IsFacesEqual(x.F)) ||
                            boundaryPlanes.FaceIsOnSidePlane(x));
                            // The bounding-face parser is chosen per element, so different element
                            // kinds can classify the same planes and faces differently.
                            BoundingFaces boundaryFaces = BoundaryFacesParserProvider.Provide(member).Parse(positionVectors, boundaryPlanes, bottomFaces);

                            return new ParsedBeam(member)
                            {
                                PV = positionVectors,
                                BP = boundaryPlanes,
                                BF = boundaryFaces,
                                Faces = allFaces
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Acts only when FenceSide equals the frame normal. It then exchanges FenceSide with
        /// FenceSideOp and TableSide with TopSide on the passed object itself and returns that same
        /// object.
        /// </summary>
        private PositionVectors SwapVectorsByFrame(Element member, PositionVectors pV, FrameVectorBase frameVectors)
        {
            if (pV.FenceSide.AreEqual(frameVectors.Normal))
            {
                XYZ tempSwapVector = pV.FenceSide;
                pV.FenceSide = pV.FenceSideOp;
                pV.FenceSideOp = tempSwapVector;

                tempSwapVector = pV.TableSide;
                pV.TableSide = pV.TopSide;
                pV.TopSide = tempSwapVector;
            }
            return pV;
        }
    }
}
