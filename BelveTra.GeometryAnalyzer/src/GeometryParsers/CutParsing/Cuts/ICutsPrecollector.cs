/*
 * Declares a step that gathers candidate cuts from a parsed element and its faces. The Cuts
 * property holds a cut list alongside the list the method returns.
 */
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts
{
    public interface ICutsPrecollector
    {
        List<CutInfo> Cuts { get; set; }
        List<CutInfo> CollectPossibleCuts(IParsedElement parsedElement, List<FaceInfo> allFacesCur);
    }
}
