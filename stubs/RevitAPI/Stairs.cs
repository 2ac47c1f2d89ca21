// Stand-in for the Revit host (RevitAPI): stairs with their runs, and railings; a run hangs on its stairs and a
// railing on its host, so Element.GetDependentElements lists them under those.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Architecture
{
    public class Stairs : Element
    {
        public Stairs(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Stairs); }
    }

    /// <summary>A run of the stairs, walked along its path.</summary>
    public class StairsRun : Element
    {
        private readonly List<Curve> _path;
        public StairsRun(Document document, Stairs stairs, IEnumerable<Curve> path) : base(document) { StairsId = stairs.Id; _path = path.ToList(); }
        public ElementId StairsId { get; }
        public CurveLoop GetStairsPath() => CurveLoop.Create(_path);
    }

    /// <summary>A railing along its path, on its host (stairs or another element) when it has one.</summary>
    public class Railing : Element
    {
        private readonly List<Curve> _path;
        public Railing(Document document, ElementId hostId, IEnumerable<Curve> path) : base(document) { HostId = hostId ?? ElementId.InvalidElementId; _path = path.ToList(); }
        public ElementId HostId { get; }
        public IList<Curve> GetPath() => _path.ToList();
    }
}
