/*
 * Wraps either a real Revit Edge or a standalone Curve so callers can read references, end-point
 * references and geometry the same way. The Edge takes precedence when set, otherwise the curve is
 * used. When a conversion delegate is supplied, each non-null reference passes through it before
 * being returned.
 */
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base
{
    public class EdgeOrVirtualEdge
    {
        private Edge Edge { get; set; }
        private Curve VirtualEdgeCurve { get; set; }

        /// <summary>
        /// Null when neither an edge nor a curve gives a reference; the conversion delegate runs
        /// only on a non-null result.
        /// </summary>
        public Reference Reference 
        {
            get 
            {
                Reference ret = null;
                if (Edge != null)
                {
                    ret = Edge.Reference;
                }
                else
                {
                    ret = VirtualEdgeCurve?.Reference;
                }

                if (ret!= null && _fromLinkedReferenceToLocal != null)
                {
                    ret = _fromLinkedReferenceToLocal(ret);
                }

                return ret;
            }
        }

        private Func<Reference, Reference> _fromLinkedReferenceToLocal = null;

        public EdgeOrVirtualEdge(Edge edge)
        {
            Edge = edge;
        }


        /// <summary>
        /// The delegate is applied to every non-null reference returned by Reference and
        /// GetEndPointReference. Only this constructor sets it, so curve-based instances never
        /// convert.
        /// </summary>
        public EdgeOrVirtualEdge(Edge edge, Func<Reference, Reference> fromLinkedReferenceToLocal)
        {
            _fromLinkedReferenceToLocal = fromLinkedReferenceToLocal;
            Edge = edge;
        }

        public EdgeOrVirtualEdge(Curve virtualEdgeCurve)
        {
            VirtualEdgeCurve = virtualEdgeCurve;
        }

        /// <summary>
        /// index goes straight to the Revit call, where 0 and 1 select the two ends. The result is
        /// null when there is no edge and no curve.
        /// </summary>
        public Reference GetEndPointReference(int index)
        {
            Reference ret = null;
            if (Edge != null)
            {
                ret = Edge.GetEndPointReference(index);
            }
            else
            {
                ret = VirtualEdgeCurve?.GetEndPointReference(index);
            }

            if (ret != null && _fromLinkedReferenceToLocal != null)
            {
                ret = _fromLinkedReferenceToLocal(ret);
            }

            return ret;
        }

        /// <summary>
        /// For a virtual edge this returns the stored curve instance itself. It returns null if
        /// neither an edge nor a curve was given.
        /// </summary>
        public Curve AsCurve()
        {
            if(Edge != null)
            {
                return Edge.AsCurve();
            }

            return VirtualEdgeCurve;

        }
    }
}
