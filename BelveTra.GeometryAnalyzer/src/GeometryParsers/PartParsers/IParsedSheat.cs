/*
 * Extends the parsed-element contract with a vector-based profile contour, frame-based corner
 * points and a list of cuts.
 */
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.PartParsers
{
    public interface IParsedSheat: IParsedElement
    {
        ProfileByVectors ProfileContour { get; set; }
        BoundaryPointsByFrame CornerPoints { get; set; }
        /// <summary>
        /// This matches the List&lt;ICut&gt; that ICutParser.Calculate returns, so that result can
        /// be assigned here.
        /// </summary>
        List<ICut> Cuts { get; set; }
    }
}
