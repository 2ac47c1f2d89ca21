using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel.Classes
{
    /// <summary>
    /// Result of analysing one curtain wall (CurtainWallAnalyzer): the wall, its grid lines, its
    /// frame (contour) and inner mullions and its panels. Origin and direction are taken from the
    /// wall's location line: the start point is the insertion origin, the line direction is the
    /// local X axis ("north") used for the panels' insertion points.
    /// </summary>
    public class CurtainGridObject
    {
        public Wall CurtainGridWall { get; }

        public ElementId ElementId { get; }

        public UIApplication uiApp { get; set; }

        /// <summary>Unit direction of the wall's location line (null if the wall has no line).</summary>
        public XYZ LocationCurveDirection { get; }

        /// <summary>Start point of the wall's location line: origin of the local coordinates.</summary>
        public XYZ Origin { get; }

        /// <summary>
        /// A point inside the wall (centre of its bounding box). For a wall placed as a panel of
        /// a larger facade it lies inside that facade and is used to find it.
        /// </summary>
        public XYZ originWithOffset { get; }

        public List<GridLinesObject> GridLinesCollectionU { get; set; } = new List<GridLinesObject>();

        public List<GridLinesObject> GridLinesCollectionV { get; set; } = new List<GridLinesObject>();

        /// <summary>Contour mullions (left/bottom frame already marked).</summary>
        public List<MullionObject> FrameMullions { get; private set; } = new List<MullionObject>();

        /// <summary>Inner mullions.</summary>
        public List<MullionObject> Mullions { get; private set; } = new List<MullionObject>();

        public List<PanelObject> Panels { get; private set; } = new List<PanelObject>();

        public CurtainGridObject(Wall wall)
        {
            CurtainGridWall = wall;
            ElementId = wall?.Id;
            if (wall?.Location is LocationCurve lc && lc.Curve != null)
            {
                XYZ start = lc.Curve.GetEndPoint(0);
                XYZ end = lc.Curve.GetEndPoint(1);
                Origin = start;
                if (!start.IsAlmostEqualTo(end)) LocationCurveDirection = (end - start).Normalize();
            }
            BoundingBoxXYZ bb = null;
            try { bb = wall?.get_BoundingBox(null); } catch { }
            originWithOffset = bb != null ? (bb.Min + bb.Max) / 2.0 : Origin;
            if (Origin == null) Origin = originWithOffset ?? XYZ.Zero;
        }

        /// <summary>Stores the contour mullions, marked as frame members.</summary>
        public void AddFrameMullionsAndDefineTypeFamily(List<MullionObject> frameMullions, List<MullionObject> insideMullions)
        {
            FrameMullions = frameMullions ?? new List<MullionObject>();
            foreach (var m in FrameMullions)
            {
                if (m == null) continue;
                m.isFrame = true;
                m.isMullion = false;
            }
        }

        /// <summary>Stores the inner mullions, marked as mullions (not frame).</summary>
        public void AddMullionsAndDefineTypeFamily(List<MullionObject> insideMullions, List<MullionObject> frameMullions)
        {
            Mullions = insideMullions ?? new List<MullionObject>();
            foreach (var m in Mullions)
            {
                if (m == null) continue;
                m.isFrame = false;
                m.isMullion = true;
            }
        }

        public void AddPanels(List<PanelObject> panels)
        {
            Panels = panels ?? new List<PanelObject>();
        }

        /// <summary>
        /// Rebases every panel's insertion point on the wall: OriginXML becomes the point relative
        /// to <see cref="Origin"/>, turned so that the wall direction is the X axis (inverse of
        /// PanelObject.Draw, which adds the origin and turns back).
        /// </summary>
        public void RecalculateInertionPointsForAllCurtainGridElementsByOriginAndNorth()
        {
            double angle = 0;
            if (LocationCurveDirection != null)
                angle = Math.Atan2(LocationCurveDirection.Y, LocationCurveDirection.X);
            foreach (var panel in Panels)
            {
                if (panel?.Origin == null) continue;
                XYZ p = panel.Origin - Origin;
                double c = Math.Cos(-angle), s = Math.Sin(-angle);
                panel.OriginXML = new BelveTra.Revit.Extentions.Serialization.PelreLiaCutPoint(new XYZ(p.X * c - p.Y * s, p.X * s + p.Y * c, p.Z));
            }
        }
    }
}
