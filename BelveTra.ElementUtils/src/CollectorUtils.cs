using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Element lookups: one element by id or unique id, and elements of a class or category
    /// (instances or types) collected from a document.
    /// </summary>
    public static class CollectorUtils
    {
        #region single elements

        /// <summary>
        /// The first element of the class T with the given name, or null.
        /// </summary>
        public static T GetElementByName<T>(Document doc, string name) where T : Element =>
            doc == null ? null : new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().FirstOrDefault(x => x.Name == name);

        public static Element GetElement(Document doc, ElementId id) =>
            doc == null || id == null || id == ElementId.InvalidElementId ? null : doc.GetElement(id);

        public static Element GetElement(this Document doc, int id) => GetElement(doc, new ElementId(id));

        /// <summary>The element an energy analysis opening comes from (a door or window), or null.</summary>
        public static Element GetOriginatingElement(Document doc, Autodesk.Revit.DB.Analysis.EnergyAnalysisOpening opening) =>
            string.IsNullOrEmpty(opening.CADObjectUniqueId) ? null : doc.GetElement(opening.CADObjectUniqueId);

        public static Element GetElement(Document doc, string uniqueId) =>
            doc == null || string.IsNullOrEmpty(uniqueId) ? null : doc.GetElement(uniqueId);

        public static Element GetElement(UIDocument uiDoc, ElementId id) => GetElement(uiDoc?.Document, id);

        /// <summary>The element a reference points at, or null.</summary>
        public static Element GetElement(Document doc, Reference reference) =>
            doc == null || reference == null ? null : doc.GetElement(reference);

        /// <summary>The element with this integer id in the active document, or null.</summary>
        public static Element GetElement(UIApplication uiApp, int id) => GetElement(uiApp?.ActiveUIDocument?.Document, new ElementId(id));

        /// <summary>The element a reference points at, looked up in each of the documents (the host and its links) in turn.</summary>
        public static Element GetElement(this List<Document> docs, Reference reference) =>
            docs == null || reference == null ? null : docs.Select(d => d.GetElement(reference)).FirstOrDefault(e => e != null);

        /// <summary>The element with the id in the first of the documents that holds one.</summary>
        public static Element GetElement(this List<Document> docs, ElementId id) =>
            docs?.Select(d => GetElement(d, id)).FirstOrDefault(e => e != null);

        /// <summary>The element with the unique id in the document, else in the first of its linked documents that holds it.</summary>
        public static Element GetElementFromDocumentOrLinkedDocuments(this Document doc, string uniqueId) =>
            doc?.GetAllDocuments(true).Select(d => GetElement(d, uniqueId)).FirstOrDefault(e => e != null);

        /// <summary>The element with the id in the document, else in the first of its linked documents that holds one.</summary>
        public static Element GetElementFromDocumentOrLinkedDocuments(this Document doc, ElementId id) =>
            doc?.GetAllDocuments(true).GetElement(id);

        /// <summary>The type of the element, or null.</summary>
        public static ElementType GetObjectType(Element element) =>
            element == null ? null : GetElement(element.Document, element.GetTypeId()) as ElementType;

        public static Category GetCategory(Document doc, ElementId categoryId) =>
            categoryId == null ? null : Category.GetCategory(doc, categoryId);

        public static Category GetCategory(Document doc, int categoryId) => GetCategory(doc, new ElementId(categoryId));

        #endregion

        #region instances

        /// <summary>The elements of the unique ids that are in the document.</summary>
        public static List<Element> GetElements(Document doc, IEnumerable<string> uniqueIds) =>
            (uniqueIds ?? Enumerable.Empty<string>()).Select(x => GetElement(doc, x)).Where(x => x != null).ToList();

        public static List<Element> GetElements(Document doc, ICollection<ElementId> ids) =>
            ids == null || ids.Count == 0 ? new List<Element>() : new FilteredElementCollector(doc, ids).ToElements().ToList();

        public static List<T> GetElements<T>(Document doc) where T : Element =>
            new FilteredElementCollector(doc).OfClass(typeof(T)).WhereElementIsNotElementType().Cast<T>().ToList();

        public static List<Element> GetElementsOfClass(this Document doc, Type type) =>
            new FilteredElementCollector(doc).OfClass(type).WhereElementIsNotElementType().ToElements().ToList();

        public static List<T> GetElementsOfClass<T>(Document doc) where T : Element => GetElements<T>(doc);

        /// <summary>Elements or element types of the class in each of the documents.</summary>
        public static List<T> GetElementsOfClass<T>(List<Document> docs) where T : Element =>
            docs.SelectMany(d => new FilteredElementCollector(d).OfClass(typeof(T)).Cast<T>()).ToList();

        /// <summary>Elements of the class whose category is set (views, sheets, model elements...).</summary>
        public static List<Element> GetElementsOfCategoryClass(Document doc, Type type) =>
            GetElementsOfClass(doc, type).Where(e => e.Category != null).ToList();

        public static List<Element> GetElementsOfCategory(this Document doc, BuiltInCategory category) =>
            new FilteredElementCollector(doc).OfCategory(category).WhereElementIsNotElementType().ToElements().ToList();

        /// <summary>Elements of the category, leaving out the given ids.</summary>
        public static List<Element> GetElementsOfCategory(Document doc, Category category, ICollection<ElementId> excludingIds = null)
        {
            var collector = new FilteredElementCollector(doc).OfCategoryId(category.Id).WhereElementIsNotElementType();
            if (excludingIds != null && excludingIds.Count > 0) collector = collector.Excluding(excludingIds);
            return collector.ToElements().ToList();
        }

        /// <summary>The elements drawn only in the view (its annotations, detail items, legend components).</summary>
        public static List<Element> GetElementsOfViewViewSpecific(View view) =>
            new FilteredElementCollector(view.Document).WhereElementIsNotElementType().Where(e => e.OwnerViewId == view.Id).ToList();

        /// <summary>The element types of the categories.</summary>
        public static List<Element> GetElementsOfCategoriesWhereIsElementType(Document doc, List<Category> categories) =>
            categories.SelectMany(c => new FilteredElementCollector(doc).OfCategoryId(c.Id).WhereElementIsElementType().ToElements()).ToList();

        public static List<Element> GetElementsOfCategoriesWhereIsElementType(Document doc, BuiltInCategory category) =>
            new FilteredElementCollector(doc).OfCategory(category).WhereElementIsElementType().ToElements().ToList();

        public static HashSet<Element> GetElementsByType(UIApplication uiApp, Type type) =>
            new HashSet<Element>(new FilteredElementCollector(uiApp.ActiveUIDocument.Document).OfClass(type).ToElements());

        public static HashSet<Element> GetElementsByTypeAndCategory(Document doc, Type type, BuiltInCategory category) =>
            new HashSet<Element>(new FilteredElementCollector(doc).OfClass(type).OfCategory(category).ToElements());

        /// <summary>Elements whose bounding box holds the point.</summary>
        public static List<Element> GetElementsByPointContains(Document doc, XYZ point) =>
            new FilteredElementCollector(doc).WhereElementIsNotElementType().Where(e =>
            {
                var box = e.get_BoundingBox(null);
                return box != null && new Outline(box.Min, box.Max).Contains(point, 1e-9);
            }).ToList();

        /// <summary>Rooms and spaces holding the point, or the point raised by distanceUp (feet).</summary>
        public static List<SpatialElement> GetSpatialElementsAtPoint(Document doc, XYZ point, double distanceUp)
        {
            var raised = point + XYZ.BasisZ * distanceUp;
            return GetElements<SpatialElement>(doc).Where(s =>
                (s is Room r && (r.IsPointInRoom(point) || r.IsPointInRoom(raised))) ||
                (s is Space sp && (sp.IsPointInSpace(point) || sp.IsPointInSpace(raised)))).ToList();
        }

        /// <summary>Family instances whose model bounding box meets the element's, without the element
        /// itself when excludeElement is set and without the excluded ids.</summary>
        public static List<FamilyInstance> GetFamilyInstancesByBoundingBoxXYZ(this Element element, bool justNotElementTypes = true,
            ICollection<ElementId> excludedIds = null, bool excludeElement = true) =>
            (element.GetFilteredElementCollectorByBoundingBoxXYZ(justNotElementTypes)?.OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                ?? Enumerable.Empty<FamilyInstance>())
            .Where(x => !(excludeElement && x.Id == element.Id) && (excludedIds == null || !excludedIds.Contains(x.Id))).ToList();

        /// <summary>Elements whose model bounding box meets the element's and that pass the filter, without the element itself.</summary>
        public static List<Element> GetByBoundingBoxXYZ(this Element element, bool justNotElementTypes = true, ElementFilter filter = null)
        {
            var collector = element.GetFilteredElementCollectorByBoundingBoxXYZ(justNotElementTypes);
            if (collector == null) return new List<Element>();
            return (filter != null ? collector.WherePasses(filter) : collector).ToElements().Where(x => x.Id != element.Id).ToList();
        }

        /// <summary>Leaves out of the list the elements no longer valid (deleted).</summary>
        public static void CheckElementListForDestroyesElements(ref List<Element> elements) =>
            elements = elements?.Where(e => e != null && e.IsValidObject).ToList();

        #endregion

        #region types and families

        public static List<Element> GetElementTypesOfClass(Document doc, Type type) =>
            new FilteredElementCollector(doc).OfClass(type).WhereElementIsElementType().ToElements().ToList();

        public static List<Element> GetElementTypesOfCategory(this Document doc, BuiltInCategory category) =>
            new FilteredElementCollector(doc).OfCategory(category).WhereElementIsElementType().ToElements().ToList();

        public static List<T> GetElementTypes<T>(Document doc) where T : ElementType =>
            new FilteredElementCollector(doc).OfClass(typeof(T)).WhereElementIsElementType().Cast<T>().ToList();

        public static List<Element> GetElementTypes(Document doc, ElementFilter filter) =>
            new FilteredElementCollector(doc).WhereElementIsElementType().WherePasses(filter).ToElements().ToList();

        public static ViewFamilyType GetViewFamilyType(this Document doc, ViewFamily viewFamily) =>
            GetElementTypes<ViewFamilyType>(doc).FirstOrDefault(t => t.ViewFamily == viewFamily);

        public static List<FamilySymbol> GetTitleBlocksFamilySymbols(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_TitleBlocks).Cast<FamilySymbol>().ToList();

        public static List<Family> GetFamilies(Document doc) => GetElements<Family>(doc);

        public static List<Family> GetFamiliesByNameStart(Document doc, string nameStart) =>
            GetFamilies(doc).Where(f => f.Name.StartsWith(nameStart)).ToList();

        public static FamilySymbol GetFamilySymbolBySymbolNameFamilyNameAndCategory(Document doc, string symbolName, string familyName, Category category) =>
            GetElementTypes<FamilySymbol>(doc).FirstOrDefault(s => s.Name == symbolName && s.FamilyName == familyName && s.Category?.Id == category?.Id);

        public static FamilySymbol GetFamilySymbolBySymbolNameAndFamilyName(this Document doc, string symbolName, string familyName) =>
            GetElementTypes<FamilySymbol>(doc).FirstOrDefault(s => s.Name == symbolName && s.FamilyName == familyName);

        /// <summary>The line styles: graphics styles of the subcategories of Lines.</summary>
        public static List<GraphicsStyle> GetLineStyles(Document doc) =>
            new FilteredElementCollector(doc).OfClass(typeof(GraphicsStyle)).Cast<GraphicsStyle>()
                .Where(g => g.GraphicsStyleCategory?.Parent?.Id.IntegerValue == (int)BuiltInCategory.OST_Lines).ToList();

        /// <summary>The views (sheets and schedules too) made for the assembly.</summary>
        public static List<View> GetAllAssemblyViews(this AssemblyInstance assembly) =>
            new FilteredElementCollector(assembly.Document).OfClass(typeof(View)).Cast<View>()
                .Where(v => v.AssociatedAssemblyInstanceId == assembly.Id).ToList();

        /// <summary>The elements of the class that carry data of the extensible storage schema.</summary>
        public static List<T> GetElementsWithSchema<T>(Document doc, Guid schemaGuid) where T : Element
        {
            var schema = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(schemaGuid);
            if (schema == null) return new List<T>();
            return new FilteredElementCollector(doc).OfClass(typeof(T)).OfType<T>().Where(e => e.GetEntity(schema).IsValid()).ToList();
        }

        #endregion
    }
}
