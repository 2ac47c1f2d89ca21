/*
 * Implements ICutsPrecollector without inspecting any geometry. CollectPossibleCuts ignores the
 * parsed element and the faces and hands back whatever list sits in Cuts, which is empty unless a
 * caller fills or replaces it.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using FT = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>>;
using FEL = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Element>, System.Collections.Generic.List<Autodesk.Revit.DB.Element>>;
using static BelveTra.Utilities.DoubleUtilities;

using FI = BelveTra.GeometryAnalyzer.Models.FaceInfo;
using FIL = System.Collections.Generic.List<BelveTra.GeometryAnalyzer.Models.FaceInfo>;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities.Extensions;
using static BelveTra.Utilities.Extensions.DoubleExtensionMethods;

using BelveTra.Repository;

using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts
{
    public class CutsPrecollectorEmpty : ICutsPrecollector
    {
        /// <summary>
        /// Starts as an empty list. The same instance is returned on every call until it is
        /// replaced.
        /// </summary>
        public List<CutInfo> Cuts { get; set; } = new List<CutInfo>();
        /// <summary>
        /// Neither argument is read, so null arguments are accepted. A caller that modifies the
        /// returned list modifies Cuts itself and changes what later calls return.
        /// </summary>
        public List<CutInfo> CollectPossibleCuts(IParsedElement parsedElement, FIL allFacesCur)
        {
            return Cuts;
        }
    }
}
