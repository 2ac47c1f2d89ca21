namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    /// <summary>
    /// Cuts the members of a custom connection (CustomConnectionCutterDoubleCutSettingsFactory).
    /// </summary>
    public interface ICustomConnectionCutter
    {
        void Cut();
    }
}
