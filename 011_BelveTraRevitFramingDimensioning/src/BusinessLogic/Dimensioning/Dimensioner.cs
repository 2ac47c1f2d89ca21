using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Dimensioning
{
    /// <summary>
    /// Creates the dimension of a measurement in a view: its references along its measure line,
    /// of DimensionType when one is set. Splitting on equal segments is left to the caller, which
    /// reads SplitSettings.
    /// </summary>
    public class Dimensioner : IDimensioner
    {
        private readonly Autodesk.Revit.Creation.Document _docCreate;

        public Dimensioner(Autodesk.Revit.Creation.Document docCreate)
        {
            _docCreate = docCreate;
        }

        public DimensionType DimensionType { get; set; }

        public SplitDimensionOnEqualitySettings SplitSettings { get; set; }

        /// <summary>
        /// A measurement with fewer than two references gives no dimension.
        /// </summary>
        public IEnumerable<Dimension> CreateDimension(View view, Measurement measurement)
        {
            if (measurement?.MeasureLine == null || measurement.References.Size < 2)
            {
                yield break;
            }

            Line line = measurement.MeasureLine;
            yield return DimensionType == null
                ? _docCreate.NewDimension(view, line, measurement.References)
                : _docCreate.NewDimension(view, line, measurement.References, DimensionType);
        }
    }
}
