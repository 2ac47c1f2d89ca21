// Stand-in for the Revit host (RevitAPI): Element, the base of everything a Document holds.
// Parameters are stored values; the element belongs to the document that created it.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        private List<Parameter> _parameters = new List<Parameter>();

        public Element(Document document)
        {
            Document = document;
            document?.AddElement(this);
        }

        public ElementId Id { get; internal set; }
        public Document Document { get; private set; }
        public virtual string Name { get; set; } = string.Empty;
        public Category Category { get; set; }
        public bool IsValidObject => Document != null && Document.GetElement(Id) == this;
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        /// <summary>True for an element drawn in one view only (dimensions, text notes, tags).</summary>
        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;
        public string UniqueId { get; private set; } = System.Guid.NewGuid().ToString();
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId GroupId { get; set; } = ElementId.InvalidElementId;
        public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;
        public ElementId DemolishedPhaseId { get; set; } = ElementId.InvalidElementId;
        public ElementId ChangeTypeId(ElementId typeId) { TypeId = typeId; return typeId; }
        /// <summary>An element with a type can change it to another type of its category.</summary>
        public bool CanHaveTypeAssigned() => TypeId != ElementId.InvalidElementId;
        public bool IsValidType(ElementId typeId) => Document.GetElement(typeId) is ElementType type && type.Category?.Id == Category?.Id;
        public bool Pinned { get; set; }
        public bool IsTransient => false;
        /// <summary>The materials of the element: its structural material when it has one.</summary>
        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) =>
            returnPaintMaterials || !(this is FamilyInstance fi) || fi.StructuralMaterialId == ElementId.InvalidElementId ? new List<ElementId>() : new List<ElementId> { fi.StructuralMaterialId };
        public ElementId AssemblyInstanceId { get; set; } = ElementId.InvalidElementId;
        private Location _location;
        public Location Location { get => _location; internal set { _location = value; if (value != null) value.Element = this; } }

        public virtual ElementId GetTypeId() => TypeId;

        /// <summary>The element's geometry objects (the stand-in's way of giving it some); get_Geometry hands them out.</summary>
        public List<GeometryObject> GeometryObjects { get; private set; } = new List<GeometryObject>();

        /// <summary>A copy of the element (own unique id, parameters, location and geometry list) added to its document, or to another one.</summary>
        internal virtual Element CopyInDocument(Document destination = null)
        {
            var copy = (Element)MemberwiseClone();
            copy.Document = destination ?? Document;
            copy.UniqueId = System.Guid.NewGuid().ToString();
            copy._parameters = new List<Parameter>();
            copy._entities = new Dictionary<System.Guid, ExtensibleStorage.Entity>(_entities);
            foreach (var p in _parameters) copy.AddParameter(p.Copy());
            copy.GeometryObjects = GeometryObjects.ToList();
            copy.Location = Location is LocationPoint lp ? new LocationPoint(lp.Point) { Rotation = lp.Rotation }
                : Location is LocationCurve lc ? new LocationCurve(lc.Curve.Clone()) : (Location)null;
            copy.Document.AddElement(copy);
            return copy;
        }
        public virtual GeometryElement get_Geometry(Options options) => GeometryObjects.Count == 0 ? null : new GeometryElement(GeometryObjects).WithReferences(this, options);

        /// <summary>Elements that hang on this one: instances it hosts, parts made from it, its sketches, stairs runs and railings.</summary>
        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            Document.Elements.Where(e => (e is FamilyInstance fi && fi.Host == this) || (e is Part p && p.GetSourceElementIds().Any(s => s.HostElementId == Id)) || (e is Sketch sk && sk.OwnerId == Id)
                || (e is Architecture.StairsRun run && run.StairsId == Id) || (e is Architecture.Railing railing && railing.HostId == Id)
                || (this is View && e.OwnerViewId == Id && e.Id != Id))
                .Where(e => filter == null || filter.PassesFilter(e)).Select(e => e.Id).ToList();
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => get_Geometry(null)?.GetBoundingBox();
        public GeometryObject GetGeometryObjectFromReference(Reference reference) => reference?.ElementId == Id ? reference.GeometryObject : null;

        public ParameterSet Parameters
        {
            get
            {
                var set = new ParameterSet();
                foreach (var p in _parameters) set.Insert(p);
                return set;
            }
        }

        public IList<Parameter> GetOrderedParameters() => _parameters.ToList();

        public IList<Parameter> GetParameters(string name) =>
            _parameters.Where(p => p.Definition.Name == name).ToList();

        public Parameter LookupParameter(string name) =>
            _parameters.FirstOrDefault(p => p.Definition.Name == name);

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            _parameters.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);

        public Parameter get_Parameter(Definition definition) =>
            _parameters.FirstOrDefault(p => p.Definition == definition) ??
            (definition is InternalDefinition d && d.BuiltInParameter != BuiltInParameter.INVALID ? get_Parameter(d.BuiltInParameter) : null);

        public Parameter get_Parameter(System.Guid guid) =>
            _parameters.FirstOrDefault(p => p.GUID == guid);

        /// <summary>Adds a parameter to this element (the stand-in's way of giving it one).</summary>
        public Parameter AddParameter(Parameter parameter)
        {
            parameter.Element = this;
            _parameters.Add(parameter);
            return parameter;
        }
    }
}
