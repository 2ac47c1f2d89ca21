using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class OpeningUtilities
    {
        /// <summary>
        /// The host object a door, window or system opening is placed in; null for other elements.
        /// </summary>
        public static HostObject GetHostObjectFromOpening(this Element element)
        {
            if (element is FamilyInstance familyInstance) return familyInstance.Host as HostObject;
            if (element is Opening opening) return opening.Host as HostObject;
            return null;
        }
    }
}
