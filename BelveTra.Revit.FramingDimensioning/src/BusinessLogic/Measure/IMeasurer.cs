/*
 * Declares the measuring service that turns elements, faces or a MeasurementInfo into
 * measurements, along the RightDirection and UpDirection it exposes. The first Measure overload
 * takes the strategy, the join strategy and the element comparer as arguments, so callers choose
 * per call how measures are found, merged and matched.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure
{
    public interface IMeasurer
    {
        XYZ RightDirection { get; }
        XYZ UpDirection { get; }
        IEnumerable<Measurement> Measure(IEnumerable<Model.Measure.ElementWithFaceMeasure> measureElements, ElementMeasureBase wholeSystem, IMeasurementStrategy measruementStrategy, IMeasurementJoinStrategy measurementJoinStrategy, IEqualityComparer<Element> elementEqualityComparer);
        IEnumerable<Measurement> Measure(MeasurementInfo measureInfo);
        /// <summary>
        /// Unlike MeasureFaces, this overload also gets the element and its rule.
        /// </summary>
        FacesMeasurement MeasureFacesJoined(IEnumerable<FaceAndTransfom> facesToMeasure, Element element, Model.Rule.ElementMeasureRule rule);
        FacesMeasurement MeasureFaces(IEnumerable<FaceAndTransfom> facesToMeasure);
    }
}
