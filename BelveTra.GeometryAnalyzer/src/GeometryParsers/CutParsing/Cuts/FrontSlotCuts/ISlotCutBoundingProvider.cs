using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts
{
    /// <summary>
    /// Gives the bounding of a slot cut on a beam.
    /// </summary>
    public interface ISlotCutBoundingProvider : IValueProvider<SlotBoundingProviderArgs, SlotCutBoundingInfo>
    {
    }
}
