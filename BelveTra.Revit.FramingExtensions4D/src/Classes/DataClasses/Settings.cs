namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Coping settings the frame cutters share: each coping run writes its own name here.
    /// </summary>
    public static class Settings
    {
        public static Setting Setting_3 { get; } = new Setting_3v2();
    }

    public class Setting
    {
    }

    public class Setting_3v2 : Setting
    {
        public string CopeBeamingName { get; set; }
    }
}
