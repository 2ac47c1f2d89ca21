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
        /// <summary>
        /// docCreate is the creation object of the document the callers dimension; the dimensions
        /// are made through the view's own document, which is that one.
        /// </summary>
        public Dimensioner(Autodesk.Revit.Creation.Document docCreate)
        {
        }

        public DimensionType DimensionType { get; set; }

        public SplitDimensionOnEqualitySettings SplitSettings { get; set; }

        /// <summary>
        /// A measurement with fewer than two references gives no dimension. The dimension is made
        /// by 010's DimensionUtilities.CreateDimension in the view's document: its zero-length
        /// segments rebuilt away, a "Flipped" type drawn along the reversed line; one that cannot
        /// be made gives none. A measurement of a rule that flips its dimensions gets it redrawn
        /// along the reversed line (007's DimensionUtils.FlipDimension).
        /// </summary>
        public IEnumerable<Dimension> CreateDimension(View view, Measurement measurement)
        {
            if (measurement?.MeasureLine == null || measurement.References.Size < 2)
            {
                yield break;
            }

            var dimension = BelveTra.Revit.Extentions.Utilities.DimensionUtilities.CreateDimension(view, measurement.MeasureLine, measurement.References, DimensionType);
            if (dimension != null && measurement.FlipDimension)
            {
                dimension = BelveTra.ElementUtils.DimensionUtils.FlipDimension(dimension);
            }

            if (dimension != null)
            {
                yield return dimension;
            }
        }
    }
}
