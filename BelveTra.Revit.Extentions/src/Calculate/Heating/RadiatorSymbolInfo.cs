/*
 * Bundles a Revit family type with a power and a length value, and renders all three as one
 * semicolon-separated line of text.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Calculate.Heating
{
    public class RadiatorSymbolInfo
    {
        public FamilySymbol symbol;
        public double Power;
        public double Length;

        public RadiatorSymbolInfo(FamilySymbol symbol, double Power, double Length)
        {
            this.symbol = symbol;
            this.Power = Power;
            this.Length = Length;
        }

        public override string ToString()
        {
            // The symbol must not be null, because its Id is read here; the doubles are formatted
            // with the current culture.
            return $"symbolId={symbol.Id};Power={Power};Length={Length}";
        }
    }
}
