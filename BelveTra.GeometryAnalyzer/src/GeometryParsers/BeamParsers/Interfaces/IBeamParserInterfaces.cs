using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.ElementExtentions;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces
{
    /// <summary>
    /// Cached geometry and positioning of one parsed model element. Bounding planes exist in
    /// several variants that differ in their source.
    /// </summary>
    public interface IParsedElement
    {
        #region Core
        string ElementUID { get; set; }
        Document Doc { get; set; }
        Element E { get; set; }
        PositionVectors ElementPv { get; set; }
        PositionVectors PV { get; set; }
        BoundingPlanes BPInitial { get; set; }

        /// <summary>
        /// Final and best bounding boxes. If beam is unconnected then
        /// it equals to Initial BoundingPlanes.
        /// </summary>
        BoundingPlanes BP { get; set; }
        /// <summary>
        /// Bounding boxes based on element geometry, not based on 
        /// element position vectors or connected elements etc.
        /// </summary>
        BoundingPlanes BPOriginal { get; set; }
        /// <summary>
        /// Initial bounding boxes
        /// </summary>
        BoundingPlanes BpByElementPv { get; set; }
        /// <summary>
        /// If TRUE then the Bounding box parameters are based on 
        /// element geometry, else on element positioning (Position Vectors).
        /// This is the difference between GeometricBeam and StructuralFraming Analyzers.
        /// </summary>
        bool UseBpOriginalGeometry { get; set; }
        BoundingPlanes BpOriginalGeometry { get; set; }
        Solid JoinedSolid { get; set; }
        List<FaceInfo> Faces { get; set; }
        BoundingFaces BF { get; set; }
        List<CutInfo> InitialCutouts { get; set; }
        #endregion

        #region ByGeometry Properties
        /// <summary>
        /// Central line created of points of 4 endfaces centers among its length.
        /// </summary>
        Curve LC_by_Solids { get; }
        double L_by_Solids { get; }
        double W_by_Solids { get; }
        double H_by_Solids { get; }
        #endregion
        #region By Position Vectors
        double L_by_Solids_PV { get; }
        double W_by_Solids_PV { get; }
        double H_by_Solids_PV { get; }
        #endregion

        /// <summary>
        /// Free-form cache shared by processing steps and keyed by string. For example, the
        /// position pass stores markings under "Markings".
        /// </summary>
        Dictionary<string, object> AdditionalCachedProperties { get; set; }
    }

    public interface IParsedBeam : IParsedElement
    {
        bool IsDetail { get; set; }
        
        /// <summary>
        /// Filled by an IConnectedParsedBeamsCollector after all beams are parsed, not by the
        /// parser itself.
        /// </summary>
        List<ConnectedParsedBeamInfo> ConnectedBeams { get; set; }
        List<ConnectedParsedBeamInfo> IntersectingBeams { get; set; }

        #region Central Lines
        Curve CenterLOnFence { get; }
        Curve CenterLOnFenceOp { get; }
        Curve CenterLOnTable { get; }
        Curve CenterLOnTop { get; }
        List<Curve> CenterLines { get; }
        /// <summary>
        /// Returns side center lines shifted by offset. When includeLc is true, the list also
        /// contains the central line.
        /// </summary>
        List<Curve> GetSideCenterLines(double offset, bool includeLc = true);
        #endregion
    }

    public interface IParsedBeamWithCuts
    {
        IParsedBeam ParsedBeam { get; set; }
        List<ICut> Cuts { get; set; }
        List<IParsedBeamWithCuts> HostedDetails { get; set; }
    }

    /// <summary>
    /// Calclulates <see cref="PositionVectors"/> of element.
    /// </summary>
    public interface IPositionVectorsCalculator
    {
        /// <summary>
        /// Position vectors of the element, expressed in the coordinate system given by t.
        /// </summary>
        PositionVectors Calculate(Element element, Transform t);
    }

    /// <summary>
    /// Transforms passed Solids to another 3D CS.
    /// </summary>
    public interface ISolidExtractor
    {
        /// <summary>
        /// Transforms element <see cref="Solid"/>s and transforms them.
        /// </summary>
        /// <param name="e">Element whoose solids are returned.</param>
        /// <param name="t">The transform to which element solids are transformed.</param>
        /// <param name="solidExtractor">The function which returns List of element solids.</param>
        /// <returns>List of element solids.</returns>
        List<Solid> Get(
            Element e, 
            Transform t, 
            System.Func<Element, Transform, List<Solid>> solidExtractor);
    }

    public interface IBoundingPlanesParser
    {
        /// <summary>
        /// Calculates necessery <see cref="BoundingPlanes"/> for <see cref="PositionVectors"/> <paramref name="pv"/> using list of Solids <paramref name="referenceData"/>
        /// </summary>
        /// <param name="pv"></param>
        /// <param name="referenceData"></param>
        /// <param name="t">Indicate whether <paramref name="referenceData"/> is related to <paramref name="pv"/>. If not transformation is needed.</param>
        /// <returns></returns>
        BoundingPlanes Parse(PositionVectors pv, List<FaceInfo> referenceData, Transform t);
    }

    public interface IBoundingFacesParser
    {
        /// <summary>
        /// Function works with nonnull faces list
        /// </summary>
        System.Func<Plane, BoundingPlanes, List<FaceInfo>, List<FaceInfo>> ExtractStartEndBoundingFaces { get; set; }
        BoundingFaces Parse(PositionVectors pv, BoundingPlanes bp, List<FaceInfo> referenceData);
    }
}
