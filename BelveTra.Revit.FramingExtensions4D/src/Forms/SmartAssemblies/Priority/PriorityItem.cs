/*
 * Holds the row items for priority-ordered lists of dimensionable item types, and supplies a list
 * of parameter choices for them. PriorityItem pairs an integer priority with a payload.
 * PriorityItemOnOff adds an on/off flag, note and quantity options, a suffix parameter and a
 * display name, and raises PropertyChanged so bound UI refreshes. Its computed flags parse Item's
 * text as a DimensionableItemType to decide what is valid or enabled. The static class A builds
 * the sorted parameter list from fixed built-ins plus the shared parameters of the current
 * document.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.BIM;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.Priority {
    /// <summary>
    /// The public parameterless constructor and settable properties let XmlSerializer rebuild
    /// instances; the two-argument constructor is the normal code path.
    /// </summary>
    public class PriorityItem<T> {
        int _priority = 0;
        T _item;
        public int Priority { get { return _priority; } set { _priority = value; } }
        public T Item { get { return _item; } set { _item = value; } }

        public PriorityItem() { }

        public PriorityItem(int priority, T item) {
            _priority = priority;
            _item = item;
        }
    }

    public class PriorityItemOnOff<T> : PriorityItem<T>, INotifyPropertyChanged {
        private bool _onOff;
        /// <summary>
        /// Serialized as xml:space="preserve" so whitespace in element text survives an XML round
        /// trip.
        /// </summary>
        [XmlAttribute(AttributeName = "xml:space", Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string Space = "preserve";
        private bool _isSelected = false;

        private bool _isEnabled = true;
        private bool _createDimensionWithSingleHostSideReference;
        private string _dimensionName;

        public bool OnOff {
            get {
                return _onOff;
            }

            // Raising IsShortDimensionEnabled here lets bindings recompute it, since its getter
            // reads OnOff.
            set {
                _onOff = value;
                OnPropertyChanged("OnOff");
                OnPropertyChanged("CreateDimensionWithSingleHostSideReference");
                OnPropertyChanged("IsShortDimensionEnabled");
            }
        }
        /// <summary>
        /// UI-only state, left out of the saved XML.
        /// </summary>
        [XmlIgnore]
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; OnPropertyChanged("IsSelected"); } }
        [XmlIgnore]
        public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; } }

        [XmlIgnore]
        public bool IsValidForParameters {
            // Parses Item's text as a DimensionableItemType. For example, Item =
            // DimensionableItemType.Rebar gives "Rebar", which parses and returns true. Other
            // types return true only if they are an opening or closed-loop hole and
            // CreateDimensionWithSingleHostSideReference is true. Text that is not a type name, or
            // a null Item, throws, and the catch returns true.
            get {
                try {
                    var itemType = (DimensionableItemType)Enum.Parse(typeof(DimensionableItemType), Item.ToString());
                    switch (itemType) {
                        case DimensionableItemType.HostedElements:
                        case DimensionableItemType.Rebar:
                        case DimensionableItemType.TotalDimenison:
                        case DimensionableItemType.HostedSteelElements:
                            return true;
                        default:
                            if (DimensionableItemTypeUtils.IsOpeningOrClosedLoopHole(itemType) && CreateDimensionWithSingleHostSideReference) {
                                return true;
                            }
                            else {
                                return false;
                            }
                    }
                }
                catch {
                    return true;
                }
            }
        }
        [XmlIgnore]
        public bool IsTextNoteQuantityEnabled {
            get {
                // True for every type except SmartDimensions, and also when Item's text does not
                // parse.
                try { var itemType = (DimensionableItemType)Enum.Parse(typeof(DimensionableItemType), Item.ToString()); return itemType != DimensionableItemType.SmartDimensions; }
                catch { return true; }
            }
        }

        /// <summary>
        /// Starts as the INVALID parameter, so Suffix is never null unless a caller assigns null.
        /// </summary>
        private CustomBuiltinParameterItem suffix = new CustomBuiltinParameterItem(CustomBuiltInParameters.INVALID);

        public CustomBuiltinParameterItem Suffix {
            get { return suffix; }
            set { suffix = value; }
        }
        private bool _createNote = true;

        public bool CreateNote { get { return _createNote; } set { _createNote = value; OnPropertyChanged("CreateNote"); } }
        private bool _quantity = true;

        public bool Quantity { get { return _quantity; } set { _quantity = value; OnPropertyChanged("Quantity"); } }

        public string DimensionName {
            get {
                // Lazy and cached: the first read fills the name from Item's multilanguage string.
                // Later changes to Item don't refresh it, but assigning null makes the next read
                // recompute it.
                if(_dimensionName == null) {
                    _dimensionName = MultilangEnumerationConv.GetMultilanguageString(Item);
                }
                return _dimensionName;
            }

            set {
                _dimensionName = value;
            }
        }


        public bool CreateDimensionWithSingleHostSideReference {
            get {
                return false;
            }

            // The value is stored, and IsValidForParameters is notified too because its getter
            // reads this property.
            set {
                _createDimensionWithSingleHostSideReference = value;
                OnPropertyChanged("CreateDimensionWithSingleHostSideReference");
                OnPropertyChanged("IsValidForParameters");
            }
        }

        [XmlIgnore]
        public bool IsShortDimensionEnabled { get {
                // Stays true when T is not DimensionableItemType. Otherwise the enum round-trips
                // through its text, ignoring case, and is enabled only while OnOff is set and the
                // type allows short dimensions.
                var enabled = true;
                if(Item is DimensionableItemType) {
                    DimensionableItemType _itemType;
                    Enum.TryParse<DimensionableItemType>(Item.ToString(), true, out _itemType);
                    enabled = OnOff && DimensionableItemTypeUtils.IsShortDiemnsionEnabled(_itemType);
                }
                return enabled;
            } }


        public PriorityItemOnOff() { }

        public PriorityItemOnOff(int priority, T item, bool onOff) : base(priority, item) {
            // Written to the field directly, so construction raises no PropertyChanged.
            _onOff = onOff;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name) {
            // Copying to a local means an unsubscribe between the null check and the call cannot
            // cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public PriorityItemOnOff<T> GetCopy() {
            // MemberwiseClone is shallow, so Item and the PropertyChanged subscribers are shared
            // with the original. Suffix is replaced with its own copy, so editing the copy's
            // suffix leaves the original untouched.
            var retVal = (PriorityItemOnOff<T>)this.MemberwiseClone();
            retVal.Suffix = Suffix.GetCopy();
            return retVal;
        }
    }



    public static class A {
        /// <summary>
        /// Rebuilt from GLOBAL_SETTINGS.DocumentStatic on every read, so each access returns a new
        /// list.
        /// </summary>
        public static System.Collections.Generic.List<CustomBuiltinParameterItem> Items { get { return GetItems(GLOBAL_SETTINGS.DocumentStatic); } }
        static System.Collections.Generic.List<CustomBuiltinParameterItem> GetItems(Autodesk.Revit.DB.Document doc) {
            var retVal = new System.Collections.Generic.List<CustomBuiltinParameterItem>() {
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.UNIFORMAT_CODE),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.UNIFORMAT_DESCRIPTION),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.ALL_MODEL_DESCRIPTION),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.KEYNOTE_PARAM),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.ALL_MODEL_MODEL),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.ALL_MODEL_TYPE_COMMENTS),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.ALL_MODEL_TYPE_MARK),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.DOOR_COST),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.ALL_MODEL_MANUFACTURER),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.ALL_MODEL_URL),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.FamilyName),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.FamilyNameAndType),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.Type),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.INVALID),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.CustomWidthAndHeight),
                        new CustomBuiltinParameterItem(CustomBuiltInParameters.CustomWidthAndHeight),
                    };

            // With no document, only the fixed entries remain. Otherwise one entry is added per
            // shared parameter definition, keyed by its name.
            if(doc != null) {
                var shParams = BelveTra.ElementUtils.StorageClasses.SharedParameterInfo.GetSharedParameterInfoDefinitions(doc, false);
                foreach (var p in shParams) {
                    retVal.Add(new CustomBuiltinParameterItem(p.ParameterDefinition.Name));
                }
            }

            // Sorting by DisplayName mixes shared parameters in with the built-ins. OrderBy is
            // stable, so entries with equal names keep their insertion order.
            retVal = retVal.OrderBy(x => x.DisplayName).ToList();

            return retVal;
        }
    }
}
