/*
 * Adds an IsExternal check to AdditionalHorizontalElementType, true only for
 * AddedAsExternalElement.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement
{
    public static class AdditionalHorizontalElementTypeExtensions
    {
        public static bool IsExternal(this AdditionalHorizontalElementType enu)
        {
            return enu == AdditionalHorizontalElementType.AddedAsExternalElement;
        }
    }
}
