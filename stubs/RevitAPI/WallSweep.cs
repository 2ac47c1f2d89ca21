// Stand-in for the Revit host (RevitAPI): wall sweeps and reveals placed on walls, and the kinds a
// compound structure can hold (the stand-in's structures are not vertically compound).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum WallSweepType { Sweep = 0, Reveal = 1 }

    public class WallSweepInfo
    {
        public WallSweepInfo(WallSweepType wallSweepType, bool isVertical) { WallSweepType = wallSweepType; IsVertical = isVertical; }
        public WallSweepType WallSweepType { get; }
        public bool IsVertical { get; }
    }

    public class WallSweep : Element
    {
        private readonly List<ElementId> _hostIds;
        private WallSweep(Wall wall, WallSweepInfo info) : base(wall.Document) { _hostIds = new List<ElementId> { wall.Id }; Info = info; }

        public static WallSweep Create(Wall wall, ElementId wallSweepType, WallSweepInfo wallSweepInfo) => new WallSweep(wall, wallSweepInfo) { TypeId = wallSweepType };
        internal WallSweepInfo Info { get; }
        public IList<ElementId> GetHostIds() => _hostIds.ToList();
    }
}
