namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    /// <summary>
    /// How an assembly schedule counts: per assembly instance, or per assembly type.
    /// </summary>
    public enum ScheduleCountType
    {
        ByAssemblyInstance,
        ByAssemblyType
    }
}
