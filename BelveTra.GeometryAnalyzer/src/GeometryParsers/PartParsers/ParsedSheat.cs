/*
 * Holds the parsed state of one sheet element: the element and its document, several sets of
 * bounding planes and position vectors, faces, cuts and cached extra values. The parsing code sets
 * all of these. The size properties are recomputed on each read from the bounding planes. They
 * take BPOriginal when it is present and otherwise fall back to BP.
 */
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.PartParsers
{
    public class ParsedSheat : IParsedSheat, IParsedElement
    {
        private Element _e;

        public string ElementUID { get; set; }

        public Document Doc { get; set; }

        public Element E
        {
            get => _e;
            set
            {
                _e = value;
            }
        }

        public PositionVectors ElementPv { get; set; }

        public PositionVectors PV { get; set; }

        public BoundingPlanes BPInitial { get; set; }

        public BoundingPlanes BP { get; set; }

        public BoundingPlanes BPOriginal { get; set; }

        public BoundingPlanes BpByElementPv { get; set; }

        public bool UseBpOriginalGeometry { get; set; }

        public BoundingPlanes BpOriginalGeometry { get; set; }

        public Solid JoinedSolid { get; set; }

        public List<FaceInfo> Faces { get; set; }
        public BoundingFaces BF { get; set; }
        /// <summary>
        /// These start empty, so parsers can add cutouts and cuts without creating the lists first.
        /// </summary>
        public List<CutInfo> InitialCutouts { get; set; } = new List<CutInfo>();
        public List<ICut> Cuts { get; set; } = new List<ICut>();

        /// <summary>
        /// This is null when both plane sets are missing or when the chosen set has no center line.
        /// </summary>
        public Curve LC_by_Solids => (BPOriginal ?? BP)?.CenterL;

        /// <summary>
        /// This is the approximate length of the center line, or 0 when there is none, so reading
        /// it does not throw.
        /// </summary>
        public double L_by_Solids => LC_by_Solids?.ApproximateLength ?? 0;

        /// <summary>
        /// Unlike the length, the width and height read the chosen planes directly, so BPOriginal
        /// or BP must be set before either is read.
        /// </summary>
        public double W_by_Solids => (BPOriginal ?? BP).Back.DistanceTo((BPOriginal ?? BP).Front);

        public double H_by_Solids => (BPOriginal ?? BP).Top.DistanceTo((BPOriginal ?? BP).Bottom);

        /// <summary>
        /// These three measure between the Left/Right, FenceSide/FenceSideOp and TableSide/TopSide
        /// planes instead of Back/Front and Top/Bottom.
        /// </summary>
        public double L_by_Solids_PV => (BPOriginal ?? BP).Left.DistanceTo((BPOriginal ?? BP).Right);

        public double W_by_Solids_PV => (BPOriginal ?? BP).FenceSide.DistanceTo((BPOriginal ?? BP).FenceSideOp);

        public double H_by_Solids_PV => (BPOriginal ?? BP).TableSide.DistanceTo((BPOriginal ?? BP).TopSide);

        public BoundaryPointsByFrame CornerPoints { get; set; }

        public ProfileByVectors ProfileContour { get; set; }

        public Dictionary<string, object> AdditionalCachedProperties { get; set; }

        /// <summary>
        /// A null element is accepted, in which case Doc and ElementUID are also null.
        /// </summary>
        public ParsedSheat(Element e)
        {
            Doc = e?.Document;
            ElementUID = e?.UniqueId;

            E = e;
        }
    }
}
