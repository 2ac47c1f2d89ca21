using System.Collections.Generic;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.Common.Executors;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels
{
    /// <summary>
    /// Hands the task actions of a floating panel to its AsyncMainViewModel.
    /// </summary>
    public class TaskActionsProvider : IProvider<IEnumerable<TaskAction>>
    {
        private readonly IEnumerable<TaskAction> _taskActions;

        public TaskActionsProvider(IEnumerable<TaskAction> taskActions)
        {
            _taskActions = taskActions;
        }

        public IEnumerable<TaskAction> Provide()
        {
            return _taskActions;
        }
    }
}
