/*
 * Pairs a Revit edge with an optional transform, so the edge's curve can be read in model
 * coordinates. The curve is transformed only when a transform is set.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Geometry
{
    public class EdgeAndTransfom
    {
        public Edge Edge;
        public Transform T = null;

        public EdgeAndTransfom()
        {
        }

        public EdgeAndTransfom(Edge edge, Transform t)
        {
            Edge = edge;
            T = t;
        }

        public Curve GetCurveInModelCoordinates()
        {
            // Any exception is swallowed, so a missing edge and a failure both return null.
            try
            {
                if (Edge != null)
                {
                    var c = Edge.AsCurve();
                    if (c != null)
                    {
                        if (T != null)
                        {
                            c = c.CreateTransformed(T);
                        }
                        return c;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
    }
}
