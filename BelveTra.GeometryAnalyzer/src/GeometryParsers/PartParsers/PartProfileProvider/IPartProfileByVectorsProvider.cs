using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.PartParsers.PartProfileProvider
{
    /// <summary>
    /// Gives a part's outline profile.
    /// </summary>
    public interface IPartProfileByVectorsProvider : IValueProvider<PartParserArgs, ProfileByVectors>
    {
    }
}
