/*
 * Declares a parser that returns the faces a hosted detail element contributes to a parsed element
 * under a given transform.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.Models;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces.CuttingDetailFacesParsers
{
    public interface ICuttingDetailFacesParser
    {

        List<FaceInfo> AnalyzeDetailForFaces(IParsedElement parsedElement, Element hosted, Transform t);
    }
}
