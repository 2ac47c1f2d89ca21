/*
 * Bundles one measurement with the dimension type and tag family symbol to draw it with, plus
 * split-on-equality settings.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;

public class DimensionMeasure
{
    /// <summary>
    /// Both types are always wrapped with Maybe.Some, whatever the argument; SplitSettings is the
    /// only property that can be replaced after construction.
    /// </summary>
    public DimensionMeasure(Measurement measurement, DimensionType dimensionType, FamilySymbol tagType, SplitDimensionOnEqualitySettings splitSettings)
    {
        Measurement = measurement;
        DimensionType = Maybe<DimensionType>.Some(dimensionType);
        TagType = Maybe<FamilySymbol>.Some(tagType);
        SplitSettings = splitSettings;
    }

    public Measurement Measurement { get; private set; }
    public BelveTra.CollectionExtensions.Maybe<DimensionType> DimensionType { get; private set; }
    public BelveTra.CollectionExtensions.Maybe<FamilySymbol> TagType { get; private set; }
    public SplitDimensionOnEqualitySettings SplitSettings { get; set; }
}
