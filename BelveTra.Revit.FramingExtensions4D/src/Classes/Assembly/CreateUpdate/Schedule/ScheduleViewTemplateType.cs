namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Schedule
{
    /// <summary>
    /// What a schedule entry of a workshop configuration picks: a schedule instance to copy, or a schedule view template
    /// for single-category or multi-category schedules.
    /// </summary>
    public enum ScheduleViewTemplateType
    {
        ScheduleInstance,
        Single,
        Multi,
    }
}
