using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;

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
        private readonly bool _onePoint;
        private readonly string _libraryLocation;
        private List<Element> _selectedElements = new List<Element>();
        private List<DocumentInfo> _documents = new List<DocumentInfo>();
        private FamilySymbol _symbol;

        public GravityPointManager(UIApplication uiApp, string caption, bool onePoint, string libraryLocation)
        {
            _uiApp = uiApp;
            _caption = caption;
            _onePoint = onePoint;
            _libraryLocation = libraryLocation;
        }

        private Document Document => _uiApp.ActiveUIDocument.Document;

        public bool CheckIfAnyGenericFamilyIsAvailableForInsertionAsGravityPoint()
        {
            _symbol = new FilteredElementCollector(Document).OfCategory(BuiltInCategory.OST_GenericModel).WhereElementIsElementType()
                .OfType<FamilySymbol>().FirstOrDefault(s => HostUtils.GetFamilyHostingBehavior(s) == FamilyHostingBehavior.None);
            return _symbol != null;
        }

        public bool RetrieveOrPromptToGetSelectedElements()
        {
            UIDocument uiDoc = _uiApp.ActiveUIDocument;
            _selectedElements = uiDoc.Selection.GetElementIds().Select(id => Document.GetElement(id)).Where(e => e != null).ToList();
            if (_selectedElements.Count == 0)
                _selectedElements = uiDoc.Selection.PickObjects(ObjectType.Element, _caption).Select(r => Document.GetElement(r)).ToList();
            return _selectedElements.Count > 0;
        }

        public void FillAllDocumentsInformation()
        {
            List<Element> links = DocumentUtils.GetLinkedDocumentsInstances(Document);
            _documents = DocumentInfo.GetLinkedDocumentsInformation(Document, DocumentUtils.GetLinkedDocumentsFromLinkElements(links, Document)) ?? new List<DocumentInfo>();
            _documents.Add(new DocumentInfo(Document, null));
        }

        public void InsertGravityPointsByMass()
        {
            string message = string.Empty;
            Dictionary<Element, XYZ> locations = GetLocationPointForGravityCenter(_selectedElements, ref message);
            if (locations.Count == 0)
                return;
            if (_onePoint)
            {
                double total = locations.Keys.Sum(e => BoxVolume(e));
                XYZ sum = locations.Aggregate(XYZ.Zero, (s, p) => s + p.Value * (total > 0 ? BoxVolume(p.Key) : 1));
                XYZ point = sum / (total > 0 ? total : locations.Count);
                locations = new Dictionary<Element, XYZ> { { locations.Keys.First(), point } };
            }
            foreach (KeyValuePair<Element, XYZ> location in locations)
                BelveTra.ElementUtils.CreateElementUtils.CreateFamilyInstanceUtils.NewFamilyInstance(Document, location.Value, _symbol, location.Key, StructuralType.NonStructural);
        }

        private static double BoxVolume(Element element)
        {
            BoundingBoxXYZ box = element.get_BoundingBox(null);
            XYZ d = box.Max - box.Min;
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
    }
}
