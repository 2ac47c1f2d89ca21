using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.CutByDetailAdditionalFacesParsers
{
    /// <summary>
    /// Finds the extra faces of a cut made by a detail.
    /// </summary>
    public interface ICutByDetailAdditionalFacesParser : IValueProvider<CutByDetailAdditionalFacesParserArgs, List<FaceInfo>>
    {
    }
}
