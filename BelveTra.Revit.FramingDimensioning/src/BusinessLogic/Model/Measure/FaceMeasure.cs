/*
 * Measures a single Revit face placed by a transform. Its edges are read from the face, wrapped
 * with that transform, and turned into point and reference pairs that feed the length, height and
 * general reference lookups. Every point handed out is mapped through FaceTransform, so results
 * are in the transform's target coordinates rather than the face's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class FaceMeasure : FaceMeasureBase
    {
        public FaceMeasure(Face face, Transform transform, XYZ xView, XYZ yView, bool initalize = true) : base(xView, yView)
        {
            // Only the transform is checked; face is stored as given.
            if (transform == null)
            {
                throw new ArgumentNullException(nameof(transform), $"{nameof(transform)} cannot be null");
            }

            Face = face;
            FaceTransform = transform;
            
            // Passing false defers Initialize, so a caller or derived class can finish setting
            // state before the base computes anything from it.
            if (initalize)
            {
                Initialize();
            }
        }

        public Face Face { get; set; }
        public Transform FaceTransform { get; protected set; }

        public override Measurement GetLengthMeasurement()
        {
            // A face has exactly two length points, Left and Right, measured along RightDirection
            // and facing against ViewDirection.
            Measurement lengthProjection = new Measurement(RightDirection, -ViewDirection);
            lengthProjection.Add(Left, GetPointReference(Left));
            lengthProjection.Add(Right, GetPointReference(Right));
            return lengthProjection;
        }

        /// <summary>
        /// A single face has nothing to join, so joinRule is ignored and the plain length
        /// measurement is yielded once.
        /// </summary>
        public override IEnumerable<Measurement> GetJoinedLengthMeasurement(IMeasureJoinRule joinRule)
        {
            yield return GetLengthMeasurement();
        }

        protected override IEnumerable<Tuple<XYZ, Reference>> GetLengthPointReferences()
        {
            return GetAllReferences();
        }
        
        protected override IEnumerable<Tuple<XYZ, Reference>> GetHeightPointReferences()
        {
            return GetAllReferences();
        }

        /// <summary>
        /// Pairs whose reference is null are dropped, so only points that carry a reference are
        /// returned; the length and height lookups both use this full set.
        /// </summary>
        protected override IEnumerable<Tuple<XYZ, Reference>> GetAllReferences()
        {
            foreach (EdgeWithTransform edge in GetEdgesWithTransform())
            {
                List<Tuple<XYZ, Reference>> allReferences =
                    GetPointReferences(edge.Edge).Where(t => t.Item2 != null).ToList();

                foreach (var tuple in allReferences)
                {
                    yield return tuple;                    
                }
            }
        }

        public override IEnumerable<EdgeWithTransform> GetEdgesWithTransform()
        {
            return Face.GetEdges().Select(e => new EdgeWithTransform(e, FaceTransform));
        }

        protected Tuple<XYZ, Reference> GetEndPointReference(EdgeOrVirtualEdge edge, Curve curve, int index)
        {
            Reference reference = edge.GetEndPointReference(index);
            // The curve point is in the face's own coordinates and is mapped with FaceTransform to
            // match every other point this class returns.
            return Tuple.Create(FaceTransform.OfPoint(curve.GetEndPoint(index)), reference);
        }

        protected Tuple<XYZ, Reference> GetMidPointReference(EdgeOrVirtualEdge edge, Curve curve, double parameter)
        {
            Reference reference = edge.Reference;
            // The true flag makes parameter normalized, so 0.5 is the curve's midpoint; the edge's
            // own reference is used because no vertex lies there.
            return Tuple.Create(FaceTransform.OfPoint(curve.Evaluate(parameter, true)), reference);
        }

        /// <summary>
        /// An edge of a planar face yields its start and end. An edge of a non-planar face, such as
        /// an arc on a cylindrical face, also yields its midpoint, giving three pairs.
        /// </summary>
        protected virtual IEnumerable<Tuple<XYZ, Reference>> GetPointReferences(EdgeOrVirtualEdge edge)
        {
            Curve curve = edge.AsCurve();

            var isPlanarFace = Face is PlanarFace;

            yield return GetEndPointReference(edge, curve, 0);

            if (!isPlanarFace)
            {
                yield return GetMidPointReference(edge, curve, 0.5);
            }

            yield return GetEndPointReference(edge, curve, 1);
        }
    }
}
