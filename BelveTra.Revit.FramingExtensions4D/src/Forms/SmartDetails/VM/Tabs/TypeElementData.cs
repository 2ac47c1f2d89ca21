/*
 * Holds the settings of one detail tab for data binding. Setting DisplayHeaderName or
 * IsEnabledYSideOffset goes through OnPropertyChanged, which raises PropertyChanged and then calls
 * the overridable PropertyChangedMY hook. Every instance property except LocationName is marked
 * XmlIgnore, so XML serialization keeps only the location.
 */
using Ac.Mui;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
{
    /// <summary>
    /// Детал мәлүмәтләре класс
    /// </summary>
    public class TypeElementData : INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Static, so one flag is shared by every instance rather than kept per tab.
        /// </summary>
        [XmlIgnore]
        public static bool clickedInsertButton = false;

        bool _isEnabledYSideOffset = false;
        /// <summary>
        /// The header text is looked up with the "labelDetail" key when the object is constructed.
        /// </summary>
        string displayHeaderName = Localization.GetString("labelDetail");
        string displayImage = "";
        string displayImageSecondary = "";
        /// <summary>
        /// Starts as "Top" and is the only instance property written by XML serialization.
        /// </summary>
        string _locationName = "Top";

        public TypeElementData() { }

        [XmlIgnore]
        public bool IsEnabledYSideOffset { get { return _isEnabledYSideOffset; } set { _isEnabledYSideOffset = value; OnPropertyChanged("IsEnabledYSideOffset"); } }

        [XmlIgnore]
        public string DisplayHeaderName { get { return displayHeaderName; } set { displayHeaderName = value; OnPropertyChanged("DisplayHeaderName"); } }
        /// <summary>
        /// Unlike the header, this setter raises no PropertyChanged, so a bound view is not told of
        /// a new image.
        /// </summary>
        [XmlIgnore]
        public string DisplayImage { get { return displayImage; } set { displayImage = value; } }
        [XmlIgnore]
        public string DisplayImageSecondary { get { return displayImageSecondary; } set { displayImageSecondary = value; } }
        public string LocationName { get { return _locationName; } set { _locationName = value; } }

        #endregion

        #region Methods

        public static bool IsInt32(double value)
        {
            // The cast drops the fraction, so 3.0 passes and 3.5 fails because (int)3.5 is 3.
            return value == (int)value && value >= int.MinValue && value <= int.MaxValue;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local means the null check and the call use the same
            // subscriber list.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }

            // Runs after the event whether or not anyone subscribed, so subclasses see every
            // notification.
            PropertyChangedMY(this, new PropertyChangedEventArgs(name));

        }

        public virtual void PropertyChangedMY(object sender, PropertyChangedEventArgs e)
        {
        }
        #endregion



    }
}
