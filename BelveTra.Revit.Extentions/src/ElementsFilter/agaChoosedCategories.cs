/*
 * Holds a category selection with its grouping fields, filtering fields and data filters, and
 * stores it as XML in application data through init and Serialize. The grouping fields drive the
 * rest: they give the sort string, the field name list, captions taken from grid column headers,
 * and the terms of a row filter built from one grid cell. Clone copies the four lists into new
 * lists but shares the items in them.
 */
using BelveTra.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Utilities;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.Extentions.ElementsFilter
{
    public class agaChoosedCategories : ICloneable
    {
        /// <summary>
        /// AddCategory and ContainsCategory recreate this list when it is null, so an instance
        /// whose list was cleared to null still accepts additions.
        /// </summary>
        public List<agaChoosedCategory> Categories = new List<agaChoosedCategory>();
        public List<agaChoosedCategoryGroupingField> GroupingFields = new List<agaChoosedCategoryGroupingField>();
        public List<agaChoosedCategoryGroupingField> FilteringFields = new List<agaChoosedCategoryGroupingField>();

        public List<ElementFilterInfo> dataFilters = new List<ElementFilterInfo>();

        public static agaChoosedCategories init()
        {
            return init(GlobalConstants.File_ChosedCats);
        }
        /// <summary>
        /// Any exception while reading gives null, and the as-cast also gives null when the result
        /// is not this type, so callers must check for null.
        /// </summary>
        public static agaChoosedCategories init(string fileName)
        {
            agaChoosedCategories result = new agaChoosedCategories();
            try
            {
                result = AppDomainUtils.ApplicationData.DeserializeXml(result.GetType(), fileName) as agaChoosedCategories;
            }
            catch (Exception)
            {
                return null;
            }
            return result;
        }
        /// <summary>
        /// Each read returns a new instance in which both field lists hold Category and Level as
        /// separate objects, so changing one list's items leaves the other's alone.
        /// </summary>
        public static agaChoosedCategories DefaultValue
        {
            get
            {
                agaChoosedCategories result = new agaChoosedCategories();
                result.FilteringFields.AddRange(new agaChoosedCategoryGroupingField[]
                {
                    new agaChoosedCategoryGroupingField("Category"),
                    new agaChoosedCategoryGroupingField("Level")
                });
                result.GroupingFields.AddRange(new agaChoosedCategoryGroupingField[]
                {
                    new agaChoosedCategoryGroupingField("Category"),
                    new agaChoosedCategoryGroupingField("Level")
                });
                return result;
            }
        }

        /// <summary>
        /// Builds a filter for the row of the given cell: one term per grouping field, matching
        /// that row's value in the column of the same name, plus a term matching the Name field
        /// against the cell's column name. Each term starts with " AND ". The Name term is always
        /// added, so at least one term exists and Substring(5) drops the leading separator. With
        /// the id field among the grouping fields and 12 in that cell, its term reads
        /// [idFieldName]=12 between the others.
        /// </summary>
        public string GetDataGridCellFilter(DataGridViewCell oCell)
        {
            DataGridView oDataGridView = oCell.DataGridView;
            string rowFilter = "";
            foreach (agaChoosedCategoryGroupingField item in this.GroupingFields)
            {
                // The id field is written unquoted: a string value is inserted as is, DBNull
                // becomes "is null", and any other value is inserted as its text.
                if (item.FieldName == GlobalConstants.Global_Id)
                {
                    string and = " AND ";
                    object fv = oDataGridView.Rows[oCell.RowIndex].Cells[item.FieldName].Value;
                    if (fv is DBNull)
                        and = and + "[" + item.FieldName + "] is null";
                    else
                        and = and + "[" + item.FieldName + "]=" + fv;
                    rowFilter += and;
                }
                else
                    rowFilter += " AND " + DataSetUtilities.GetString4RowFilter(item.FieldName, oDataGridView.Rows[oCell.RowIndex].Cells[item.FieldName].Value);
            }
            rowFilter += " AND " + DataSetUtilities.GetString4RowFilter(GlobalConstants.Global_Name, oDataGridView.Columns[oCell.ColumnIndex].Name);
            rowFilter = rowFilter.Substring(5);
            return rowFilter;
        }

        /// <summary>
        /// Adds without checking for duplicates; AddCategoryUnic is the checking variant.
        /// </summary>
        public void AddCategory(int Id, string Name)
        {
            if (this.Categories == null)
                this.Categories = new List<agaChoosedCategory>();
            this.Categories.Add(new agaChoosedCategory(Id, Name));
        }
        /// <summary>
        /// Every row whose Name equals a given name is added, so one name can add several
        /// categories, and repeated names add repeats. FindRows searches on the view's Sort column,
        /// which is why Sort is set to Name before the lookup. The Id cell must hold a boxed int
        /// for the cast to succeed.
        /// </summary>
        public void AddCategories(Autodesk.Revit.DB.Document doc, IEnumerable<string> categoryNames)
        {
            var dataTableCategories = MyCategories.GetModelCategoryTable(doc, false, false);
            foreach (var Name in categoryNames)
            {
                dataTableCategories.DefaultView.Sort = GlobalConstants.Global_Name;
                var filteredRows = dataTableCategories.DefaultView.FindRows(Name);
                foreach (var rData in filteredRows)
                    AddCategory((int)rData[GlobalConstants.Global_Id], rData[GlobalConstants.Global_Name].ToString());
            }
        }
        /// <summary>
        /// Duplicates are judged by Id alone: a second call with the same Id and a different name
        /// adds nothing and keeps the first name.
        /// </summary>
        public void AddCategoryUnic(int Id, string Name)
        {
            agaChoosedCategory cat = new agaChoosedCategory(Id, Name);
            if (!this.ContainsCategory(cat))
                this.Categories.Add(cat);
        }
        private bool ContainsCategory(agaChoosedCategory item)
        {
            // Creating the list here lets AddCategoryUnic add to it right after this returns
            // false.
            if (Categories == null)
            {
                Categories = new List<agaChoosedCategory>();
                return false;
            }
            foreach (var c in Categories)
                if (c.Id == item.Id)
                    return true;
            return false;
        }

        public void AddGroupingField(string Name)
        {
            if (this.GroupingFields == null)
                this.GroupingFields = new List<agaChoosedCategoryGroupingField>();
            this.GroupingFields.Add(new agaChoosedCategoryGroupingField(Name));
        }

        public void Serialize()
        {
            Serialize(GlobalConstants.File_ChosedCats);
        }
        public void Serialize(string fileName)
        {
            AppDomainUtils.ApplicationData.SerializeXml(this, fileName);
        }
        /// <summary>
        /// Joins field names with commas in list order, so Category and Level give
        /// "Category,Level". Each name is preceded by a comma, and the first comma is then cut off.
        /// An empty list gives an empty string.
        /// </summary>
        public string GetGroupingFieldsSortString()
        {
            string s = "";
            foreach (agaChoosedCategoryGroupingField item in this.GroupingFields)
                s += "," + (item.FieldName);
            if (!string.IsNullOrEmpty(s))
                s = s.Substring(1);
            return s;
        }

        public string[] GetGroupingFieldsFieldNames()
        {
            List<string> res = new List<string>();
            foreach (agaChoosedCategoryGroupingField item in this.GroupingFields)
                res.Add(item.FieldName);
            return res.ToArray();
        }
        /// <summary>
        /// Fields with no matching column keep their current caption.
        /// </summary>
        public void SetCaptions4GroupingFieldsField(DataGridView oDataGridView)
        {
            foreach (agaChoosedCategoryGroupingField item in this.GroupingFields)
            {
                if (oDataGridView.Columns.Contains(item.FieldName))
                    item.Caption = oDataGridView.Columns[item.FieldName].HeaderText;
            }
        }

        /// <summary>
        /// The new lists hold the same item objects, so editing a grouping field's caption in the
        /// copy also changes it here. Every list must be non-null, because the List constructor
        /// throws on null.
        /// </summary>
        public agaChoosedCategories Clone()
        {
            agaChoosedCategories res = new agaChoosedCategories();
            res.Categories = new List<agaChoosedCategory>(this.Categories);
            res.GroupingFields = new List<agaChoosedCategoryGroupingField>(this.GroupingFields);
            res.FilteringFields = new List<agaChoosedCategoryGroupingField>(this.FilteringFields);
            res.dataFilters = new List<ElementFilterInfo>(this.dataFilters);
            return res;
        }
        public object CloneObject()
        {
            return Clone();
        }

        #region ICloneable Members

        /// <summary>
        /// Routes through CloneObject to the typed Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return CloneObject();
        }

        #endregion
    }

    public class agaChoosedCategory
    {
        public int Id;
        public string Name;

        public agaChoosedCategory() { }
        /// <summary>
        /// Uses an empty name; the parameterless constructor leaves Id 0 and Name null.
        /// </summary>
        public agaChoosedCategory(int Id)
            : this(Id, string.Empty) { }
        public agaChoosedCategory(int Id, string Name)
        {
            this.Id = Id;
            this.Name = Name;
        }
    }

    public class agaChoosedCategoryGroupingField
    {
        public string FieldName;
        public string Caption;

        public agaChoosedCategoryGroupingField() { }
        public agaChoosedCategoryGroupingField(string FieldName)
        {
            this.FieldName = FieldName;
        }
    }
}
