/*
 * Holds one horizontal and one vertical Measurement together; both are set only in the
 * constructor.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs
{
    public class MeasurementPair
    {
        public MeasurementPair(Measurement horizontal, Measurement vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        public Measurement Horizontal { get; private set; }
        public Measurement Vertical { get; private set; }
    }
}
