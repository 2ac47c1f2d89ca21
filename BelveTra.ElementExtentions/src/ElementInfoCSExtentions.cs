using Autodesk.Revit.DB;

namespace BelveTra.ElementExtentions
{
    /// <summary>
    /// ElementInfoCS lookups called on the element itself.
    /// </summary>
    public static class ElementInfoCSExtentions
    {
        public static Level GetLevelByElementInfoCS(this Element element) => ElementInfoCS.GetLevelByElementInfoCS(element);

        public static Element GetHostElement(this Element element) => ElementInfoCS.GetHostElement(element);
    }
}
