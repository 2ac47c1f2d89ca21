// Stand-in for the Revit host (RevitAPI): Document keeps its elements in memory by ElementId.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private readonly Dictionary<ElementId, Element> _elements = new Dictionary<ElementId, Element>();
        private int _nextId = 100000;

        /// <summary>
        /// Any code can create a document with new here; Revit has no public Document constructor,
        /// and documents come from the Application.
        /// </summary>
        public Document(string title = "Project1") : this(title, null)
        {
        }

        /// <summary>A document opened in a running session belongs to that session's application.</summary>
        internal Document(string title, Autodesk.Revit.ApplicationServices.Application application)
        {
            Application = application ?? Application;
            Title = title;
            Settings = new Settings(this);
            Create = new Autodesk.Revit.Creation.Document(this);
            Application.Documents.Insert(this);
        }

        public string Title { get; set; }
        public string PathName { get; set; } = string.Empty;
        public bool IsFamilyDocument { get; set; }
        public bool IsLinked { get; set; }
        public bool IsModifiable => Transaction.IsOpen(this);
        public Settings Settings { get; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; } = new Autodesk.Revit.ApplicationServices.Application();
        public Autodesk.Revit.Creation.Document Create { get; }
        public Autodesk.Revit.Creation.FamilyItemFactory FamilyCreate => IsFamilyDocument ? new Autodesk.Revit.Creation.FamilyItemFactory(this) : null;
        public ProjectLocation ActiveProjectLocation { get; } = new ProjectLocation();
        public View ActiveView { get; set; }
        /// <summary>
        /// Both AutoJoinElements and Regenerate do nothing here; in Revit, AutoJoinElements joins
        /// elements and Regenerate updates the model.
        /// </summary>
        public void AutoJoinElements() { }
        private ProjectInfo _projectInformation;
        public ProjectInfo ProjectInformation => IsFamilyDocument ? null : _projectInformation ?? (_projectInformation = new ProjectInfo(this));

        /// <summary>Every element in the order it was added (the stand-in's own view of the model).</summary>
        public IEnumerable<Element> Elements => _elements.Values;

        internal void AddElement(Element element)
        {
            element.Id = new ElementId(_nextId++);
            _elements[element.Id] = element;
        }

        internal void RestoreElements(IEnumerable<Element> elements)
        {
            _elements.Clear();
            foreach (var element in elements) _elements[element.Id] = element;
        }

        public Element GetElement(ElementId id) =>
            id != null && _elements.TryGetValue(id, out var e) ? e : null;

        public Element GetElement(string uniqueId) =>
            _elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

        public Element GetElement(Reference reference) => GetElement(reference?.ElementId);

        /// <summary>
        /// Here no transaction is required, and a null or unknown id yields an empty list; Revit
        /// throws when no transaction is open or when the id is not in the document.
        /// </summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            var removed = new List<ElementId>();
            var maker = id == null ? null : GetElement(id) as PartMaker;
            if (id != null && _elements.Remove(id))
                removed.Add(id);
            // A part maker takes the parts it made with it.
            if (maker != null)
                foreach (var part in Elements.OfType<Part>().Where(p => p.GetSourceElementIds().All(s => maker.Sources.Contains(s.HostElementId))).ToList())
                    removed.AddRange(Delete(part.Id));
            // A view takes what is drawn in it (its viewer, dimensions, tags) with it.
            if (removed.Contains(id))
                foreach (var owned in Elements.Where(e => e.OwnerViewId == id).ToList())
                    removed.AddRange(Delete(owned.Id));
            return removed;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> ids) =>
            ids.ToList().SelectMany(Delete).ToList();

        public void Regenerate() { }

        /// <summary>The first type of the group in the document (the stand-in keeps no separate default).</summary>
        public ElementId GetDefaultElementTypeId(ElementTypeGroup group) =>
            Elements.FirstOrDefault(e => group == ElementTypeGroup.TextNoteType ? e is TextNoteType
                : e is DimensionType d && d.StyleType == DimensionStyleType.Linear)?.Id ?? ElementId.InvalidElementId;

        /// <summary>
        /// Always true here, even after the document is gone; in Revit it becomes false once the
        /// document is closed.
        /// </summary>
        public bool IsValidObject => true;

        private Units _units = new Units(UnitSystem.Metric);
        /// <summary>A copy of the document's units; a new document is metric.</summary>
        public Units GetUnits() => new Units(_units);
        public void SetUnits(Units units) => _units = new Units(units);
        public DisplayUnit DisplayUnitSystem => _units.UnitSystem == UnitSystem.Imperial ? DisplayUnit.IMPERIAL : DisplayUnit.METRIC;
    }

    public class Settings
    {
        internal Settings(Document document) { Categories = new Categories(document); }
        public Categories Categories { get; }
    }

    public class Categories : IEnumerable<Category>
    {
        private readonly Dictionary<BuiltInCategory, Category> _items = new Dictionary<BuiltInCategory, Category>();
        private readonly Document _document;

        /// <summary>A new subcategory of the category, with its graphics style added to the document.</summary>
        public Category NewSubcategory(Category parentCategory, string name) => new Category(_document, parentCategory, name);

        internal Categories(Document document)
        {
            _document = document;
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
                if (bic != BuiltInCategory.INVALID)
                    _items[bic] = new Category(document, bic, bic.ToString().Replace("OST_", ""));
        }

        public int Size => _items.Count;
        public Category get_Item(BuiltInCategory category) => _items.TryGetValue(category, out var c) ? c : null;
        [System.Runtime.CompilerServices.IndexerName("Items")] public Category this[BuiltInCategory category] => get_Item(category);
        public Category get_Item(string name) => _items.Values.FirstOrDefault(c => c.Name == name);
        public IEnumerator<Category> GetEnumerator() => _items.Values.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
