/*
 * Applies a fixed sequence of schedule template setters to the same template and schedule, in the
 * order they were passed to the constructor.
 */
using Autodesk.Revit.DB;

using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.Migrate2013.Schedules;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;

using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Schedule {
  public class CompositeScheduleTemplateSetter : IScheduleTemplateSetter {
    private readonly IEnumerable<IScheduleTemplateSetter> _templateSetters;

    public CompositeScheduleTemplateSetter(params IScheduleTemplateSetter[] templateSetters) {
      _templateSetters = templateSetters;
    }
    /// <summary>
    /// The try surrounds the whole loop, so an exception from one setter is swallowed and the
    /// setters after it do not run.
    /// </summary>
    public void Apply(ViewSchedule template, ViewSchedule schedule) {
      try {
        foreach (IScheduleTemplateSetter setter in _templateSetters) {
          setter.Apply(template, schedule);
        }
      }
      catch {
      }
    }
  }
}
