/*
 * Builds a DataTable with one row per Revit element, with columns drawn from a fixed list of
 * element properties, the instance and type parameters found on the elements, and the columns of a
 * supplied table. It then overlays that table's values onto rows with the same Id. BuildTable
 * makes two passes over the elements. The first registers parameter names in the caller's
 * allParameters and trims commonParameters to names each element carries, after which the columns
 * are created from allParameters. The second reads each element's values into a row and records
 * which parameters may be edited. The caller's hiddenColumns, allParameters and commonParameters
 * are changed in place, and a build cancelled through the progress bar returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using Ac.ProgressBar;
using Ac.Mui;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Holds only the progress-bar choice, so one instance can build several tables, as long as
    /// each call gets an allParameters dictionary that does not already contain the fixed keys
    /// added in BuildTable.
    /// </summary>
    public class ElementsToDataTableSpecific
    {
        /// <summary>
        /// When false, no progress window is shown and cancellation is not polled, except for the
        /// check made after each row in the second pass.
        /// </summary>
        private bool showProgressBar;

        public ElementsToDataTableSpecific(bool showProgressBar)
        {
            this.showProgressBar = showProgressBar;
        }

        /// <summary>
        /// elements supplies the rows. dataTable supplies extra columns and override values matched
        /// through its ID column. notReadOnlySpecificParameters names parameters marked editable on
        /// every row. Dictionary.Add throws ArgumentException on a duplicate key, so allParameters
        /// must not already hold any of the fixed names added below.
        /// </summary>
        public DataTable BuildTable(
            List<ElementInfoCS> elements,
            HashSet<string> hiddenColumns, 
            Dictionary<string, ParameterInfo> allParameters,
            Dictionary<string, ParameterInfo> commonParameters,
            List<Document> allDocuments,
            DataTable dataTable,
            HashSet<string> notReadOnlySpecificParameters)
        {
            // res is the table returned; the supplied dataTable is only read.
            var res = new DataTable();

            // Add hidden columns before any visible one:
            res.Columns.Add("AGAElementHid", typeof(ElementInfoCS));
            // Marks the column as hidden for the caller; each cell holds the row's ElementInfoCS
            // so a row can be traced back to its element.
            hiddenColumns.Add("AGAElementHid");

            // Each row stores here the set of parameter names the second pass judged editable for
            // that element.
            res.Columns.Add("AGAElementHIDParameters", typeof(HashSet<string>));
            hiddenColumns.Add("AGAElementHIDParameters");

            // Visible columns, starting with document parameters:
            allParameters.Add("Type", ParameterInfo.GetTypeParameterInfo());

            // These fixed entries only describe columns; their values come from ElementInfoCS
            // properties when each row is filled, not from Revit parameters.
            allParameters.Add("Document", new ParameterInfo("Document", StorageType.String, "globalCaptionDocument"));

            // Common columns:
            allParameters.Add("Id", new ParameterInfo("Id", StorageType.Integer, "globalCaptionId"));
            allParameters.Add("Category", new ParameterInfo("Category", StorageType.String, "globalCaptionCategory"));
            allParameters.Add("Phase", new ParameterInfo("Phase", StorageType.String, "globalCaptionPhase"));
            allParameters.Add("Family", new ParameterInfo("Family", StorageType.String, "globalCaptionFamily"));
            allParameters.Add("Level", new ParameterInfo("Level", StorageType.String, "globalCaptionLevel"));
            allParameters.Add("Department", new ParameterInfo("Department", StorageType.String, "globalCaptionDepartment"));
            allParameters.Add("Room Name", new ParameterInfo("Room Name", StorageType.String, "globalCaptionRoomName"));
            allParameters.Add("Room Number", new ParameterInfo("Room Number", StorageType.String, "globalCaptionRoomNumber"));
            allParameters.Add("Functionality", new ParameterInfo("Functionality", StorageType.String, "globalCaptionFunctionality"));
            allParameters.Add("Host Family", new ParameterInfo("Host Family", StorageType.String, "globalCaptionHostFamily"));
            allParameters.Add("Host Type", new ParameterInfo("Host Type", StorageType.String, "globalCaptionHostType"));
            allParameters.Add("Host Mark", new ParameterInfo("Host Mark", StorageType.String, "globalCaptionHostMark"));
            allParameters.Add("Host ID", new ParameterInfo("Host ID", StorageType.String, "globalCaptionHostID"));
            allParameters.Add("Space Name", new ParameterInfo("Space Name", StorageType.String, "globalCaptionSpaceName"));
            allParameters.Add("Space Number", new ParameterInfo("Space Number", StorageType.String, "globalCaptionSpaceNumber"));
            allParameters.Add("Zone Name", new ParameterInfo("Zone Name", StorageType.String, "globalCaptionZoneName"));

            if (showProgressBar)
            {
                // Marquee mode with a cancel button; WasTerminatedByUser is polled in the loops
                // below.
                Progress.Show(Localization.GetString("messageReadingProject"), true);
                Progress.ProgressMargue();
                Progress.ShowCancelButton();
            }

            // Registers each column of the supplied table except its id column, which is matched
            // case-insensitively, so values that exist only in dataTable get a column in the
            // result. Columns of types other than Int32, double, string and bool are not
            // registered.
            for (int c = 0; c < dataTable.Columns.Count; c++)
            {
                if (dataTable.Columns[c].ColumnName.ToLower() != "id")
                {
                    if (dataTable.Columns[c].DataType == typeof(Int32))
                    {
                        // This runs before element parameters are scanned, so if a Revit parameter
                        // later has the same name, the storage type chosen here decides the column
                        // type.
                        if (!allParameters.ContainsKey(dataTable.Columns[c].ColumnName))
                        {
                            allParameters.Add(dataTable.Columns[c].ColumnName, new ParameterInfo(dataTable.Columns[c].ColumnName, StorageType.Integer));
                        }
                    }
                    else if (dataTable.Columns[c].DataType == typeof(double))
                    {
                        if (!allParameters.ContainsKey(dataTable.Columns[c].ColumnName))
                        {
                            allParameters.Add(dataTable.Columns[c].ColumnName, new ParameterInfo(dataTable.Columns[c].ColumnName, StorageType.Double));
                        }
                    }
                    else if (dataTable.Columns[c].DataType == typeof(string))
                    {
                        if (!allParameters.ContainsKey(dataTable.Columns[c].ColumnName))
                        {
                            allParameters.Add(dataTable.Columns[c].ColumnName, new ParameterInfo(dataTable.Columns[c].ColumnName, StorageType.String));
                        }
                    }
                    else if (dataTable.Columns[c].DataType == typeof(bool))
                    {
                        // A bool column is registered as Integer storage. At column creation it
                        // becomes bool only if its ParameterInfo reports Yes/No or its name
                        // matches one of the two localized captions; otherwise it becomes Int32.
                        if (!allParameters.ContainsKey(dataTable.Columns[c].ColumnName))
                        {
                            allParameters.Add(dataTable.Columns[c].ColumnName, new ParameterInfo(dataTable.Columns[c].ColumnName, StorageType.Integer));
                        }
                    }
                }
            }


            HashSet<string> ignoredParameters = new HashSet<string>();

            // The body always ends with break, so it runs at most once and acts as a block that
            // cancellation can leave early. If the progress bar is on and already cancelled,
            // nothing is read.
            while (!showProgressBar || !Progress.WasTerminatedByUser)
            {
                // First pass: collect column definitions and narrow the common parameters.
                foreach (ElementInfoCS elementInfo in elements)
                {
                    // Rebuilt for each element from the fixed names plus this element's instance
                    // and type parameter names. Department is not in the fixed list, so it stays
                    // common only if the element has a parameter with that name.
                    ignoredParameters.Clear();
                    ignoredParameters.Add("Type");
                    ignoredParameters.Add("Document");
                    ignoredParameters.Add("Id");
                    ignoredParameters.Add("Category");
                    ignoredParameters.Add("Phase");
                    ignoredParameters.Add("Family");
                    ignoredParameters.Add("Level");
                    ignoredParameters.Add("Room Name");
                    ignoredParameters.Add("Room Number");
                    ignoredParameters.Add("Functionality");
                    ignoredParameters.Add("Host Family");
                    ignoredParameters.Add("Host Type");
                    ignoredParameters.Add("Host Mark");
                    ignoredParameters.Add("Host ID");
                    ignoredParameters.Add("Space Name");
                    ignoredParameters.Add("Space Number");
                    ignoredParameters.Add("Zone Name");
                    // Read parameters from instances:
                    foreach (Parameter p in elementInfo.Element.ParametersSet())
                    {
                        // Instance parameters are registered before type parameters, so when both
                        // define a name, the ParameterInfo built with true is kept.
                        if (!allParameters.ContainsKey(p.Definition.Name))
                        {
                            allParameters.Add(p.Definition.Name, new ParameterInfo(p, true));
                        }
                        ignoredParameters.Add(p.Definition.Name);
                    }
                    // Read parameters from types:
                    ElementId typeId = elementInfo.Element.GetTypeId();
                    Element elementType = CollectorUtils.GetElement(elementInfo.Element.Document, typeId);
                    // When no type element is returned, only instance parameters count for this
                    // element.
                    if (elementType != null)
                    {
                        foreach (Parameter p in elementType.ParametersSet())
                        {
                            if (!allParameters.ContainsKey(p.Definition.Name))
                            {
                                allParameters.Add(p.Definition.Name, new ParameterInfo(p, false));
                            }
                            ignoredParameters.Add(p.Definition.Name);
                        }
                    }
                    // Update common parameters:
                    foreach (string p in commonParameters.Keys.ToList())
                    {
                        if (!ignoredParameters.Contains(p))
                        {
                            commonParameters.Remove(p);
                        }
                    }
                    if (showProgressBar && Progress.WasTerminatedByUser)
                    {
                        break;
                    }
                }

                // Stops before any column is created, so the empty table is later discarded.
                if (showProgressBar && Progress.WasTerminatedByUser)
                {
                    break;
                }

                // Every registered ParameterInfo becomes one column; the names are unique because
                // they come from dictionary keys.
                foreach (ParameterInfo p in allParameters.Values)
                {
                    switch (p.StorageType)
                    {
                        case StorageType.Double:
                            res.Columns.Add(p.Name, typeof(double));
                            break;
                        case StorageType.String:
                            res.Columns.Add(p.Name, typeof(string));
                            break;
                        case StorageType.Integer:
                            // Integer storage becomes bool for Yes/No parameters and for the two
                            // localized caption names compared below; all other integers become
                            // Int32.
                            if (p.ParameterType == SpecTypeId.Boolean.YesNo)
                            {
                                res.Columns.Add(p.Name, typeof(bool));
                            }
                            else if (p.Name.Equals(Localization.GetString("globalCaptionSelected")))
                            {
                                res.Columns.Add(p.Name, typeof(bool));
                            }
                            else if (p.Name.Equals(Localization.GetString("globalCaptionSWAllowJoins")))
                            {
                                res.Columns.Add(p.Name, typeof(bool));
                            }
                            else
                            {
                                res.Columns.Add(p.Name, typeof(Int32));
                            }
                            break;
                        // ElementId values are shown as the referenced element's name, so the
                        // column holds text.
                        case StorageType.ElementId:
                            res.Columns.Add(p.Name, typeof(string));
                            break;
                        // Other storage types get no column, and their values are never written.
                        default:
                            break;
                    }
                }
                
                // Second pass: one row per element, built from the columns created above.
                Dictionary<string, Parameter> instanceAndTypeParameters = new Dictionary<string, Parameter>();
                foreach (ElementInfoCS elementInfo in elements)
                {
                    // A fresh set for each row, since this set object is stored in the row's
                    // hidden column.
                    HashSet<string> notReadOnlyParameters = new HashSet<string>();
                    instanceAndTypeParameters.Clear();
                    // Add instance parameters
                    foreach (Parameter p in elementInfo.Element.ParametersSet())
                    {
                        // Only the first parameter with a given name is kept, and its IsReadOnly
                        // flag decides whether that name is editable.
                        if (!instanceAndTypeParameters.ContainsKey(p.Definition.Name))
                        {
                            instanceAndTypeParameters.Add(p.Definition.Name, p);
                            if (!p.IsReadOnly)
                            {
                                notReadOnlyParameters.Add(p.Definition.Name);
                            }
                        }
                    }

                    // These names are marked editable on every row even if the element lacks them.
                    // They are removed again below only if the element has such a parameter and it
                    // is ElementId-valued or its value fails to load.
                    foreach (string p in notReadOnlySpecificParameters)
                    {
                        notReadOnlyParameters.Add(p);
                    }

                    // Add not existing type parameters
                    ElementId typeId = elementInfo.Element.GetTypeId();
                    Element elementType = null;
                    elementType = CollectorUtils.GetElement(elementInfo.Element.Document, typeId);
                    if (elementType != null)
                    {
                        foreach (Parameter p in elementType.ParametersSet())
                        {
                            // Type parameters only fill names the instance lacks, and they are
                            // never added to the editable set here.
                            if (!instanceAndTypeParameters.ContainsKey(p.Definition.Name))
                            {
                                instanceAndTypeParameters.Add(p.Definition.Name, p);
                            }
                        }
                    }

                    // Put parameters' values in the row:
                    DataRow row = res.NewRow();

                    row["AGAElementHid"] = elementInfo;
                    row["AGAElementHIDParameters"] = notReadOnlyParameters;

                    // Fixed columns take their values from ElementInfoCS; Type gets the element's
                    // own Name.
                    row["Type"] = elementInfo.Element.Name;
                    row["Document"] = elementInfo.Document;
                    row["Id"] = elementInfo.Id;
                    row["Category"] = elementInfo.Category;
                    row["Phase"] = elementInfo.Phase;
                    row["Family"] = elementInfo.Family;
                    row["Level"] = elementInfo.Level;
                    row["Department"] = elementInfo.Department;
                    row["Room Name"] = elementInfo.RoomName;
                    row["Room Number"] = elementInfo.RoomNumber;
                    row["Functionality"] = elementInfo.Functionality;
                    row["Host Family"] = elementInfo.HostFamily;
                    row["Host Type"] = elementInfo.HostType;
                    row["Host Mark"] = elementInfo.HostMark;
                    row["Host ID"] = elementInfo.HostID;
                    row["Space Name"] = elementInfo.SpaceName;
                    row["Space Number"] = elementInfo.SpaceNumber;
                    row["Zone Name"] = elementInfo.ZoneName;

                    foreach (Parameter p in instanceAndTypeParameters.Values)
                    {
                        try
                        {
                            switch (p.StorageType)
                            {
                                case StorageType.Double:
                                    // The value is passed through To_Parameter_Dut and then
                                    // rounded to fewer decimals as it grows: 12.345 gives 12.3,
                                    // 3.14159 gives 3.14, 0.123456 gives 0.1235, and 0.0012345678
                                    // gives 0.001235. Zero and negative values take the
                                    // six-decimal branch.
                                    double val = p.AsDouble().To_Parameter_Dut(p);
                                    if (val > 10)
                                    {
                                        val = Math.Round(val, 1);
                                    }
                                    else if (val > 1)
                                    {
                                        val = Math.Round(val, 2);
                                    }
                                    else if (val > 0.01)
                                    {
                                        val = Math.Round(val, 4);
                                    }
                                    else
                                    {
                                        val = Math.Round(val, 6);
                                    }
                                    row[p.Definition.Name] = val;
                                    break;
                                case StorageType.String:
                                    row[p.Definition.Name] = p.AsString();
                                    break;
                                case StorageType.Integer:
                                    if (p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo)
                                    {
                                        // Any positive integer counts as true.
                                        row[p.Definition.Name] = p.AsInteger() > 0 ? true : false;
                                    }
                                    else
                                    {
                                        row[p.Definition.Name] = p.AsInteger();
                                    }
                                    break;
                                case StorageType.ElementId:
                                    ElementId elementId = p.AsElementId();
                                    // Negative ids, such as an invalid id, give an empty string.
                                    if (elementId != null && elementId.IntegerValue >= 0)
                                    {
                                        Element elemFromId = CollectorUtils.GetElement(elementInfo.Element.Document, elementId);
                                        row[p.Definition.Name] = elemFromId.Name;
                                    }
                                    else
                                    {
                                        row[p.Definition.Name] = "";
                                    }
                                    // The cell shows a name rather than an id, so the value is not
                                    // offered for editing.
                                    notReadOnlyParameters.Remove(p.Definition.Name);
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception while reading or storing the value, such as a value
                            // that does not convert to the column's type or a null element for the
                            // id, leaves the cell at DBNull and drops the name from the editable
                            // set.
                            notReadOnlyParameters.Remove(p.Definition.Name);
                        }
                    }

                    res.Rows.Add(row);

                    // This check runs even without the progress bar; the current row has already
                    // been added when it stops.
                    if (Progress.WasTerminatedByUser)
                    {
                        break;
                    }
                }
                // Leaves the single-pass loop.
                break;
            }
            if (showProgressBar)
            {
                Progress.Hide(true);
            }

            // Overlays the supplied table. For each of its rows, every result row whose Id equals
            // that row's ID gets all non-id columns copied in by name, replacing values read from
            // the model. Both Id cells must hold boxed Int32 values for the casts to succeed.
            // Every pair of rows is compared, so the cost grows with the product of the two row
            // counts.
            for (int dtr = 0; dtr < dataTable.Rows.Count; dtr++)
            {
                for (int rdtr = 0; rdtr < res.Rows.Count;rdtr++)
                {
                    //Если колоночка "ID" имеет одинаковое значение в обеих таблицах
                    if ((int)res.Rows[rdtr]["Id"] == (int)dataTable.Rows[dtr]["ID"])
                    {
                        //То заносим в каждый столбик, кроме столбика "ID", значения из dataTable.
                        for (int dtc = 0; dtc < dataTable.Columns.Count; dtc++)
                        {
                            if (dataTable.Columns[dtc].ColumnName.ToLower() != "id")
                            {
                                // This also runs after a cancellation; the table is then dropped
                                // below.
                                res.Rows[rdtr].SetField(dataTable.Columns[dtc].ColumnName, dataTable.Rows[dtr][dataTable.Columns[dtc].ColumnName]);
                            }
                        }
                    }
                }
            }
            if (showProgressBar)
            {
                Progress.Hide();
            }
            
            // A cancelled build returns null instead of a partial table, so callers must check for
            // null.
            if (showProgressBar && Progress.WasTerminatedByUser)
            {
                return null;
            }
            else
                return res;
        }
    }
}
