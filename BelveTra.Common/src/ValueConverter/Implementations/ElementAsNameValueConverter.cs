/*
 * Turns a Revit Element into its Name. Null input, any other kind of value, or a Name lookup that
 * throws all give an empty string.
 */
using BelveTra.Common.ValueConverter.Interfaces;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Common.ValueConverter.Implementations
{
    public class ElementAsNameValueConverter : IValueConverter<object, object>
    {
        public object Convert(object val, bool appendUnitSymbol = true)
        {
            try
            {
                if (val != null)
                {
                    // The as cast gives null for a value that is not an Element instead of
                    // throwing, so that value drops to the empty fallback.
                    Element element = val as Element;
                    if (element != null)
                    {
                        return element.Name;
                    }
                }
            }
            catch
            { }
            return "";
        }
    }
}
