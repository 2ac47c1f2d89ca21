/*
 * Rebuilds a schedule's fields, filters and sorting from a template schedule, or from the schedule
 * itself when no template is given. When there is a template, it then copies the template's
 * itemizing, grand-total, linked-file, view-template and text-type settings. A filter on the
 * "Framing Layer" column is added from the layer type of the target schedule. Every step runs
 * inside catch blocks that discard exceptions, so a failing step is skipped or ends the method
 * without notice.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.Migrate2013.Schedules;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Schedule {
  public class DefaultScheduleTemplateSetter : IScheduleTemplateSetter {
    private Document doc;
    private bool countFromAllInstances = false;

    public DefaultScheduleTemplateSetter(Document doc, bool countFromAllInstances = false) {
      this.doc = doc;
      this.countFromAllInstances = countFromAllInstances;
    }

    public void Apply(ViewSchedule template, ViewSchedule schedule) {
      try {
        // 1. Get all schedulefields such as SchedulableField used in the source schedule
        List<ScheduleField> fields = template == null ? schedule.GetExistingScheduleFields() : template.GetExistingScheduleFields();
        List<ScheduleFieldExtended> filters = template == null ? schedule.GetScheduleFiltersExtended() : template.GetScheduleFiltersExtended();

        try {
          // The layer filter is added only when the source has a column headed exactly "Framing
          // Layer" and the target's layer type is not INVALID; the filter compares that column
          // with the layer type's description.
          var layerField = fields.FirstOrDefault(x => x.ColumnHeading == "Framing Layer");
          if (layerField != null) {
            FrameLayerType layerType = AssemblyViewConfigItem.GetLayerType(schedule);
            if (layerType != FrameLayerType.INVALID) {
              filters.Add(new ScheduleFieldExtended(
                  new ScheduleFilter(layerField.FieldId, ScheduleFilterType.Equal, layerType.GetDescription()), layerField));
            }
          }
        }
        catch {

        }

        List<ScheduleSortGroupFieldExtended> sortFields = template.GetScheduleSortFiledsExtended();

        ScheduleManager smng = new ScheduleManager();

        // Clearing happens only with a template; without one the schedule keeps its own fields,
        // filters and sort groups, and the calls below work on the lists read from it.
        if (template != null) {
          schedule.Definition.ClearFields();
          schedule.Definition.ClearFilters();
          schedule.Definition.ClearSortGroupFields();  
        }

        List<ScheduleFieldId> visibleFields = new List<ScheduleFieldId>();

        visibleFields = smng.AddFieldsSmartWalls(schedule, doc, fields, countFromAllInstances, template == null);

        smng.SetFilters(schedule, filters);

        smng.SetSort(schedule, sortFields);

        // These definition flags are copied in one try block, so if one assignment throws, the
        // flags after it keep their previous values.
        if (template != null) {
          try {
            schedule.Definition.IsItemized = template.Definition.IsItemized;
            schedule.Definition.ShowGrandTotal = template.Definition.ShowGrandTotal;
            schedule.Definition.ShowGrandTotalCount = template.Definition.ShowGrandTotalCount;
            schedule.Definition.ShowGrandTotalTitle = template.Definition.ShowGrandTotalTitle;
            schedule.Definition.IncludeLinkedFiles = template.Definition.IncludeLinkedFiles;
          } catch { }
          
          if (schedule.ViewTemplateId != template.ViewTemplateId) {
            schedule.ViewTemplateId = template.ViewTemplateId;
          }

          try {
            schedule.BodyTextTypeId = template.BodyTextTypeId;
            schedule.HeaderTextTypeId = template.HeaderTextTypeId;
            schedule.TitleTextTypeId = template.TitleTextTypeId;
          } catch { }
        }
      }
      catch {
      }
    }
  }
}
