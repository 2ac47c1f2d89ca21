namespace BelveTra.Revit.FramingExtensions4D.Forms.CncExporter.DataClasses
{
    /// <summary>
    /// Replaces a hosted detail's CNC command by another, kept in CncConfig.CncCommandOverrides.
    /// </summary>
    public class CncCommandOverride
    {
        public string FromCommand;
        public string ToCommand;
    }
}
