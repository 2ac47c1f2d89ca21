// Stand-in for the Revit host (RevitAPI): a curtain grid (the grid lines, panels, mullions and cells of a curtain
// wall or system), keeping the ids of its parts; mullions are family instances.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class CurtainGrid
    {
        public List<ElementId> UGridLineIds { get; } = new List<ElementId>();
        public List<ElementId> VGridLineIds { get; } = new List<ElementId>();
        public List<ElementId> PanelIds { get; } = new List<ElementId>();
        public List<ElementId> MullionIds { get; } = new List<ElementId>();
        public List<CurtainCell> Cells { get; } = new List<CurtainCell>();

        public ICollection<ElementId> GetUGridLineIds() => UGridLineIds.ToList();
        public ICollection<ElementId> GetVGridLineIds() => VGridLineIds.ToList();
        public ICollection<ElementId> GetPanelIds() => PanelIds.ToList();
        public ICollection<ElementId> GetMullionIds() => MullionIds.ToList();
        public ICollection<CurtainCell> GetCurtainCells() => Cells.ToList();
    }

    /// <summary>A cell of a curtain grid, bounded by curve loops.</summary>
    public class CurtainCell
    {
        public CurtainCell(IEnumerable<CurveLoop> loops) { Loops = loops.ToList(); }
        internal List<CurveLoop> Loops { get; }
    }

    public class Mullion : FamilyInstance
    {
        public Mullion(Document document, FamilySymbol symbol, Curve curve) : base(document, symbol, new LocationCurve(curve), null, null, Structure.StructuralType.NonStructural) { }
    }
}
