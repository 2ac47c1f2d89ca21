/*
 * Supplies extra faces for a cut made by a detail element, chosen by the cutting element's detail
 * command name. The args class bundles the parsed element and the cut for the value-provider call.
 * Provide lowercases the command name and switches on it, but the only recognised name just breaks
 * out of the switch. As a result every path, including any exception, returns a new empty list.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using BelveTra.Utilities.Extensions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.CutByDetailAdditionalFacesParsers
{
    /// <summary>
    /// Carries the element and cut together. Both are set only through the constructor.
    /// </summary>
    public class CutByDetailAdditionalFacesParserArgs
    {
        public CutInfo Cut { get; private set; }
        public IParsedElement ParsedElement { get; private set; }

        public CutByDetailAdditionalFacesParserArgs(IParsedElement parsedElement, CutInfo cut)
        {
            ParsedElement = parsedElement;
            Cut = cut;
        }
    }
    public class CutByDetailAdditionalFacesParser :
        ICutByDetailAdditionalFacesParser,
        IValueProvider<CutByDetailAdditionalFacesParserArgs, List<FaceInfo>>
    {
        DocumentContainer _docH;

        public CutByDetailAdditionalFacesParser(DocumentContainer docH) 
        {
            _docH = docH;
        }

        public List<FaceInfo> Provide(CutByDetailAdditionalFacesParserArgs item)
        {
            try
            {
                // The null-conditional call makes a missing command name null, which matches no
                // case. A null item or cut throws instead, and the catch handles it.
                string commandName = item.Cut.CuttingElement.GetDetailCommandName(false, "bririnex")?.ToLower();
                switch (commandName)
                {
                    case "shoulder mortise":
                        break;
                }
               
            }
            catch 
            { 
            }
            // A fresh list is returned on each call, so callers may modify it.
            return new List<FaceInfo>();
        }
    }
}
