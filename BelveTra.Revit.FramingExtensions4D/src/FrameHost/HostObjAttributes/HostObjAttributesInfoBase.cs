/*
 * Describes a Revit host-object type, such as a wall, floor or roof type, as plain strings that
 * XmlSerializer can write and read back. The Revit constructor passes the unique id, family name
 * and type name to the string constructor, then adds a formatted thickness. The parameterless
 * constructor lets XML deserialization create an instance and fill it through the setters.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.FrameHost.HostObjAttributes
{
    public class HostObjAttributesInfoBase
    {
        public HostObjAttributesInfoBase() { }
        /// <summary>
        /// Chains to the string constructor first, so the id and names are set before the thickness
        /// below is computed.
        /// </summary>
        public HostObjAttributesInfoBase(Autodesk.Revit.DB.HostObjAttributes frameHostType) :
            this(frameHostType.UniqueId, frameHostType.GetParameterValueString(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM), frameHostType.Name)
        {
            // Converts the thickness from internal API units to the document's display string for
            // lengths. Only this constructor sets it, so instances built from strings keep null
            // until TotalThickness is assigned.
            _totalThickness = MyUnit.ConvertFromApiToVisibleStringValue(frameHostType.GetThickness(),
                frameHostType.Document, SpecTypeId.Length);
        }

        public HostObjAttributesInfoBase(string guid, string familyName, string typeName)
        {
            this._GUID = guid;
            _familyName = familyName;
            _typeName = typeName;
        }

        /// <summary>
        /// Derived and left out of the XML, so it is rebuilt from the names after reading. With
        /// family F and type T it returns "F : T".
        /// </summary>
        [XmlIgnore]
        public string FamilyAndTypeName
        {
            get { return FamilyName + " : " + TypeName; }
        }

        private string _familyName;

        public string FamilyName
        {
            get
            {
                return _familyName;
            }
            set
            {
                _familyName = value;
            }
        }

        private string _GUID;

        public string Guid
        {
            get
            {
                return _GUID;
            }
            set
            {
                _GUID = value;
            }
        }

        private string _typeName;
        public string TypeName
        {
            get
            {
                return _typeName;
            }
            set
            {
                _typeName = value;
            }
        }

        private string _totalThickness;

        /// <summary>
        /// Total thickness
        /// </summary>
        public string TotalThickness
        {
            get
            {
                return _totalThickness;
            }
            set
            {
                _totalThickness = value;
            }
        }
    }
}
