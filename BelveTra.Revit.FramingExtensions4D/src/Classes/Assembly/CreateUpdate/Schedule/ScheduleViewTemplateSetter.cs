/*
 * Assigns the template to the schedule only when both exist and the template is a real view
 * template; any error is swallowed and leaves the schedule as it was.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Schedule
{
    public class ScheduleViewTemplateSetter : IScheduleTemplateSetter
    {
        public void Apply(ViewSchedule template, ViewSchedule schedule)
        {
            try
            {
                if (schedule != null)
                {
                    if (template?.IsTemplate ?? false)
                    {
                        schedule.ViewTemplateId = template.Id;
                    }
                }
            }
            catch { }
        }
    }
}
