/*
 * Holds one parameter list entry as a GUID string and a name. Assigning GUID runs a callback
 * shared by all instances and then the host notification. The two-argument constructor writes the
 * fields directly, so it triggers neither.
 */
using System;
using System.ComponentModel;
using BelveTra.Revit.FramingExtensions4D.Properties;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM
{
    /// <summary>
    /// Элемент списка параметров - название и гуид
    /// </summary>
    public partial class GuidAndName : INotifyPropertyChanged
    {
        private string _GUID;
        private string _name;
        [XmlIgnore()]
        public static Action DoOnChangedGUID { get; set; }

        public string Name {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// XmlSerializer sets GUID through this public setter, so loading saved settings also runs
        /// the callback and the host notification.
        /// </summary>
        public string GUID {
            get { return this._GUID; }
            set { 
                this._GUID = value;
                if (DoOnChangedGUID != null)
                {
                    DoOnChangedGUID();
                }
                // If no other part of the class implements NotifyHost, the compiler removes this
                // call.
                NotifyHost();
            }
        }
        public GuidAndName()
        {
        }

        public GuidAndName(string guid, string name)
        {
            this._GUID = guid;
            this._name = name;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Tells the hosting view configuration item (GuidAndName.Host.cs) that the GUID changed.</summary>
        partial void NotifyHost();
    }
}
