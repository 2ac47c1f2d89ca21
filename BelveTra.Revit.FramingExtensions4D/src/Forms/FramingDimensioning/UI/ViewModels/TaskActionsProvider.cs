using System.Collections.Generic;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Revit.FramingDimensioning.Common.Executors;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels
{
    /// <summary>
    /// Hands the task actions of a floating panel to its AsyncMainViewModel.
    /// </summary>
    public class TaskActionsProvider : QuickProvider<IEnumerable<TaskAction>>
    {
        public TaskActionsProvider(IEnumerable<TaskAction> taskActions) : base(taskActions)
        {
        }
    }
}
