using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParser;
using BelveTra.GeometryAnalyzer.GeometryParsers.Developers.Interfaces;
using BelveTra.TextResources;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using FT = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>>;
using FEL = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Element>, System.Collections.Generic.List<Autodesk.Revit.DB.Element>>;
using static BelveTra.ElementExtentions.ElementIdExtensionMethods;
using static BelveTra.ElementExtentions.ElementExtensionMethods;
using static BelveTra.ElementExtentions.FaceExtensionMethods;
using static BelveTra.ElementExtentions.ResourceGeometricObjectExtensionMethods;
using static BelveTra.ElementExtentions.ResourceElementIdExtensionMethodsM;
using static BelveTra.ElementExtentions.ResourceElementExtensionMethodsM;
using static BelveTra.Geometry.VectorExtentions;
using static BelveTra.Geometry.VectorExtentions2;
using static BelveTra.CollectionExtensions.CollectionExtensionMethods;
using static BelveTra.Geometry.GeometryExtensionMethods;
using static BelveTra.Utilities.DoubleUtilities;
using static BelveTra.Utilities.StringUtilities;

using FI = BelveTra.GeometryAnalyzer.Models.FaceInfo;
using FIL = System.Collections.Generic.List<BelveTra.GeometryAnalyzer.Models.FaceInfo>;
using ET = System.Tuple<BelveTra.GeometryAnalyzer.Models.ElementData, BelveTra.GeometryAnalyzer.Models.ElementData, BelveTra.GeometryAnalyzer.Models.ElementData>;
using CF = BelveTra.GeometryParsers.CutParser.Cuts.CutFunctions;
using RC = BelveTra.Names.ResourceConstants;
using RC2 = BelveTra.Names.ResourceConstantsCutPosition;
using RGE = BelveTra.Utilities.GeometryExceptions;
using RGE2 = BelveTra.TextResources.ResExceptions.ResourceExceptions2;
using SRLinq = BelveTra.Resources.ResourceSelectFilter;
using BelveTra.Geometry.Planes;
using BelveTra.Geometry.Extensions;
using BelveTra.Names;
using BelveTra.Utilities.Extensions;
using BelveTra.Utilities.ValueObjects;
using BelveTra.Utilities.Extensions2.Collections;
using BelveTra.Utilities.Extensions2.Comparers;
using static BelveTra.Geometry.Extentions.CurveExtentions;
using static BelveTra.Geometry.Extentions.PointExtentions;
using static BelveTra.Geometry.Extentions.GeometryObjectExtentions;
using static BelveTra.Geometry.Extentions.VectorExtentions;
using static BelveTra.Geometry.Extentions.VectorExtentions2;
using static BelveTra.Utilities.Extensions.CollectionExtensionMethods;
using static BelveTra.Utilities.Extensions.DoubleExtensionMethods;
using static BelveTra.Utilities.Extensions.StringExtensionMethods;
using static BelveTra.Utilities.Extensions.BoolExtensionMethods;
using static BelveTra.Utilities.Extensions.ExMethods;

using BelveTra.GeometryAnalyzer.Repository;
using BelveTra.Repository;
using BelveTra.TextResources.ResExceptions;
using BelveTra.GeometryParsers.CutParser.Exceptions;

using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Extentions;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities.Extensions2.MathUtils;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts
{
    /// <summary>
    /// Precollector that does no collecting of its own. It returns whatever is held in Cuts, which
    /// stays empty unless a caller fills it.
    /// </summary>
    public class CutsPrecollectorEmpty : ICutsPrecollector
    {
        /// <summary>
        /// Each instance starts with its own empty list.
        /// </summary>
        public List<CutInfo> Cuts { get; set; } = new List<CutInfo>();
        /// <summary>
        /// Both arguments are ignored. The Cuts list itself is returned, not a copy, so a caller
        /// that adds to or clears the result changes Cuts for later calls. If Cuts is set to null,
        /// this returns null.
        /// </summary>
        public List<CutInfo> CollectPossibleCuts(IParsedElement parsedElement, FIL allFacesCur)
        {
            return Cuts;
        }
    }
}
