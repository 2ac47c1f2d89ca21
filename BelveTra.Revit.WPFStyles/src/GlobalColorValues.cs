/*
 * Public static fields that are not readonly, so any code may reassign a colour and later readers
 * see the new value. GetNotSchedulableFieldColor reads its field at call time.
 */
using System.Drawing;

namespace BelveTra.Revit.WPFStyles
{
    /// <summary>
    /// Back colours of the element browsers' grid cells, by what the cell holds.
    /// </summary>
    public static class GlobalColorValues
    {
        public static Color Color_readOnlyValue = Color.LightGray;
        public static Color Color_noParameter = Color.DarkGray;
        public static Color Color_sharedParameter = Color.LightCyan;
        public static Color Color_typeParameter = Color.LightYellow;
        public static Color Color_NotSchedulableField = Color.MistyRose;
        public static Color NotFilterableSchedulaleFieldColor = Color.Lavender;
        public static Color GroupingParameter = Color.Honeydew;
        public static Color ReadOnlyAndType = Color.Gainsboro;

        public static Color GetNotSchedulableFieldColor()
        {
            return Color_NotSchedulableField;
        }
    }
}
