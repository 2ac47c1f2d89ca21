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

        public CurveArrArray CurveLoops
        {
            get
            {
                var result = new CurveArrArray();
                foreach (var loop in Loops)
                {
                    var array = new CurveArray();
                    foreach (var curve in loop) array.Append(curve);
                    result.Append(array);
                }
                return result;
            }
        }
    }

    public class Mullion : FamilyInstance
    {
        public Mullion(Document document, FamilySymbol symbol, Curve curve) : base(document, symbol, new LocationCurve(curve), null, null, Structure.StructuralType.NonStructural) { }

        public Curve LocationCurve => (Location as LocationCurve)?.Curve;
    }

    /// <summary>A grid line of a curtain grid; FullCurve runs over the whole grid.</summary>
    public class CurtainGridLine : Element
    {
        public CurtainGridLine(Document document, Curve fullCurve) : base(document) { FullCurve = fullCurve; }

        public Curve FullCurve { get; }
    }
}
