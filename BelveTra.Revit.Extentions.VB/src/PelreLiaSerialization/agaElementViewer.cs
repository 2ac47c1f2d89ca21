/*
 * Builds a per-category description of Revit elements, saves it as XML, and fills DataSet tables
 * with one row per element. PrepareData first runs PrepareElementsTable, which reads the dataset's
 * "SelectedParameters" rows into an "Elements" table, a "Parameters" table and the
 * Elements.Parameters list, then serializes the object. It then runs Filldata, which collects
 * elements from the active document and, unless disabled, from linked documents, and hands each
 * one to AddRow. AddRow fills every column from ElementInfo fields, fixed column names, or
 * instance and type parameters. init reads a saved object back and replaces it with a fresh one
 * when it is missing or older than GetCurrentVersion. PrepareParameters and
 * SetSelectedParametersTotal use the stored Elements.Parameters list to restore the parameter
 * selection and the totals in the dataset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.MepUtils;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;

using Microsoft.VisualBasic.CompilerServices;

using ApplicationData = BelveTra.Utilities.AppDomainUtils.ApplicationData;

namespace BelveTra.Revit.Extentions.VB.PelreLiaSerialization
{

    /// <summary>
    /// Holds the serializable state (version, category, parameter list, element id lists) together
    /// with the code that turns it into DataTables; XmlSerializer writes the public fields and
    /// skips the members marked XmlIgnore.
    /// </summary>
    public class agaElementViewer
    {
        /// <summary>
        /// A filter that defines whether or not to include an element. If "False" - element is excluded.
        /// </summary>
        [XmlIgnore()]
        public Predicate<Element> AllowElementFilter = x => true;

        #region Variables

        /// <summary>
        /// Holds whatever value the BuiltInParameter property was given; the type-parameter branch
        /// of AddRow reads it through late binding.
        /// </summary>
        [XmlIgnore()]
        private object _BuiltInParameter;

        /// <summary>
        /// Stamped by GetCurrentVersion when the tables are prepared; IsOldVersion compares it
        /// against the current value, and init discards the loaded object when it is null or older.
        /// </summary>
        public Version Version;
        /// <summary>
        /// Category name that Serialize uses to build the file name "&lt;Category&gt;.xml";
        /// PrepareDataElement sets it from the element's category.
        /// </summary>
        public string Category;
        /// <summary>
        /// Its Parameters list is the shared state of this class: it is built by
        /// PrepareElementsTable or PrepareDataElement, or restored by init, and is then read by the
        /// column, parameter and total methods.
        /// </summary>
        public ElementsViewer Elements;

        public ParametersViewer Parameters;

        /// <summary>
        /// Lists of element unique-id wrappers; none is created by the constructor, so the Add
        /// methods below create the list on first use.
        /// </summary>
        public List<euid> SelectedElements;
        public List<euid> ArrayedElements;
        public List<euid> RasterElements;
        public CollectElementsType CollectElementsType;

        [XmlIgnore()]
        public List<ElementFilterInfo> filters;

        /// <summary>
        /// Static, so it is shared by every instance and never serialized; when true, Filldata
        /// reads the active document only and passes empty linked-document lists to ElementInfo.
        /// </summary>
        public static bool DisableLinkedFileReading = false;
        #endregion

        public agaElementViewer()
        {
            // Also runs when XmlSerializer builds an instance during init, so a deserialized
            // object gets an empty filter list as well.
            filters = new List<ElementFilterInfo>();
        }

        /// <summary>
        /// Private and untyped; the setter passes the value through RuntimeHelpers.GetObjectValue,
        /// so a boxed value type is stored as its own copy.
        /// </summary>
        object BuiltInParameter
        {
            get
            {
                return _BuiltInParameter;
            }
            set
            {
                _BuiltInParameter = RuntimeHelpers.GetObjectValue(value);
            }
        }

        /// <summary>
        /// gets parameter from Elements by name
        /// </summary>
        /// <param name="name">name of parameter</param>
        /// <returns>Parameter, if exists, otherwise - null</returns>
        public Parameter GetElementsParameter(string name)
        {
            // Returns the first parameter whose name matches by ordinal, case-sensitive
            // comparison; it returns null when Elements or its list is missing, as well as when no
            // name matches.
            if (this.Elements != null)
                if (this.Elements.Parameters != null)
                    foreach (Parameter param in this.Elements.Parameters)
                        if (Operators.CompareString(param.Name, name, false) == 0)
                            return param;
            return null;
        }
        /// <summary>
        /// Returns -1 when Elements or its parameter list is missing, which keeps that case apart
        /// from an empty list, which gives 0.
        /// </summary>
        public int GetElementsParametersCount()
        {
            if (this.Elements != null)
                if (this.Elements.Parameters != null)
                    return this.Elements.Parameters.Count;
            return -1;
        }
        /// <summary>
        /// Prepares data for PelreLiaTables print
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="oCategory">Revit Category</param>
        /// <param name="dsData"></param>
        /// <param name="paramsToRemove"></param>
        /// <param name="fileName">xml file to serialize into</param>
        /// <param name="uiAppp"></param>
        /// <param name="SelecteElementsInfo"></param>
        public void PrepareData ( UIApplication uiApp, Category oCategory, ref DataSet dsData, IEnumerable<Parameter> paramsToRemove, string fileName, UIApplication uiAppp, List<ElementInfoCS> SelecteElementsInfo = null)
        {
            // The order matters: PrepareElementsTable creates the "Elements" table and the
            // parameter list, and Filldata then adds rows to that table.
            PrepareElementsTable(ref dsData, oCategory, paramsToRemove, fileName);
            Filldata(uiApp, oCategory, ref dsData, uiApp, SelecteElementsInfo);
        }
        /// <summary>
        /// Prepares data for PelreLiaTables print
        /// </summary>
        /// <param name="dsData"></param>
        /// <param name="oElement"></param>
        /// <param name="collectElementsType"></param>
        /// <param name="fileName">xml file to serialize into</param>
        public void PrepareDataElement ( ref DataSet dsData, Element oElement, CollectElementsType collectElementsType = CollectElementsType.None, string fileName = null)
        {
            // Unlike PrepareElementsTable, this method does not remove an existing "Elements"
            // table, so dsData must not already hold one; Tables.Add throws DuplicateNameException
            // for a repeated table name.
            this.Elements = new ElementsViewer();
            this.Elements.Parameters = new List<Parameter>();
            ParameterType paramType = ParameterType.Instance;
            DataTable dtElements = new DataTable("Elements");
            dtElements.Columns.Add("Id", typeof(int));
            dsData.Tables.Add(dtElements);
            // Each "SelectedParameters" row becomes a Parameter through its DataRow constructor;
            // the table here gets only the Id column, and no element rows are added.
            foreach (DataRow dtRow in dsData.Tables["SelectedParameters"].Rows)
            {
                Elements.Parameters.Add(new Parameter(dtRow));
            }

            this.Version = GetCurrentVersion();
            this.Category = oElement.Category.Name;
            this.CollectElementsType = collectElementsType;
            
            // With no file name given, the file is named after the element's category; oElement
            // must have a category, or this line and the Category assignment above throw.
            if (string.IsNullOrEmpty(fileName))
                fileName = oElement.Category.Name + ".xml";

            fileName = StringUtils.PrepareFileName(fileName);

            ApplicationData.SerializeXml(this, fileName);
        }
        /// <summary>
        /// Needs Elements.Parameters to be set, for example by init or PrepareDataElement, and
        /// dsData must not already contain an "Elements" table.
        /// </summary>
        public void PrepareElementDataColumns ( ref DataSet dsData)
        {
            ParameterType paramType = ParameterType.Instance;
            DataTable dtElements = new DataTable("Elements");
            dtElements.Columns.Add("Id", typeof(int));
            dsData.Tables.Add(dtElements);
            foreach (Parameter param in this.Elements.Parameters)
            {
                // These seven names get fixed columns: strings by default, and int for
                // Res_Quantity and Res_RowNumber. continue skips param.AddColumn for them. A
                // second parameter with one of these names would make Columns.Add throw
                // DuplicateNameException.
                switch (param.Name)
                {
                    case "LevelProp":
                        dtElements.Columns.Add("LevelProp");
                        continue;
                    case "Room Number":
                        dtElements.Columns.Add("Room Number");
                        continue;
                    case "Room Name":
                        dtElements.Columns.Add("Room Name");
                        continue;
                    case "Family Name":
                        dtElements.Columns.Add("Family Name");
                        continue;
                    case "Family Type":
                        dtElements.Columns.Add("Family Type");
                        continue;
                    case "Res_Quantity":
                        dtElements.Columns.Add("Res_Quantity", typeof(int));
                        continue;
                    case "Res_RowNumber":
                        dtElements.Columns.Add("Res_RowNumber", typeof(int));
                        continue;
                }
                param.AddColumn(ref dtElements);
            }
        }
        /// <summary>
        /// Same column mapping as PrepareElementDataColumns, but with no Id column; the table is
        /// returned without being added to any DataSet.
        /// </summary>
        public DataTable PrepareElementParametersDataTableColumns (string tableName)
        {
            DataTable dtElements = new DataTable(tableName);
            foreach (Parameter param in this.Elements.Parameters)
            {
                switch (param.Name)
                {
                    case "LevelProp":
                        dtElements.Columns.Add("LevelProp");
                        continue;
                    case "Room Number":
                        dtElements.Columns.Add("Room Number");
                        continue;
                    case "Room Name":
                        dtElements.Columns.Add("Room Name");
                        continue;
                    case "Family Name":
                        dtElements.Columns.Add("Family Name");
                        continue;
                    case "Family Type":
                        dtElements.Columns.Add("Family Type");
                        continue;
                    case "Res_Quantity":
                        dtElements.Columns.Add("Res_Quantity", typeof(int));
                        continue;
                    case "Res_RowNumber":
                        dtElements.Columns.Add("Res_RowNumber", typeof(int));
                        continue;
                }
                param.AddColumn(ref dtElements);
            }
            return dtElements;
        }
        /// <summary>
        /// prepares empty table of schedule with specified parameters
        /// </summary>
        /// <param name="dsData">dataset, where "SelectedParameters" should exist</param>
        /// <param name="oCategory">category from selected element(s)</param>
        /// <param name="paramsToRemove">parameters to remove from Elements.Parameters</param>
        /// <param name="fileName">xml file to serialize into</param>
        private void PrepareElementsTable ( ref DataSet dsData, Category oCategory, IEnumerable<Parameter> paramsToRemove, string fileName)
        {
            #region Prepare structure of Elements
            // An "Elements" table left from an earlier run is removed first, so repeated calls on
            // one dataset start from an empty element table.
            if (dsData.Tables.Contains("Elements"))
                dsData.Tables.Remove("Elements");

            this.Elements = new ElementsViewer();
            this.Elements.Parameters = new List<Parameter>();
            ParameterType paramType = ParameterType.Instance;

            DataTable dtElements = new DataTable("Elements");
            dtElements.Columns.Add("Id", typeof(int));
            // ElementObject keeps the Revit Element itself on each row;
            // AddParametersData4agregation1 later reads it back from every row to get totals.
            dtElements.Columns.Add("ElementObject", typeof(Element));
            dsData.Tables.Add(dtElements);

            DataTable dtParameters;
            // The "Parameters" table is reused when it already exists, so columns from earlier
            // runs stay in it and this run's columns are added next to them.
            if (!dsData.Tables.Contains("Parameters"))
            {
                dtParameters = new DataTable("Parameters");
                dsData.Tables.Add(dtParameters);
            }
            else
            {
                dtParameters = dsData.Tables["Parameters"];
            }

            foreach (DataRow dtRow in dsData.Tables["SelectedParameters"].Rows)
            {
                // A row counts as a system parameter when its ParameterType is DBNull or "System".
                // Such a row gets a plain column named after it, and a system Parameter is added
                // only when that column is not there yet, so duplicate system names are skipped
                // entirely.
                if (dtRow["ParameterType"] is DBNull || Operators.ConditionalCompareObjectEqual(dtRow["ParameterType"], "System", false))
                {
                    if (!dtElements.Columns.Contains(Conversions.ToString(dtRow["Name"])))
                    {
                        object[] argValues = new object[] { dtRow["Name"] };
                        bool[] argsCopyBack = new bool[] { true };
                        // Columns.Add is called through late binding with the name as a copy-back
                        // argument; after the call, the copied-back value is written to the row's
                        // Name cell.
                        NewLateBinding.LateCall(RuntimeHelpers.GetObjectValue(dtElements.Columns), null, "Add", argValues, null, null, argsCopyBack, true);
                        if (argsCopyBack[0])
                        {
                            dtRow["Name"] = RuntimeHelpers.GetObjectValue(RuntimeHelpers.GetObjectValue(argValues[0]));
                        }

                        Elements.Parameters.Add(new Parameter(Conversions.ToString(dtRow["Name"]), true, ParameterType.System, "", true, "", ""));
                    }
                }
                else
                {
                    // Every non-system row gets its column through utilities.AddColumnElements and
                    // a Parameter built from the row's Name, ParameterType, ParameterGroup,
                    // IsReadOnly, DisplayUnitType and StorageType cells.
                    utilities.AddColumnElements(ref dtElements, dtRow);

                    Elements.Parameters.Add(new Parameter(
                        dtRow["Name"].ToString(),                               //name: Comments, Element_ID
                        dtRow["ParameterType"].ToString(),                      //parameterType: Instance, Type
                        false,                                                  //IsSystem 
                        dtRow["ParameterGroup"].ToString() ,                    //parameterGroup: Mechanical -- Duct, Mechanical
                        Conversions.ToBoolean(dtRow["IsReadOnly"]),             //IsReadOnly
                        dtRow["DisplayUnitType"].ToString(),                    //DisplayUnitType: UT_HVAC_Velocity, UT_Length
                        dtRow["StorageType"].ToString())                        //StorageType: Double, ElementId
                        );

                    // A non-system row also gets a column in "Parameters" only when it is
                    // editable, of type "Instance", and its StorageType is DBNull or anything
                    // other than "ElementId".
                    if (Conversions.ToBoolean((Conversions.ToBoolean(Operators.NotObject(dtRow["IsReadOnly"])) && (Operators.ConditionalCompareObjectEqual(dtRow["ParameterType"], "Instance", false) && (dtRow["StorageType"] is DBNull || Conversions.ToBoolean(Operators.NotObject(Operators.CompareObjectEqual(dtRow["StorageType"], "ElementId", false)))))))) // если не зачений-только чтение)
                    {
                        // A DBNull DisplayUnitType still goes on to add the column; only the text
                        // "Invalid" skips the row through continue.
                        if (dtRow["DisplayUnitType"] is DBNull)
                        {
                        }
                        else if (Operators.ConditionalCompareObjectEqual(dtRow["DisplayUnitType"], "Invalid", false))
                        {
                            continue;
                        }
                        utilities.AddColumnElements(ref dtParameters, dtRow);
                    }
                }
            }
            //DataTable should have at least one datarow
            dtParameters.Rows.Add(dtParameters.NewRow());
            #endregion

            #region Remove unneeded columns 
            // The version is set here so that the XML written at the end of this method carries it
            // for init to check.
            this.Version = GetCurrentVersion();
            //parameters of this.Elements.Parameters that are contained in paramsToRemove are removed
            IEnumerable<Parameter> MustBeRemoved = Elements.Parameters.Where(param => paramsToRemove.Any(p => Operators.CompareString(p.Name, param.Name, false) == 0 && Operators.CompareString(p.ParameterGroup, param.ParameterGroup, false) == 0 && p.ParameterType == param.ParameterType)).Select(param=>param);
            // The matches are copied to a list first, because removing items from
            // Elements.Parameters while the lazy Where query still enumerates it would throw
            // InvalidOperationException.
            List<Parameter> lstMustBeRemoved = MustBeRemoved.ToList();
            foreach (Parameter rem in lstMustBeRemoved)
                Elements.Parameters.Remove(rem);

            // The XML is written after the removals, so the saved parameter list is the reduced
            // one.
            if (string.IsNullOrEmpty(fileName))
                fileName = oCategory.Name + ".xml";

            fileName = StringUtils.PrepareFileName(fileName);

            ApplicationData.SerializeXml(this, fileName);
            #endregion
        }



        /// <summary>
        /// Adds a column for each non-system parameter marked CalculateTotal, then fills "Res_" +
        /// name on every row from the Element in its ElementObject column, so oDataTable must have
        /// that column, as PrepareElementsTable builds it.
        /// </summary>
        public void AddParametersData4agregation1 ( UIApplication uiApp, ref DataTable oDataTable)
        {
            List<Document> docs = BelveTra.ElementUtils.DocumentUtils.GetAllDocuments(uiApp.ActiveUIDocument.Document);

            List<Parameter> aggregatedParams = new List<Parameter>();

            if (this.Elements != null)
                if (this.Elements.Parameters != null)
                    foreach (Parameter param in Elements.Parameters)
                    {
                        if (param.IsSystem)
                        {
                            continue;
                        }
                        else if (param.CalculateTotal)
                        {
                            param.AddColumn2DataTableWithPrefix1(ref oDataTable);
                            aggregatedParams.Add(param);
                        }
                    }
            if (aggregatedParams.Count > 0)
            {
                foreach (DataRow dr in oDataTable.Rows)
                {
                    Element elem = (Element)dr["ElementObject"];
                    foreach (Parameter param in aggregatedParams)
                    {
                        object oValue = RuntimeHelpers.GetObjectValue(param.GetValueInstanceAndType(elem));
                        // A null value leaves the cell as it is; an exception from the assignment,
                        // such as a missing column or a wrong type, is caught and only that cell
                        // is skipped.
                        if (oValue != null)
                            try
                            {
                                dr["Res_" + param.Name] = RuntimeHelpers.GetObjectValue(oValue);
                            }
                            catch (Exception e)
                            {
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Reads elements from an enumerator that may hold any objects; element types are skipped,
        /// and every other item must be an Element or the cast throws.
        /// </summary>
        private void Filldata(IEnumerator iter, DataSet dsData, UIApplication uiApp, List<Document> linkedDocs, List<DocumentInfo> documentsInfo)
        {
            while (iter.MoveNext())
            {
                if (iter.Current is ElementType)
                    continue;
                // Rows are added only while the filters list is empty; when it has entries, the
                // loop still runs but adds no rows.
                if (filters.Count == 0)
                {
                    if (iter.Current is FamilyInstance)
                    {
                        var    familyinstance = (FamilyInstance)iter.Current;
                        // For doors in the active document, and for windows, the code first tries
                        // to align the instance's From/To rooms with the room found at its
                        // midpoint.
                        if (BelveTra.ElementUtils.DocumentUtils.IsActiveUIDocument(uiApp, familyinstance.Document) && familyinstance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors || (familyinstance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows))
                        {
                            Room oToRoom = GetToRoom(familyinstance);
                            try
                            {
                                Phase oPhase = PhaseUtils.GetPhase(familyinstance);
                                // When no room is found at the midpoint and the instance lacks its
                                // To or From room for its phase, From/To is flipped if its current
                                // To room differs from that null result. Any exception is caught,
                                // and the row is still added.
                                if (oToRoom == null && (familyinstance.get_ToRoom(oPhase) == null || familyinstance.get_FromRoom(oPhase) == null))
                            { 
                                Room oViewToRoom = familyinstance.get_ToRoom(oPhase);
                                if (!ElementComparer<Room>.Instance.Equals(oToRoom, oViewToRoom))
                                    familyinstance.FlipFromToRoom();
                                }
                            }
                            catch (Exception e)
                            {
                            }
                        }
                        DataTable dtElements = dsData.Tables["Elements"];
                        this.AddRow(ref dtElements, familyinstance, linkedDocs, documentsInfo);
                    }
                    else
                    {
                        Element element = (Element)iter.Current;
                        DataTable dtElements = dsData.Tables["Elements"];
                        this.AddRow(ref dtElements, element, linkedDocs, documentsInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one row per allowed element. Each column is filled, in this order, from an
        /// ElementInfo field with the same name, then from the fixed names below, then from
        /// instance parameters, then from type parameters.
        /// </summary>
        private void AddRow(ref DataTable oDataTable, Element oElement, List<Document> linkedDocs, List<DocumentInfo> documentsInfo)
        {
            if (AllowElementFilter(oElement))
            {

                DataRow dr = oDataTable.NewRow();

                //Get ElementInfo for oElement
                ElementInfo oElementInfo = new ElementInfo(oElement,true, linkedDocs, documentsInfo);

                Type t = oElementInfo.GetType();
                foreach (DataColumn dc in oDataTable.Columns)
                {
                    // Looks for a field on ElementInfo whose name is exactly the column name; when
                    // one exists, its value fills the cell and the switch is skipped.
                    System.Reflection.FieldInfo o = t.GetField(dc.ColumnName);
                    if (o != null)
                    {
                        dr[dc.ColumnName] = RuntimeHelpers.GetObjectValue(o.GetValue(oElementInfo));
                    }
                    else
                    {
                        switch (dc.ColumnName)
                        {
                            case "Id":
                                dr[dc.ColumnName] = oElementInfo.Id;
                                break;
                            case "ElementObject":
                                dr[dc.ColumnName] = oElementInfo.Element;
                                break;
                            case "Department":
                                dr[dc.ColumnName] = oElementInfo.Department;
                                break;
                            case "Level":
                                dr[dc.ColumnName] = oElementInfo.Level;
                                break;
                            case "Family":
                                dr[dc.ColumnName] = oElementInfo.Family;
                                break;
                            case "Type":
                                dr[dc.ColumnName] = oElementInfo.Type;
                                break;
                            case "Category":
                                dr[dc.ColumnName] = oElementInfo.Category;
                                break;
                            case "RoomName":
                                dr[dc.ColumnName] = oElementInfo.RoomName;
                                break;
                            case "RoomNumber":
                                dr[dc.ColumnName] = oElementInfo.RoomNumber;
                                break;
                            case "ZoneName":
                                dr[dc.ColumnName] = oElementInfo.ZoneName;
                                break;
                            case "SpaceName":
                                dr[dc.ColumnName] = oElementInfo.SpaceName;
                                break;
                            case "SpaceNumber":
                                dr[dc.ColumnName] = oElementInfo.SpaceNumber;
                                break;
                            case "Phase":
                                dr[dc.ColumnName] = oElementInfo.Phase;
                                break;
                            default:
                                // Instance parameters are found by the column name. Doubles go
                                // through MyUnit.CovertFromApiWithRounding, integers are stored as
                                // AsInteger, strings as AsString, and element ids are resolved to
                                // a name.
                                if (oElementInfo.Parameters.ContainsKey(dc.ColumnName))
                                {
                                    Autodesk.Revit.DB.Parameter p = oElementInfo.Parameters[dc.ColumnName];
                                    switch (p.StorageType)
                                    {
                                        case StorageType.Double:
                                            dr[dc.ColumnName] = MyUnit.CovertFromApiWithRounding(p, false);
                                            break;
                                        case StorageType.Integer:
                                            InternalDefinition id = p.Definition as InternalDefinition;
                                            if (id != null && id.BuiltInParameter != Autodesk.Revit.DB.BuiltInParameter.INVALID)
                                                dr[dc.ColumnName] = p.AsInteger();
                                            else
                                                dr[dc.ColumnName] = p.AsInteger();
                                        break;
                                        case StorageType.String:
                                            dr[dc.ColumnName] = p.AsString();
                                            break;
                                        case StorageType.ElementId:
                                            // An element id is looked up in the parameter's own
                                            // document. When the referenced element has a name,
                                            // that element's SYMBOL_FAMILY_NAME_PARAM value is
                                            // used if it is not empty, and its Name otherwise.
                                            var    pElement = CollectorUtils.GetElement(p.Element.Document, p.AsElementId());
                                            if (pElement != null)
                                            {
                                                if (!string.IsNullOrEmpty(pElement.Name))
                                                {
                                                    try
                                                    {
                                                        string s = Conversions.ToString(BelveTra.ElementUtils.ParameterUtilsAc.GetParameterValue(pElement, Autodesk.Revit.DB.BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM));
                                                        if (!string.IsNullOrEmpty(s))
                                                        {
                                                            dr[dc.ColumnName] = s;
                                                            // continue moves on to the next column, because the
                                                            // cell is already set and the Name fallback below
                                                            // must not overwrite it.
                                                            continue;
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                    }
                                                    dr[dc.ColumnName] = pElement.Name;
                                                }
                                            }
                                            else
                                            {
                                                // With no referenced element, a material-typed
                                                // parameter that is not a built-in parameter shows
                                                // "<By Category>"; every other parameter gets an
                                                // empty string.
                                                InternalDefinition id1 = p.Definition as InternalDefinition;
                                                if (p.Definition.GetDataType() == SpecTypeId.Reference.Material && (id1==null || id1.BuiltInParameter == Autodesk.Revit.DB.BuiltInParameter.INVALID))
                                                    dr[dc.ColumnName] = "<By Category>";
                                                else
                                                    dr[dc.ColumnName] = "";
                                            }
                                            break;
                                    }
                                }
                                else if (oElementInfo.TypeParameters.ContainsKey(dc.ColumnName))
                                {
                                    Autodesk.Revit.DB.Parameter p = oElementInfo.TypeParameters[dc.ColumnName];
                                    switch (p.StorageType)
                                    {
                                        case StorageType.Double:
                                            dr[dc.ColumnName] = MyUnit.CovertFromApiWithRounding(p, false);
                                            break;
                                        case StorageType.Integer:
                                            InternalDefinition id = p.Definition as InternalDefinition;
                                            if (id != null && id.BuiltInParameter != Autodesk.Revit.DB.BuiltInParameter.INVALID)
                                                dr[dc.ColumnName] = p.AsInteger();
                                            else
                                                dr[dc.ColumnName] = p.AsInteger();
                                            break;
                                        case StorageType.String:
                                            dr[dc.ColumnName] = p.AsString();
                                            break;
                                        case StorageType.ElementId:
                                            // Type parameters follow the same rules, except that
                                            // the family-and-type text is fetched through late
                                            // binding on the BuiltInParameter member, and any
                                            // exception from that falls back to the element's
                                            // Name.
                                            var    pElement = CollectorUtils.GetElement(p.Element.Document, p.AsElementId());
                                            if (pElement != null)
                                            {
                                                try
                                                {
                                                    string s = Conversions.ToString(NewLateBinding.LateGet(null, typeof(BelveTra.ElementUtils.ParameterUtilsAc), "GetParameterValue",
                                                        new object[] {
                                                            pElement,
                                                            NewLateBinding.LateGet(BuiltInParameter, null, "SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM", new object[0], null, null, null) },
                                                        null, null, null));
                                                    if (!string.IsNullOrEmpty(s))
                                                    {
                                                        dr[dc.ColumnName] = s;
                                                        continue;
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                }
                                                dr[dc.ColumnName] = pElement.Name;
                                            }
                                            else
                                            {
                                                InternalDefinition id1 = p.Definition as InternalDefinition;
                                                if (p.Definition.GetDataType() == SpecTypeId.Reference.Material && (id1 == null || id1.BuiltInParameter == Autodesk.Revit.DB.BuiltInParameter.INVALID))
                                                    dr[dc.ColumnName] = "<By Category>";
                                                else
                                                    dr[dc.ColumnName] = "";
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    // A column that matches no field, fixed name or parameter only
                                    // writes its name to debug output, and its cell stays DBNull.
                                    Debug.WriteLine(dc.ColumnName);
                                }
                                break;
                        }
                    }
                }

                oDataTable.Rows.Add(dr);
            }
        }

        /// <summary>
        /// goes through documents, collects ElementCategoryFilter from oCategory in active &amp; linked docs and calls Filldata
        /// </summary>
        /// <param name="uiApp">UIApplication</param>
        /// <param name="oCategory">Category for ElementCategoryFilter in included FilteredElementCollector</param>
        /// <param name="dsData">MySchedule top DataSet variable</param>
        /// <param name="uiAppp">not used, uiApp is used instead</param>
        /// <param name="SelecteElementsInfo">optional, element(s) from ArchiCAD or PelreLiaTables</param>
        private void Filldata(UIApplication uiApp, Category oCategory, ref DataSet dsData, UIApplication uiAppp, List<ElementInfoCS> SelecteElementsInfo = null)
        {
            // The category filter is used only when collecting from documents; elements passed in
            // through SelecteElementsInfo are added whatever their category.
            ElementCategoryFilter oCategoryFilter = new ElementCategoryFilter(oCategory.Id);
            List<Document> queryDocs = new List<Document>();
            List<Document> linkedDocs = new List<Document>();
            List<DocumentInfo> documentsInfo = new List<DocumentInfo>();

            queryDocs.Add(uiApp.ActiveUIDocument.Document);
            // By default only the active document is queried. With linked reading on, the query
            // list becomes every document from GetAllDocuments, and the linked-document lists are
            // also passed to ElementInfo for each row.
            if (!DisableLinkedFileReading)
            {
                linkedDocs = DocumentUtils.GetLinkedDocuments(uiApp.ActiveUIDocument.Document);
                queryDocs = DocumentUtils.GetAllDocuments(uiApp.ActiveUIDocument.Document);
                documentsInfo = DocumentInfo.GetLinkedDocumentsInformation(uiApp.ActiveUIDocument.Document);
            }
            if (SelecteElementsInfo != null)
            {
                var    elements = SelecteElementsInfo.Select(item => item.Element);
                IEnumerator iter = elements.GetEnumerator();
                Filldata(iter, dsData, uiApp, linkedDocs, documentsInfo);
            }
            else
                foreach (Document q in queryDocs)
                {
                    // Each document gets its own collector, so rows from the active and linked
                    // documents go into the same "Elements" table one after another.
                    FilteredElementCollector oCollector = new FilteredElementCollector(q);
                    IEnumerator iter = oCollector.WherePasses(oCategoryFilter).GetEnumerator();
                    Filldata(iter, dsData, uiApp, linkedDocs, documentsInfo);
                }
        }

        /// <summary>
        /// Finds the room at the midpoint of the bounding box of a door or window in that
        /// instance's own document; it returns null for other categories, when no midpoint is
        /// found, or when no room contains the point.
        /// </summary>
        public static Room GetToRoom(FamilyInstance familyinstance)
        {
            Room retValue = null;
            XYZ pd = null;
            Application app = familyinstance.Document.Application;
            if (familyinstance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors | (familyinstance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows))
                pd = BoundingBoxUtils.GetBoundingBoxMidPoint(familyinstance); 
            if (pd != null)
                retValue = familyinstance.Document.GetRoomAtPoint(pd);
            return retValue;
        }
        /// <summary>
        /// The version is stamped on every saved object and compared by IsOldVersion; raising any
        /// component here makes init discard stored files whose matching component is lower.
        /// </summary>
        public Version GetCurrentVersion()
        {
            return new Version(0, 0, 0, 8);
        }
        /// <summary>
        /// Checks major, minor, build and revision in turn and returns true as soon as a stored
        /// component is below the current one; it returns false when none is. Version must not be
        /// null, which init checks before calling this.
        /// </summary>
        public bool IsOldVersion()
        {
            Version v = GetCurrentVersion();
            if (this.Version.Major < v.Major)
                return true;
            if (this.Version.Minor < v.Minor)
                return true;
            if (this.Version.Build < v.Build)
                return true;
            if (this.Version.Build < v.Build)
                return true;
            if (this.Version.Revision < v.Revision)
                return true;
            return false;
        }
        /// <summary>
        /// Writes to "&lt;Category&gt;.xml". If that throws, the file of that name is deleted, and
        /// a failure of the delete is also ignored, so this method never throws.
        /// </summary>
        public void Serialize()
        {
            try
            {
                ApplicationData.SerializeXml(this, this.Category + ".xml");
                return;
            }
            catch (Exception e)
            {
            }

            try
            { ApplicationData.DeleteFile(this.Category + ".xml"); }
            catch (Exception e)
            {

            }
        }
        /// <summary>
        /// Always returns an instance. A fresh, empty one is returned when deserialization throws,
        /// gives null, has no Version, or is older than GetCurrentVersion.
        /// </summary>
        public static agaElementViewer init(string sFileName)
        {
            agaElementViewer retValue;
            agaElementViewer oSettings = new agaElementViewer();
            try
            {
                oSettings = (agaElementViewer)ApplicationData.DeserializeXml(oSettings.GetType(), sFileName);
            }
            catch (Exception e)
            {
                return new agaElementViewer();
            }

            if (oSettings == null)
                retValue = new agaElementViewer();
            else if (oSettings.Version == null)                
                retValue = new agaElementViewer();
            else if (oSettings.IsOldVersion())
                retValue = new agaElementViewer();
            else
                retValue = oSettings;
            return retValue;
        }
        /// <summary>
        /// For every row in list of all existing Parameters, sets row from ParametersList table to SelectedParameters table, if Names and ParameterType match. Otherwise the parameter is skipped
        /// </summary>
        /// <param name="dsData"></param>
        /// <remarks></remarks>
        public void PrepareParameters(ref DataSet dsData)
        {
            string sRowFilter = "";
            DataTable drParametersList = dsData.Tables["ParametersList"];
            DataTable SelectedParameters = dsData.Tables["SelectedParameters"];
            if (this.Elements != null)
                if (this.Elements.Parameters != null)
                {
                    foreach (Parameter param in this.Elements.Parameters)
                    {
                        // Example: a parameter named Comments of type Instance gives the filter
                        // "Name = 'Comments' AND ParameterType='Instance'"; the name and the type
                        // text both go through SqlEncode.
                        sRowFilter = "Name = '" + DataSetUtilities.SqlEncode(param.Name) + "' AND ParameterType='" + DataSetUtilities.SqlEncode(param.ParameterType.ToString()) + "'";
                        // The filter stays set on the ParametersList default view after the method
                        // returns, so later readers of that view see only the last parameter's
                        // match.
                        drParametersList.DefaultView.RowFilter = sRowFilter;
                        // A row is moved only when exactly one row matches; zero or several
                        // matches leave that parameter unselected.
                        if (drParametersList.DefaultView.Count == 1)
                        {
                            DataRow drRow = drParametersList.DefaultView[0].Row;
                            MyDataSet.MoveDataRow(ref drRow, ref SelectedParameters);
                        }
                    }
                }
        }

        public void AddSelectedElement(string UniqueId)
        {
            // SelectedElements is not created by the constructor, so it is created here when
            // deserialization or other code has not set it.
            if (this.SelectedElements == null)
                this.SelectedElements = new List<euid>();
            this.SelectedElements.Add(new euid(UniqueId));
        }
        /// <summary>
        /// Same lazy creation as AddSelectedElement; ids are not checked for duplicates, so
        /// repeated calls add repeated entries.
        /// </summary>
        public void AddArrayedElement(string UniqueId)
        {
            if (this.ArrayedElements == null)
                this.ArrayedElements = new List<euid>();
            this.ArrayedElements.Add(new euid(UniqueId));
        }

        /// <summary>
        /// Pairs parameters with rows by position, so it does nothing unless both counts are equal.
        /// For system parameters, the name is compared with the row's ParameterGroup cell, and for
        /// others with its Name cell.
        /// </summary>
        public void SetSelectedParametersTotal(ref DataTable dtSelectedParameters)
        {
            if (Elements.Parameters.Count == dtSelectedParameters.Rows.Count)
            {
                int i = 0;
                foreach (Parameter param in Elements.Parameters)
                {
                    if (param.IsSystem)
                    {
                        // Example: if parameter 0 is a system "Level" with CalculateTotal set and
                        // row 0 has ParameterGroup "Level", row 0's Total becomes true. A Total is
                        // only ever set to true here, never cleared.
                        if (Operators.ConditionalCompareObjectEqual(Elements.Parameters[i].Name, dtSelectedParameters.Rows[i]["ParameterGroup"], false))
                            if (Elements.Parameters[i].CalculateTotal)
                                dtSelectedParameters.Rows[i]["Total"] = true;
                    }
                    else
                    {
                        if (Operators.ConditionalCompareObjectEqual(Elements.Parameters[i].Name, dtSelectedParameters.Rows[i]["Name"], false))
                            if (Elements.Parameters[i].CalculateTotal)
                                dtSelectedParameters.Rows[i]["Total"] = true;
                    }
                    // The index advances together with the foreach, so Elements.Parameters[i] is
                    // the same item as param.
                    i = checked(i + 1);
                }
            }
            return;
        }
    }
}
