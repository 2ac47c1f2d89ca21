/*
 * Holds a user's choices for category analysis: chosen categories as id and name pairs, grouping
 * fields, filtering fields and data filters. It is saved to and read from an XML file through
 * ApplicationData, named "_ChoosedCategories.xml" unless another name is given. Grouping fields
 * drive a DataGridView: they give the sort string, the field names, the column captions and the
 * row filter for a clicked cell. Captions come from Localization through the static Translate
 * method, which the grouping field constructor also calls. The file also defines small
 * serializable holders for category entries, element ids with key/value parameters, and version
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using System.Data;
using BelveTra.Utilities.SerializationUtils;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.Extentions;
using Ac.Mui;
using BelveTra.ElementExtentions.StorageClasses;

namespace BelveTra.Revit.Extentions.VB.PelreLiaSerialization
{
    /// <summary>
    /// categories wich was choosed
    /// </summary>
    public class agaChoosedCategories : System.ICloneable
	{
        /// <summary>
        /// Can hold duplicates when filled through AddCategory or AddCategories; only
        /// AddCategoryUnic checks, and it compares by Id.
        /// </summary>
        public List<agaChoosedCategory> Categories;
        public List<agaChoosedCategoryGroupingField> GroupingFields;
        public List<agaChoosedCategoryGroupingField> FilteringFields;
        public List<ElementFilterInfo> dataFilters;

        #region ctor's
        /// <summary>
        /// All four lists start empty and non-null, which DefaultValue and Clone rely on.
        /// </summary>
        public agaChoosedCategories()
        {
            this.Categories = new List<agaChoosedCategory>();
            this.GroupingFields = new List<agaChoosedCategoryGroupingField>();
            this.FilteringFields = new List<agaChoosedCategoryGroupingField>();
            this.dataFilters = new List<ElementFilterInfo>();
        }
        public static agaChoosedCategories init()
        {
            var FileName = "_ChoosedCategories.xml";
            return init(FileName);
        }
        /// <summary>
        /// Returns null, not an empty instance, when reading or deserializing fails. obj is built
        /// only to supply the type.
        /// </summary>
        public static agaChoosedCategories init(string fileName)
        {
            try
            {
                agaChoosedCategories obj = new agaChoosedCategories();
                return (agaChoosedCategories)ApplicationData.DeserializeXml(obj.GetType(), fileName);
            }
            catch (Exception ex)
            {

                return null;
            }
        }
        /// <summary>
        /// Each get builds a new instance with Category and Level as both filtering and grouping
        /// fields. Their captions are translated when the fields are constructed.
        /// </summary>
        public static agaChoosedCategories DefaultValue
        {
            get
            {
                var retVal = new agaChoosedCategories();
                retVal.FilteringFields.AddRange(new agaChoosedCategoryGroupingField[] {
                            new agaChoosedCategoryGroupingField("Category"),
                            new agaChoosedCategoryGroupingField("Level")
                        });
                retVal.GroupingFields.AddRange(new agaChoosedCategoryGroupingField[] {
                            new agaChoosedCategoryGroupingField("Category"),
                            new agaChoosedCategoryGroupingField("Level")
                        });
                return retVal;
            }
        }
        #endregion
        /// <summary>
        /// Builds a DataView RowFilter that matches the clicked cell's row on every grouping field,
        /// plus the cell's column name against "Name". Every clause is prefixed with " AND ", and
        /// Substring(5) strips the first prefix. Even with no grouping fields the Name clause
        /// remains, so the cut never fails. The grid needs a column named after each grouping
        /// field.
        /// </summary>
        public string GetDataGridCellFilter(DataGridViewCell oCell)
        {
            DataGridView objDataGridView = oCell.DataGridView;

            string retVal = "";
            foreach (var field in GroupingFields)
            {
                // An Id value other than DBNull is inserted as its text.
                if (field.FieldName == "Id")
                {
                    string s = " AND ";
                    object oValue = objDataGridView.Rows[oCell.RowIndex].Cells[field.FieldName].Value;
                    // Example: a DBNull Id gives "[Id] is null", and a value 42 gives "[Id]=42"
                    // with no quotes.
                    if (oValue is DBNull)
                    {
                        s += "[" + field.FieldName + "] is null";
                    }
                    else
                    {
                        s += "[" + field.FieldName + "]=" + oValue;
                    }
                    retVal += s;
                }
                else
                {
                    retVal += " AND " + MyDataSet.GetString4RowFilter(field.FieldName, objDataGridView.Rows[oCell.RowIndex].Cells[field.FieldName].Value);
                }
            }
            retVal += " AND " + MyDataSet.GetString4RowFilter("Name", objDataGridView.Columns[oCell.ColumnIndex].Name);
            retVal = retVal.Substring(5);
            return retVal;
        }

        /// <summary>
        /// Creates the list if it is null and appends without a duplicate check.
        /// </summary>
        public void AddCategory(int Id, string Name)
        {
            if (this.Categories == null) this.Categories = new List<agaChoosedCategory>();
            this.Categories.Add(new agaChoosedCategory(Id, Name));
        }
        /// <summary>
        /// Removes only entries whose Name and Id both match.
        /// </summary>
        public void RemoveCategory(int Id, string Name)
        {
            if (this.Categories != null)
            {
                this.Categories.RemoveAll(x => x.Name == Name & x.Id == Id);
            }
        }
        /// <summary>
        /// The table is sorted by Name so that FindRows searches on that key. Every row with a
        /// matching name is added, and names with no row are skipped.
        /// </summary>
        public void AddCategories(Document doc, IEnumerable<string> categoryNames)
        {
            DataTable objDataTable = MyCategories.GetModelCategoryTable(doc, false, false);
            foreach (var CategoryName in categoryNames)
            {
                objDataTable.DefaultView.Sort = "Name";
                DataRowView[] dataRowViews = objDataTable.DefaultView.FindRows(CategoryName);
                foreach (DataRowView drv in dataRowViews)
                {
                    this.AddCategory(Convert.ToInt32(drv["Id"]), Convert.ToString(drv["Name"]));
                }
            }
        }
        /// <summary>
        /// Compares by Id only, so the same Id with another Name is not added. ContainsCategory
        /// creates a missing list first, so the Add after it works.
        /// </summary>
        public void AddCategoryUnic(int Id, string Name)
        {
            agaChoosedCategory objCategory = new agaChoosedCategory(Id, Name);
            if (!ContainsCategory(objCategory))
            {
                this.Categories.Add(objCategory);
            }
        }
        private bool ContainsCategory(agaChoosedCategory item)
        {
            if (this.Categories == null)
            {
                this.Categories = new List<agaChoosedCategory>();
                return false;
            }
            foreach (agaChoosedCategory oCategory in this.Categories)
            {
                if (oCategory.Id == item.Id) return true;
            }
            return false;
        }
        public void AddGroupingField(string Name)
        {
            if (this.GroupingFields == null) this.GroupingFields = new List<agaChoosedCategoryGroupingField>();
            this.GroupingFields.Add(new agaChoosedCategoryGroupingField(Name));
        }

        /// <summary>
        /// Uses the same default file name as the parameterless init, so the two calls round-trip.
        /// </summary>
        public void Serialize()
        {
            string mFileName = @"_ChoosedCategories.xml";
            Serialize(mFileName);
        }
        public void Serialize(string fileName)
        {
            ApplicationData.SerializeXml(this, fileName);
        }

        /// <summary>
        /// Example: grouping fields Category and Level give "Category,Level"; with no fields the
        /// result is "".
        /// </summary>
        public string GetGroupingFieldsSortString()
        {
            string retVal = "";
            foreach (agaChoosedCategoryGroupingField GroupingField in this.GroupingFields)
            {
                retVal += "," + GroupingField.FieldName;
            }
            if (retVal != "") retVal = retVal.Substring(1);
            return retVal;
        }
        public string[] GetGroupingFieldsFieldNames()
        {
            List<string> FieldNames = new List<string>();
            foreach (var GroupingField in this.GroupingFields)
            {
                FieldNames.Add(GroupingField.FieldName);
            }
            return FieldNames.ToArray();
        }
        /// <summary>
        /// Copies header text into captions for fields that have a matching column.
        /// SetMultilanguage copies in the opposite direction.
        /// </summary>
        public void SetCaptions4GroupingFieldsField(DataGridView oDataGridView)
        {
            foreach (var GroupingField in this.GroupingFields)
            {
                if (oDataGridView.Columns.Contains(GroupingField.FieldName))
                    GroupingField.Caption = oDataGridView.Columns[GroupingField.FieldName].HeaderText;
            }
        }

        /// <summary>
        /// The lists are new, but their items are the same objects, so editing a grouping field's
        /// Caption on the clone also changes it on the original. All four source lists must be
        /// non-null.
        /// </summary>
        public agaChoosedCategories Clone()
        {
            agaChoosedCategories objAgaChoosedCategories = new agaChoosedCategories();
            objAgaChoosedCategories.Categories = new List<agaChoosedCategory>(this.Categories);
            objAgaChoosedCategories.GroupingFields = new List<agaChoosedCategoryGroupingField>(this.GroupingFields);
            objAgaChoosedCategories.FilteringFields = new List<agaChoosedCategoryGroupingField>(this.FilteringFields);
            objAgaChoosedCategories.dataFilters = new List<ElementFilterInfo>(this.dataFilters);
            return objAgaChoosedCategories;
        }
        public object CloneObject()
        {
            return this.Clone();
        }
        object System.ICloneable.Clone()
        {
            return this.CloneObject();
        }

        #region language
        /// <summary>
        /// FieldName is passed by ref, but the static Translate never assigns it, so only Caption
        /// changes.
        /// </summary>
        public void Translate()
        {
            foreach (var GroupingField in GroupingFields)
            {
                GroupingField.Caption = Translate(ref GroupingField.FieldName);
            }
        }
        /// <summary>
        /// Looks up "globalCaption" plus the field name, for example "globalCaptionLevel". The
        /// lookup result is used only when it is non-empty and does not begin with "$". Otherwise
        /// the field name itself is returned, and so is it when a null result throws on Length and
        /// the exception is caught.
        /// </summary>
        public static string Translate(ref string fieldName)
        {
            string retVal = Localization.GetString("globalCaption" + fieldName);
            try
            {
                if (retVal.Length > 0)
                    if (retVal.Substring(0, 1) != "$") return retVal;
            }
            catch (Exception ex)
            {
            }
            return fieldName;
        }
        /// <summary>
        /// Writes only non-empty captions, and only to existing columns. Each field has its own
        /// try, so a failure on one column does not stop the rest.
        /// </summary>
        public void SetMultilanguage(DataGridView dataGridView)
        {
            foreach (var GroupingField in GroupingFields)
            {
                try
                {
                    if (dataGridView.Columns.Contains(GroupingField.FieldName))
                        if (!string.IsNullOrEmpty(GroupingField.Caption))
                            dataGridView.Columns[GroupingField.FieldName].HeaderText = GroupingField.Caption;
                }
                catch (Exception ex)
                {
                }
            }
        }
        #endregion
    }
    /// <summary>
    /// category wich was choosed
    /// </summary>
    public class agaChoosedCategory
	{
	    public int Id;
	    public string Name;
	
	    public agaChoosedCategory() { }
	    public agaChoosedCategory(int Id) : this(Id, string.Empty) { }
	    /// <summary>
	    /// The one-argument constructor passes an empty Name.
	    /// </summary>
	    public agaChoosedCategory(int Id, string Name)
	    {
	        this.Id = Id;
	        this.Name = Name;
	    }
    }

    /// <summary>
    /// grouping field wich was choosed
    /// </summary>
    public class agaChoosedCategoryGroupingField
    {
        public string FieldName;
        public string Caption;

        public agaChoosedCategoryGroupingField() { }

        /// <summary>
        /// Caption is translated once, here. FieldName is assigned before the ref call, so the
        /// stored name stays as given.
        /// </summary>
        public agaChoosedCategoryGroupingField(string FieldName)
        {
            this.FieldName = FieldName;
            this.Caption = agaChoosedCategories.Translate(ref FieldName);
        }
    }

    public class euidWithParameters
    {
        public string UID;
        public List<KeyValue> Parameters;

        public euidWithParameters() { }
        public euidWithParameters(string UID)
        {
            this.UID = UID;
            this.Parameters = new List<KeyValue>();
        }
        /// <summary>
        /// Stores the given list itself, so later changes through either reference show in both.
        /// </summary>
        public euidWithParameters(string UID, List<KeyValue> Parameters)
        {
            this.UID = UID;
            this.Parameters = Parameters;
        }

        /// <summary>
        /// Returns the value of the first entry with the key, or "" when none matches. Parameters
        /// is null after the parameterless constructor, so it must be set before this call.
        /// </summary>
        public string GetValue(string key)
        {
            foreach (KeyValue item in this.Parameters)
            {
                if (item.Key == key)
                {
                    return item.Value;
                }
            }
            return "";
        }

    }
    public class euid
    {
        public string UID;

        public euid() { }
        public euid(string UID) { this.UID = UID; }
    }

    public class ParametersViewer
    {
        
    }

    public class ParameterGroup
    {
        public string Code;
    }

    /// <summary>
    /// Inside this namespace, an unqualified Version refers to this class, not System.Version. The
    /// parameterless constructor leaves all four numbers at zero.
    /// </summary>
    public class Version
    {
        public int Major;
        public int Minor;
        public int Build;
        public int Revision;
        public Version() { }
        public Version(int Major, int Minor, int Build, int Revision)
        {
            this.Major = Major;
            this.Minor = Minor;
            this.Build = Build;
            this.Revision = Revision;
        }


    }
}
