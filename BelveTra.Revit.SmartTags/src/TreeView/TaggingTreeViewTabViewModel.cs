/*
 * A tree tab view model pairing untyped Data with a caption. The factory fills Data with a nested
 * tab list, common settings or a TaggingDetails. Add and remove commands are created lazily on
 * first read and pass the tab's Rule to optional weak actions. Only top-level tabs from
 * CreateTabProviders get a Rule.
 */
#region USING
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using System.Windows.Input;
#endregion

namespace BelveTra.Revit.SmartTags.TreeView
{
    public class TaggingTreeViewTabViewModel : ViewModelBaseForDetails, ITreeViewTabProvider
    {
        private ICommand _addTabCommand;
        private ICommand _removeTabCommand;

        public TaggingTreeViewTabViewModel(object data, string displayName)
        {
            // Data is untyped, so consumers test it with "is" patterns to choose behaviour.
            Data = data;
            DisplayName = displayName;

            Initialize();
        }

        public object Data { get; set; }


        public string DisplayName { get; set; }
        public bool IsVisible { get; set; }
        public string TabInnerImage { get; set; }
        public string TabOutterImage { get; set; }
        public string TAG { get; set; }

        public bool ShowNotificationCircle { get; set; }

        public WeakAction<TaggingRule> AddTabAction { get; set; }
        public WeakAction<TaggingRule> RemoveTabAction { get; set; }

        public ICommand AddTabCommand
        {
            get
            {
                // Created on first read. If the setter assigns null, the next read creates a
                // default command again.
                if (_addTabCommand is null)
                {
                    _addTabCommand = new RelayCommandWithRS(param => AddTab(param));
                }

                return _addTabCommand;
            }

            set
            {
                _addTabCommand = value;
            }
        }

        public ICommand RemoveTabCommand
        {
            get
            {
                if (_removeTabCommand is null)
                {
                    _removeTabCommand = new RelayCommandWithRS(param => RemoveTab(param));
                }

                return _removeTabCommand;
            }

            set
            {
                _removeTabCommand = value;
            }
        }

        public TaggingRule Rule { get; set; }

        void AddTab(object o)
        {
            // The command parameter is ignored. Nothing happens when no action is set, and Rule is
            // null on inner tabs.
            AddTabAction?.Execute(Rule);
        }

        void RemoveTab(object o)
        {
            RemoveTabAction?.Execute(Rule);
        }

        private void Initialize()
        {
            // New tabs start visible, while the notification circle stays off unless it is set.
            IsVisible = true;
        }
    }
}
