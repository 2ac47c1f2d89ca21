/*
 * Chooses how a schedule template is applied: a real view template gets the view-template setter
 * followed by the framing layer filter, anything else gets the default setter.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Schedule
{
    public static class ScheduleTemplateSetterFactory
    {
        public static bool UseScheduleViewTemplatesForOtherTools = true;

        public static IScheduleTemplateSetter Create(Document doc, ViewSchedule template, bool countFromAllInstances = false)
        {
            // The static flag starts true, so this holds unless something clears it; a null
            // template or a non-template view still falls through to the default.
            if (GLOBAL_SETTINGS.IsSmartAssembliesTool || UseScheduleViewTemplatesForOtherTools) 
            {
                if (template?.IsTemplate ?? false)
                {
                    return new CompositeScheduleTemplateSetter(new IScheduleTemplateSetter[]
                    {
                    new ScheduleViewTemplateSetter(),
                    new FramingLayerFilterSetter()
                    });
                }
            }

            return new DefaultScheduleTemplateSetter(doc, countFromAllInstances);
        }
    }
}
