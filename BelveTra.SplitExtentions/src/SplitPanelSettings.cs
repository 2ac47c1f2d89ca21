/*
 * Holds split-panel options that views can bind to, and stores them in an XML file in application
 * data. Each setter stores its value and then raises PropertyChanged with the property's name.
 * Open reads the file and falls back to a new instance with the backing-field defaults. Save
 * writes the current instance back to the same file name. Spacing has no value of its own until it
 * is first read or set; until then it takes DGL1.
 */
using BelveTra.SplitExtentions.Enums;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelveTra.SplitExtentions
{
    public class SplitPanelSettings : INotifyPropertyChanged
    {
        public SplitDirection SplitOrientation
        {
            get => _splitOrientation;
            // Like every setter here, this raises PropertyChanged on each assignment, even when
            // the new value equals the old one.
            set
            {
                _splitOrientation = value;
                OnPropertyChanged(nameof(SplitOrientation));
            }
        }

        public bool SplitBySegments
        {
            get => _splitBySegments;
            set
            {
                _splitBySegments = value;
                OnPropertyChanged(nameof(SplitBySegments));
            }
        }

        public SplitType SplitByType
        {
            get => _splitByType;
            set
            {
                _splitByType = value;
                OnPropertyChanged(nameof(SplitByType));
            }
        }
        public SpacingType StudSpacingType
        {
            get => _studSpacingType;
            set
            {
                _studSpacingType = value;
                OnPropertyChanged(nameof(StudSpacingType));
            }
        }

        /// <summary>
        /// Spacing between studs
        /// </summary>
        public double Spacing 
        {
            get
            {
                // -1 means Spacing was never set, so the first read copies DGL1 and keeps it. With
                // the defaults, Spacing reads 2; setting DGL1 to 3 afterwards leaves Spacing at 2.
                // This read raises no PropertyChanged. Assigning -1 again makes the next read copy
                // DGL1 afresh.
                if (_Spacing == -1)
                {
                    _Spacing = _dGL1;
                }

                return _Spacing;
            }
            set
            {
                _Spacing = value;

                OnPropertyChanged(nameof(Spacing));
            }
        }

        public double DGL1
        {
            get => _dGL1;
            set
            {
                _dGL1 = value;

                OnPropertyChanged(nameof(DGL1));
            }
        }

        public double DGR1
        {
            get => _dGR1;
            set
            {
                _dGR1 = value;
                OnPropertyChanged(nameof(DGR1));
            }
        }

        public bool SameStartEndOffset
        {
            get => _sameStartEndOffset;
            set
            {
                _sameStartEndOffset = value;
                OnPropertyChanged(nameof(SameStartEndOffset));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means that if the last subscriber is removed
            // between the null check and the call, the call still has a handler and cannot hit
            // null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region  Backing Fields
        private SplitDirection     _splitOrientation = SplitDirection.Vertical;
        private bool               _splitBySegments = false;
        private SplitType          _splitByType = SplitType.Panels;
        private SpacingType        _studSpacingType = SpacingType.Start;
        /// <summary>
        /// -1 marks Spacing as not yet set; see the Spacing getter.
        /// </summary>
        private double             _Spacing = -1;
        private double             _dGL1 = 2;
        private double             _dGR1 = 2;
        private bool               _sameStartEndOffset = false;
        #endregion

        [XmlIgnore]
        private static string FileName = "SplitPanelSettingsConfig.xml";

        public static SplitPanelSettings Open()
        {
            // The "as" cast yields null when the call returns null or an object of another type,
            // and both cases fall through to a new default instance.
            var settings = AppDomainUtils.ApplicationData.DeserializeXml(typeof(SplitPanelSettings), FileName) as SplitPanelSettings;
            if (settings == null)
            {
                settings = new SplitPanelSettings();
            }

            return settings;
        }

        public void Save()
        {
            // Uses the same file name that Open reads, so the values saved here are what the next
            // Open returns.
            AppDomainUtils.ApplicationData.SerializeXml(this, FileName);
        }
    }
}
