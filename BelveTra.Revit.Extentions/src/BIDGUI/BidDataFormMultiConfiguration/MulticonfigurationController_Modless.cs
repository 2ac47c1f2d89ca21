/*
 * Handles the Save, Save As, Rename and Delete actions of a saved-layout combo box. Each layout is
 * stored as two files, a selected-parameters file and a grouping file, whose paths GetFiles builds
 * from the layout name. Saving copies the current working files, found through ApplicationData,
 * onto those paths, and the sort-filter settings are serialized or updated with them. After a
 * change the combo box is reloaded with its SelectedIndexChanged handler detached. Save, Rename
 * and Delete each catch their own exceptions; Save As does not, so when Save calls it, its errors
 * are shown by Save.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Ac.Mui;

using BelveTra.Utilities.AppDomainUtils;

using BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.BIDGUI.BidDataFormMultiConfiguration
{
    public class MulticonfigurationController_Modless : MultiConfigurationController
    {
        public MulticonfigurationController_Modless(string ConfigurationFolder)
            : base(ConfigurationFolder)
        {
        }

        /// <summary>
        /// Reapplies the sort filter of the form's multi-configuration controller, and does nothing
        /// when that controller or its SortFilterController is missing. DeleteClick calls it last,
        /// so the form is refreshed after a layout is removed.
        /// </summary>
        public override void CloseDataRefresh()
        {
            if (_bidData.FormMultiConfigurationController != null)
            {
                if (_bidData.FormMultiConfigurationController.SortFilterController != null)
                {
                    _bidData.FormMultiConfigurationController.SetSortFilter();
                }
            }
        }

        public override void SaveFileAs()
        {
            // Stays null if the dialog is cancelled, and the name check below then decides whether
            // to go on.
            string configurationFileName = null;
            FormGetValue _frm = new FormGetValue(
                _buttonSaveAs.Text, typeof(string)
                , Localization.GetString("messageEnterConfigurationName"));
            SetSelectedValue(ref _frm);

            if (_frm.ShowDialog() == DialogResult.OK)
            {
                configurationFileName = _frm.ReturnValue;
            }

            // An invalid name ends Save As without any message.
            if (!FileNameUtils.IsFileNameValid(configurationFileName, true))
            {
                return;
            }

            string fileNameSelectedParameters = null;
            string fileNameGrouping = null;

            GetFiles(
                configurationFileName
                , out fileNameSelectedParameters
                , out fileNameGrouping);

            // Only the selected-parameters file is checked to see whether the name is taken. If it
            // exists, a warning is shown and nothing is written.
            if (File.Exists(fileNameSelectedParameters))
            {
                MessageBoxUtilities.ShowText(
                    Localization.GetString(
                        "messageConfiguration001"
                    , configurationFileName)
                    , MessageBoxIcon.Exclamation);
                return;
            }

            // With ThrowIfNotExists a missing working file throws here. SaveFileAs has no catch,
            // so the exception goes to its caller; SaveClick shows it as an error box.
            string OldFileNameSelectedParameters =
                ApplicationData
                .GetFileName(
                    _selectedParametersFileName
                    , ApplicationData.FileExistsAction.ThrowIfNotExists
                    );

            string OldFileNameGrouping =
                ApplicationData
                .GetFileName(
                    _groupingFileName
                    , ApplicationData.FileExistsAction.ThrowIfNotExists
                    );

            // Runs before the copies, so the grouping file is copied after this call has been made
            // with the new name.
            ElementFilterSelected.SetConfigurationName(
                OldFileNameGrouping, configurationFileName);

            // The current filter selection now refers to the newly saved layout name.
            _elementFilterSelected.ConfigurationName = configurationFileName;


            InputOutputUtilities.CopyFile(OldFileNameSelectedParameters, fileNameSelectedParameters);
            InputOutputUtilities.CopyFile(OldFileNameGrouping, fileNameGrouping);

            SerializeSortFilterController(configurationFileName);
            if (SortFilterController != null)
            {
                SortFilterController.FromSelection = false;
            }

            // Detached so that reloading the list in SetSavedConfiguration does not run the
            // selection handler as though the user had picked a layout. It is reattached once the
            // controls are set.
            _comboBoxSavedConfiguration.SelectedIndexChanged -=
                new System.EventHandler(comboBoxSavedConfiguration_SelectedIndexChanged);

            SetSavedConfiguration(null, null, "");
            SetConfigurationControls();

            _comboBoxSavedConfiguration.SelectedIndexChanged +=
                new System.EventHandler(comboBoxSavedConfiguration_SelectedIndexChanged);
        }

        public override void SaveClick()
        {
            try
            {
                // With fewer than two entries there is no saved layout to overwrite, so Save falls
                // back to Save As. An entry whose Value is DBNull does the same.
                if (_comboBoxSavedConfiguration.Items.Count < 2)
                {
                    SaveFileAs();
                    return;
                }

                // A selection that is not a DataRowView makes Save do nothing.
                DataRowView dataRowView = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (dataRowView != null)
                {
                    if (dataRowView["Value"] is System.DBNull)
                    {
                        SaveFileAs();
                        return;
                    }

                    string configurationFileName = dataRowView["Value"].ToString();

                    string fileNameSelectedParameters = null;
                    string fileNameGrouping = null;

                    GetFiles(configurationFileName
                        , out fileNameSelectedParameters
                        , out fileNameGrouping);

                    // The saved files are overwritten in place by the copies below.

                    string OldFileNameSelectedParameters =
                        ApplicationData
                        .GetFileName(
                            _selectedParametersFileName
                            , ApplicationData.FileExistsAction.ThrowIfNotExists
                            );
                    string OldFileNameGrouping =
                        ApplicationData
                        .GetFileName(
                            _groupingFileName
                            , ApplicationData.FileExistsAction.ThrowIfNotExists
                            );

                    ElementFilterSelected.SetConfigurationName(
                        OldFileNameGrouping, configurationFileName);

                    File.Copy(OldFileNameSelectedParameters, fileNameSelectedParameters, true);
                    File.Copy(OldFileNameGrouping, fileNameGrouping, true);

                    SerializeSortFilterController(_comboBoxSavedConfiguration.SelectedValue.ToString());
                }
            }
            catch (System.Exception ex)
            {
                // Shows exceptions from this method and from SaveFileAs as an error box. Files
                // that were already copied are not restored.
                MessageBoxUtilities.ShowText(ex.Message, MessageBoxIcon.Error);
            }
        }

        public override void RenameClick()
        {
            try
            {
                // Fewer than two entries means there is nothing to rename.
                if (_comboBoxSavedConfiguration.Items.Count < 2)
                {
                    return;
                }

                string oldConfigurationFileName = null;

                DataRowView dataRowView = _comboBoxSavedConfiguration.SelectedItem as DataRowView;

                // dataRowView is not null-checked here; a null selection throws and is caught,
                // ending the rename.
                if (dataRowView["Value"] is System.DBNull)
                {
                    return;
                }
                oldConfigurationFileName = dataRowView["Value"].ToString();

                string newConfigurationFileName = null;
                FormGetValue _frm = new FormGetValue(
                    _buttonRename.Text, typeof(string)
                    , Localization.GetString("messageEnterConfigurationName"));
                SetSelectedValue(ref _frm);

                if (_frm.ShowDialog() == DialogResult.OK)
                {
                    newConfigurationFileName = _frm.ReturnValue;
                }

                // As in Save As, a name already used by another saved layout is refused.
                if (!FileNameUtils.IsFileNameValid(newConfigurationFileName, true))
                {
                    return;
                }

                string fileNameSelectedParameters = null;
                string fileNameGrouping = null;

                // These are the paths of the layout being renamed; they are used only to delete
                // its files later.
                GetFiles(oldConfigurationFileName
                    , out fileNameSelectedParameters
                    , out fileNameGrouping);

                string newFileNameSelectedParameters = null;
                string newFileNameGrouping = null;

                GetFiles(newConfigurationFileName
                    , out newFileNameSelectedParameters
                    , out newFileNameGrouping);

                // The comparison ignores case, so renaming "Walls" to "WALLS" counts as the same
                // name. The existence check is skipped, the copies overwrite the same files, and
                // the delete step is skipped, since on a case-insensitive file system it would
                // remove what was just written.
                bool sameName = string.Equals(
                    oldConfigurationFileName, newConfigurationFileName, System.StringComparison.OrdinalIgnoreCase);

                if (!sameName && File.Exists(newFileNameSelectedParameters))
                {
                    MessageBoxUtilities.ShowText(
                        Localization.GetString(
                            "messageConfiguration001"
                        , newConfigurationFileName)
                        , MessageBoxIcon.Exclamation);
                    return;
                }


                string OldFileNameSelectedParameters =
                    ApplicationData
                    .GetFileName(
                        _selectedParametersFileName
                        , ApplicationData.FileExistsAction.ThrowIfNotExists
                        );

                string OldFileNameGrouping =
                    ApplicationData
                    .GetFileName(
                        _groupingFileName
                        , ApplicationData.FileExistsAction.ThrowIfNotExists
                        );

                ElementFilterSelected.SetConfigurationName(
                    OldFileNameGrouping, newConfigurationFileName);

                // The copies are made from the working files; the old layout's files are removed
                // by name only after both copies succeed.
                File.Copy(OldFileNameSelectedParameters, newFileNameSelectedParameters, true);
                File.Copy(OldFileNameGrouping, newFileNameGrouping, true);

                if (!sameName)
                {
                    InputOutputUtilities.DeleteFile(fileNameSelectedParameters);
                    InputOutputUtilities.DeleteFile(fileNameGrouping);
                }

                // The sort-filter entry is renamed only when singleCategory is set; otherwise it
                // keeps the old layout name.
                if (SortFilterController != null)
                {
                    if (!string.IsNullOrEmpty(singleCategory))
                    {
                        SortFilterController.Rename(singleCategory, oldConfigurationFileName, newConfigurationFileName);
                    }
                }

                // The name is set after the files and sort filter are updated, so a failure above
                // leaves the old name in place.
                _elementFilterSelected.ConfigurationName = newConfigurationFileName;

                // Detached for the same reason as in SaveFileAs: reloading the list must not run
                // the selection handler.
                _comboBoxSavedConfiguration.SelectedIndexChanged -=
                    new System.EventHandler(comboBoxSavedConfiguration_SelectedIndexChanged);

                SetSavedConfiguration(null, null, "");
                SetConfigurationControls();

                _comboBoxSavedConfiguration.SelectedIndexChanged +=
                    new System.EventHandler(comboBoxSavedConfiguration_SelectedIndexChanged);
            }
            catch (System.Exception ex)
            {
                MessageBoxUtilities.ShowText(ex.Message, MessageBoxIcon.Error);
            }
        }

        public override void DeleteClick()
        {
            // Any exception ends the delete with no message, unlike Save and Rename, and steps
            // already done are not undone.
            try
            {
                // A DBNull entry ends the delete. A selection that is not a DataRowView still goes
                // on.
                DataRowView dataRowView = _comboBoxSavedConfiguration.SelectedItem as DataRowView;
                if (dataRowView != null)
                {
                    if (dataRowView["Value"] is System.DBNull)
                    {
                        return;
                    }
                }

                int index = _comboBoxSavedConfiguration.SelectedIndex;
                // The name comes from the combo box Text rather than the row Value used by Save
                // and Rename, so the files deleted are the ones built from the displayed text.
                string configurationFileName = _comboBoxSavedConfiguration.Text;

                string fileNameSelectedParameters = null;
                string fileNameGrouping = null;

                GetFiles(configurationFileName
                    , out fileNameSelectedParameters
                    , out fileNameGrouping);

                // Moves the selection to the first entry before the files are deleted. The change
                // handler is still attached here, so it can run for the new selection.
                _comboBoxSavedConfiguration.SelectedIndex = 0;

                InputOutputUtilities.DeleteFile(fileNameSelectedParameters);
                InputOutputUtilities.DeleteFile(fileNameGrouping);

                if (SortFilterController != null)
                {
                    if (!string.IsNullOrEmpty(singleCategory))
                    {
                        // The sort-filter entry is removed only when singleCategory is set.
                        SortFilterController.Delete(singleCategory, configurationFileName);
                    }
                }

                // The list is reloaded while the handler is attached, unlike in Save As and
                // Rename.
                SetSavedConfiguration(null, null, "");
                SetConfigurationControls();

                // Reapplies the form's sort filter once the deleted layout is gone from the list.
                CloseDataRefresh();
            }
            catch (System.Exception)
            {
            }
        }
    }
}
