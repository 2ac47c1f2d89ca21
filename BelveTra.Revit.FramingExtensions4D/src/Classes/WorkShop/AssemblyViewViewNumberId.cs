namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// Tells apart views of one type and layer in a workshop configuration (One is the first). A 3D
    /// view item makes its number plus one copies.
    /// </summary>
    public enum AssemblyViewViewNumberId
    {
        One,
        Two,
        Three,
        Four,
        Five
    }
}
