using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Schedule
{
    /// <summary>
    /// Applies a schedule template (or, without one, the schedule's own settings) to a schedule.
    /// </summary>
    public interface IScheduleTemplateSetter
    {
        void Apply(ViewSchedule template, ViewSchedule schedule);
    }
}
