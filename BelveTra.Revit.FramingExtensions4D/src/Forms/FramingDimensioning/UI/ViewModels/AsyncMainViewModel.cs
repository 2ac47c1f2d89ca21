/*
 * Shows a grouped list of task actions and runs a chosen one through an executor that reports back
 * through a callback. The task list is fetched once from the provider when the view model is
 * built. It is wrapped in its default collection view and grouped by each item's Group property.
 * IsExecuting is raised before a task is handed to the executor and cleared by the completion
 * callback, whatever the result.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.Common.Executors;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Services;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels
{
    public class AsyncMainViewModel : ViewModelBaseForDetails
    {
        private IExecutor _asyncExecutor;
        private IProvider<IEnumerable<TaskAction>> _tasksProvider;

        private TaskAction _selectedTask;
        private ActiveViewFocuser _focuser;

        private bool _isExecuting;

        public AsyncMainViewModel(IExecutor asyncExecutor, IProvider<IEnumerable<TaskAction>> tasksProvider)
        {
            _asyncExecutor = asyncExecutor;
            _tasksProvider = tasksProvider;

            _focuser = new ActiveViewFocuser();

            Initialize();
        }

        public ICollectionView Tasks { get; set; }

        public bool IsExecuting
        {
            get { return _isExecuting; }
            set {
                _isExecuting = value;
                OnPropertyChanged("IsExecuting"); }
        }

        public RelayCommand TaskCommand { get; private set; }

        private void ExecuteTaskCommand(TaskAction taskAction)
        {
            IsExecuting = true;

            _asyncExecutor.Execute(taskAction.Execute, ExecutingFinished);
        }

        /// <summary>
        /// Continues after a view focusing step. On success the task is run as in
        /// ExecuteTaskCommand; otherwise the completion callback is invoked directly, so
        /// IsExecuting still returns to false.
        /// </summary>
        private void ViewFocusingFinished(bool success, TaskAction taskAction)
        {
            if (success)
            {
                _asyncExecutor.Execute(taskAction.Execute, ExecutingFinished);
            }
            else
            {
                ExecutingFinished(success);
            }
        }

        /// <summary>
        /// The success flag is not inspected, so a failed run clears IsExecuting the same way as a
        /// successful one.
        /// </summary>
        private void ExecutingFinished(bool success)
        {
            IsExecuting = false;
        }

        private void Initialize()
        {
            InitializeCommands();
            InitializeCollection();
        }

        private void InitializeCommands()
        {
            TaskCommand = new RelayCommand<TaskAction>(ExecuteTaskCommand);
        }

        private void InitializeCollection()
        {
            Tasks = CollectionViewSource.GetDefaultView(_tasksProvider.Provide());
            Tasks.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
        }
    }
}
