/*
 * Pairs one Revit curtain cell with the curve loops that bound it, as filled in by
 * CurtainWallAnalyzer.CollectGridCells, which passes the cell's own CurveLoops.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile.CurtainWallModel.Classes
{
    public class CellObject
    {
        public CurtainCell CurtainCell { get; set; }

        public CurveArrArray CurveArrArray { get; set; }

        public CellObject() { }

        public CellObject(CurtainCell curtainCell, CurveArrArray curveArrArray)
        {
            CurtainCell = curtainCell;
            CurveArrArray = curveArrArray;
        }
    }
}
