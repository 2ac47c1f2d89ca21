/*
 * LayoutCurve records one layout line drawn in a Revit document, tying the drawn element's
 * UniqueId to host, face, main-panel and side-panel guids plus a frame side and split type. The
 * static factory methods draw each curve either as a face-hosted family instance or as a styled
 * model curve, driven by the static flags, symbols and line styles shared by every instance, so
 * those statics must be set (styles via CreateLayoutLinesGraphicalStyles) before curves are
 * converted. Loaded curves can then be grouped by matching geometry, merged into one record whose
 * duplicate elements are deleted, and sorted along a direction.
 */
using BelveTra.ElementUtils;
using CreateElementUtils = BelveTra.ElementUtils.CreateElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.SplitExtentions.Models
{
    public class LayoutCurve
    {
        /// <summary>
        /// Default false, so line curves are drawn as model curves unless a caller turns this on;
        /// it is consulted only for LayoutCurveType.Region.
        /// </summary>
        [XmlIgnore]
        public static bool UseFamilyForLayoutCurves = false;

        /// <summary>
        /// Consulted only for LayoutCurveType.Panel; like the region flag it has effect only when
        /// the matching symbol is also non-null.
        /// </summary>
        [XmlIgnore]
        public static bool UseFamilyForPanelLayoutCurves = false;
        
        [XmlIgnore]
        public static Family RegionLayoutCurveFamily { get; set; }

        [XmlIgnore]
        public static string FamilyName_RegionLayoutCurve = "Region Layout Line.rfa";

        [XmlIgnore]
        public static string SymbolName_RegionLayoutCurve = "Region Layout Line";        
        
        /// <summary>
        /// Symbol placed for region lines; when null, region lines fall back to model curves even
        /// if the flag is set.
        /// </summary>
        [XmlIgnore]
        public static FamilySymbol RegionLayoutCurveSymbol { get; set; }

        [XmlIgnore]
        public static Family PanelLayoutCurveFamily { get; set; }

        [XmlIgnore]
        public static string FamilyName_PanelLayoutCurve = "Panel Layout Line.rfa";

        [XmlIgnore]
        public static string SymbolName_PanelLayoutCurve = "Panel Layout Line";

        [XmlIgnore]
        public static FamilySymbol PanelLayoutCurveSymbol { get; set; }
        
        /// <summary>
        /// Cached by CreateLayoutLinesGraphicalStyles; while null, model curves created by
        /// ConverCurveToLocationCurve keep whatever style DrawCurve gave them.
        /// </summary>
        [XmlIgnore]
        public static GraphicsStyle PanelStyle { get; set; }
        
        [XmlIgnore]
        public static GraphicsStyle VerticalSplitStyle { get; set; }

        [XmlIgnore]
        public static GraphicsStyle RedStyle { get; set; }

        /// <summary>
        /// Holds the UniqueId of the drawn element, assigned in ConverCurveToLocationCurve, and
        /// doubles as the ToString text and the duplicate key in GroupLayoutCurves.
        /// </summary>
        private string _uid;
        [XmlAttribute]
        public string UID
        {
            get { return _uid; }
            set { _uid = value; }
        }

        /// <summary>
        /// Filled from the roogGuid argument of the conversion methods.
        /// </summary>
        private string _hostGuid;
        [XmlAttribute]
        public string HostGuid
        {
            get { return _hostGuid; }
            set { _hostGuid = value; }
        }

        private FrameSide _side = FrameSide.Undefined;
        public FrameSide Side
        {
            get { return _side; }
            set { _side = value; }
        }

        private SplitBy _splitType = SplitBy.Undefined;
        public SplitBy SplitType
        {
            get { return _splitType; }
            set { _splitType = value; }
        }

        /// <summary>
        /// The guid lists start empty rather than null; constructors replace them, and
        /// ConnectLayoutCurvesToOne appends to them in place.
        /// </summary>
        private List<string> _hostSideGuids = new List<string>();
        public List<string> HostSideGuids
        {
            get { return _hostSideGuids; }
            set { _hostSideGuids = value; }
        }

        private List<string> _mainPanelGuids = new List<string>();
        public List<string> MainPanelGuids
        {
            get { return _mainPanelGuids; }
            set { _mainPanelGuids = value; }
        }

        private List<string> _sidePanelGuids = new List<string>();
        public List<string> SidePanelGuids
        {
            get { return _sidePanelGuids; }
            set { _sidePanelGuids = value; }
        }

        /// <summary>
        /// Public field defaulting to Panel; it picks the family symbol and line style when the
        /// curve is drawn.
        /// </summary>
        public LayoutCurveType CurveType = LayoutCurveType.Panel;

        private Element _modelCurve;

        //curve can be ModelCurve or FamilyInstance curve
        [XmlIgnore]
        public Element ModelCurve
        {
            get { return _modelCurve; }
            set { _modelCurve = value; }
        }

        /// <summary>
        /// Reads geometry from the stored element: GeometryCurve for a ModelCurve, the location
        /// curve for a FamilyInstance; any other element type, a null element or an exception gives
        /// null.
        /// </summary>
        [XmlIgnore]
        public Curve ModelCurveCurve
        {
            get
            {
                try 
                {
                    if (_modelCurve != null)
                    {
                        if (_modelCurve is ModelCurve)
                            return (_modelCurve as ModelCurve).GeometryCurve;
                        else if (_modelCurve is FamilyInstance)
                            return LocationUtils.GetLocationCurveCurve(_modelCurve);
                    }
                }
                catch { }

                return null;                
            }
        }

        [XmlIgnore]
        public bool Deleted = false;

        public LayoutCurve()
        {
        }        
        
        /// <summary>
        /// Unlike the five-argument overload, a blank faceGuid is still stored, so HostSideGuids
        /// holds one entry even for null; MainPanelGuids stays empty.
        /// </summary>
        public LayoutCurve(string uid, string hostGuid, string faceGuid, string sidePanelGuid)
        {
            UID = uid;
            HostGuid = hostGuid;
            HostSideGuids = new List<string>() { faceGuid };
            SidePanelGuids = string.IsNullOrWhiteSpace(sidePanelGuid) ? new List<string>() : new List<string>() { sidePanelGuid };
        }

        /// <summary>
        /// Each blank or whitespace guid yields an empty list, e.g. faceGuid "f1", mainPanelGuid
        /// null gives HostSideGuids ["f1"] and MainPanelGuids [].
        /// </summary>
        public LayoutCurve(string uid, string hostGuid, string faceGuid, string mainPanelGuid, string sidePanelGuid)
        {
            UID = uid;
            HostGuid = hostGuid;
            HostSideGuids = string.IsNullOrWhiteSpace(faceGuid) ? new List<string>() : new List<string>() { faceGuid };
            MainPanelGuids = string.IsNullOrWhiteSpace(mainPanelGuid) ? new List<string>() : new List<string>() { mainPanelGuid };
            SidePanelGuids = string.IsNullOrWhiteSpace(sidePanelGuid) ? new List<string>() : new List<string>() { sidePanelGuid };            
        }

        public override string ToString()
        {
            return UID;
        }

        /// <summary>
        /// True only when an element is attached and its Id is not InvalidElementId; an exception
        /// thrown while reading the element is treated as invalid.
        /// </summary>
        public bool IsValid()
        {
            try
            {
                if (ModelCurve != null && ModelCurve.Id != ElementId.InvalidElementId)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Converts each curve independently and keeps only non-null results, so one failed curve
        /// does not stop the rest; a null or empty list returns an empty list, and faceInfo.R is
        /// passed through as the reference argument.
        /// </summary>
        public static List<LayoutCurve> ConverCurvesToLocationCurves(Document doc, FaceInfo faceInfo, List<Curve> curves, 
            LayoutCurveType curveType, string roogGuid, string faceGuid, string mainPanelGuid, string sidePanelGuid, FrameSide side = FrameSide.Undefined)
        {
            var locationCurves = new List<LayoutCurve>();

            if (!CollectionUtils.IsNullOrEmptyIList(curves))
            {
                foreach (Curve curve in curves)
                {
                    LayoutCurve locationCurve = ConverCurveToLocationCurve(doc, faceInfo.R, curve, curveType, side, roogGuid, faceGuid, mainPanelGuid, sidePanelGuid);
                    if (locationCurve != null)
                        locationCurves.Add(locationCurve);
                }
            }
            return locationCurves;
        }



        /// <summary>
        /// Only a Line may become a family instance, and only when the type-specific flag and
        /// symbol are set; everything else, or a null instance result, is drawn with
        /// DrawUtils.DrawCurve. Example: an Arc of type Panel becomes a model curve styled with
        /// VerticalSplitStyle. Any exception makes the method return null.
        /// </summary>
        public static LayoutCurve ConverCurveToLocationCurve(Document doc, Reference faceReference, Curve c, LayoutCurveType curveType,
            FrameSide side = FrameSide.Undefined, string roogGuid = null, string faceGuid = null, string mainPanelGuid = null, string sidePanelGuid = null)
        {
            LayoutCurve locationCurve = null;
            try
            {
                Element locationElement = null;
                if (c is Line)
                {
                    if (curveType == LayoutCurveType.Region && UseFamilyForLayoutCurves && RegionLayoutCurveSymbol != null)
                    {
                        locationElement = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, faceReference, c as Line, RegionLayoutCurveSymbol);
                    }                    
                    else if (curveType == LayoutCurveType.Panel && UseFamilyForPanelLayoutCurves && PanelLayoutCurveSymbol != null)
                    {
                        locationElement = CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(doc, faceReference, c as Line, PanelLayoutCurveSymbol);
                    }
                }


                if (locationElement == null && c != null)
                {
                    locationElement = DrawUtils.DrawCurve(doc, c);
                    // Region curves take PanelStyle; the else branch also catches Region curves
                    // when PanelStyle is null, so they get VerticalSplitStyle instead. The cast
                    // expects DrawCurve to return a ModelCurve.
                    if (curveType == LayoutCurveType.Region && PanelStyle != null)
                        (locationElement as ModelCurve).LineStyle = PanelStyle;
                    else if (VerticalSplitStyle != null)
                        (locationElement as ModelCurve).LineStyle = VerticalSplitStyle;
                }

                if (locationElement != null)
                {
                    // The element's UniqueId becomes the UID so the record can be matched to its
                    // element later.
                    locationCurve = new LayoutCurve(locationElement.UniqueId, roogGuid, faceGuid, mainPanelGuid, sidePanelGuid);
                    locationCurve.CurveType = curveType;
                    locationCurve.ModelCurve = locationElement;
                    locationCurve.Side = side;
                }
            }
            catch
            {
            }
            return locationCurve;
        }

        /// <summary>
        /// Delegates storage to the schema; a null element or null schema does nothing, and schema
        /// exceptions are swallowed.
        /// </summary>
        public void SaveInfo(Element element, LayoutCurvePersistanceSchema curvePersistanceSchema)
        {
            try
            {
                if (element != null)
                {
                    curvePersistanceSchema?.SaveInfo(element, this);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns whatever the schema reads back; a null schema or any exception gives null.
        /// </summary>
        public static LayoutCurve GetLayoutCurveInfoFromElement(Element element, LayoutCurvePersistanceSchema persistanceSchema)
        {
            LayoutCurve locationCurve = null;
            try
            {
                locationCurve = persistanceSchema.GetLayoutCurveInfoFromElement(element);
            }
            catch { }

            return locationCurve;
        }

        /// <summary>
        /// Adds any of three subcategories of the Lines category that are missing (blue weight 5,
        /// purple weight 4, red weight 6), then caches them in the static style properties. It uses
        /// a SubTransaction, so the caller must already have a Transaction open. Any exception
        /// leaves the statics unchanged.
        /// </summary>
        public static void CreateLayoutLinesGraphicalStyles(Document doc)
        {
            try
            {
                var sublineStyles = CollectorUtils.GetLineStyles(doc);

                if (!sublineStyles.Any(x => x.Name== "Panel Style") || !sublineStyles.Any(x => x.Name == "Vertical Split Style") || !sublineStyles.Any(x => x.Name == "Red Split Style"))
                {
                    var linesCategory = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines);
                    using (var t = new SubTransaction(doc))
                    {
                        t.Start();

                        if (!sublineStyles.Any(x => x.Name == "Panel Style"))
                        {
                            var panelStyleCategory = doc.Settings.Categories.NewSubcategory(linesCategory, "Panel Style");
                            panelStyleCategory.LineColor = new Color(0, 0, 255);
                            panelStyleCategory.SetLineWeight(5, GraphicsStyleType.Projection);
                        }

                        if (!sublineStyles.Any(x => x.Name == "Vertical Split Style"))
                        {
                            var identifyLinesStyleCategory = doc.Settings.Categories.NewSubcategory(linesCategory, "Vertical Split Style");
                            identifyLinesStyleCategory.LineColor = new Color(128, 0, 128);
                            identifyLinesStyleCategory.SetLineWeight(4, GraphicsStyleType.Projection);
                        }

                        if (!sublineStyles.Any(x => x.Name == "Red Split Style"))
                        {
                            var panelStyleCategory = doc.Settings.Categories.NewSubcategory(linesCategory, "Red Split Style");
                            panelStyleCategory.LineColor = new Color(255, 0, 0);
                            panelStyleCategory.SetLineWeight(6, GraphicsStyleType.Projection);
                        }

                        t.Commit();
                        // Regenerates before the styles are queried again so the new subcategories
                        // can be found.
                        DocumentRefreshUtils.RegenerateDocument(doc);
                    }
                }

                // Queried again because the list read above predates any subcategories just
                // created; a missing name makes Find return null for that style.
                sublineStyles = CollectorUtils.GetLineStyles(doc);

                if (!CollectionUtils.IsNullOrEmptyIList(sublineStyles))
                {
                    PanelStyle = sublineStyles.Find(x => x.Name == "Panel Style");

                    VerticalSplitStyle = sublineStyles.Find(x => x.Name == "Vertical Split Style");

                    RedStyle = sublineStyles.Find(x => x.Name == "Red Split Style");
                }
            }
            catch { }
        }


        /// <summary>
        /// Puts curves whose geometry matches within 0.0001 in either direction into the same
        /// group, checked against every member of each group; the first matching group wins and
        /// input order is kept. A curve whose UID is already in its group is dropped. Example: A, B
        /// (A reversed), A again gives [[A, B]].
        /// </summary>
        internal static List<List<LayoutCurve>> GroupLayoutCurves(List<LayoutCurve> curves)
        {
            var result = new List<List<LayoutCurve>>();
            int idx;
            foreach (var lc in curves)
            {
                idx = result.FindIndex(delegate(List<LayoutCurve> x) { return x.Any(l => l.ModelCurveCurve.IsCurvesEqualAnyDirection(lc.ModelCurveCurve, 0.0001)); });
                
                if (idx < 0)
                    result.Add(new List<LayoutCurve>() { lc });
                else if(!result[idx].Any(x=> x.UID == lc.UID))
                    result[idx].Add(lc);
            }
            return result;
        }

        /// <summary>
        /// Folds the guid lists of curves[1..] into curves[0] without duplicates and deletes the
        /// elements of the later curves; the first curve's UID, side and element survive and it is
        /// returned mutated. A single-item list returns that item unchanged and an empty list
        /// returns null.
        /// </summary>
        public static LayoutCurve ConnectLayoutCurvesToOne(List<LayoutCurve> curves)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(curves) && curves.Count > 1)
            {
                var result = curves[0];
                for (int i = 1; i < curves.Count; i++)
                {
                    foreach (var hostGuid in curves[i].HostSideGuids)
                    {
                        if (!result.HostSideGuids.Any(x => x == hostGuid))
                            result.HostSideGuids.Add(hostGuid);
                    }

                    foreach (var mainPanelGuid in curves[i].MainPanelGuids)
                    {
                        if (!result.MainPanelGuids.Any(x => x == mainPanelGuid))
                            result.MainPanelGuids.Add(mainPanelGuid);
                    }

                    foreach (var sideGuid in curves[i].SidePanelGuids)
                    {
                        if (!result.SidePanelGuids.Any(x => x == sideGuid))
                            result.SidePanelGuids.Add(sideGuid);
                    }

                    // Each element is deleted through its own Document, so every merged curve past
                    // the first needs a ModelCurve.
                    DocumentUtils.DeleteElement(curves[i].ModelCurve.Document, curves[i].ModelCurve);
                }
                return result;
            }
            else
                return curves.FirstOrDefault();
        }

        /// <summary>
        /// Sorts the given list in place and returns the same list object.
        /// </summary>
        internal static List<LayoutCurve> OrderCurvesByDirection(List<LayoutCurve> curves, XYZ dir)
        {
            LayoutCurveByDirectionComparer comparer = new LayoutCurveByDirectionComparer(dir);
            curves.Sort(comparer);
            return curves;
        }
    }
    /// <summary>
    /// Orders layout curves by comparing their midpoints with XYZ_ByDirectionComparer built from
    /// the given direction.
    /// </summary>
    public class LayoutCurveByDirectionComparer : IComparer<LayoutCurve>
    {
        XYZ_ByDirectionComparer _xyzComparer;
        public LayoutCurveByDirectionComparer(XYZ direction)
        {
            _xyzComparer = new XYZ_ByDirectionComparer(direction);
        }

        public int Compare(LayoutCurve x, LayoutCurve y)
        {
            try
            {
                // Any exception, such as a curve without geometry, makes the pair compare as equal
                // (0).
                return _xyzComparer.Compare(CurveUtils.GetMiddlePointOfCurve(x.ModelCurveCurve), CurveUtils.GetMiddlePointOfCurve(y.ModelCurveCurve));
            }
            catch { }
            return 0;
        }
    }
}
