/*
 * Disposable view-model contract that exposes a settable title and creates a sequence of task
 * actions.
 */
namespace BelveTra.Revit.FramingDimensioning.Plugin.Providers
{
    using BelveTra.Revit.FramingDimensioning.Common.Executors;
    using System;
    using System.Collections.Generic;

    public interface IMovableMenuViewMainVM : IDisposable
    {
        string Title { get; set; }

        IEnumerable<TaskAction> CreateTaskActions();
    }
}
