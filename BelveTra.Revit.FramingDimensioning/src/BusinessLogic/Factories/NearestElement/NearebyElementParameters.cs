/*
 * Small carriers for the nearest-element search. One groups the nearby measurables with their
 * measurement strategies and an offset manager. The others pair a signed distance with a candidate
 * element, grid plane or arbitrary item, so the providers can filter on positive distance and sort
 * by it.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    public class NearElementMeasureInfo
    {
        public List<MeasurableAndMeasurementStrategy> Near { get; set; }
            = new List<MeasurableAndMeasurementStrategy>();

        public SameNearestElementMoveToSidesManager MoveToSideManager { get; set; }

        // ReSharper disable once ClassNeverInstantiated.Local
        public class MeasurableAndMeasurementStrategy
        {
            public ElementWithFaceMeasure Measurable { get; set; }
            public IMeasurementStrategy MeasurementStrategy { get; set; }
        }
    }

    public class DistanceAndMeasure
    {
        public double Distance { get; }
        public ElementWithFaceMeasure Measure { get; }
        /// <summary>
        /// Unlike Distance and Measure, SimpleSide stays settable after construction.
        /// </summary>
        public MeasureSide SimpleSide { get; set; }

        public DistanceAndMeasure(double distance, ElementWithFaceMeasure measure,
            MeasureSide simpleSide)
        {
            Distance = distance;
            Measure = measure;
            SimpleSide = simpleSide;
        }
    }

    public class DistanceAndGrid
    {
        public double Distance { get; }
        public BelveTra.ElementUtils.GridUtils.GridPlane Measure { get; }

        public DistanceAndGrid(double distance, BelveTra.ElementUtils.GridUtils.GridPlane measure)
        {
            Distance = distance;
            Measure = measure;
        }
    }
    /// <summary>
    /// Generic form used for levels; Distance is the signed value the providers filter and sort on.
    /// </summary>
    public class DistanceAndItem<T>
    {
        public double Distance { get; }
        public T Measure { get; }

        public DistanceAndItem(double distance, T measure)
        {
            Distance = distance;
            Measure = measure;
        }
    }
}
