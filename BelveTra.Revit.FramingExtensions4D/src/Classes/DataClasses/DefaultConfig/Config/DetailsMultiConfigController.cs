/*
 * Manages the saved frame-details configurations behind a form's combo box and its save, save-as,
 * rename and delete buttons. It loads each configuration from the repository, marks it valid or
 * not against the global detail types and keeps the list sorted by name. When the user picks an
 * entry, that configuration is bound to the form as a wood configuration and the configuration
 * controls are set. The missing-types validator is told of the change, and the name is stored as
 * last used. A setting meant for every configuration is held in two fields until save, then
 * written to each configuration and persisted one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB.Structure;
using BelveTra.Repository.Common;
using BelveTra.Repository.Repositories.Implementations;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Validation;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config
{
    public class DetailsMultiConfigController
        : MultiConfigControllerBaseWithButtons<FrameDetailsConfiguration>, IMultiConfigController
    {
        /// <summary>
        /// Set once UpdateDetailsWithFrameUpdateChanged has run, and never cleared here. It tells
        /// btSave_Click to write the pending value to every configuration on each later save.
        /// </summary>
        private bool _updateDetailsWithFrameUpdate_SettingForAllConfigurationsChanged = false;
        /// <summary>
        /// The pending value for all configurations; it has meaning only while the flag above is
        /// true.
        /// </summary>
        private bool _updateDetailsWithFrameUpdate_SettingForAllConfigurationsChangedValue = false;

        readonly GenericRepository<FrameDetailsConfiguration> _repository;
        private readonly MainWindow _form;
        private readonly FrameCongihurationMissingTypesValidator _typesValidator;

        public DetailsMultiConfigController(MainWindow form,
            GenericRepository<FrameDetailsConfiguration> repo,
            Func<string> getLastUsedConfigurationName,
            Document doc,
            ComboBox cb,
            Button save,
            Button saveAs,
            Button rename,
            Button delete,
            BeamTypesCahce beamCache,
            BeamTypesCahce globalDetails,
            ref System.Action<ConfigurationType, StructuralMaterialType> refreshControls)
            : base(form, repo, cb, save, saveAs, rename, delete, beamCache, globalDetails, doc)
        {
            _repository = repo;
            _form = form;

            // The caller's delegate is replaced through the ref parameter, so the caller can later
            // refresh this controller's controls by invoking it.
            refreshControls = new System.Action<ConfigurationType, StructuralMaterialType>(this.RefreshControls);
            _typesValidator = new FrameCongihurationMissingTypesValidator(_form, doc);

            _comboBoxSavedConfiguration.SelectionChanged += ComboBox_SelectionChanged;
            this.DefaultConfig = getLastUsedConfigurationName();

            RefreshControls(ConfigurationType.NONE, StructuralMaterialType.Undefined);

            // When the form was closed by the missing-types report, the initial selection handling
            // is skipped. No configuration is then bound, validated or recorded as last used
            // during construction.
            if (form.FromWasClosedByMissingTypesReport)
            {

            }
            else ComboBox_SelectionChanged(null, null);
        }

        /// <summary>
        /// Rebuilds Configs from the repository. A null item is skipped, and an exception on one
        /// item drops only that item. A failure outside the loop leaves Configs as far as it got,
        /// possibly unsorted. IsValid is computed here on every load rather than read from the
        /// file.
        /// </summary>
        protected override void GetSavedConfigurations()
        {
            try
            {
                Configs = new System.Collections.Generic.List<FrameDetailsConfiguration>();

                foreach (DeserializedObjectFromFile<FrameDetailsConfiguration> it in this._repository.Configurations)
                {
                    try
                    {
                        FrameDetailsConfiguration frConfiguration = it.Item;
                        if (frConfiguration != null)
                        {
                            frConfiguration.IsValid = FrameDetailsConfigurationUtils.IsAllTypesValid(frConfiguration, this.globalDetails);

                            Configs.Add(frConfiguration);
                        }
                    }
                    catch { /*ignore*/ }
                }

                Configs = Configs.OrderBy(x => x.ConfigurationName).ToList();

                System.GC.Collect();
            }
            catch { /*ignore*/ }
        }

        /// <summary>
        /// Any exception, including one from an empty selection, is swallowed, so a failing step
        /// silently skips the steps after it.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                FrameDetailsConfiguration current = GetCurrentlySelectedConfiguration();
                _form.BindCurrentConfig(current, StructuralMaterialType.Wood, ConfigurationType.Wood);
                SetConfigurationControls();
                this._typesValidator.DetailsConfigurationChanged(current);

                // Modify-instance configurations are never stored as the last used name; only
                // saved ones are.
                if (!current.IsModifyInstanceConfiguration)
                    FrameDetailsConfigurationRepository.SetLastUsedConfigurationName(current.ConfigurationName);
            }
            catch { /*ignore*/ }
        }

        /// <summary>
        /// Applies the value at once to every loaded configuration in memory and remembers it. A
        /// later save then persists it to all of them, not just the selected one.
        /// </summary>
        public void UpdateDetailsWithFrameUpdateChanged(bool value)
        {
            _updateDetailsWithFrameUpdate_SettingForAllConfigurationsChanged = true;
            _updateDetailsWithFrameUpdate_SettingForAllConfigurationsChangedValue = value;

            try
            {
                foreach (DeserializedObjectFromFile<FrameDetailsConfiguration> it in this._repository.Configurations)
                {
                    it.Item.UpdateDetailsWithFrameUpdate = this._updateDetailsWithFrameUpdate_SettingForAllConfigurationsChangedValue;
                }
            }
            catch { }
        }

        /// <summary>
        /// The current configuration is saved by the base handler first. Only if the
        /// all-configurations setting was changed is the value reapplied and persisted for each
        /// configuration. The first failure ends the loop and shows its message, so configurations
        /// after it are not persisted.
        /// </summary>
        public override void btSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                base.btSave_Click(sender, e);
                if (_updateDetailsWithFrameUpdate_SettingForAllConfigurationsChanged)
                {
                    foreach (DeserializedObjectFromFile<FrameDetailsConfiguration> it in this._repository.Configurations)
                    {
                        it.Item.UpdateDetailsWithFrameUpdate = this._updateDetailsWithFrameUpdate_SettingForAllConfigurationsChangedValue;
                        PersistOrThrow(it.Item);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Save", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
