// Stand-in for the Revit host (RevitAPI): LabelUtils gives the English labels of units, unit
// symbols, specs and parameter groups from the stand-in's tables.
namespace Autodesk.Revit.DB
{
    public static class LabelUtils
    {
        public static string GetLabelForUnit(ForgeTypeId unitTypeId) => UnitTypeId.Info(unitTypeId).Label;

        /// <summary>The user-visible name of a built-in parameter: here its id's name.</summary>
        public static string GetLabelFor(BuiltInParameter parameterId) => parameterId.ToString();
        /// <summary>The user-visible name of a built-in category: the category's name (its id without OST_).</summary>
        public static string GetLabelFor(BuiltInCategory categoryId) => categoryId.ToString().Replace("OST_", "");
        public static string GetLabelForSymbol(ForgeTypeId symbolTypeId) => UnitTypeId.SymbolLabel(symbolTypeId);
        public static string GetLabelForSpec(ForgeTypeId specTypeId) =>
            SpecTypeId.Info(specTypeId)?.Label ?? throw new System.ArgumentException("Not a spec.", nameof(specTypeId));
        public static string GetLabelForGroup(ForgeTypeId groupTypeId) => GroupTypeId.Label(groupTypeId);
    }
}
