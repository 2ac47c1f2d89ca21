namespace BelveTra.Revit.Extentions.VB.PelreLiaSerialization
{
    /// <summary>Which further elements the element viewer collects with an element; none by default.</summary>
    public enum CollectElementsType
    {
        None,
    }
}
