using System.Globalization;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.Common.ValueConverter.Implementations
{
    /// <summary>
    /// Turns text in the document's display units (e.g. "1200 mm") into the API (internal) value;
    /// text that does not convert is returned as it is.
    /// </summary>
    public class ToApiValueConverter : IValueConverter<object, object>
    {
        private readonly Document _doc;
        private readonly ForgeTypeId _unitType;

        public ToApiValueConverter(Document doc, ForgeTypeId unitType)
        {
            _doc = doc;
            _unitType = unitType;
        }

        public object Convert(object val, bool appendUnitSymbol = true)
        {
            bool converted = false;
            double result = MyUnit.ConvertToApiFromVisibleStringValue(val?.ToString() ?? "", _doc, _unitType, ref converted);
            return converted ? result : val;
        }
    }

    /// <summary>
    /// Turns an API (internal) value into text in the document's display units; a value that is
    /// not a number is returned as it is.
    /// </summary>
    public class FromApiValueConverter : IValueConverter<object, object>
    {
        private readonly Document _doc;
        private readonly ForgeTypeId _unitType;

        public FromApiValueConverter(Document doc, ForgeTypeId unitType)
        {
            _doc = doc;
            _unitType = unitType;
        }

        public object Convert(object val, bool appendUnitSymbol = true)
        {
            if (val is double d || double.TryParse(val?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return MyUnit.ConvertFromApiToVisibleStringValue(d, _doc, _unitType, appendUnitSymbol);
            return val;
        }
    }
}
