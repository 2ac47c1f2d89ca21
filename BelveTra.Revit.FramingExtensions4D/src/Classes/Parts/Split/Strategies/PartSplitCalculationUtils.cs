using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    /// <summary>
    /// Calculation helpers of the part splitting. This piece: the division profiles a layout can
    /// use (the split-line geometry helpers belong to the same class).
    /// </summary>
    public static partial class PartSplitCalculationUtils
    {
        /// <summary>
        /// The division profile family types loaded in the document, sorted by family and type
        /// name; empty without a document.
        /// </summary>
        public static List<FamilySymbol> GetAvailableDivisionProfiles(Document doc)
        {
            if (doc == null)
                return new List<FamilySymbol>();
            return new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol))
                .OfCategory(BuiltInCategory.OST_DivisionProfiles).Cast<FamilySymbol>()
                .OrderBy(x => x.FamilyName).ThenBy(x => x.Name).ToList();
        }
    }
}
