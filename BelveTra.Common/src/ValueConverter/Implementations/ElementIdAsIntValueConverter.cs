/*
 * Turns an ElementId into its integer value, and returns -1 for null input or for any value that
 * is not an ElementId.
 */
using BelveTra.Common.ValueConverter.Interfaces;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Common.ValueConverter.Implementations
{
    public class ElementIdAsIntValueConverter : IValueConverter<object, object>
    {
        public object Convert(object val, bool appendUnitSymbol = true)
        {
            try
            {
                if (val != null)
                {
                    // For a value that is not an ElementId, the as cast gives null and the
                    // exception that follows is caught, which leads to -1.
                    return (val as ElementId).IntegerValue;
                }
            }
            catch
            { }
            return -1;
        }


    }
}
