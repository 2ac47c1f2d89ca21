/*
 * Collects the closed loops of a planar face in two passes. The first pass takes the face's own
 * inner loops, and the second takes loops closed with virtual edges, built from a profile model
 * oriented by the frame vectors. Each loop is stored with a polygon made from the same curves in
 * the face's X and Y axes. A caller constructs the analyzer, calls Analyze, then reads
 * ClosedLoopsOfFace and FaceProfileModel.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
namespace BelveTra.GeometryAnalyzer.Analyzers
{
    public class FaceClosedLoopsAnalyzer
    {
        #region Properties
        protected PlanarFace _face;
        /// <summary>
        /// The list is never cleared, so calling Analyze twice adds every loop a second time.
        /// </summary>
        protected List<Tuple<SimpleProfileModel, AcPolygon>> _closedLoopsOfFace = new List<Tuple<SimpleProfileModel, AcPolygon>>();
        public List<Tuple<SimpleProfileModel, AcPolygon>> ClosedLoopsOfFace
        {
            get { return _closedLoopsOfFace; }
        }
        public PlanarFace Face { get => _face; set => _face = value; }
        protected ProfileCurveModel faceProfileModel;
        /// <summary>
        /// Provides the LeftToRight and BottomToTop directions for the second pass; if it is null,
        /// that pass throws, the exception is swallowed, and only the inner loops remain.
        /// </summary>
        protected FrameVectorBase _frameVectors;
        public FrameVectorBase Vectors
        {
            get => _frameVectors;
            set => _frameVectors = value;
        }
        public ProfileCurveModel FaceProfileModel { get => faceProfileModel; set => faceProfileModel = value; }
        #endregion
        #region Constructor
        public FaceClosedLoopsAnalyzer(PlanarFace face, FrameVectorBase frameVectors)
        {
            try
            {
                _face = face;
                _frameVectors = frameVectors;
            }
            catch { }
        }
        #endregion
        #region Execution
        /// <summary>
        /// Any exception is swallowed, so loops added before a failure stay in the list and the
        /// caller gets no error.
        /// </summary>
        public virtual void Analyze()
        {
            try
            {
                // With a null face, nothing is added and the list stays empty.
                if (_face != null)
                {
                    // closed loops from original face
                    foreach (var cs in BaseProfileManager.CalculateInnerLoopsFromFace(_face))
                    {
                        _closedLoopsOfFace.Add(
                                    new Tuple<SimpleProfileModel, AcPolygon>(
                                        new SimpleProfileModel(cs, null),
                                            new AcPolygon(cs, _face.XVector, _face.YVector)));
                    }

                    // closed loops that require virtual edges
                    faceProfileModel =
                        ProfileCurveUtils.GetFaceProfileModel(_face, _frameVectors.LeftToRight, _frameVectors.BottomToTop, true);
                    // Virtual loops are appended after the inner loops, so the face's own loops
                    // always come first in the list.
                    foreach (List<Curve> closedLoop in
                              ProfileCurveUtils.CalculateDoorVirtualClosedLoops
                              (faceProfileModel, _frameVectors.BottomToTop, true))
                    {
                        _closedLoopsOfFace.Add(
                            new Tuple<SimpleProfileModel, AcPolygon>(
                                new SimpleProfileModel(closedLoop, null),
                                new AcPolygon(closedLoop, _face.XVector, _face.YVector)));
                    }
                }
            }
            catch { }
        }
        #endregion
    }
}
