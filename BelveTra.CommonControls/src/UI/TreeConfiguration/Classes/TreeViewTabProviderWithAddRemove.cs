/*
 * Tab provider whose add and remove commands pass the provider itself to weak actions supplied by
 * its owner, so the owner decides what adding or removing a tab does. Each command is created on
 * first read and can be replaced through its setter; the command parameter is ignored.
 */
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using System.Windows.Input;

namespace BelveTra.CommonControls.UI.TreeConfiguration.Classes
{
    public class TreeViewTabProviderWithAddRemove : TreeViewTabProviderBase
    {
        public WeakAction<TreeViewTabProviderWithAddRemove> AddTabAction { get; set; }
        public WeakAction<TreeViewTabProviderWithAddRemove> RemoveTabAction { get; set; }

        private ICommand _addTabCommand = null;
        public ICommand AddTabCommand
        {
            get 
            {
                if (_addTabCommand == null)
                {
                    _addTabCommand = new RelayCommand((param) => this.AddTab(param));
                }
                return _addTabCommand;
            }
            set { _addTabCommand = value; }
        }
        private ICommand _removeTabCommand = null;
        public ICommand RemoveTabCommand
        {
            get
            {
                if (_removeTabCommand == null)
                {
                    _removeTabCommand = new RelayCommand((param) => this.RemoveTab(param));
                }
                return _removeTabCommand;
            }
            set { _removeTabCommand = value; }
        }

        /// <summary>
        /// Either action may be null, and then its command does nothing.
        /// </summary>
        public TreeViewTabProviderWithAddRemove(WeakAction<TreeViewTabProviderWithAddRemove> addTabAction,
                                                WeakAction<TreeViewTabProviderWithAddRemove> removeTabAction)
        {
            this.AddTabAction = addTabAction;
            this.RemoveTabAction = removeTabAction;
        }

        private void AddTab(object o) 
        {
            this.AddTabAction?.Execute(this);
        }

        private void RemoveTab(object o) 
        {
            this.RemoveTabAction?.Execute(this);
        }
    }
}
