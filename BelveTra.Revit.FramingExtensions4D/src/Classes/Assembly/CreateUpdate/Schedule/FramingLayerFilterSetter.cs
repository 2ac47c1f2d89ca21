/*
 * Narrows a schedule made from a template to one framing layer: it finds the template's Framing
 * Layer column, reads the layer type of the target schedule, and adds a Contains filter on that
 * column with the layer's description. Errors are swallowed at each step, so a failure leaves the
 * schedule without the layer filter instead of stopping the caller.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Schedule
{
    public class FramingLayerFilterSetter : IScheduleTemplateSetter
    {
        public void Apply(ViewSchedule template, ViewSchedule schedule)
        {
            try
            {
                List<ScheduleFilter> additionalFilters = new List<ScheduleFilter>();

                try
                {
                    // The column is matched by its exact heading text in the template, so a
                    // renamed heading means no filter is added.
                    ScheduleField framingLayerField = ScheduleUtils.GetExistingScheduleFields(template)
                        .FirstOrDefault(x => x.ColumnHeading == "Framing Layer");

                    if (framingLayerField != null)
                    {
                        var layerName = AssemblyViewConfigItem.GetLayerType(schedule);
                        // INVALID means no filter is added, and SetFilters then does nothing
                        // because the list is empty.
                        if (layerName != BelveTra.Revit.FramingExtensions4D.Frame.Layers.FrameLayerType.INVALID)
                        {
                            additionalFilters.Add(new ScheduleFilter(
                                framingLayerField.FieldId,
                                ScheduleFilterType.Contains,
                                layerName.GetDescription()));
                        }
                    }
                }
                catch { }

                SetFilters(schedule, additionalFilters);
            }
            catch { }
        }

        private void SetFilters(ViewSchedule schedule, List<ScheduleFilter> additionalFilters)
        {
            try
            {
                if (schedule != null && additionalFilters?.Any() == true)
                {
                    DocumentRefreshUtils.RegenerateDocument(schedule.Document);

                    List<ScheduleFilter> filters = schedule.Definition.GetFilters().ToList();

                    foreach (var additionalFilter in additionalFilters)
                    {
                        // A filter already on the same field is replaced, not stacked: [Mark
                        // equals A, layer contains X] plus layer contains Y becomes [Mark equals
                        // A, layer contains Y].
                        filters.RemoveAll(existing => existing.FieldId == additionalFilter.FieldId);

                        filters.Add(additionalFilter);
                    }

                    schedule.Definition.SetFilters(filters);
                }
            }
            catch { }
        }
    }
}
