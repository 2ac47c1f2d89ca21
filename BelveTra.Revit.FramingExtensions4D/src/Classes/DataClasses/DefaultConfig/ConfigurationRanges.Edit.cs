/*
 * Opens the framing configuration window from a command on the ranges list. EditConfiguration
 * builds a relay command once and hands its parameter to EditConfigurations. That method takes the
 * selected range's template name, rebuilds ConfData for the chosen type and bearing, and
 * initialises the window in one of two ways. If no opening-to-opening join type is set, it is a
 * plain frame configuration; otherwise it is a window join. It then shows the window modally and
 * refreshes the range configurations with CT. Exceptions anywhere in it are caught, and the
 * command returns without showing or refreshing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using BelveTra.CollectionExtensions;
using BelveTra.Common.UI;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.WPFStyles;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Validation;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.LinkWithCusomJoinConfiguration;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    // Piece of ConfigurationRanges split off (unchanged): the "edit configurations" command, which
    // opens the framing configuration window (MainWindow) with its missing-types validator.
    public partial class ConfigurationRanges
    {
        /// <summary>
        /// Backing field of EditConfiguration; filled on its first read unless the setter supplies
        /// a command.
        /// </summary>
        [XmlIgnore]
        private System.Windows.Input.ICommand _editConfiguration;

        [XmlIgnore]
        public System.Windows.Input.ICommand EditConfiguration
        {
            get
            {
                // Created lazily, so every read returns the same command instance until the setter
                // replaces it.
                if (_editConfiguration == null)
                {
                    _editConfiguration = new RelayCommandWithRS(param => this.EditConfigurations(param));
                }
                return _editConfiguration;
            }

            set
            {
                _editConfiguration = value;
            }
        }

        public void EditConfigurations(object parameters)
        {
            try
            {

                // The parameter is an object array. [0] is the Document, [1] the
                // StructuralMaterialType, [2] and [3] the title parts, [4] the bearing type name,
                // [5] the configuration type name, [6] the configuration name, and an optional [7]
                // the document's FrameConfigurationInfo.
                object[] parrs = parameters as object[];

                Document doc = parrs[0] as Document;
                Autodesk.Revit.DB.Structure.StructuralMaterialType materialType = (Autodesk.Revit.DB.Structure.StructuralMaterialType)parrs[1];
                string configName = "";

                try
                {
                    // The template name shown in the window stays empty when no range is selected
                    // or any step of the lookup fails.
                    CobnfigurationFromToItem check = _ranges.FirstOrDefault(x => x.IsSelected);
                    if (check != null)
                    {
                        configName = check.AllTemplates.ToList().Find(x => x.GUID == check.ConfigurationGUID.GUID).Name;
                    }
                }
                catch { }
                

                MainWindow dlg = new MainWindow(GLOBAL_STATE.FRAME_HOST_TYPE);
                FrameCongihurationMissingTypesValidator validator = new FrameCongihurationMissingTypesValidator(dlg, doc, CloseParentFormAction);

                // Slot 4 must parse as a BearingType name; otherwise the outer catch ends the
                // command before the window opens.
                BearingType bt = (BearingType)Enum.Parse(typeof(BearingType), parrs[4].ToString());
                // Wood is kept when slot 5 does not parse as a configuration type.
                DefaultConfig.Config.ConfigurationType ct = DefaultConfig.Config.ConfigurationType.Wood;
                try
                {
                    ct = (DefaultConfig.Config.ConfigurationType)Enum.Parse(typeof(DefaultConfig.Config.ConfigurationType), parrs[5].ToString());
                }
                catch { }

                // Stored on the instance so the refresh after the dialog uses the same type.
                CT = ct;

                string confName = parrs[6].ToString();

                FrameConfigurationInfo docInfo = null;

                if (parrs.Length > 7)
                {
                    docInfo = parrs[7] as FrameConfigurationInfo;
                }

                // Reads the GUID of the current ConfData, so ConfData must already exist; the
                // name, type, bearing, opening type and join type are replaced.
                ConfData = new FrameConfigurationData(ConfData.ConfigurationGUID, confName, CT, bt, this.OpeniningType, OpeningToOpeningJoinType);

                if (OpeningToOpeningJoinType == OpeningOpeningJoinType.Invalid)
                {
                    dlg.Init(ConfData, docInfo,
                    doc,
                     GLOBAL_SETTINGS.GlobalBeamsCache,
                    configName,
                    materialType);
                }
                else
                {
                    // The helper gets the document frame's filter and formula setting, or nulls
                    // when no frame configuration info was passed.
                    dlg.InitWindowWindowJoin(ConfData, doc, GLOBAL_SETTINGS.GlobalBeamsCache, configName, materialType,
                        new BindOpeningConfigToViewHellper(dlg, docInfo?.DefaultWallFrame?.Filter, docInfo?.DefaultWallFrame?.ToolsSettings?.EnableFormulasForWoodElements));
                }

                // Title parts "A" and "B" give "A. B"; a null second part gives "A. ".
                string titleForm = (parrs[2] as string) + ". " + parrs[3]?.ToString();
                dlg.SetTitle(titleForm);
                dlg.Width = 810d;
                dlg.Height = 750d;
                // Hides the first column and locks the splitter so it cannot be reopened.
                dlg.grid.ColumnDefinitions[0].Width = new GridLength(0);
                dlg.gridSplitter.IsEnabled = false;

                dlg.buttonOk.Content = Localization.GetString("globalCaptionSave");
                dlg.buttonCancel.Content = Localization.GetString("globalCaptionClose");
                dlg.HideMaterialClass();
                dlg.labelConfiguration1.Content = Localization.GetString("globalCaptionConfigurationName");

                ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(dlg, "OpeningWindowSettings.xml");
                dlg.ShowDialog();
                // Runs only after the modal window closes, whether it was saved or closed.
                RefreshhOpeningRangeConfigurations?.Execute(CT);
            }
            catch { }
        }
    }
}
