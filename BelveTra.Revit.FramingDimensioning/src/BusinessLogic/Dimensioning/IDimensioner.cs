/*
 * Declares a dimension creator. Set up with a DimensionType and split settings, it turns one
 * Measurement in a view into a sequence of Revit Dimension elements.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Dimensioning
{
    public interface IDimensioner
    {
        DimensionType DimensionType { get; set; }
        SplitDimensionOnEqualitySettings SplitSettings { get; set; }
        IEnumerable<Dimension> CreateDimension(View view, Measurement measurement);
    }
}
