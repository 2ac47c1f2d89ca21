/*
 * Describes one Revit parameter, whether plain, built-in or calculated, by its kind, storage and
 * display type, source and names, and can be serialized to XML. Equals, GetHashCode and the ==
 * operator all go through the string key from ID(), so two instances with the same source, kind,
 * both types and internal name are equal even if their display names differ. SMParameterId wraps
 * that key for use in dictionaries and sets. BiP parses the internal name into a built-in
 * parameter on every read, and that result picks the label, the display type for categories and
 * the lookup path in the element indexer. Members marked XmlIgnore are left out of XML, so after
 * loading they hold their initializer values.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.HellperClasses;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config
{
    [Serializable]
    public class SMParameter
    {
        public ParameterType Type = ParameterType.NotDefined;
        public ParameterStorageType StorageType = ParameterStorageType.Undefined;
        public ParameterStorageType DisplayType = ParameterStorageType.Undefined;
        public ParameterModificationOption ModifyOption = ParameterModificationOption.ByParameterType;
        public ParameterSource Source = ParameterSource.NotDefined;

        /// <summary>
        /// Reached only through DefinitionParameterType, which is XmlIgnore, so this value is not
        /// written to XML.
        /// </summary>
        private ForgeTypeId _definitionParameterType = new ForgeTypeId();

        public ForgeTypeId ParameterUnitType = new ForgeTypeId();

        private string _internalName = "Internal name";
        private string _displayName = "Display name";

        /// <summary>
        /// Appended by the DisplayName getter on each read and never stored in _displayName; a null
        /// postfix appends nothing.
        /// </summary>
        public string DisplayNamePostfix;

        public bool Exists = false;

        public SMParameter()
        {
        }

        /// <summary>
        /// The InternalName and DisplayName setters only store the values; the star is added
        /// afterwards on top of the stored display name.
        /// </summary>
        public SMParameter(ForgeTypeId unitType, ParameterType type, ParameterSource source, ParameterStorageType storageType, ParameterStorageType displayType, string internalName, string displayName, bool exists)
        {
            ParameterUnitType = unitType;
            Type = type;
            Source = source;
            StorageType = storageType;
            DisplayType = displayType;
            InternalName = internalName;
            DisplayName = displayName;
            Exists = exists;

            // Every internal name except these four room names gets a star, so internal name
            // "Comments" with display name "Comments" shows as "Comments*".
            if (internalName != "BID_FromRoom:Number" &&
                internalName != "BID_FromRoom:Name" &&
                internalName != "BID_ToRoom:Number" &&
                internalName != "BID_ToRoom:Name")
            {
                DisplayName += "*";
            }
        }

        public enum ParameterType
        {
            NotDefined,
            Parameter,
            BuildInParameter,
            Calculated
        }

        public enum ParameterStorageType
        {
            Undefined,
            Integer,
            Double,
            String,
            ElementId
        }

        public enum ParameterModificationOption
        {
            ByParameterType,
            EnableLettersAndDigits
        }

        public enum ParameterSource
        {
            NotDefined,
            Instance,
            Type,
            Family,
            Host,
            HostType,
            Space,
            InstanceShared,
            TypeShared
        }

        public SMParameterId ID()
        {
            // The key leaves out the display name and unit type; for example Source Instance, Type
            // Parameter, both types String and internal name "Mark" give
            // "Instance-Parameter-String-String-Mark".
            return new SMParameterId (Source.ToString() + "-" + Type.ToString() + "-" + StorageType.ToString() + "-" + DisplayType.ToString() + "-" + InternalName);
        }

        public Type DisplaySystemType()
        {
            switch (DisplayType)
            {
                case ParameterStorageType.Double:
                    return typeof(double);
                case ParameterStorageType.Integer:
                    // The category built-in parameter is reported as string even when DisplayType
                    // is Integer, so the shown type can differ from StorageSystemType().
                    if (BiP == BuiltInParameter.ELEM_CATEGORY_PARAM)
                    {
                        return typeof(string);
                    }

                    return typeof(int);
                case ParameterStorageType.String:
                    return typeof(string);
                // Undefined and ElementId have no mapped type and throw.
                default: throw new Exception(" type not defined");
            }
        }

        public Type StorageSystemType()
        {
            switch (StorageType)
            {
                case ParameterStorageType.Double:
                    return typeof(double);
                case ParameterStorageType.Integer:
                    return typeof(int);
                case ParameterStorageType.String:
                    return typeof(string);
                // Unlike DisplaySystemType, there is no category case here; Undefined and
                // ElementId throw.
                default: throw new Exception(" type not defined");
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is SMParameter)
            {
                SMParameter param = obj as SMParameter;
                // Compares the ID strings, so this is looser than IsEqual, which also checks the
                // unit type.
                return param.ID().Value == this.ID().Value;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Built from the same ID as Equals, so equal parameters hash alike.
            return ID().GetHashCode();
        }

        public override string ToString()
        {
            return DisplayName;
        }

        public static bool operator ==(SMParameter a, SMParameter b)
        {
            // Any exception from Equals is swallowed and the operator returns false.
            try
            {
                if (ReferenceEquals(a, b))
                {
                    return true;
                }
                // The casts to object make these reference null checks rather than calls back into
                // this operator.
                if (((object)a == null) || ((object)b == null))
                {
                    return false;
                }
                return a.Equals(b);
            }
            catch { }
            return false;
        }

        public static bool operator !=(SMParameter a, SMParameter b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Unlike Equals, this also compares ParameterUnitType; like Equals, it ignores the display
        /// name and postfix.
        /// </summary>
        public bool IsEqual(SMParameter other)
        {
            if (other != null)
            {
                if (Type == other.Type &&
                    StorageType == other.StorageType &&
                    DisplayType == other.DisplayType &&
                    Source == other.Source &&
                    ParameterUnitType == other.ParameterUnitType &&
                    InternalName == other.InternalName)
                {
                    return true;
                }
            }
            return false;
        }

        #region 20230503
        [System.Xml.Serialization.XmlIgnore]
        public bool UseDefaultName = true;

        [System.Xml.Serialization.XmlIgnore]
        public string FullGuid
        {
            // Leaves out the storage and display types and puts the name first, so "Mark" as an
            // Instance Parameter gives "Mark-Instance-Parameter".
            get => InternalName + "-" + Source.ToString() + "-" + Type.ToString();
        }

        [System.Xml.Serialization.XmlIgnore]
        public ForgeTypeId DefinitionParameterType
        {
            get
            {
                return _definitionParameterType;
            }
            set
            {
                _definitionParameterType = value;
            }
        }

        public string InternalName
        {
            get
            {
                return _internalName;
            }
            set
            {
                _internalName = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string InternalDisplayName
        {
            get
            {
                // Built-in names are shown by the Revit label text; any other name is shown as it
                // is.
                if (BiP != BuiltInParameter.INVALID)
                {
                    return LabelUtils.GetLabelFor(BiP);
                }
                return InternalName;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public BuiltInParameter BiP
        {
            get
            {
                BuiltInParameter bip = BuiltInParameter.INVALID;

                // The parse ignores case, so "ALL_MODEL_MARK" and "all_model_mark" give the same
                // value; text that does not parse gives INVALID.
                if (!Enum.TryParse<BuiltInParameter>(_internalName, true, out bip))
                {
                    bip = BuiltInParameter.INVALID;
                }
                return bip;
            }
        }

        public string DisplayName
        {
            get
            {
                // Adds the postfix after the stored name, so the star from the constructor comes
                // before it.
                return _displayName + DisplayNamePostfix;
            }
            set
            {
                _displayName = value;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public IValueGeterAndSetter<Element, Parameter, object> ValueProvider { get; set; }

        /// <summary>
        /// Left null unless set; it is not serialized.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Func<object, int> ValueToIntConverter { get; set; } = null;

        /// <summary>
        /// The first flag picks between the given element and the source element from
        /// SMParameterReader, which can also change the shared flag through ref. The last flag
        /// picks a project-or-shared lookup by name over a plain name lookup.
        /// </summary>
        public Parameter this[Element e, bool getSourceElement, bool shared, bool searchAsShared]
        {
            get
            {
                Parameter p = null;
                var sharedValue = shared;
                var s = getSourceElement ? SMParameterReader.GetParameterElementSource(this, e, ref sharedValue) : e;
                // Built-in parameters are looked up by their id, and both shared flags are
                // ignored.
                if (BiP == BuiltInParameter.INVALID)
                {
                    p = searchAsShared ? ParameterUtilsAc.GetParameterProjectOrShared(s, InternalName, sharedValue) : ParameterUtilsAc.GetParameter(s, InternalName);
                }
                else
                {
                    p = ParameterUtilsAc.GetParameter(s, BiP);
                }
                return p;
            }
        }
        #endregion

        /// <summary>
        /// The list item carries this instance together with the display name.
        /// </summary>
        public MyListBoxItem ToListBoxItem() => new MyListBoxItem(this, DisplayName);

        public bool IsInternalNameEqual(string internalName)
        {
            // The argument matches either the stored internal name or the shown label.
            bool res = InternalName == internalName || InternalDisplayName == internalName;
            if (!res)
            {
                BuiltInParameter bip = BuiltInParameter.INVALID;

                // Covers a parameter stored under label text: if the argument is a built-in name
                // whose label equals InternalDisplayName, it counts as a match. Replacing
                // InternalName also changes ID() and so the equality key.
                if (Enum.TryParse<BuiltInParameter>(internalName, true, out bip))
                {
                    res = LabelUtils.GetLabelFor(bip) == InternalDisplayName;
                    // InternalName is replaced with the argument only when the argument parses as a
                    // built-in parameter and the labels match.
                    if (res)
                    {
                        InternalName = internalName;
                    }
                }
            }
            return res;
        }

        public SMParameter Clone()
        {
            // MemberwiseClone is a shallow copy, so the ForgeTypeId objects, ValueProvider and
            // converter are shared with the original.
            return (SMParameter)MemberwiseClone();
        }
    }


    // unique parameter id used as keys
    public class SMParameterId
    {
        /// <summary>
        /// Equality compares this string by value and the hash is taken from it, so it must be set
        /// before the id is hashed.
        /// </summary>
        public string Value = null;

        public SMParameterId() { }

        public SMParameterId(string value)
        {
            Value = value;
        }

        public override bool Equals(object obj)
        {
            if(obj is SMParameterId)
            {
                SMParameterId id = obj as SMParameterId;
                return id.Value == this.Value;
            }
            return false;
        }

        public static bool operator ==(SMParameterId param1, SMParameterId param2)
        {
            // Two nulls are equal; a null on the left and an object on the right are not.
            if (ReferenceEquals(param1, null))
            {
                return ReferenceEquals(param2, null);
            }
            // A non-null left with a null right falls to Equals, whose type check returns false.
            return param1.Equals(param2);
        }

        public static bool operator !=(SMParameterId param1, SMParameterId param2)
        {
            return !(param1 == param2);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}
