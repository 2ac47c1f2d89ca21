/*
 * Describes one tree node for data binding: its name, an image resource, visibility, text width, a
 * collection of tab providers and an untyped Data slot. Setting Name, ImageResourceName, IsVisible
 * or TextBlockWidth raises PropertyChanged through OnPropertyChanged, so bound views update.
 * Either constructor leaves TabsProvider assigned, and the short one assigns a new empty
 * collection.
 */
using System.ComponentModel;
using System.Windows.Controls;
using BelveTra.CommonControls.UI.TreeConfiguration.Classes.Interfaces;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.CommonControls.UI.TreeConfiguration.Classes
{
    public class TreeViewNodeProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Public field rather than property, so assigning it raises no change event; it is "" by
        /// default through the longer constructor and null through the single-argument one.
        /// </summary>
        public string TAG;

        private string _name;

        private string _imageResourceName;

        private bool _showNotificationCircle = false;

        private bool _isVisible = true;

        private int _textBlockWidth = 150;

        public bool ShowNotificationCircle
        {
            get => _showNotificationCircle;
            set => _showNotificationCircle = value;
        }

        public object Data { get; set; }

        public object VisibilitySettings { get; set; }

        public int TextBlockWidth
        {
            get => _textBlockWidth;
            set
            {
                _textBlockWidth = value;
                OnPropertyChanged("TextBlockWidth");
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public string ImageResourceName
        {
            get => _imageResourceName;
            set
            {
                _imageResourceName = value;
                OnPropertyChanged("ImageResourceName");
            }
        }

        public ObservableCollectionEx<ITreeViewTabProvider> TabsProvider { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Runs the single-argument constructor first, so the empty collection it creates is then
        /// replaced by tabsProvider; passing null leaves TabsProvider null.
        /// </summary>
        public TreeViewNodeProvider(string name, ObservableCollectionEx<ITreeViewTabProvider> tabsProvider, string tag = "") : this(name)
        {
            TAG = tag;
            TabsProvider = tabsProvider;
        }

        public TreeViewNodeProvider(string name)
        {
            // Writes the field, not Name, so construction raises no PropertyChanged.
            _name = name;
            TabsProvider = new ObservableCollectionEx<ITreeViewTabProvider>();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            // The local copy keeps a handler removed between the null check and the call from
            // causing a null invocation.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
