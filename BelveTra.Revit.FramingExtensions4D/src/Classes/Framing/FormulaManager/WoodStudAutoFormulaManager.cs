using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FormulaManager
{
    /// <summary>
    /// End extensions of wood studs: the wood plate formulas, without the V-join angle
    /// recalculation that only plates get.
    /// </summary>
    public class WoodStudAutoFormulaManager : WoodPlateAutoFormulaManager
    {
        public WoodStudAutoFormulaManager(TotalFrame frame, double? currentLayerWidth) : base(currentLayerWidth, false, frame)
        {
        }
    }
}
