using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Sill layouts offered in the opening configuration, as OpeningHeaderTypeUtils does for
    /// headers.
    /// </summary>
    public static class OpeningSillTypeUtils
    {
        public static bool IsCustomSill(this OpeningSillType sillType)
        {
            return sillType == OpeningSillType.CustomSillType;
        }

        /// <summary>
        /// Every sill layout is offered; the custom one is always allowed.
        /// </summary>
        public static bool IsConfigurationAllowed(this OpeningSillType sillType)
        {
            return Enum.IsDefined(typeof(OpeningSillType), sillType);
        }

        /// <summary>
        /// CustomSillType comes first, then the layouts in declaration order.
        /// </summary>
        public static List<OpeningSillType> GetOpeningSillTypes()
        {
            var result = new List<OpeningSillType>();
            foreach (OpeningSillType v in Enum.GetValues(typeof(OpeningSillType)))
            {
                result.Add(v);
            }
            result.RemoveAll(x => x == OpeningSillType.CustomSillType);
            result.Insert(0, OpeningSillType.CustomSillType);
            return result;
        }
    }
}
