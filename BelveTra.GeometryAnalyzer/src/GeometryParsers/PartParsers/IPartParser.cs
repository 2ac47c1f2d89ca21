using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.PartParsers
{
    /// <summary>
    /// Parses a part (sheet) into its profile and cuts.
    /// </summary>
    public interface IPartParser : IValueProvider<PartParserArgs, IParsedSheat>
    {
    }
}
