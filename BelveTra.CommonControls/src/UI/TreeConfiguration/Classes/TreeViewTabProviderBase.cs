/*
 * Base implementation of ITreeViewTabProvider that stores a tab's labels, tag, three image
 * strings, visibility flags and an untyped Data slot. Of these, only the three image setters raise
 * PropertyChanged. Subclasses can raise notifications for their own properties through the
 * protected OnPropertyChanged.
 */
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using System.ComponentModel;

namespace BelveTra.CommonControls.UI.TreeConfiguration.Classes
{
    public class TreeViewTabProviderBase : ITreeViewTabProvider, INotifyPropertyChanged
    {
        public bool ShowNotificationCircle
        {
            get => _showNotificationCircle;
            set => _showNotificationCircle = value;
        }

        public string TAG { get; set; }

        public string DisplayName { get; set; }

        public string GroupBoxDisplayName { get; set; }

        public bool IsVisible
        {
            get => _isVisible;
            set => _isVisible = value;
        }

        private bool _showNotificationCircle = false;
        private bool _isVisible = true;

        /// <summary>
        /// The image strings start empty rather than null, so readers get "" until a value is
        /// assigned.
        /// </summary>
        private string _tabInnerImage = "";

        public string TabInnerImage
        {
            get => _tabInnerImage;
            set 
            { 
                _tabInnerImage = value;
                OnPropertyChanged("TabInnerImage");
            }
        }


        private string _tabOutterImage = "";

        public string TabOutterImage
        {
            get => _tabOutterImage;
            set
            { 
                _tabOutterImage = value;
                OnPropertyChanged("TabOutterImage");
            }
        }


        private string _tabOutterToolTipImage = "";

        public string TabOutterToolTipImage
        {
            get => _tabOutterToolTipImage;
            set
            { 
                _tabOutterToolTipImage = value;
                OnPropertyChanged("TabOutterToolTipImage");
            }
        }


        /// <summary>
        /// Starts true, as _isVisible does, and changing it raises no notification.
        /// </summary>
        private bool _tabOutterImageVisible = true;

        public bool TabOutterImageVisible
        {
            get => _tabOutterImageVisible;
            set => _tabOutterImageVisible = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local before the null check, so an unsubscribe between check and
        /// call cannot cause a null invocation; protected here, unlike the public method on
        /// TreeViewNodeProvider.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }

        public object Data { get; set; }
    }
}
