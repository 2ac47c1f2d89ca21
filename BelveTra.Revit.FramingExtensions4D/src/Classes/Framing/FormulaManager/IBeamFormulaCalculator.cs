using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FormulaManager
{
    /// <summary>
    /// Calculates the formula parameters (end extensions and the like) of a framing member.
    /// </summary>
    public interface IBeamFormulaCalculator
    {
        void Calculate(Element beam, CalculateFormulasForEnds calculateEnds = CalculateFormulasForEnds.Both);
    }
}
