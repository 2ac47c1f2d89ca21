/*
 * Captures one curtain-wall panel instance as a mix of live Revit data and XML-serializable
 * values. The constructor reads the ids, category and family names, then derives the four corners.
 * It takes them either from the panel transform with its width and height parameters, or from a
 * planar face that points along the wall orientation. It then swaps corners so that each pair
 * follows the grid's location-curve direction and the first V grid line. FindInsertionOrigins and
 * ExtractPanelGeneratingElement both rely on those corners: the first probes each side for a
 * mullion and derives width, height and Origin from mullion-axis intersections, and the second
 * looks for an equally sized wall at the corner centre. Draw and CreatePanel read only the
 * serialized PelreLiaCutPoint values, so those must be set first; the live Revit members are
 * XmlIgnore and are absent after an XML round trip.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Serialization;
using XYZ = Autodesk.Revit.DB.XYZ;
using BelveTra.ElementUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel.Classes
{
    /// <summary>
    /// XmlSerializer writes only the public members without XmlIgnore: the family names, Id, Guid,
    /// the current panelWidth and panelHeight, OST_CategoryID, isDoorPanel and the five
    /// PelreLiaCutPoint values. Everything tied to a live document is dropped.
    /// </summary>
    public class PanelObject
    {
        /// <summary>
        /// Set only by the Revit constructor. The display-unit strings, FindInsertionOrigins and
        /// the mullion probe all go through it, so they return "0", do nothing or return null when
        /// it is null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private UIApplication _uiApp { get; set; }

        /// <summary>
        /// Host grid passed in at construction. It supplies the wall Orientation for face picking,
        /// the LocationCurveDirection and V grid lines for corner ordering, and the ElementId that
        /// the generating-element search excludes.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private CurtainGridObject _curtainGridObject { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public FamilyInstance Panel { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public Element PanelGeneratingElement { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public CurtainGridObject PanelGeneratingCurtainGridObject { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public ElementId ElementId { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public Face FaceWithCurtainPanelOrientation { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public XYZ basisX { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public XYZ basisZ { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public ElementId FamilyId { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public ElementId FamilyTypeId { get; set; }

        /// <summary>
        /// The four corners LLP, LRP, URP and ULP are set while reading the panel and relabelled by
        /// ReorderCornerPointToGoFromLeftToRight. Draw later overwrites them with transformed
        /// copies of the XML points.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public XYZ LLP { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public XYZ LRP { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public XYZ URP { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public XYZ ULP { get; set; }

        /// <summary>
        /// Filled by FindInsertionOrigins from the frame and inside mullion lists. Each stays null
        /// when no mullion is found on that side.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public MullionObject bottomMullion { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public MullionObject topMullion { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public MullionObject leftMullion { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public MullionObject rightMullion { get; set; }

        /// <summary>
        /// FindInsertionOrigins sets this to the midpoint between the bottom mullion axis's
        /// intersections with the left and right axes. Draw sets it to the shifted and rotated
        /// OriginXML.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public XYZ Origin { get; set; }

        /// <summary>
        /// Recomputed on every read as the mean of the four corners. ExtractPanelGeneratingElement
        /// uses it as its probe point.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public XYZ CenterByCorners
        {
            get
            {
                return PointUtils.GetMeanPoint(new List<XYZ>() { LLP, LRP, URP, ULP });
            }
        }

        public string FamilyName { get; set; }

        public string FamilyTypeName { get; set; }

        public int Id { get; set; }

        public string Guid { get; set; }

        /// <summary>
        /// Set only while reading the panel's location, from its parameters or its face.
        /// IsSameDimensions compares walls against these values, whereas panelWidth and panelHeight
        /// may later be replaced by mullion-axis distances.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double panelWidthOriginal { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public double panelHeightOriginal { get; set; }

        /// <summary>
        /// Serialized. It becomes the distance between the left and right mullion axes once
        /// FindInsertionOrigins finds left, right and bottom mullions; otherwise it keeps the
        /// panel's own size.
        /// </summary>
        public double panelWidth { get; set; }

        /// <summary>
        /// Serialized. It is replaced only when a top mullion is also found, by the distance
        /// measured up the left axis.
        /// </summary>
        public double panelHeight { get; set; }

        /// <summary>
        /// Formats panelWidth in the active document's display units. Any failure, including a null
        /// _uiApp on a deserialized object, yields "0".
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string panelWidthConverted
        {
            get
            {
                try
                {
                    return Revit.UnitUtilities.MyUnit.ConvertLengthFromApiToVisibleStringValue(panelWidth, _uiApp.ActiveUIDocument.Document);
                }
                catch
                {

                }

                return "0";
            }
        }

        /// <summary>
        /// Same as panelWidthConverted, applied to panelHeight.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string panelHeightConverted
        {
            get
            {
                try
                {
                    return Revit.UnitUtilities.MyUnit.ConvertLengthFromApiToVisibleStringValue(panelHeight, _uiApp.ActiveUIDocument.Document);
                }
                catch
                {

                }

                return "0";
            }
        }


        /// <summary>
        /// Integer id of the panel's category, or -1 when no valid category was read. isDoorPanel
        /// is set when this id equals OST_Doors.
        /// </summary>
        public int OST_CategoryID = -1;

        public bool isDoorPanel = false;

        /// <summary>
        /// Serializable copies of the corners and of the origin. Draw and CreatePanel read these,
        /// not the live XYZ members.
        /// </summary>
        public PelreLiaCutPoint LLPXML { get; set; }

        public PelreLiaCutPoint LRPXML { get; set; }

        public PelreLiaCutPoint ULPXML { get; set; }

        public PelreLiaCutPoint URPXML { get; set; }

        public PelreLiaCutPoint OriginXML { get; set; }

        /// <summary>
        /// Used by XmlSerializer. An object built this way has no _uiApp, grid or Revit elements,
        /// so only Draw and CreatePanel work from its data.
        /// </summary>
        public PanelObject()
        {

        }

        /// <summary>
        /// Order matters: ExtractBasicInfo sets ElementId and the category first, then
        /// ExtracLocationInfo fills the sizes and corners and reorders them. When the face route is
        /// taken, the grid must not be null, because its wall Orientation is read outside any try.
        /// </summary>
        public PanelObject(FamilyInstance panel, UIApplication uiapp, CurtainGridObject curtainGridObject)
        {
            Panel = panel;
            _uiApp = uiapp;
            _curtainGridObject = curtainGridObject;

            ExtractBasicInfo(panel);
            ExtracLocationInfo(panel);
            

        }

        /// <summary>
        /// Selects which side's corner pair GetStarEndPointForPanelByPositionOfSearchedMullion
        /// returns.
        /// </summary>
        internal enum PanelMullionPosition
        {
            topMullion,
            bottomMullion,
            leftMullion,
            rightMullion
        }

        public void ExtractPanelGeneratingElement(List<ElementId> excludeIdsFroSearch)
        {
            // Any exception is swallowed. PanelGeneratingElement can therefore already be set
            // while PanelGeneratingCurtainGridObject stays null.
            try
            {
                if (CenterByCorners != null)
                {
                    // Starts from the elements that GetFilteredElementCollectorByPointContains
                    // finds at the centre of the four corners.
                    var collector = BelveTra.ElementUtils.FilteredElementCollectorUtils.GetFilteredElementCollectorByPointContains(Panel.Document, CenterByCorners);
                    if (collector != null)
                    {
                        // With inverted set to false, only walls and curtain panels are kept.
                        ElementFilter filter = new ElementMulticategoryFilter(new List<BuiltInCategory>() { BuiltInCategory.OST_Walls, BuiltInCategory.OST_CurtainWallPanels }, false);

                        // The panel itself and the host grid's element are always excluded, along
                        // with any ids the caller passes, so neither can be returned as the
                        // generating element.
                        var ids = new List<ElementId>() { Panel.Id, _curtainGridObject.ElementId };
                        if (!CollectionUtils.IsNullOrEmptyIList(excludeIdsFroSearch))
                        {
                            ids.AddRange(excludeIdsFroSearch);
                        }

                        collector.Excluding(ids);

                        collector.WherePasses(filter);

                        List<Element> elements = collector.ToList();

                        if (!CollectionUtils.IsNullOrEmptyIList(elements))
                        {
                            //Remove non visible
                            elements.RemoveAll(x => ParameterUtilsAc.GetParameter(x, BuiltInParameter.IS_VISIBLE_PARAM) == null || !ParameterUtilsAc.IsVisible(ParameterUtilsAc.GetParameter(x, BuiltInParameter.IS_VISIBLE_PARAM)));


                            if (!CollectionUtils.IsNullOrEmptyIList(elements))
                            {
                                // Curtain panels pass the category filter, but only walls are
                                // examined. The first wall whose length and height match the panel
                                // wins, and the loop stops there.
                                foreach (Element el in elements)
                                {
                                    Wall wall = el as Wall;
                                    if (wall != null)
                                    {
                                        if (IsSameDimensions(wall))
                                        {
                                            PanelGeneratingElement = el;
                                            

                                            if (wall.CurtainGrid != null)
                                            {
                                                // The wall joins the same exclusion list before it
                                                // goes to the analyzer, so the nested analysis
                                                // receives the outer exclusions plus this wall.
                                                ids.Add(wall.Id);

                                                CurtainWallAnalyzer curtainWallAnalyzer = new CurtainWallAnalyzer(_uiApp);
                                                CurtainGridObject analyzedCurtainGrid = curtainWallAnalyzer.AnalizeCurtainWallFull(wall, false, ids);

                                                if (analyzedCurtainGrid != null)
                                                {
                                                    PanelGeneratingCurtainGridObject = analyzedCurtainGrid;
                                                }

                                            }

                                            break;

                                        }
                                                

                                    }
                                }
                            }

                        }

                    }

                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Compares the wall's CURVE_ELEM_LENGTH with panelWidthOriginal and its
        /// WALL_USER_HEIGHT_PARAM with panelHeightOriginal through DoubleUtilities.IsDoublesEqual;
        /// any exception gives false. Example: a 4 by 10 panel matches a wall 4 long and 10 high,
        /// but not one 10 long and 4 high.
        /// </summary>
        private bool IsSameDimensions(Wall childWall)
        {
            try
            {
                double width = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(childWall, BuiltInParameter.CURVE_ELEM_LENGTH);
                double height = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(childWall, BuiltInParameter.WALL_USER_HEIGHT_PARAM);

                return (DoubleUtilities.IsDoublesEqual(panelHeightOriginal, height) && DoubleUtilities.IsDoublesEqual(panelWidthOriginal, width));
            }

            catch
            {

            }

            return false;
        }

        /// <summary>
        /// There are three routes to the corners. If both size parameters exist and are positive,
        /// the transform alone is used. If they exist but are zero or negative, the face supplies
        /// the size and the corners are rebuilt around the transform. If a parameter is missing,
        /// the corners come straight from the face. When GetTransform returns null no corners are
        /// set, yet reordering still runs.
        /// </summary>
        private void ExtracLocationInfo(FamilyInstance panel)
        {
            Transform panelTr = panel.GetTransform();
            if (panelTr != null)
            {
                Parameter widthParam = ParameterUtilsAc.GetParameter(panel, BuiltInParameter.CURTAIN_WALL_PANELS_WIDTH);
                Parameter heightParam = ParameterUtilsAc.GetParameter(panel, BuiltInParameter.CURTAIN_WALL_PANELS_HEIGHT);

                if (widthParam != null && heightParam != null)
                {
                    // Current and original sizes start from the same parameter values; the face
                    // route below may replace both.
                    panelWidth = widthParam.AsDouble();
                    panelHeight = heightParam.AsDouble();

                    panelWidthOriginal = widthParam.AsDouble();
                    panelHeightOriginal = heightParam.AsDouble();

                    if(panelWidth > 0 && panelHeight > 0)
                    {
                        ExtractCornerPointsByWidthAndHeight(panelTr);
                    }
                    else
                    {
                        ExtractCornerPointsByFace(panel, panelTr);
                    }
                }
                else
                {
                    ExtractCornerPointsByFace(panel);
                }
            }

            ReorderCornerPointToGoFromLeftToRight();
        }

        /// <summary>
        /// Treats the transform origin as the middle of the bottom edge, with BasisX across and
        /// BasisZ up. Example: origin (0,0,0), BasisX (1,0,0), BasisZ (0,0,1), width 4 and height
        /// 10 give LLP (2,0,0), LRP (-2,0,0), URP (-2,0,10) and ULP (2,0,10); the reorder step
        /// swaps pairs that do not follow the grid directions.
        /// </summary>
        private void ExtractCornerPointsByWidthAndHeight(Transform panelTr)
        {
            XYZ LLP = panelTr.Origin + panelWidth / 2 * panelTr.BasisX;
            XYZ LRP = panelTr.Origin + panelWidth / 2 * -panelTr.BasisX;
            XYZ URP = LRP + panelHeight * panelTr.BasisZ;
            XYZ ULP = LLP + panelHeight * panelTr.BasisZ;

            // The locals shadow the properties, hence the explicit this.
            this.LLP = LLP;
            this.LRP = LRP;
            this.ULP = ULP;
            this.URP = URP;
        }

        /// <summary>
        /// Uses the first planar face whose normal almost equals the host wall's Orientation;
        /// non-planar faces get no normal and are skipped. Width is the LLP to LRP distance and
        /// height the LRP to URP distance between the face corners.
        /// </summary>
        private void ExtractCornerPointsByFace(FamilyInstance panel, Transform panelTr = null)
        {
            Face targetFace = null;
            List<Face> faces = FaceUtils.GetFacesAll(panel);

            if (faces != null && faces.Count > 0)
            {
                foreach (Face fc in faces)
                {
                    if (fc != (GeometryObject)null)
                    {
                        XYZ normal = null;

                        if (fc is PlanarFace)
                        {
                            PlanarFace pp = fc as PlanarFace;
                            if (pp != (GeometryObject)null)
                            {
                                normal = pp.FaceNormal;
                            }

                        }

                        if (normal != null)
                        {
                            if (normal.IsAlmostEqualTo(_curtainGridObject.CurtainGridWall.Orientation))
                            {
                                targetFace = fc;

                                // The loop stops at this face even if corner extraction throws;
                                // the catch keeps whatever corners were already assigned.
                                try
                                {
                                    AssignDummyPanelPoints(fc, normal);

                                    if(LLP != null && LRP != null)
                                    {
                                        panelWidth = LLP.DistanceTo(LRP);
                                        panelWidthOriginal = LLP.DistanceTo(LRP);
                                    }
                                    if(LRP != null && URP != null)
                                    {
                                        panelHeight = LRP.DistanceTo(URP);
                                        panelHeightOriginal = LRP.DistanceTo(URP);
                                    }

                                    // With a transform, the face supplies only the size, and the
                                    // corners are rebuilt with the same formula as
                                    // ExtractCornerPointsByWidthAndHeight.
                                    if (panelTr != null)
                                    {
                                        XYZ LLP = panelTr.Origin + panelWidth / 2 * panelTr.BasisX;
                                        XYZ LRP = panelTr.Origin + panelWidth / 2 * -panelTr.BasisX;
                                        XYZ URP = LRP + panelHeight * panelTr.BasisZ;
                                        XYZ ULP = LLP + panelHeight * panelTr.BasisZ;

                                        this.LLP = LLP;
                                        this.LRP = LRP;
                                        this.ULP = ULP;
                                        this.URP = URP;
                                    }

                                }
                                catch
                                {

                                }

                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Relabels the corners so that the LLP to LRP and ULP to URP vectors match the grid's
        /// LocationCurveDirection, swapping a pair when they don't. It then checks the LLP to ULP
        /// and LRP to URP vectors against the direction of the first line in GridLinesCollectionV.
        /// A match must hold within IsAlmostEqualTo tolerance. Nothing happens when the grid or its
        /// direction is null, and any exception ends the method silently.
        /// </summary>
        private void ReorderCornerPointToGoFromLeftToRight()
        {
            if (_curtainGridObject != null)
            {
                if (_curtainGridObject.LocationCurveDirection != null)
                {
                    try
                    {
                        if (_curtainGridObject != null)
                        {
                            //Check first east west grid orientation
                            //Check if left points is realy left
                            if (!_curtainGridObject.LocationCurveDirection.IsAlmostEqualTo(VectorUtils.GetVector(LLP, LRP)))
                            {
                                // Example: LLP (2,0,0) and LRP (-2,0,0) with direction (1,0,0)
                                // give a vector along -X, so the two trade places.
                                XYZ p = LLP;
                                LLP = LRP;
                                LRP = new XYZ(p.X, p.Y, p.Z);
                            }

                            //Check if right points is realy right
                            if (!_curtainGridObject.LocationCurveDirection.IsAlmostEqualTo(VectorUtils.GetVector(ULP, URP)))
                            {
                                XYZ p = ULP;
                                ULP = URP;
                                URP = new XYZ(p.X, p.Y, p.Z);
                            }

                            //Check second north south grid orientation
                            //Check if left points is realy left
                            XYZ NSVector = null;
                            // With no V grid lines, only the first two checks apply.
                            if (_curtainGridObject.GridLinesCollectionV != null && _curtainGridObject.GridLinesCollectionV.Count > 0)
                            {
                                Line l = _curtainGridObject.GridLinesCollectionV[0].Curve as Line;
                                NSVector = l.Direction;
                            }

                            if (NSVector != null && NSVector != XYZ.Zero)
                            {
                                //Check if left points is realy left
                                if (!NSVector.IsAlmostEqualTo(VectorUtils.GetVector(LLP, ULP)))
                                {
                                    XYZ p = LLP;
                                    LLP = ULP;
                                    ULP = new XYZ(p.X, p.Y, p.Z);
                                }

                                //Check if right points is realy right
                                if (!NSVector.IsAlmostEqualTo(VectorUtils.GetVector(LRP, URP)))
                                {
                                    XYZ p = LRP;
                                    LRP = URP;
                                    URP = new XYZ(p.X, p.Y, p.Z);
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Copies each non-null corner into its PelreLiaCutPoint property; a null corner leaves the
        /// existing XML value as it was. OriginXML is not touched here.
        /// </summary>
        private void AssignCornerPointAsSerializable()
        {
            if (LLP != null)
            {
                LLPXML = new PelreLiaCutPoint(LLP);
            }

            if (LRP != null)
            {
                LRPXML = new PelreLiaCutPoint(LRP);
            }

            if (ULP != null)
            {
                ULPXML = new PelreLiaCutPoint(ULP);
            }

            if (URP != null)
            {
                URPXML = new PelreLiaCutPoint(URP);
            }
        }

        /// <summary>
        /// Tessellates every edge of the face into straight segments and reduces them to four
        /// lines. It then takes their four distinct endpoints and labels them by angle around the
        /// centroid. Nothing is assigned unless exactly four lines and four distinct points result.
        /// </summary>
        private void AssignDummyPanelPoints(Face face, XYZ faceNormal)
        {
            List<Line> lines = new List<Line>();
            // All loops are included, so a face with an inner loop produces extra segments, and
            // these must merge away before four lines can remain.
            foreach(EdgeArray edgeArray in face.EdgeLoops)
            {
                foreach(Edge edge in edgeArray)
                {
                    List<XYZ> points = edge.Tessellate().ToList();
                    for(int i = 0; i < points.Count - 1; i++)
                    {
                        // Segments for which NewLineBound fails or returns null are dropped.
                        try
                        {
                            Line line = LineUtils.NewLineBound(points[i], points[i + 1]);
                            if (line != (GeometryObject)null)
                            {
                                lines.Add(line);
                            }
                        }
                        catch
                        {

                        }

                    }
                }
            }

            // An outline split into more than four segments has its collinear neighbours merged,
            // aiming for one line per side.
            if (lines != null && lines.Count > 4)
            {
                lines = ProceedAndConnectLines(lines);
            }

            if (lines != null && lines.Count == 4)
            {
                List<XYZ> points = new List<XYZ>();

                // Endpoints closer than 0.001 count as the same corner, so the eight endpoints of
                // a closed rectangle reduce to four.
                for (int i = 0; i < lines.Count; i++)
                {
                    XYZ p1 = lines[i].GetEndPoint(0);
                    XYZ p2 = lines[i].GetEndPoint(1);

                    bool toAdd = true;
                    for (int j = 0; j < points.Count; j++)
                    {
                        if (points[j].DistanceTo(p1) < 0.001)
                        {
                            toAdd = false;
                            break;
                        }
                    }

                    if (toAdd)
                    {
                        points.Add(p1);
                    }

                    //Check second
                    toAdd = true;
                    for (int j = 0; j < points.Count; j++)
                    {
                        if (points[j].DistanceTo(p2) < 0.001)
                        {
                            toAdd = false;
                            break;
                        }
                    }

                    if (toAdd)
                    {
                        points.Add(p2);
                    }

                }

                if (points != null && points.Count == 4)
                {
                    XYZ middle = new XYZ(0, 0, 0);

                    for(int i = 0; i < points.Count; i ++)
                    {
                        middle += points[i];
                    }

                    // This is the centroid: corners (0,0,0), (4,0,0), (4,0,10) and (0,0,10) give
                    // (2,0,5).
                    XYZ mean = middle / points.Count;
                    if(mean != null)
                    {
                        //Calculate angle between point and curtain grid direction.
                        Dictionary<double, XYZ> dc = new Dictionary<double, XYZ>();

                        XYZ EWDir = _curtainGridObject.LocationCurveDirection;

                        foreach(XYZ p in points)
                        {
                            // Each corner's direction from the centroid is measured against the
                            // grid direction around the face normal. AngleOnPlaneTo returns a
                            // value in [0, 2π), which becomes 0 to 360 degrees here.
                            XYZ dir = (p - mean).Normalize();

                            double a = (dir.AngleOnPlaneTo(EWDir, faceNormal) * 180 / Math.PI);
                            // Two corners at the same angle would make Add throw; the catch in
                            // ExtractCornerPointsByFace absorbs it.
                            dc.Add(a, p);
                        }

                        //Order by angle
                        Dictionary<double, XYZ> sortedDict = dc.OrderBy(kv => kv.Key).ToDictionary(k => k.Key, k => k.Value);
                        
                        // Corners are handed out in ascending angle order: URP, ULP, LLP, LRP.
                        // Example: angles 45, 135, 225 and 315 assign the 45 point to URP, 135 to
                        // ULP, 225 to LLP and 315 to LRP.
                        int step = 3;
                        foreach (var item in sortedDict)
                        {
                            if(step == 3)
                            {
                                URP = item.Value;
                                step = 4;
                            }
                            else if(step == 4)
                            {
                                ULP = item.Value;
                                step = 1;
                            }
                            else if(step == 1)
                            {
                                LLP = item.Value;
                                step = 2;
                            }
                            else if(step == 2)
                            {
                                LRP = item.Value;
                            }
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Walks each chain returned by ProceedLinesData.GetLinesContinuos and merges neighbours
        /// where one ends where the next starts and both point the same way. Example:
        /// (0,0,0)-(1,0,0) followed by (1,0,0)-(3,0,0) becomes (0,0,0)-(3,0,0). A turn or a gap
        /// closes the current line and starts a new one.
        /// </summary>
        private List<Line> ProceedAndConnectLines(List<Line> lines)
        {
            ProceedLinesData pl = new ProceedLinesData(lines);

            List<List<Curve>> linesContinious = pl.GetLinesContinuos();

            List<Line> results = new List<Line>();
            foreach(List<Curve> li in linesContinious)
            {
                Curve last = null;

                foreach(Curve cu in li)
                {
                    if(last == (GeometryObject)null)
                    {
                        last = cu;
                    }
                    else
                    {
                        if (CurveUtils.GetEndPoint(last, 1).IsAlmostEqualTo(CurveUtils.GetEndPoint(cu, 0)))
                        {
                            //Check direction
                            XYZ dir1 = VectorUtils.GetVectorOfCurve(cu);
                            XYZ dir2 = VectorUtils.GetVectorOfCurve(last);

                            if (dir1 != null && dir2 != null && dir1.IsAlmostEqualTo(dir2))
                            {
                                // The merged line becomes last, so a run of several collinear
                                // pieces collapses into one line.
                                Line line = LineUtils.NewLine(CurveUtils.GetEndPoint(last, 0), CurveUtils.GetEndPoint(cu, 1), true);
                                last = line;
                            }
                            else
                            {
                                // A curve that is not a Line is added as null by the as cast.
                                results.Add(last as Line);
                                last = cu;
                            }
                        }
                        else
                        {
                            results.Add(last as Line);
                            last = cu;
                        }
                    }
                }

                // Flushes the last open line of each chain.
                if(last != (GeometryObject)null)
                {
                    results.Add(last as Line);
                }

            }

            return results;
        }

        /// <summary>
        /// Stores the element id both as ElementId and as its integer value for serialization, and
        /// the UniqueId as Guid. Family ids and names stay unset when the symbol or its family is
        /// missing.
        /// </summary>
        private void ExtractBasicInfo(FamilyInstance panel)
        {
            ElementId = panel.Id;
            Id = panel.Id.IntegerValue;
            Guid = panel.UniqueId;

            try
            {
                // A failure inside this try leaves OST_CategoryID at -1 and isDoorPanel false
                // unless they were already assigned.
                if (panel.Category != null && panel.Category.Id != null && panel.Category.Id != ElementId.InvalidElementId)
                {
                    OST_CategoryID = panel.Category.Id.IntegerValue;

                    if (panel.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                    {
                        isDoorPanel = true;
                    }
                }
            }
            catch
            {

            }
            if (panel.Symbol != null && panel.Symbol.Id != null && panel.Symbol.Family != null && panel.Symbol.Family.Id != null)
            {
                FamilyId = panel.Symbol.Family.Id;
                FamilyTypeId = panel.Symbol.Id;

                FamilyName = panel.Symbol.Family.Name;
                FamilyTypeName = panel.Symbol.Name;
            }
        }

        /// <summary>
        /// Draws the serialized panel into document: a point and an upward vector at the origin,
        /// then the four outline edges. Each stored point is shifted by origin and then rotated by
        /// angleForRotation about axisVector through origin; with a null origin, the stored
        /// coordinates are used unchanged. Example: stored (1,0,0) with origin (10,0,0) becomes
        /// (11,0,0) before rotation. OriginXML must be set.
        /// </summary>
        public  void Draw(Document document, XYZ origin, double angleForRotation, XYZ axisVector)
        {

            //draw center point
            Origin = OriginXML.GetXYZ();

            if (origin != null)
            {
                Origin += origin;
                Origin = Geometry.TransformUtils.GetPointRotated(Origin, origin, axisVector, angleForRotation);
            }

            BelveTra.Geometry.DrawUtils.DrawVector(document, Origin, XYZ.BasisZ);
            BelveTra.Geometry.DrawUtils.DrawPoint(document, Origin);


            //draw panel outline
            if(this.LLPXML != null && this.LRPXML != null && this.ULPXML != null && this.URPXML != null)
            {

                // The live corner properties are overwritten with the drawn positions.
                LRP = LRPXML.GetXYZ();
                LLP = LLPXML.GetXYZ();
                URP = URPXML.GetXYZ();
                ULP = ULPXML.GetXYZ();

                if(origin != null)
                {
                    LRP += origin;
                    LLP += origin;
                    URP += origin;
                    ULP += origin;

                    LRP = Geometry.TransformUtils.GetPointRotated(LRP, origin, axisVector, angleForRotation);
                    LLP = Geometry.TransformUtils.GetPointRotated(LLP, origin, axisVector, angleForRotation);
                    URP = Geometry.TransformUtils.GetPointRotated(URP, origin, axisVector, angleForRotation);
                    ULP = Geometry.TransformUtils.GetPointRotated(ULP, origin, axisVector, angleForRotation);
                }

                DrawUtils.DrawLine(document, LRP, LLP);
                DrawUtils.DrawLine(document, URP, ULP);
                DrawUtils.DrawLine(document, LLP, ULP);
                DrawUtils.DrawLine(document, LRP, URP);
            }
        }

        /// <summary>
        /// Needs the corners computed by the constructor and a non-null _uiApp. Each side's mullion
        /// is found by probing the midpoint of that side, then looked up as a MullionObject in the
        /// frame and inside lists.
        /// </summary>
        public void FindInsertionOrigins(List<MullionObject> frameMullions, List<MullionObject> insideMullions, List<ElementId> allMullionsIds)
        {
            if (_uiApp != null)
            {
                Element leftMullionEl = GetMullionForPanelByPosition(frameMullions, insideMullions, allMullionsIds, PanelMullionPosition.leftMullion);
                if (leftMullionEl != null && leftMullionEl.Id != null && leftMullionEl.Id != ElementId.InvalidElementId)
                {
                    leftMullion = MullionObject.FindMullionById(leftMullionEl.Id.IntegerValue, frameMullions, insideMullions);
                }

                Element bottomMullionEl = GetMullionForPanelByPosition(frameMullions, insideMullions, allMullionsIds, PanelMullionPosition.bottomMullion);
                if (bottomMullionEl != null && bottomMullionEl.Id != null && bottomMullionEl.Id != ElementId.InvalidElementId)
                {
                    bottomMullion = MullionObject.FindMullionById(bottomMullionEl.Id.IntegerValue, frameMullions, insideMullions);
                }

                Element topMullionEl = GetMullionForPanelByPosition(frameMullions, insideMullions, allMullionsIds, PanelMullionPosition.topMullion);
                if (topMullionEl != null && topMullionEl.Id != null && topMullionEl.Id != ElementId.InvalidElementId)
                {
                    topMullion = MullionObject.FindMullionById(topMullionEl.Id.IntegerValue, frameMullions, insideMullions);
                }

                Element rightMullionEl = GetMullionForPanelByPosition(frameMullions, insideMullions, allMullionsIds, PanelMullionPosition.rightMullion);
                if (rightMullionEl != null && rightMullionEl.Id != null && rightMullionEl.Id != ElementId.InvalidElementId)
                {
                    rightMullion = MullionObject.FindMullionById(rightMullionEl.Id.IntegerValue, frameMullions, insideMullions);
                }

                // Left and bottom mullions are required, and the right one is needed further down;
                // the top one only affects height. Location curves are extended to unbound lines,
                // so intersections beyond their drawn ends still count.
                if (leftMullion != null && leftMullion.LocationCurveCurve != (GeometryObject)null
                    && bottomMullion != null && bottomMullion.LocationCurveCurve != (GeometryObject)null)
                {
                    Autodesk.Revit.ApplicationServices.Application _app = _uiApp.ActiveUIDocument.Application.Application;

                    Line l1Unbound = LineUtils.MakeLineUnbound(leftMullion.LocationCurveCurve as Line);
                    Line l2Unbound = LineUtils.MakeLineUnbound(bottomMullion.LocationCurveCurve as Line);

                    Line l3Unbound = null;
                    if (rightMullion != null)
                    {
                        l3Unbound = LineUtils.MakeLineUnbound(rightMullion.LocationCurveCurve as Line);
                    }

                    Line l4Unbound = null;
                    if(topMullion != null)
                    {
                        l4Unbound = LineUtils.MakeLineUnbound(topMullion.LocationCurveCurve as Line);
                    }

                    if (l1Unbound != (GeometryObject)null && l3Unbound != (GeometryObject)null && l2Unbound != (GeometryObject)null)
                    {
                        // Example in one plane with y = 0: left axis x = 0, right axis x = 5,
                        // bottom axis z = 0 and top axis z = 8 give intersections (0,0,0), (5,0,0)
                        // and (0,0,8), so Origin is (2.5,0,0), width 5 and height 8.
                        XYZ leftIntersection = IntersectionUtils.GetLinesIntersectionPoint(l1Unbound, l2Unbound);
                        XYZ rightIntersection = IntersectionUtils.GetLinesIntersectionPoint(l3Unbound, l2Unbound);

                        XYZ topIntersection = null;
                        if (l4Unbound != (GeometryObject)null)
                        {
                            topIntersection = IntersectionUtils.GetLinesIntersectionPoint(l1Unbound, l4Unbound);
                        }

                        if (leftIntersection != null && rightIntersection != null)
                        {
                            //Set panel origins to middle of defining points.
                            //This point will be used later on to draw on document.
                            Origin = PointUtils.GetMiddlePoint(leftIntersection, rightIntersection);

                            if(topIntersection != null)
                            {
                                // Without a top mullion, panelHeight keeps its earlier value.
                                panelHeight = leftIntersection.DistanceTo(topIntersection);
                            }

                            panelWidth = leftIntersection.DistanceTo(rightIntersection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the side's corners are missing. Otherwise it returns the first mullion
        /// among allMullionsIds that touches the probe at the side's midpoint, with the panel's own
        /// ElementId excluded.
        /// </summary>
        internal Element GetMullionForPanelByPosition(List<MullionObject> frameMullions, List<MullionObject> insideMullions, List<ElementId> allMullionsIds, PanelMullionPosition panelMullionPosition)
        {
            Element el = null;
            XYZ p1 = null;
            XYZ p2 = null;
            GetStarEndPointForPanelByPositionOfSearchedMullion(ref p1, ref p2, panelMullionPosition);

            if (p1 != null && p2 != null)
            {
                el = GetMullionForPanelByStarEndPointsOfPanelsSideLine(allMullionsIds, p1, p2, ElementId);
            }

            return el;
        }

        /// <summary>
        /// When a needed corner is null, s and e stay as passed in, which the caller reads as
        /// having no side line.
        /// </summary>
        internal void GetStarEndPointForPanelByPositionOfSearchedMullion(ref XYZ s, ref XYZ e, PanelMullionPosition panelMullionPosition)
        {
            switch (panelMullionPosition)
            {
                case PanelMullionPosition.topMullion:

                    if (ULP != null && URP != null)
                    {
                        s = ULP;
                        e = URP;
                    }

                    break;

                case PanelMullionPosition.bottomMullion:

                    if (LLP != null && LRP != null)
                    {
                        s = LLP;
                        e = LRP;
                    }
                    break;

                case PanelMullionPosition.leftMullion:

                    if (LLP != null && ULP != null)
                    {
                        s = LLP;
                        e = ULP;
                    }

                    break;

                case PanelMullionPosition.rightMullion:

                    if (LRP != null && URP != null)
                    {
                        s = LRP;
                        e = URP;
                    }


                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Builds a small cylinder at the midpoint of s and e with SolidUtilities.CreateCylinder
        /// and keeps the elements from mullionsIDs whose geometry intersects it. If several
        /// intersect, the first one the collector returns is chosen. A null solid, an empty id
        /// list, no hit or any exception all give null.
        /// </summary>
        private Element GetMullionForPanelByStarEndPointsOfPanelsSideLine(List<ElementId> mullionsIDs, XYZ s, XYZ e, ElementId toExclude)
        {
            try
            {
                XYZ middlePoint = (s + e) * 0.5;

                Solid offs = SolidUtilities.CreateCylinder(_uiApp.ActiveUIDocument.Document, middlePoint, 0.01, 0, 0.01, null, false, -0.005);

                if (offs != (GeometryObject)null && !Utilities.CollectionUtils.IsNullOrEmptyIList(mullionsIDs))
                {
                    // Limited to the given ids, so only those elements can match.
                    FilteredElementCollector col = new FilteredElementCollector(_uiApp.ActiveUIDocument.Document, mullionsIDs);

                    List<ElementId> toExcludeIds = new List<ElementId>();
                    try
                    {
                        if (toExclude != null)
                        {
                            toExcludeIds.Add(toExclude);
                        }
                    }
                    catch
                    {

                    }

                    col.Excluding(toExcludeIds);



                    IList<Element> intersekt = col.WherePasses(new ElementIntersectsSolidFilter(offs)).ToElements();

                    if (intersekt != null && intersekt.Count > 0)
                    {
                        return intersekt[0];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Places a point-based, non-structural instance at the stored OriginXML position, shifted
        /// by yOffset in Y, by sillHeight in Z and by originAssembly. Family documents need
        /// FamilyCreate and project documents need Create, and the call must run inside an open
        /// transaction. Creation errors are logged and give null.
        /// </summary>
        public FamilyInstance CreatePanel(Document doc, FamilySymbol familySymbol, Level level, double sillHeight, double yOffset, XYZ originAssembly)
        {
            // Z is the stored Z plus sillHeight: stored Z 0 with sillHeight 2.5 gives 2.5 before
            // originAssembly is added.
            XYZ inNstOrigin = new XYZ(OriginXML.GetXYZ().X, (OriginXML.GetXYZ().Y + yOffset), (OriginXML.GetXYZ().Z + sillHeight));
            // The final Y is stored Y + originAssembly.Y + yOffset. For example, with stored Y 10,
            // originAssembly Y 5 and yOffset 1, the result is 16. The overload without
            // originAssembly adds yOffset once as well.
            inNstOrigin = inNstOrigin + originAssembly;

            try
            {
                FamilyInstance inst = null;
                if (doc.IsFamilyDocument)
                {
                    inst = doc.FamilyCreate.NewFamilyInstance(inNstOrigin, familySymbol, StructuralType.NonStructural);

                }
                else
                {
                    inst = doc.Create.NewFamilyInstance(inNstOrigin, familySymbol, StructuralType.NonStructural);
                }


                return inst;
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Same placement without an assembly offset: stored (3,10,0) with yOffset 1 and sillHeight
        /// 2.5 gives (3,11,2.5).
        /// </summary>
        public FamilyInstance CreatePanel(Document doc, FamilySymbol familySymbol, Level level, double sillHeight, double yOffset)
        {
            XYZ inNstOrigin = new XYZ(OriginXML.GetXYZ().X, (OriginXML.GetXYZ().Y + yOffset), (OriginXML.GetXYZ().Z + sillHeight));
          
            try
            {
                FamilyInstance inst = null;
                if (doc.IsFamilyDocument)
                {
                    inst = doc.FamilyCreate.NewFamilyInstance(inNstOrigin, familySymbol, StructuralType.NonStructural);

                }
                else
                {
                    inst = doc.Create.NewFamilyInstance(inNstOrigin, familySymbol, StructuralType.NonStructural);
                }


                return inst;
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message);
            }

            return null;
        }
    }
}
