/*
 * Wraps a sequence of face measurements, optionally with a horizontal and a vertical total, and
 * enumerates them as one stream: the face measurements first, then each total that is not null.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Utilities;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs
{
    public class FacesMeasurement : IEnumerable<Measurement>
    {
        /// <summary>
        /// Read lazily when enumerated, so a value set after construction is what gets yielded; a
        /// null value throws once enumeration starts.
        /// </summary>
        public IEnumerable<Measurement> Measurements { get; set; }
        public Measurement TotalHorizontal { get; private set; }
        public Measurement TotalVertical { get; private set; }
        public FacesMeasurement(IEnumerable<Measurement> faceMeasurements)
        {
            Measurements = faceMeasurements;
        }

        public FacesMeasurement(IEnumerable<Measurement> faceMeasurements, Measurement totalHorizontal, Measurement totalVertical)
            : this(faceMeasurements)
        {
            TotalHorizontal = totalHorizontal;
            TotalVertical = totalVertical;
        }

        public IEnumerator<Measurement> GetEnumerator()
        {
            foreach (var item in Measurements)
                yield return item;

            // Totals are yielded only when set; the one-argument constructor leaves them null.
            if (TotalHorizontal != null)
                yield return TotalHorizontal;
            if (TotalVertical != null)
                yield return TotalVertical;
        }

        /// <summary>
        /// Delegates to the generic enumerator so non-generic callers see the same order.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
