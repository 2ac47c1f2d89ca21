using Autodesk.Revit.DB;
using BelveTra.Common.ValueChecking.Interfaces;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.Common.ValueChecking.Implementations
{
    /// <summary>
    /// Accepts text that converts to a value of the unit type in the document's display units.
    /// </summary>
    public class ApiValueChecker : IValueCheckForObject
    {
        private readonly Document _doc;
        private readonly ForgeTypeId _unitType;

        public ApiValueChecker(Document doc, ForgeTypeId unitType)
        {
            _doc = doc;
            _unitType = unitType;
        }

        public string CheckMessage => "Enter a value in the project units.";

        public bool CheckValue(object value)
        {
            bool converted = false;
            MyUnit.ConvertToApiFromVisibleStringValue(value?.ToString() ?? "", _doc, _unitType, ref converted);
            return converted;
        }
    }
}
