/*
 * Holds four dimensioning switches for rebar bars and reports each change to a bound view through
 * INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// Rebar dimensioning options common to the bar kinds: the directions dimensioned and whether
    /// the host element's faces are included in the dimensions.
    /// </summary>
    public class RebarsBarDimensioningSettings : INotifyPropertyChanged
    {
        private bool _horizontal;
        private bool _vertical;
        private bool _includeHostElementFaces;
        /// <summary>
        /// Says whether the include-faces option can be changed. It is kept apart from
        /// IncludeHostElementFaces, so turning it off leaves that value as it was.
        /// </summary>
        private bool _includeHostElementFacesEnabled;

        /// <summary>
        /// Each setter raises PropertyChanged even when the new value equals the old one, so a
        /// binding may refresh without a real change.
        /// </summary>
        public bool Horizontal
        {
            get => _horizontal;
            set
            {
                _horizontal = value;
                OnPropertyChanged("Horizontal");
            }
        }

        public bool Vertical
        {
            get => _vertical;
            set
            {
                _vertical = value;
                OnPropertyChanged("Vertical");
            }
        }

        public bool IncludeHostElementFaces
        {
            get => _includeHostElementFaces;
            set
            {
                _includeHostElementFaces = value;
                OnPropertyChanged("IncludeHostElementFaces");
            }
        }

        public bool IncludeHostElementFacesEnabled
        {
            get => _includeHostElementFacesEnabled;
            set
            {
                _includeHostElementFacesEnabled = value;
                OnPropertyChanged("IncludeHostElementFacesEnabled");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so that other code can make bindings read a property again; with no handler
        /// attached it does nothing.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
