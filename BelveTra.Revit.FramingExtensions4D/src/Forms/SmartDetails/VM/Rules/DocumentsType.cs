namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    /// <summary>
    /// Documents searched for connected elements (see DocumentsTypeExtensions).
    /// </summary>
    public enum DocumentsType
    {
        CurrentDocument,
        LinkedDocuments,
        LikedAndCurrentDocuments,
    }
}
