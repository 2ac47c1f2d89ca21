using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Manager
{
    /// <summary>
    /// Measurements of one direction; their outermost points, along the first measurement's order
    /// direction, bound the whole collection.
    /// </summary>
    public class MeasurementCollection : List<Measurement>
    {
        private IEnumerable<KeyValuePair<XYZ, Reference>> Segments =>
            this.Where(m => m.TotalSegements > 0).SelectMany(m => m.MeasureSegments);

        private XYZ OrderDirection => this.FirstOrDefault()?.OrderDirection;

        private KeyValuePair<XYZ, Reference> FirstSegment => Segments.OrderBy(s => s.Key.DotProduct(OrderDirection)).FirstOrDefault();

        private KeyValuePair<XYZ, Reference> LastSegment => Segments.OrderByDescending(s => s.Key.DotProduct(OrderDirection)).FirstOrDefault();

        public XYZ FirstMeasure => FirstSegment.Key;
        public Reference FirstMeasureReference => FirstSegment.Value;
        public XYZ LastMeasure => LastSegment.Key;
        public Reference LastMeasureReference => LastSegment.Value;

        /// <summary>
        /// Null while the collection holds no segment.
        /// </summary>
        public XYZ Center => FirstMeasure == null ? null : (FirstMeasure + LastMeasure) / 2;

        /// <summary>
        /// One measurement from the first to the last point of the collection; null when empty.
        /// </summary>
        public Measurement GetTotalMeasurement()
        {
            Measurement first = this.FirstOrDefault(m => m.TotalSegements > 0);
            if (first == null)
            {
                return null;
            }
            var total = new Measurement(first.OrderDirection, first.Direction);
            total.Add(FirstMeasure, FirstMeasureReference);
            total.Add(LastMeasure, LastMeasureReference);
            return total;
        }
    }
}
