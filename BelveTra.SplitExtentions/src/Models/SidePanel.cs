/*
 * Models a side panel: a wall-face panel tied to one main panel, whose layout curves come either
 * from a split profile or straight from the main panel's own layout profile. Both factory methods
 * fill the bottom, top, left, right and inner-loop curve lists, then stamp every layout curve with
 * host, face, main panel and side panel GUIDs, so the curves can be traced back to their owners.
 * Once a host element has been created and its GUID stored in CreatedElementGUID, the size, vertex
 * and hole-point queries read that element's planar layer faces; the plain size queries read the
 * layout curves' model curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry.Comparers;
using BelveTra.SplitExtentions.Enums;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Utilities;

namespace BelveTra.SplitExtentions.Models
{
    /// <summary>
    /// Serializable panel record; the two GUID properties are written as XML attributes next to
    /// whatever the base Panel stores.
    /// </summary>
    public class SidePanel : Panel
    {
        /// <summary>
        /// GUID of the main panel that this panel belongs to.
        /// </summary>
        [XmlAttribute]
        public string MainPanelGUID { get; set; }

        /// <summary>
        /// GUID of any element that was created based on the Side Panel
        /// </summary>
        [XmlAttribute]
        public string CreatedElementGUID { get; set; }

        public SidePanel() : base() { }

        /// <summary>
        /// True only when a created GUID is set and still resolves to an element in the given
        /// document, so a deleted element makes this false.
        /// </summary>
        public bool ContainsAnyCreatedPanel(Document doc)
        {
            return !string.IsNullOrWhiteSpace(CreatedElementGUID) && CollectorUtils.GetElement(doc, CreatedElementGUID) != null;
        }

        /// <summary>
        /// Builds a side panel from a profile split into four sides plus inner loops; empty or null
        /// sides are skipped, leaving that curve list untouched.
        /// </summary>
        internal static SidePanel CreateFromProfileAndMainPanel(Document doc, FaceInfo faceI, string hostGuid, string faceGuid, MainPanel mp, GeometryAnalyzer.ValueObjects.ProfileByVectors panelProfile)
        {
            var sidePanel = new SidePanel();
            sidePanel.HostGUID = hostGuid;
            sidePanel.HostSideGUID = faceGuid;
            sidePanel.MainPanelGUID = mp.GUID;

            if (!panelProfile.BottomSide.IsNullOrEmptyIList())
            {
                sidePanel.LayoutProfile.BottomCurves.AddRange(ConvertCurvesToLayoutInRegardsWithMainPanel(doc, panelProfile.BottomSide, mp, faceI.R, FrameSide.Bottom));
            }

            if (!panelProfile.TopSide.IsNullOrEmptyIList())
            {
                sidePanel.LayoutProfile.TopCurves.AddRange(ConvertCurvesToLayoutInRegardsWithMainPanel(doc, panelProfile.TopSide, mp, faceI.R, FrameSide.Top));
            }

            if (!panelProfile.LeftSide.IsNullOrEmptyIList())
            {
                sidePanel.LayoutProfile.LeftSideCurves.AddRange(ConvertCurvesToLayoutInRegardsWithMainPanel(doc, panelProfile.LeftSide, mp, faceI.R, FrameSide.Left));
            }

            if (!panelProfile.RightSide.IsNullOrEmptyIList())
            {
                sidePanel.LayoutProfile.RightSideCurves.AddRange(ConvertCurvesToLayoutInRegardsWithMainPanel(doc, panelProfile.RightSide, mp, faceI.R, FrameSide.Right));
            }

            if (!panelProfile.InnerClosedLoops.IsNullOrEmptyIList())
            {
                // Each inner loop becomes its own layout curve list with an undefined frame side,
                // because holes have no bottom, top, left or right role.
                panelProfile.InnerClosedLoops.ForEach(x => sidePanel.LayoutProfile.InnerLoops.Add(ConvertCurvesToLayoutInRegardsWithMainPanel(doc, x, mp, faceI.R, FrameSide.Undefined)));
            }

            // Ownership is stamped after all lists are filled, so every converted curve, inner
            // loops included, points to this face, main panel and new side panel.
            foreach (var lc in sidePanel.AllPanelLayoutCurves)
            {
                lc.HostGuid = hostGuid;
                lc.HostSideGuids = new List<string>() { faceGuid };
                lc.MainPanelGuids = new List<string>() { mp.GUID };
                lc.SidePanelGuids = new List<string>() { sidePanel.GUID };
            }
            return sidePanel;
        }

        /// <summary>
        /// Builds a side panel covering the whole main panel by adding the main panel's layout
        /// curve objects themselves, so both panels share them.
        /// </summary>
        internal static SidePanel CreateFromMainPanel(MainPanel mp, List<GeometryAnalyzer.DataClasses.HostOpening> sideOpenings, Document doc, Reference r, bool drawModelLines = true)
        {
            var sidePanel = new SidePanel();
            sidePanel.HostGUID = mp.HostGUID;
            sidePanel.HostSideGUID = mp.HostSideGUID;
            sidePanel.MainPanelGUID = mp.GUID;

            // Done before copying, so the shared curves already point to the new side panel even
            // when the inner-loop branch below never runs.
            mp.LayoutProfile.AllCurves.ForEach(lc => lc.SidePanelGuids = new List<string>() { sidePanel.GUID });

            if (!mp.LayoutProfile.BottomCurves.IsNullOrEmptyIList())
            {
                sidePanel.LayoutProfile.BottomCurves.AddRange(mp.LayoutProfile.BottomCurves);
            }

            if (!mp.LayoutProfile.TopCurves.IsNullOrEmptyIList())
            {
                sidePanel.LayoutProfile.TopCurves.AddRange(mp.LayoutProfile.TopCurves);
            }

            if (!mp.LayoutProfile.LeftSideCurves.IsNullOrEmptyIList())
            {
                sidePanel.LayoutProfile.LeftSideCurves.AddRange(mp.LayoutProfile.LeftSideCurves);
            }

            if (!mp.LayoutProfile.RightSideCurves.IsNullOrEmptyIList())
            {
                sidePanel.LayoutProfile.RightSideCurves.AddRange(mp.LayoutProfile.RightSideCurves);
            }

            if (!sideOpenings.IsNullOrEmptyIList())
            {
                // Runs before InnerLoops is read, so the loops checked next reflect whatever this
                // call adds from the side openings.
                ProfileByVectorsAnalyzer.AddAnyInsideOpeningLoops(mp.PanelProfileCurvesModel, sideOpenings);

                // Inner loops are converted and GUIDs restamped only when model lines are wanted;
                // with drawModelLines false the side panel gets no inner loops.
                if (drawModelLines && !mp.PanelProfileCurvesModel.InnerLoops.IsNullOrEmptyIList())
                {
                    mp.PanelProfileCurvesModel.InnerLoops.ForEach(so => sidePanel.LayoutProfile.InnerLoops.Add(ConvertCurvesToLayoutInRegardsWithMainPanel(doc, so, mp, r, FrameSide.Undefined)));

                    foreach (var lc in sidePanel.AllPanelLayoutCurves)
                    {
                        lc.HostGuid = mp.HostGUID;
                        lc.HostSideGuids = new List<string>() { mp.HostSideGUID };
                        lc.MainPanelGuids = new List<string>() { mp.GUID };
                        lc.SidePanelGuids = new List<string>() { sidePanel.GUID };
                    }
                }
            }

            return sidePanel;
        }

        /// <summary>
        /// A curve lying on any main panel layout curve, within a 0.001 tolerance, is typed Region,
        /// and any other curve is typed Panel.
        /// </summary>
        internal static List<LayoutCurve> ConvertCurvesToLayoutInRegardsWithMainPanel(Document doc, List<Curve> curves, MainPanel mp, Reference faceReference, FrameSide frameSide)
        {
            var result = new List<LayoutCurve>();

            foreach (var c in curves)
            {
                LayoutCurve nc = null;

                if(mp.LayoutProfileCurves.Any(x =>CurveUtils.IsOnCurve(c, x, 0.001)))
                {
                    nc = LayoutCurve.ConverCurveToLocationCurve(doc, faceReference, c, LayoutCurveType.Region, frameSide);
                }
                else
                {
                    nc = LayoutCurve.ConverCurveToLocationCurve(doc, faceReference, c, LayoutCurveType.Panel, frameSide);
                }

                // Conversions that return null are dropped, so the result can hold fewer curves
                // than were passed in.
                if (nc != null) { result.Add(nc); }
            }
            return result;
        }

        /// <summary>
        /// Renames the main panel link only when it matches the old GUID; any other value is left
        /// as is.
        /// </summary>
        internal void ReplaceMainPanelGuidInPanels(string mainPanelGuid, string mainPanelGuidNew)
        {
            if (this.MainPanelGUID == mainPanelGuid)
            {
                this.MainPanelGUID = mainPanelGuidNew;
            }
        }

        /// <summary>
        /// Height and width share one computation; the caller's vector alone decides which extent
        /// is measured.
        /// </summary>
        public double GetHeight(XYZ dimensonVector)
        {
            return GetDimensionSize(dimensonVector);
        }

        public double GetWidth(XYZ dimensonVector)
        {
            return GetDimensionSize(dimensonVector);
        }

        /// <summary>
        /// Gets edge to edge dimension size in the given direction.
        /// </summary>
        /// <param name="dimensonVector"></param>
        /// <returns></returns>
        private double GetDimensionSize(XYZ dimensonVector)
        {
            // Gathers the model curve of every layout curve so the extent covers the whole
            // outline, inner loops included.
            var curves = new List<Curve>();

            foreach (var lc in LayoutProfile.AllCurves)
            {
                curves.Add(lc.ModelCurveCurve);
            }

            var points = curves.GetPointsOfCurves(false, false, false, false);

            return GetDimensionSize(points, dimensonVector);
        }

        /// <summary>
        /// Gets edge to edge dimension size in the given direction.
        /// </summary>
        /// <param name="points"></param>
        /// <param name="dimensonVector"></param>
        /// <returns></returns>
        private double GetDimensionSize(List<XYZ> points, XYZ dimensonVector)
        {
            double result = 0;

            // Points are ordered along the direction so the first and last are the two extremes in
            // that direction.
            var crComparer = new XYZ_ByDirectionComparer(dimensonVector);
            points.Sort(crComparer);
            if (points != null && points.Count > 0)
            {
                var ptp1 = points.First();
                var ptp2 = points.Last();

                // Both extremes are projected onto an unbound line through the origin, so only
                // their spread along the vector counts. For example, with vector (0,0,1) and
                // extremes at z = 1 and z = 4, the projections are (0,0,1) and (0,0,4), giving 3.
                var dProjectionLine = LineUtils.NewLineUnbound(XYZ.Zero, dimensonVector);
                var ptpPlus = dProjectionLine.GetPointProjectedPerpendicular(ptp1);
                var ptpMinus = dProjectionLine.GetPointProjectedPerpendicular(ptp2);

                // With no points, or a failed projection, the size stays 0.
                if (ptpPlus != null && ptpMinus != null)
                {
                    result = ptpPlus.GetDistance(ptpMinus);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets size from layer faces.
        /// </summary>
        /// <param name="dimensonVector"></param>
        /// <returns></returns>
        public double GetFaceHeight(Document doc, LayerType layer, XYZ dimensonVector)
        {
            return GetDimensionSize(doc, dimensonVector, layer);
        }

        /// <summary>
        /// Gets size from layer faces.
        /// </summary>
        /// <param name="dimensonVector"></param>
        /// <returns></returns>
        public double GetFaceWidth(Document doc, LayerType layer, XYZ dimensonVector)
        {
            return GetDimensionSize(doc, dimensonVector, layer);
        }

        /// <summary>
        /// Gets size from layer faces.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="dimensonVector"></param>
        /// <param name="layer"></param>
        /// <returns></returns>
        private double GetDimensionSize(Document doc, XYZ dimensonVector, LayerType layer)
        {
            // Face points come from the created element's layer, and then the same projected
            // extreme-to-extreme measure is applied.
            var points = GetFacePoints(doc, layer);
            return GetDimensionSize(points, dimensonVector);
        }
        
        /// <summary>
        /// Gets the first vertex sorted by the given directions
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="vec1"></param>
        /// <param name="vec2"></param>
        /// <returns></returns>
        public XYZ GetVertex(Document doc, XYZ vec1, XYZ vec2)
        {
            XYZ result = null;
            var points = GetFacePoints(doc, LayerType.WallCoreCenterline);
            if (points.Count > 0)
            {
                var fpComparer = new XYZ_ByMultipleDirectionComparer(vec1, vec2);
                points.Sort(fpComparer);
                return points.First();
            }
            return result;
        }

        /// <summary>
        /// Get insertion point for holes from grid of visible points in Model
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="bToT"></param>
        /// <param name="lToR"></param>
        /// <returns></returns>
        public XYZ GetHoleInsertionPoint(Document doc, XYZ bToT, XYZ lToR)
        {
            XYZ result = null;
            var points = GetFacePoints(doc, LayerType.WallCoreCenterline);
            if (points.Count > 0)
            {
                var leftMostPoint = points.SortPointsInDirection(lToR).FirstOrDefault();

                if (leftMostPoint != null)
                {
                    var lBottomToTop = LineUtils.NewLineUnbound(leftMostPoint, bToT);
                    // Projecting every point onto the line moves each one to the leftmost column
                    // while keeping its height.
                    var ptsOnLBottomToTop = lBottomToTop.GetPointsProjectedPerpendicular(points);
                    result = ptsOnLBottomToTop.SortPointsInDirection(bToT).FirstOrDefault();
                }
            }
            return result;
        }

        /// <summary>
        /// Gets points from faces of the created element
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="layer"></param>
        /// <returns></returns>
        private List<XYZ> GetFacePoints(Document doc, LayerType layer)
        {
            var result = new List<XYZ>();
            var el = CollectorUtils.GetElement(doc, CreatedElementGUID);
            if (el != null && el is HostObject)
            {
                var host = el as HostObject;
                var fInfos = FaceInfo.GetPlanarFacesInfo(host, layer);
                foreach (var fInfo in fInfos)
                {
                    // Edge points from all planar faces of the layer are combined, so the same
                    // point can appear more than once.
                    result.AddRange(fInfo.EdgesAll.GetPoints());
                }
            }
            return result;
        }
    }
}
