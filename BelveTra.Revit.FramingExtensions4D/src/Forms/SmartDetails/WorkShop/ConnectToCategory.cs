namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    /// <summary>
    /// What a connection rule connects to (Faces is migrated to TopAndBottomFaces on StructuralFraming).
    /// </summary>
    public enum ConnectToCategory
    {
        StructuralFraming,
        Faces,
    }
}
