/*
 * Five side providers that take the anchor straight from the measurement: its center, or one edge
 * of its Gabarit. They fall back to the center when Gabarit is null.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders
{
    public class SideProviderByMeasurment : IMeasurementSideProvider
    {
        /// <summary>
        /// Anchors each measurement at its own center, so in MeasurementSorter each distinct center
        /// gets its own stacking counter.
        /// </summary>
        public XYZ Provide(Measurement measurement)
        {
            return measurement.Center;
        }
    }

    public class SideProviderByMeasurmentTop : IMeasurementSideProvider
    {
        public XYZ Provide(Measurement measurement)
        {
            // The Bottom, Left and Right variants below use the same null fallback to the center.
            if (measurement.Gabarit != null)
            {
                return measurement.Gabarit.Top;
            }
            return measurement.Center;
        }
    }

    public class SideProviderByMeasurmentBottom : IMeasurementSideProvider
    {
        public XYZ Provide(Measurement measurement)
        {
            if (measurement.Gabarit != null)
            {
                return measurement.Gabarit.Bottom;
            }
            return measurement.Center;
        }
    }

    public class SideProviderByMeasurmentLeft : IMeasurementSideProvider
    {
        public XYZ Provide(Measurement measurement)
        {
            if (measurement.Gabarit != null)
            {
                return measurement.Gabarit.Left;
            }
            return measurement.Center;
        }
    }

    public class SideProviderByMeasurmentRight : IMeasurementSideProvider
    {
        public XYZ Provide(Measurement measurement)
        {
            if (measurement.Gabarit != null)
            {
                return measurement.Gabarit.Right;
            }
            return measurement.Center;
        }
    }
}
