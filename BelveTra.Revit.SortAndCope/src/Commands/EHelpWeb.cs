namespace BelveTra.Revit.SortAndCope.Commands
{
    /// <summary>
    /// The help page of the commands, handed to the application domain settings by Core.
    /// </summary>
    public static class EHelpWeb
    {
        public static string GetHelpURL()
        {
            return CurrentComponent.Component.Parameters.GetValue("HelpUrl");
        }
    }
}
