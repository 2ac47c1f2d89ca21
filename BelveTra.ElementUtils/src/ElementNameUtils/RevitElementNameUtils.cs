/*
 * Tests whether a name contains any character from a fixed array of characters that Revit element
 * names are checked against.
 */
namespace BelveTra.ElementUtils.ElementNameUtils
{
    public static class RevitElementNameUtils
    {
        public readonly static char[] InvalidRevitElementNameCharacters = { '\\', ':', '{', '}', '[', ']', '|', ';', '<', '>', '?', '\'', '~' };

        public static bool IsContainingInvalidRevitNameCharacters(this string name)
        {
            // For a null name the lifted comparison null >= 0 is false, so null returns false
            // instead of throwing.
            return name?.IndexOfAny(InvalidRevitElementNameCharacters) >= 0;
        }
    }
}
