/*
 * Pairs an edge, wrapped in EdgeOrVirtualEdge, with the Transform that goes with it. The
 * constructors differ only in how the wrapper is made, and neither property can be replaced after
 * construction.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs
{
    public class EdgeWithTransform
    {
        public EdgeWithTransform(Edge edge, Transform transform)
        {
            Edge = new EdgeOrVirtualEdge(edge);
            Transform = transform;
        }

        /// <summary>
        /// The converter, which maps one Reference to another, is passed to EdgeOrVirtualEdge
        /// unchanged.
        /// </summary>
        public EdgeWithTransform(Edge edge, Transform transform, Func<Reference, Reference> fromLinkedReferenceToLocal)
        {
            Edge = new EdgeOrVirtualEdge(edge, fromLinkedReferenceToLocal);
            Transform = transform;
        }

        public EdgeWithTransform(EdgeOrVirtualEdge edge, Transform transform)
        {
            Edge = edge;
            Transform = transform;
        }
        public EdgeOrVirtualEdge Edge { get; private set; }
        public Transform Transform { get; private set; }
    }
}
