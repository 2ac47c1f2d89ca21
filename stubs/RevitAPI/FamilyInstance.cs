// Stand-in for the Revit host (RevitAPI): an instance of a family type placed at a point or along
// a curve, on a level or in a host; made by Document.Create.NewFamilyInstance.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public class FamilyInstance : Instance
    {
        internal FamilyInstance(Document document, FamilySymbol symbol, Location location, Level level, Element host, StructuralType structuralType) : base(document)
        {
            Symbol = symbol;
            TypeId = symbol.Id;
            Name = symbol.Name;
            Category = symbol.Category;
            Location = location;
            LevelId = level?.Id ?? ElementId.InvalidElementId;
            Host = host;
            StructuralType = structuralType;
        }

        public FamilySymbol Symbol { get; }
        public Element Host { get; }
        public StructuralType StructuralType { get; }

        /// <summary>Placement: at the location point (turned by its rotation), or at the start of the location curve with X along it.</summary>
        public override Transform GetTransform()
        {
            if (Location is LocationCurve lc && lc.Curve.IsBound)
            {
                var t = Transform.Identity;
                var x = (lc.Curve.GetEndPoint(1) - lc.Curve.GetEndPoint(0)).Normalize();
                var up = System.Math.Abs(x.Z) > 0.999 ? XYZ.BasisX : XYZ.BasisZ;
                t.Origin = lc.Curve.GetEndPoint(0); t.BasisX = x; t.BasisY = up.CrossProduct(x).Normalize(); t.BasisZ = x.CrossProduct(t.BasisY);
                return t;
            }
            var rotation = Transform.CreateRotation(XYZ.BasisZ, (Location as LocationPoint)?.Rotation ?? 0).Multiply(base.GetTransform());
            rotation.Origin = (Location as LocationPoint)?.Point ?? rotation.Origin;
            return rotation;
        }

        public XYZ HandOrientation => GetTransform().BasisX;
        public XYZ FacingOrientation => GetTransform().BasisY;

        /// <summary>Its own geometry when it has some, else its type's geometry placed by its transform.</summary>
        public override GeometryElement get_Geometry(Options options) =>
            base.get_Geometry(options) ?? (Symbol?.GeometryObjects.Count > 0 ? new GeometryElement(new[] { new GeometryInstance(new GeometryElement(Symbol.GeometryObjects), GetTransform()) }) : null);

        public GeometryElement GetOriginalGeometry(Options options) =>
            Symbol?.GeometryObjects.Count > 0 ? new GeometryElement(Symbol.GeometryObjects).GetTransformed(GetTransform()) : null;

        /// <summary>Named references of the family; the stand-in's families define none.</summary>
        public IList<Reference> GetReferences(FamilyInstanceReferenceType referenceType) => new List<Reference>();
        public Reference GetReferenceByName(string name) => null;

        private readonly HashSet<ElementId> _copingIds = new HashSet<ElementId>();
        public ICollection<ElementId> GetCopingIds() => _copingIds.ToList();
        public void AddCoping(FamilyInstance cutter) => _copingIds.Add(cutter.Id);
        public void RemoveCoping(FamilyInstance cutter) => _copingIds.Remove(cutter.Id);
        public StructuralMaterialType StructuralMaterialType { get; set; }
        public MEPModel MEPModel { get; internal set; }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural = 0, Beam = 1, Brace = 2, Column = 3, Footing = 4, UnknownFraming = 5 }
}
