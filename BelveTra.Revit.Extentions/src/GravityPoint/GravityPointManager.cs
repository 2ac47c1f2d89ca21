/*
 * Places point-based generic model instances at the centre of gravity of elements. It also offers
 * helpers for finding placed gravity points, computing an element's mass from material density and
 * solid volume, and tabulating mass warnings per assembly. The instance workflow is meant to run
 * in order. CheckIfAnyGenericFamilyIsAvailableForInsertionAsGravityPoint chooses the family type,
 * RetrieveOrPromptToGetSelectedElements gathers the elements, and FillAllDocumentsInformation
 * collects the host and linked documents. InsertGravityPointsByMass then places one point per
 * bounding-box centre, or a single volume-weighted point when onePoint is set. Points are weighted
 * by bounding-box volume, not by computed mass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;

namespace BelveTra.Revit.Extentions.GravityPoint
{
    /// <summary>
    /// Places generic model points at the centre of gravity of elements: the centre of each
    /// element's bounding box, or one point for the whole selection, weighted by the volume of
    /// each element's box.
    /// </summary>
    public class GravityPointManager
    {
        private readonly UIApplication _uiApp;
        private readonly string _caption;
        /// <summary>
        /// When true, the selection produces one combined point instead of one point per element.
        /// </summary>
        private readonly bool _onePoint;
        private readonly string _libraryLocation;
        /// <summary>
        /// Filled by RetrieveOrPromptToGetSelectedElements and read by InsertGravityPointsByMass.
        /// </summary>
        private List<Element> _selectedElements = new List<Element>();
        /// <summary>
        /// Holds the linked documents' information, with the active document always appended last.
        /// </summary>
        private List<DocumentInfo> _documents = new List<DocumentInfo>();
        /// <summary>
        /// Stays null until the availability check finds a point-based generic model type.
        /// Insertion places instances of this type.
        /// </summary>
        private FamilySymbol _symbol;

        public GravityPointManager(UIApplication uiApp, string caption, bool onePoint, string libraryLocation)
        {
            _uiApp = uiApp;
            _caption = caption;
            _onePoint = onePoint;
            _libraryLocation = libraryLocation;
        }

        /// <summary>
        /// Read through the active UI document on every access, so it follows whichever document is
        /// active at that moment.
        /// </summary>
        private Document Document => _uiApp.ActiveUIDocument.Document;

        public bool CheckIfAnyGenericFamilyIsAvailableForInsertionAsGravityPoint()
        {
            // Takes the first generic model family type that the utility reports as point-based,
            // in collector order.
            _symbol = new FilteredElementCollector(Document).OfCategory(BuiltInCategory.OST_GenericModel).WhereElementIsElementType()
                .OfType<FamilySymbol>().FirstOrDefault(BelveTra.ElementUtils.GeometryUtils.LocationExtensionUtils.CheckIfFamilyIsPointBased);
            return _symbol != null;
        }

        public bool RetrieveOrPromptToGetSelectedElements()
        {
            UIDocument uiDoc = _uiApp.ActiveUIDocument;
            // Uses the current selection first, dropping ids that no longer resolve to an element.
            _selectedElements = uiDoc.Selection.GetElementIds().Select(id => Document.GetElement(id)).Where(e => e != null).ToList();
            if (_selectedElements.Count == 0)
                _selectedElements = uiDoc.Selection.PickObjects(ObjectType.Element, _caption).Select(r => Document.GetElement(r)).ToList();
            return _selectedElements.Count > 0;
        }

        public void FillAllDocumentsInformation()
        {
            List<Element> links = DocumentUtils.GetLinkedDocumentsInstances(Document);
            // If the linked-document lookup returns null, it is replaced with an empty list. The
            // active document is then added with no link instance.
            _documents = DocumentInfo.GetLinkedDocumentsInformation(Document, DocumentUtils.GetLinkedDocumentsFromLinkElements(links, Document)) ?? new List<DocumentInfo>();
            _documents.Add(new DocumentInfo(Document, null));
        }

        public void InsertGravityPointsByMass()
        {
            string message = string.Empty;
            Dictionary<Element, XYZ> locations = GetLocationPointForGravityCenter(_selectedElements, ref message);
            // Elements without a bounding box were left out, so if none had one, nothing is
            // placed.
            if (locations.Count == 0)
                return;
            if (_onePoint)
            {
                // Each centre is weighted by its box volume. For example, boxes of volume 2 and 6
                // centred at x=0 and x=4 give (0·2+4·6)/8 = x=3. If every box is flat, so the
                // total is 0, each centre weighs 1 and the result is their plain average.
                double total = locations.Keys.Sum(e => BoxVolume(e));
                XYZ sum = locations.Aggregate(XYZ.Zero, (s, p) => s + p.Value * (total > 0 ? BoxVolume(p.Key) : 1));
                XYZ point = sum / (total > 0 ? total : locations.Count);
                // The single point is keyed by the first element, which is passed with it to the
                // placement call.
                locations = new Dictionary<Element, XYZ> { { locations.Keys.First(), point } };
            }
            foreach (KeyValuePair<Element, XYZ> location in locations)
                BelveTra.ElementUtils.CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(Document, location.Value, _symbol, location.Key, StructuralType.NonStructural);
        }

        private static double BoxVolume(Element element)
        {
            // Called only for elements that received a location, so the model bounding box here is
            // not null.
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            XYZ d = box.Max - box.Min;
            // A box that is flat on any axis has a volume of 0.
            return d.X * d.Y * d.Z;
        }

        /// <summary>The centre of each element's bounding box; elements without one are named in the message.</summary>
        public static Dictionary<Element, XYZ> GetLocationPointForGravityCenter(List<Element> elements, ref string message)
        {
            var locations = new Dictionary<Element, XYZ>();
            foreach (Element element in elements)
            {
                BoundingBoxXYZ box = element.get_BoundingBox(null);
                if (box == null)
                    message += " - " + element.Id.IntegerValue + " " + element.Name + ";\n";
                else
                    locations[element] = (box.Min + box.Max) / 2;
            }
            return locations;
        }
            /// <summary>What kept an element's mass from being calculated.</summary>
        public enum GravityPointMissinCommponent { Material, Density, Volume, Parameter }

        /// <summary>The warning text logged for an element whose mass could not be calculated.</summary>
        public class GravityPointErroLogItemTextData
        {
            public GravityPointErroLogItemTextData(string message) { Message = message; }
            public string Message { get; set; }
            /// <summary>
            /// Returns the message, so the item shows as its text wherever it is turned into a
            /// string.
            /// </summary>
            public override string ToString() => Message;
        }

        /// <summary>
        /// A gravity point is a generic model instance of a family named as a gravity point
        /// ("Gravity" in the family name), placed by this manager.
        /// </summary>
        public static bool IsElementPelreLiaGravityPoint(Element element)
        {
            // An element with no category fails the category test. The family name check ignores
            // case, so "gravity point" also matches.
            return element is FamilyInstance fi && fi.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel
                && (fi.Symbol?.FamilyName ?? string.Empty).IndexOf("Gravity", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static List<Element> FindGravityPoints(IEnumerable<Element> elements)
        {
            // A null sequence gives an empty list rather than null.
            return elements?.Where(IsElementPelreLiaGravityPoint).ToList() ?? new List<Element>();
        }

        /// <summary>
        /// Mass = volume of the element's solids times the density of its first material with a
        /// structural asset, written to the parameter massParameterName. Returns what was missing
        /// (empty when the mass was set).
        /// </summary>
        public static List<Tuple<ElementId, Element, GravityPointMissinCommponent, GravityPointErroLogItemTextData>> CalculateAndSetElementMass(Element element, UIApplication uiApp, string massParameterName)
        {
            var warnings = new List<Tuple<ElementId, Element, GravityPointMissinCommponent, GravityPointErroLogItemTextData>>();
            void Warn(GravityPointMissinCommponent missing, string text) =>
                warnings.Add(Tuple.Create(element.Id, element, missing, new GravityPointErroLogItemTextData(text)));

            Document doc = element.Document;
            // Collects the element's non-paint materials, keeping only ids that resolve to a
            // Material.
            List<Material> materials = element.GetMaterialIds(false).Select(id => doc.GetElement(id)).OfType<Material>().ToList();
            if (materials.Count == 0)
            {
                Warn(GravityPointMissinCommponent.Material, "No material: " + element.Name);
                return warnings;
            }
            // Materials are tried in order, and the first one whose structural asset has a
            // positive density is used. Materials without an asset are skipped.
            StructuralAsset asset = materials.Select(m => (doc.GetElement(m.StructuralAssetId) as PropertySetElement)?.GetStructuralAsset())
                .FirstOrDefault(a => a != null && a.Density > 0);
            if (asset == null)
            {
                // The message names the first material, even though every material was tried.
                Warn(GravityPointMissinCommponent.Density, "No density: " + materials[0].Name);
                return warnings;
            }
            // Adds up the volumes of the element's solids; zero or negative totals are rejected
            // next.
            double volume = element.GetSolids().Sum(s => s.Volume);
            if (volume <= 0)
            {
                Warn(GravityPointMissinCommponent.Volume, "No volume: " + element.Name);
                return warnings;
            }
            // The parameter is found by name, and a read-only parameter counts as missing.
            Parameter massParameter = element.LookupParameter(massParameterName);
            if (massParameter == null || massParameter.IsReadOnly)
            {
                Warn(GravityPointMissinCommponent.Parameter, "No parameter: " + massParameterName);
                return warnings;
            }
            // Volume and density are both in Revit internal units, and the product is written
            // without conversion. Like any parameter change, this needs an open transaction. Each
            // check returns after its first warning, so the list holds at most one item, and it is
            // empty only when the mass was written.
            massParameter.Set(volume * asset.Density);
            return warnings;
        }

        /// <summary>One row per warning: assembly name, element id, element name, warning text (column messageCaption).</summary>
        public static DataTable CreateDataTableAssmblies(List<Tuple<AssemblyInstance, List<Tuple<ElementId, Element, GravityPointMissinCommponent, GravityPointErroLogItemTextData>>>> assemblyWarnings, string messageCaption)
        {
            var table = new DataTable();
            table.Columns.Add("Assembly");
            // The element id is stored as an integer so the column sorts numerically.
            table.Columns.Add("Element Id", typeof(int));
            table.Columns.Add("Element");
            table.Columns.Add(messageCaption);
            foreach (var assemblyWarning in assemblyWarnings)
                foreach (var warning in assemblyWarning.Item2)
                    table.Rows.Add(assemblyWarning.Item1?.Name, warning.Item1.IntegerValue, warning.Item2?.Name, warning.Item4?.Message);
            return table;
        }
    }
}
