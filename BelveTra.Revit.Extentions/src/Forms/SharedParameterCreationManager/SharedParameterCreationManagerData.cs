/*
 * Reads the definitions of one shared-parameter file and exposes them as rows for the creation
 * table. The constructor temporarily points the application's shared-parameter file setting at the
 * given path, collects every external definition with its group name, and then always restores the
 * previous setting. goodFormat reports whether that read succeeded. ToDataTable builds a fresh
 * table on each call from the collected definitions. It skips definitions whose data type is not
 * in the type filter, and it can add extra columns for units and values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.Forms.SharedParameterCreationManager
{
    /// <summary>
    /// The parameters of one shared-parameter file, read through the host (the application's
    /// shared-parameter file is set to it and back), as the rows of the creation table.
    /// </summary>
    public class SharedParameterCreationManagerData
    {
        /// <summary>True when the file reads as a shared-parameter file.</summary>
        public bool goodFormat;

        /// <summary>
        /// Stored so every row can carry both the full path and the file name.
        /// </summary>
        private readonly string _filePath;
        /// <summary>
        /// Null lets every type through, while an empty list lets none through.
        /// </summary>
        private readonly List<ForgeTypeId> _parameterTypesFilter;
        /// <summary>
        /// Each entry pairs a definition with the name of the group it was read from.
        /// </summary>
        private readonly List<KeyValuePair<string, ExternalDefinition>> _definitions = new List<KeyValuePair<string, ExternalDefinition>>();

        /// <param name="parameterTypesFilter">Only parameters of these types; all when null.</param>
        /// <param name="returnOnlySelectedRows">False in every caller; no caller tells what it chose.</param>
        /// <param name="unused">False in every caller; no caller tells what it chose.</param>
        public SharedParameterCreationManagerData(UIApplication uiApp, string filePath, bool returnOnlySelectedRows, List<ForgeTypeId> parameterTypesFilter, bool unused)
        {
            _filePath = filePath;
            _parameterTypesFilter = parameterTypesFilter;
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
            // Saved so the user's own shared-parameter file setting can be put back whatever
            // happens next.
            string previous = app.SharedParametersFilename;
            try
            {
                app.SharedParametersFilename = filePath;
                // When Revit returns no definition file, the constructor leaves early with
                // goodFormat still false, and the finally block still restores the setting.
                DefinitionFile file = app.OpenSharedParameterFile();
                if (file == null)
                    return;
                // Only external definitions are kept, each with its group's name.
                foreach (DefinitionGroup group in file.Groups)
                    foreach (Definition definition in group.Definitions)
                        if (definition is ExternalDefinition external)
                            _definitions.Add(new KeyValuePair<string, ExternalDefinition>(group.Name, external));
                goodFormat = true;
            }
            catch
            {
                // Any failure while opening or reading marks the file as unreadable. Definitions
                // collected before the failure stay in the list.
                goodFormat = false;
            }
            finally
            {
                // Runs on success, early return and exception alike, so the application setting
                // never stays pointed at this file.
                app.SharedParametersFilename = previous;
            }
        }

        /// <summary>
        /// One row a parameter, none selected; the parameter group stays empty (the form offers the
        /// standard groups). Units and value columns only with includeParameterUnitsAndValueColumns.
        /// </summary>
        public DataTable ToDataTable(bool includeParameterUnitsAndValueColumns, bool markAllRowsAsInstance)
        {
            // The column set is the same for every file, except for the four optional units and
            // value columns.
            DataTable table = new DataTable();
            table.Columns.Add(SharedCreationManagerConstants.column_Selected, typeof(bool));
            table.Columns.Add(SharedCreationManagerConstants.column_FileName, typeof(string));
            table.Columns.Add(SharedCreationManagerConstants.column_Group, typeof(string));
            table.Columns.Add(SharedCreationManagerConstants.column_ParameterName, typeof(string));
            table.Columns.Add(SharedCreationManagerConstants.column_ParameterType, typeof(string));
            table.Columns.Add(SharedCreationManagerConstants.column_ParameterGroup, typeof(string));
            table.Columns.Add(SharedCreationManagerConstants.column_IsInstance, typeof(bool));
            if (includeParameterUnitsAndValueColumns)
            {
                table.Columns.Add(SharedCreationManagerConstants.column_ParameterUnits, typeof(string));
                table.Columns.Add(SharedCreationManagerConstants.column_ParameterValue, typeof(string));
                table.Columns.Add(SharedCreationManagerConstants.column_BuiltInUnits, typeof(string));
                table.Columns.Add(SharedCreationManagerConstants.column_BuiltInType, typeof(string));
            }
            table.Columns.Add(SharedCreationManagerConstants.column_GUID, typeof(string));
            table.Columns.Add(SharedCreationManagerConstants.column_FilePath, typeof(string));
            // The definition object itself goes into the row so that later steps can create the
            // parameter from it.
            table.Columns.Add(SharedCreationManagerConstants.column_ParameterDefinition, typeof(object));
            table.Columns.Add(SharedCreationManagerConstants.column_BuiltInStorageType, typeof(object));

            foreach (KeyValuePair<string, ExternalDefinition> item in _definitions)
            {
                ForgeTypeId type = item.Value.GetDataType();
                // The filter compares data type ids, so a row appears only if its exact spec is
                // listed.
                if (_parameterTypesFilter != null && !_parameterTypesFilter.Contains(type))
                    continue;
                DataRow row = table.NewRow();
                // Every row starts unselected, and the instance flag is the same for all rows.
                row[SharedCreationManagerConstants.column_Selected] = false;
                row[SharedCreationManagerConstants.column_FileName] = Path.GetFileName(_filePath);
                row[SharedCreationManagerConstants.column_Group] = item.Key;
                row[SharedCreationManagerConstants.column_ParameterName] = item.Value.Name;
                row[SharedCreationManagerConstants.column_ParameterType] = LabelUtils.GetLabelForSpec(type);
                row[SharedCreationManagerConstants.column_IsInstance] = markAllRowsAsInstance;
                if (includeParameterUnitsAndValueColumns)
                    row[SharedCreationManagerConstants.column_BuiltInType] = type.TypeId;
                row[SharedCreationManagerConstants.column_GUID] = item.Value.GUID.ToString();
                row[SharedCreationManagerConstants.column_FilePath] = _filePath;
                row[SharedCreationManagerConstants.column_ParameterDefinition] = item.Value;
                // Text maps to String storage, and Yes/No and Integer map to Integer. Every other
                // spec maps to Double, including non-numeric ones other than Text. For example, a
                // length spec maps to Double.
                row[SharedCreationManagerConstants.column_BuiltInStorageType] = type == SpecTypeId.String.Text ? StorageType.String
                    : type == SpecTypeId.Boolean.YesNo || type == SpecTypeId.Int.Integer ? StorageType.Integer : StorageType.Double;
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
