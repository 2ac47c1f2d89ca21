/*
 * Holds two lists of element entries for combobox binding and raises PropertyChanged whenever
 * either list is replaced. Changing items inside an existing list raises no notification; only
 * assigning a new list does.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs
    {
    public class DetailSettingsTypesComboboxSource : INotifyPropertyChanged
        {
        /// <summary>
        /// XmlIgnore leaves this list out of XML, so a deserialized object keeps the empty list
        /// from its field initializer.
        /// </summary>
        [XmlIgnore]
        public List<ElementAndIdAndName> AllStructuralTypes
            {
            get => _allStructuralTypes;
            set
                {
                _allStructuralTypes = value;
                OnPropertyChanged(nameof(AllStructuralTypes));
                }
            }

        [XmlIgnore]
        public List<ElementAndIdAndName> LineBasedTypes
            {
            get => _lineBasedTypes;
            set
                {
                _lineBasedTypes = value;
                OnPropertyChanged(nameof(LineBasedTypes));
                }
            }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters pass nameof explicitly, so CallerMemberName supplies the name only when a
        /// caller omits it.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Both lists start empty, so the getters return a non-null list unless a setter assigns
        /// null.
        /// </summary>
        List<ElementAndIdAndName> _allStructuralTypes = new List<ElementAndIdAndName>();
        List<ElementAndIdAndName> _lineBasedTypes = new List<ElementAndIdAndName>();
        }
    }
