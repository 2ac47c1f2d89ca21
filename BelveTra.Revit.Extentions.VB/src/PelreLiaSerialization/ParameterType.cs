/*
 * Describes the parameters a listing shows and reads their values from Revit elements. A Parameter
 * is built from a DataRow, from plain arguments, or from a Revit parameter. Its ParameterType
 * decides where values come from: the element itself, the element's type, or, for system entries,
 * only the two family names that GetDisplayValue1 knows. AddColumn and
 * AddColumn2DataTableWithPrefix1 turn the StorageType and DisplayUnitType strings into DataTable
 * columns of matching .NET types. ElementsViewer pairs a list of ParameterGroup with a list of
 * Parameter, and SerializableDictionary gives a Dictionary an item/key/value XML form so it can
 * sit inside XmlSerializer output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Data;

using Microsoft.VisualBasic.CompilerServices;

namespace BelveTra.Revit.Extentions.VB.PelreLiaSerialization
{
    /// <summary>Where a listed parameter lives: a built-in field, the type or the instance.</summary>
    public enum ParameterType
    {
        /// <summary>
        /// System is also what a DataRow gets when its ParameterType text is missing or
        /// unrecognised, and GetDisplayValue returns null for it.
        /// </summary>
        System,
        Type,
        Instance,
    }

    /// <summary>
    /// Neither list is initialised, so both are null until a caller or a deserializer assigns them.
    /// </summary>
    public class ElementsViewer
    {
        public List<ParameterGroup> ParameterGroups;
        public List<Parameter> Parameters;

    }

    /// <summary>
    /// Each constant's value is spelled exactly like its own identifier, so the strings compare
    /// equal only to that exact, case-sensitive text.
    /// </summary>
    public class FilterFieldNames
    {
        
        public const string Category = "Category";
        public const string Level = "Level";
        public const string Family = "Family";
        public const string Type = "Type";
        public const string RoomName = "RoomName";
        public const string RoomNumber = "RoomNumber";
        public const string Department = "Department";
        public const string SpaceName = "SpaceName";
        public const string Phase = "Phase";
        public const string Id = "Id";
    }


    public class Parameter
    {
        public string Name;
        public bool IsSystem;
        public ParameterType ParameterType;
        public string ParameterGroup;
        public bool IsReadOnly;
        public string DisplayUnitType;
        public string StorageType;
        public bool CalculateTotal;
        Autodesk.Revit.DB.Element LastElement;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create instances before
        /// filling the public fields.
        /// </summary>
        public Parameter() { }

        /// <summary>
        /// Expects the columns ParameterType, ParameterGroup, Name, IsReadOnly, DisplayUnitType and
        /// StorageType, with Total optional. Any exception from a missing column or a failed
        /// conversion is swallowed, and the fields set so far are kept. For example, a row without
        /// an IsReadOnly column keeps Name, ParameterType and ParameterGroup, while
        /// DisplayUnitType, StorageType and CalculateTotal stay at their defaults.
        /// </summary>
        public Parameter(DataRow dr)
        {
            
            try
            {
                // A row whose ParameterType is "System" describes a built-in field; its name is
                // taken from the ParameterGroup column, not from Name.
                if (dr["ParameterType"] is string 
                    && Operators.ConditionalCompareObjectEqual(dr["ParameterType"], "System", false))
                {
                    this.Name = Conversions.ToString(dr["ParameterGroup"]);
                    // IsReadOnly is forced to true whatever the row says. The ParameterGroup field
                    // itself stays null, because that column was used for the name.
                    this.IsSystem = true;
                    this.IsReadOnly = true;
                    this.ParameterType = ParameterType.System;
                    // The Total column is optional and may be DBNull; in both cases CalculateTotal
                    // stays false.
                    if (dr.Table.Columns.Contains("Total"))
                        if (dr["Total"] is System.DBNull== false)
                    {
                        this.CalculateTotal = Conversions.ToBoolean(dr["Total"]);
                    }

                }
                else
                {
                    this.Name = Conversions.ToString(dr["Name"]);
                    this.IsSystem = false;

                    // Any value other than "Type" or "Instance", including a non-string such as
                    // DBNull, falls back to System.
                    if (dr["ParameterType"] is string)
                    {
                        object ParameterTypeValue = dr["ParameterType"];
                        // The last argument false makes the comparison binary and case-sensitive,
                        // so a row holding "type" or "instance" falls through to System.
                        if (Operators.ConditionalCompareObjectEqual(ParameterTypeValue, "Type", false) == true)
                        {
                            this.ParameterType = ParameterType.Type;
                        }
                        else
                        {
                            if ((Operators.ConditionalCompareObjectEqual(ParameterTypeValue, "Instance", false) == true))
                            {
                                this.ParameterType = ParameterType.Instance;
                            }
                            else
                            {
                                this.ParameterType = ParameterType.System;
                            }
                        }
                    }
                    else
                    {
                        this.ParameterType = ParameterType.System;
                    }
                    
                    this.ParameterGroup = Conversions.ToString(dr["ParameterGroup"]);
                    // A value Conversions.ToBoolean cannot interpret throws here, skipping the
                    // remaining assignments and leaving DisplayUnitType, StorageType and
                    // CalculateTotal unset.
                    this.IsReadOnly = Conversions.ToBoolean(dr["IsReadOnly"]);
                    // DisplayUnitType stays null when the column holds DBNull, so later string
                    // comparisons on it match nothing.
                    if (dr["DisplayUnitType"] is System.DBNull == false)
                    {
                        this.DisplayUnitType = Conversions.ToString(dr["DisplayUnitType"]);
                    }

                    this.StorageType = Conversions.ToString(dr["StorageType"]);
                    if (dr.Table.Columns.Contains("Total"))
                        if (dr["Total"] is System.DBNull == false)
                    {
                        this.CalculateTotal = Conversions.ToBoolean(dr["Total"]);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is recorded in the VB Err object and cleared on the next line, so
                // nothing of it reaches the caller.
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();

            }           
        }

        /// <summary>
        /// CalculateTotal is not a parameter here and stays false. The string defaults are empty
        /// rather than null, so an Integer parameter built with the default DisplayUnitType gets no
        /// column from either AddColumn method.
        /// </summary>
        public Parameter(
            string Name,
            bool IsSystem = false,
            ParameterType ParameterType = ParameterType.Instance,
            string ParameterGroup = "",
            bool IsReadOnly = true,
            string DisplayUnitType = "",
            string StorageType = "")
        {
            this.Name = Name;
            this.IsSystem = IsSystem;
            this.ParameterType = ParameterType;
            this.ParameterGroup = ParameterGroup;
            this.IsReadOnly = IsReadOnly;
            this.DisplayUnitType = DisplayUnitType;
            this.StorageType = StorageType;
        }
        
        /// <summary>
        /// Every argument is required, and ParameterType comes second as a string, unlike the
        /// enum-typed overload above.
        /// </summary>
        public Parameter(string Name, string ParameterType, bool IsSystem, string ParameterGroup, bool IsReadOnly, string DisplayUnitType, string StorageType)
        {
            this.Name = Name;
            this.IsSystem = IsSystem;
            // Any string other than exactly "Instance" is taken as Type; System cannot be produced
            // by this constructor.
            if (ParameterType == "Instance")
                this.ParameterType = PelreLiaSerialization.ParameterType.Instance;
            else
            {
                this.ParameterType = PelreLiaSerialization.ParameterType.Type;
            }
            this.ParameterGroup = ParameterGroup;
            this.IsReadOnly = IsReadOnly;
            this.DisplayUnitType = DisplayUnitType;
            this.StorageType = StorageType;
        }
        
        /// <summary>
        /// DisplayUnitType and CalculateTotal are never set, so DisplayUnitType stays null.
        /// StorageType receives the enum member name, e.g. "Double" or "ElementId", which is the
        /// spelling both AddColumn methods switch on.
        /// </summary>
        public Parameter(Autodesk.Revit.DB.Parameter param, ParameterType type)
        {
            // Without a Definition every field keeps its default, so Name stays null.
            if (param.Definition != null)
            {
                this.Name = param.Definition.Name;
                IsSystem = false;
                ParameterType = type;
                // Stores the TypeId string of the group identifier the helper returns.
                ParameterGroup = BelveTra.ElementUtils.ParameterUtilsAc.GetParameterGroupForgeId(param.Definition).TypeId;
                IsReadOnly = param.IsReadOnly;
                StorageType = param.StorageType.ToString();

            }
        }
        
        /// <summary>
        /// Instance parameters are read from the element and Type parameters from the element
        /// fetched by its type id. The stored value is then shaped by its Revit storage type.
        /// </summary>
        public object GetDisplayValue(Autodesk.Revit.DB.Element oElement)
        {
            object Result = null;
            Autodesk.Revit.DB.Parameter oParameterRevit = null;
            // For System parameters neither branch runs, so the method returns null.
            switch (this.ParameterType)
            {
                case ParameterType.Instance:
                    oParameterRevit = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(oElement, this.Name);
                    break;
                case ParameterType.Type:
                    Autodesk.Revit.DB.Element oElementType = BelveTra.ElementUtils.CollectorUtils.GetElement(oElement.Document, oElement.GetTypeId());
                    oParameterRevit = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(oElementType, this.Name);
                    break;
            }
            if (oParameterRevit != null)
            {
                // A parameter whose storage is none of the four listed cases leaves Result null.
                switch (oParameterRevit.StorageType)
                {
                    case Autodesk.Revit.DB.StorageType.Double:
                        // Doubles are converted from internal units to the parameter's display
                        // units; integers and strings are returned as stored.
                        Result = BelveTra.Revit.UnitUtilities.UnitsFromApiConversionExtensionMethods.To_Parameter_Dut(oParameterRevit.AsDouble(), oParameterRevit);
                        break;
                    case Autodesk.Revit.DB.StorageType.String:
                        Result = oParameterRevit.AsString();
                        break;
                    case Autodesk.Revit.DB.StorageType.Integer:
                        Result = oParameterRevit.AsInteger();
                        break;
                    case Autodesk.Revit.DB.StorageType.ElementId:
                        // ElementId values are shown as the referenced element's name; an id that
                        // resolves to no element yields null.
                        Autodesk.Revit.DB.Element oElementResult = BelveTra.ElementUtils.CollectorUtils.GetElement(oElement.Document, oParameterRevit.AsElementId().IntegerValue);
                        if (oElementResult != null)
                            Result = oElementResult.Name;
                        break;
                }
            }
            return Result;
        }

        /// <summary>
        /// Looks on the instance first and falls back to its type when the instance lacks the
        /// parameter. Doubles are returned in internal units, unlike GetDisplayValue.
        /// </summary>
        public object GetValueInstanceAndType(Autodesk.Revit.DB.Element oElement)
        {
            object Result = null;
            Autodesk.Revit.DB.Parameter oParameterRevit = null;
            oParameterRevit = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(oElement, this.Name);

            // The fallback finds the type through GetObjectTypeAsElement, not through GetTypeId as
            // GetDisplayValue does, and searches it by the same Name.
            if (oParameterRevit == null)
                oParameterRevit = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter( BelveTra.ElementUtils.ElementInfoUtils.GetObjectTypeAsElement(oElement), Name);

            
            if (oParameterRevit != null)
            {
                switch (oParameterRevit.StorageType)
                {
                    case Autodesk.Revit.DB.StorageType.Double:
                        // No unit conversion is applied, so for any parameter whose display units
                        // differ from the internal ones, this value differs from
                        // GetDisplayValue's.
                        Result = oParameterRevit.AsDouble();
                        break;
                    case Autodesk.Revit.DB.StorageType.String:
                        Result = oParameterRevit.AsString();
                        break;
                    case Autodesk.Revit.DB.StorageType.Integer:
                        Result = oParameterRevit.AsInteger();
                        break;
                    case Autodesk.Revit.DB.StorageType.ElementId:
                        Autodesk.Revit.DB.Element oElementResult = BelveTra.ElementUtils.CollectorUtils.GetElement(oElement.Document, oParameterRevit.AsElementId().IntegerValue);
                        if (oElementResult != null)
                            Result = oElementResult.Name;
                        break;
                }
            }
            return Result;
        }

     
        

        /// <summary>
        /// Instance parameters get a "Res_"-prefixed column typed by storage; other kinds get a
        /// double column only when a total is requested. Adding a name already present throws
        /// DuplicateNameException.
        /// </summary>
        public void AddColumn2DataTableWithPrefix1(ref DataTable oDataTable)
        {

            if (ParameterType == ParameterType.Instance)
            {
                switch (StorageType)
                {
                    case "String":
                        // Columns.Add with only a name creates a string column, so this column
                        // holds the parameter's text.
                        oDataTable.Columns.Add("Res_" + this.Name);
                        
                        break;
                    case "Double":
                        oDataTable.Columns.Add("Res_" + this.Name, typeof(double));
                        break;
                    case "Integer":
                        // Integer parameters with any other DisplayUnitType get no column at all.
                        if (DisplayUnitType=="YesNo") 
                            oDataTable.Columns.Add("Res_" + this.Name, typeof(bool));
                        else if (DisplayUnitType == "Integer") 
                            oDataTable.Columns.Add("Res_" + this.Name, typeof(int));
                        else if (DisplayUnitType == "Invalid")
                            oDataTable.Columns.Add("Res_" + this.Name, typeof(int));
                        break;
                    case "ElementId":
                        // An untyped string column, which fits the element name that the Get
                        // methods return for ElementId values.
                        oDataTable.Columns.Add("Res_" + this.Name);

                        break;
                    default:
                        break;


                }
            }
            else
            if (CalculateTotal==true)
            {
                // The total column is always double, whatever StorageType holds, and uses the same
                // "Res_" prefix as instance columns.
                oDataTable.Columns.Add("Res_" + this.Name, typeof(double));
            }
        }

        /// <summary>
        /// Unknown storage types and Integer with an unlisted DisplayUnitType add nothing; no
        /// duplicate-name check is made here.
        /// </summary>
        public void AddColumn( ref DataTable oDataTable)
        {
            // Uses the bare Name. Calling this and AddColumn2DataTableWithPrefix1 for the same
            // parameter therefore gives two distinct columns, e.g. "Area" and "Res_Area".
            switch (StorageType)
            {
                case "String":
                    oDataTable.Columns.Add(this.Name);
                    return;
                case "Double":
                    oDataTable.Columns.Add(this.Name, typeof(double));
                    return;
                case "Integer":
                    if (DisplayUnitType == "YesNo")
                        oDataTable.Columns.Add(this.Name, typeof(bool));
                    else if (DisplayUnitType == "Integer")
                        oDataTable.Columns.Add(this.Name, typeof(int));
                    else if (DisplayUnitType == "Invalid")
                        oDataTable.Columns.Add(this.Name, typeof(int));
                    // A null DisplayUnitType, as left by the Revit-parameter constructor, matches
                    // none of the three tests and adds no column.
                    return;
                case "ElementId":
                    oDataTable.Columns.Add(this.Name);
                    return;
                default:
                    break;
            }
            
        }
                        
        /// <summary>
        /// Only Type parameters and the two system names "FAMILY NAME" and "FAMILY TYPE" produce a
        /// value; Instance parameters always return null.
        /// </summary>
        public object GetDisplayValue1(Autodesk.Revit.DB.Element oElement)
        {
            // The type element is looked up once, before any null check on oElement, and is shared
            // by both system names and Type parameters.
            Autodesk.Revit.DB.Element oElementType = BelveTra.ElementUtils.ElementInfoUtils.GetObjectTypeAsElement(oElement);
            if (IsSystem)
            {
                // Case-insensitive match via ToUpper, so "Family Name" also hits the first case.
                switch (Name.ToUpper())
                {
                    // Reads the built-in family-name parameter from the type. A missing parameter
                    // or one not stored as a string breaks out and ends with null.
                    case "FAMILY NAME":
                        if (oElement == null)
                        {
                        }
                        else
                        {
                            if (oElementType != null)
                            {
                                Autodesk.Revit.DB.Parameter oParam = oElementType.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM);
                                if (oParam != null)
                                    if (oParam.StorageType == Autodesk.Revit.DB.StorageType.String)
                                        return oParam.AsString();
                            }
                        }
                        break;
                    // Same as the case above, but with the built-in type-name parameter, so it
                    // returns the type's name.
                    case "FAMILY TYPE":
                        if (oElement == null)
                        {
                        }
                        else
                        {
                            if (oElementType != null)
                            {
                                Autodesk.Revit.DB.Parameter oParam = oElementType.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.SYMBOL_NAME_PARAM);
                                if (oParam != null)
                                    if (oParam.StorageType == Autodesk.Revit.DB.StorageType.String)
                                        return oParam.AsString();
                            }
                        }
                        break;
                }

            }
            else
            {
                
                if (this.ParameterType == ParameterType.Instance)
                {

                }
                else if (this.ParameterType == ParameterType.Type)
                {
                    if (oElement == null)
                    {
                        
                    }
                    else
                    {
                        if (oElementType != null)
                        {
                            Autodesk.Revit.DB.Parameter oParRevit = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(oElementType, this.Name);
                            if (oParRevit != null)
                            {

                                switch (oParRevit.StorageType)
                                {
                                    case Autodesk.Revit.DB.StorageType.Double:
                                       // Display-unit doubles are rounded to three decimals, e.g.
                                       // 2.34567 becomes 2.346.
                                       return System.Math.Round( BelveTra.Revit.UnitUtilities.UnitsFromApiConversionExtensionMethods.To_Parameter_Dut(oParRevit.AsDouble(),oParRevit),3);

                                    case Autodesk.Revit.DB.StorageType.String:
                                        return oParRevit.AsString();
                                    case Autodesk.Revit.DB.StorageType.Integer:
                                        return oParRevit.AsInteger();
                                    case Autodesk.Revit.DB.StorageType.ElementId:
                                        // An id that resolves to no element breaks out of the
                                        // switch and reaches the final return null.
                                        Autodesk.Revit.DB.Element ElementResult = BelveTra.ElementUtils.CollectorUtils.GetElement(oElement.Document, oParRevit.AsElementId().IntegerValue);
                                        if (ElementResult != null)
                                            return ElementResult.Name;

                                        break;
                                }


                            }


                        }
                    }
                }
            }

            return null;


        }
    }

    /// <summary>
    /// Writes each entry as item/key/value elements under a root named "dictionary", so keys and
    /// values go through their own XmlSerializer.
    /// </summary>
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // New serializers are built on every call, and each key and value is read as a
            // complete XML element named by its own type.
            var keySerializer = new System.Xml.Serialization.XmlSerializer(typeof(TKey));
            var valueSerializer = new System.Xml.Serialization.XmlSerializer(typeof(TValue));
            
            // An empty element such as <FormSpecificSettings/> has no children and no end tag, so
            // only the start is consumed.
            var wasEmpty = reader.IsEmptyElement;
            reader.Read();
            
            if (wasEmpty) return;
            
            // Every child before the closing tag must be an item; any other element makes
            // ReadStartElement("item") throw an XmlException.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                
                reader.ReadStartElement("key");
                // Deserialize consumes the whole inner element, leaving the reader on the key's
                // end tag that the next line reads.
                var key = (TKey) keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                
                reader.ReadStartElement("value");
                var value = (TValue) valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                
                // Add throws on a duplicate key in the XML.
                this.Add(key, value);
                
                // Closes the item element, so each loop pass consumes exactly one item.
                reader.ReadEndElement();
                // Skips whitespace so the loop test sees the next item or the closing tag.
                reader.MoveToContent();
            }
            
            // Consumes the dictionary's own end tag, so an enclosing reader continues at the next
            // sibling.
            reader.ReadEndElement();
        }

        /// <summary>
        /// The outer element is not written here; the caller supplies it. Each entry comes out as
        /// item, then key and value, each holding the serialized object, in the order Keys
        /// enumerates.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            var keySerializer = new System.Xml.Serialization.XmlSerializer(typeof(TKey));
            var valueSerializer = new System.Xml.Serialization.XmlSerializer(typeof(TValue));
            
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");
                
                // The key is nested inside a key element so that ReadXml can find it with
                // ReadStartElement("key") before deserializing.
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();
                
                writer.WriteStartElement("value");
                var value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();
                
                writer.WriteEndElement();
            }
        }
    }
    
}
