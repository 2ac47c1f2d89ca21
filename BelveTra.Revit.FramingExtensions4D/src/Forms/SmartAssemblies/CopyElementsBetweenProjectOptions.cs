namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>What copying standards from the template does with a project element of the same name.</summary>
    public enum CopyElementsBetweenProjectOptions
    {
        DoNotOverwriteExisting,
        RenameExisting,
        DeleteExisting
    }
}
