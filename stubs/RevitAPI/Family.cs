// Stand-in for the Revit host (RevitAPI): a loaded family and its types (FamilySymbol). Loading a
// family file is not played here: the host stand-in makes them from its model file.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Families and their types are plain document elements: a symbol copies its family's name and
    /// category when it is made, and a family finds its symbols by scanning every element of its
    /// document.
    /// </summary>
    public enum FamilyPlacementType { Invalid = -1, OneLevelBased = 0, OneLevelBasedHosted = 1, TwoLevelsBased = 2, ViewBased = 3, WorkPlaneBased = 4, CurveBased = 5, CurveBasedDetail = 6, CurveDrivenStructural = 7, Adaptive = 8 }

    public enum FamilyHostingBehavior { None = 0, NotHosted = None, Wall = 1, Floor = 2, Ceiling = 3, Roof = 4, Face = 5 }

    public enum ViewDiscipline { Architectural = 1, Structural = 2, Mechanical = 4, Electrical = 8, Plumbing = 16, Coordination = 4095 }

    public class Family : Element
    {
        /// <summary>The stand-in's families are loadable families: editable, never in-place.</summary>
        public bool IsEditable => true;
        public bool IsInPlace => false;

        public Family(Document document, string name, BuiltInCategory category) : base(document)
        {
            Name = name;
            FamilyCategory = Category.GetCategory(document, category);
            Category = FamilyCategory;
        }

        public Category FamilyCategory { get; }
        public FamilyPlacementType FamilyPlacementType { get; set; } = FamilyPlacementType.OneLevelBased;
        public FamilyHostingBehavior HostingBehavior { get; set; } = FamilyHostingBehavior.None;
        public Structure.StructuralMaterialType StructuralMaterialType { get; set; }
        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family, string name) : base(family.Document)
        {
            Family = family;
            Name = name;
            FamilyName = family.Name;
            Category = family.FamilyCategory;
        }

        public Family Family { get; }
        public bool IsActive { get; private set; }
        public void Activate() => IsActive = true;
    }
}
