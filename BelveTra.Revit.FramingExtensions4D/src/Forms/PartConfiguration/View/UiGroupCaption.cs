
/*
 * Holds caption text and image path strings for a UI group, each exposed as a plain property over
 * a private field. Every property carries XmlIgnore, so the XML serializer writes none of them.
 * OnPropertyChanged lets derived code raise change notifications.
 */
using System.ComponentModel;
using System.Xml.Serialization;


namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View {
    public class UiGroupCaption : INotifyPropertyChanged {
        [XmlIgnore]
        public string DisplayName {
            get => _displayName;
            set => _displayName = value;
        }
        [XmlIgnore]
        public string ProfileDisplayName {
            get => _profileDisplayName;
            set => _profileDisplayName = value;
        }


        [XmlIgnore]
        public string DisplayImage {
            get => _displayImage;
            set => _displayImage = value;
        }
        [XmlIgnore]
        public string DisplayImageSecondary {
            get => _displayImageSecondary;
            set => _displayImageSecondary = value;
        }

        /// <summary>
        /// All backing fields start as empty strings, so a new instance never returns null from its
        /// getters.
        /// </summary>
        string _displayName = "";
        string _displayImage = "";
        string _displayImageSecondary = "";


        string _profileDisplayName = string.Empty;



        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged ( string name ) {
            // Copying the delegate to a local first keeps a subscriber removed on another thread,
            // between the check and the call, from causing a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this , new PropertyChangedEventArgs( name ));
            }
        }
    }
}
