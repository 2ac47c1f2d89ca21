using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Analyzers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// A line or arc kept as its end points (and the mid point of an arc) so that frame data can go
    /// through XML.
    /// </summary>
    public class SerializableCurve
    {
        public SerializableXYZ StartPoint { get; set; }

        public SerializableXYZ EndPoint { get; set; }

        /// <summary>
        /// Set only for an arc.
        /// </summary>
        public SerializableXYZ MidPoint { get; set; }

        public SerializableCurve() { }

        public SerializableCurve(Curve curve)
        {
            if (curve == null) return;
            StartPoint = new SerializableXYZ(curve.GetEndPoint(0));
            EndPoint = new SerializableXYZ(curve.GetEndPoint(1));
            if (curve is Arc)
            {
                MidPoint = new SerializableXYZ(curve.Evaluate(0.5, true));
            }
        }

        public Line GetLine()
        {
            return Line.CreateBound(StartPoint.GetXYZ(), EndPoint.GetXYZ());
        }

        public Arc GetArc()
        {
            return Arc.Create(StartPoint.GetXYZ(), EndPoint.GetXYZ(), MidPoint.GetXYZ());
        }

        public Curve GetCurve()
        {
            return MidPoint != null ? (Curve)GetArc() : GetLine();
        }
    }
}
