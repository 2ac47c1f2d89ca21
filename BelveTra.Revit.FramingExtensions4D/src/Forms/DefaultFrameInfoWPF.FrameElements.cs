/*
 * Builds the DefaultFrameInfoWPF settings tree for one kind of framing element at a time. Each
 * constructor chains to this(ft, filter), stores the main window, mode and document, wraps its
 * input model in a view model and has it create its rule parameters. It then adds a single
 * NameIRuleParameterProviderExtended tab to treeTabs. Most constructors next re-fire the beam type
 * rule parameter and call ReInitByConfigurationType with the frame's configuration type, in that
 * order, once the tab is in treeTabs. The stud split and vertical block constructors skip both
 * steps and return their view model through an out parameter.
 */
using BelveTra.CommonControls.Filtering;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    public partial class DefaultFrameInfoWPF
    {
        /// <summary>
        /// Opening form. The chained constructor this(ft, filter) runs before this body, so
        /// _typesFilter, _eventAggregator and treeInfo are used here as that call leaves them.
        /// </summary>
        public DefaultFrameInfoWPF(FrameOpening fOpening,
            TotalFrame frame, Document doc, int mode, BeamTypesCahce beamCache, MainWindow mainWindow, FrameHostType ft) : this(ft, frame.CommonWallFrameInfo.Filter)
        {
            _formWindow = mainWindow;
            _fOpening = fOpening;
            _mode = mode;
            _frame = frame;
            // The defaults are read from the frame once, at construction, and kept in
            // _defaultsFrameInfo for the rest of the form.
            _defaultsFrameInfo = _frame.GetDefaultFrameInfo();
            this._doc = doc;
            // treeTabs is recreated per constructor, so each form shows only the tabs added below;
            // here that is exactly one.
            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();
            _fOpeningSettings = new DefaultOpeningFrameInfo();

            // The form edits a separate DefaultOpeningFrameInfo instance filled from the base
            // class values of fOpening.OpeningSettings, not the opening's own settings object.
            BelveTra.ElementUtils.ReflectionUtils.ReflectionUtils.CopyBaseClassValuesToDerivedClass<DefaultOpeningFrameInfoBase, DefaultOpeningFrameInfo>(fOpening.OpeningSettings, _fOpeningSettings);

            // The configuration type is derived from the frame. The same value is used for the
            // opening rule parameters, the view model manager and ReInitByConfigurationType
            // further down.
            ConfigurationType cType = TotalFrameExtensionMethods.GetConfigurationType(frame);
            // The material type here comes from GLOBAL_STATE. The manager call below instead casts
            // MaterialClassHeader of the copied settings, so the two can differ.
            _fOpeningSettings.CreateRuleParameters(fOpening, doc, "", "    ", cType, GLOBAL_STATE.GetCurrentStructuralMaterialType());

            // The cripple block settings on the copy are replaced with those the opening's cripple
            // stud managers report. The reflective copy alone does not supply them.
            _fOpeningSettings.TopCrippleBlock.Settings = _fOpening.TopCrippleStudsManager.GetTopCrippleSettings();
            _fOpeningSettings.BottomCrippleBlock.Settings = _fOpening.BottomCrippleStudsManager.GetBottomCrippleSettings();

            _openingVmsManager = new OpeningVmsManager(_typesFilter, frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements, _eventAggregator, _formWindow);
            // The manager builds the opening tabs from the copied settings. GetTabs below only
            // returns what this call produced, so it must come first.
            _openingVmsManager.CreateRuleParameters(_fOpeningSettings, doc, beamCache, cType, (StructuralMaterialType)_fOpeningSettings.MaterialClassHeader, false, true);

            //Opening frame
            NameIRuleParameterProviderExtended irulePar = new NameIRuleParameterProviderExtended(treeInfo.OpeningFraming.DisplayName, _openingVmsManager.GetTabs(), "OpeningFraming") { ImageResourceName = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/Resources/Images/Tree/Opening_Framing.png" };

            // Any exception while resolving the Revit element or its category is swallowed. In
            // that case irulePar keeps the generic opening framing name, tag and image.
            try
            {
                // The opening element is looked up in the document, and its category decides which
                // tree entry the tab becomes.
                Element oElement = fOpening.OpeningInfo.GetOpening(doc);
                if (oElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                {
                    // For doors, the existing provider is changed in place. Because
                    // ImageResourceName is assigned twice, the treeInfo.DoorFraming.ResourceImage
                    // value set last is the one that stays.
                    irulePar.ImageResourceName = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/Resources/Images/Tree/Door_Framing.png";
                    irulePar.Name = treeInfo.DoorFraming.DisplayName;
                    irulePar.TAG = "DoorFraming";
                    irulePar.ImageResourceName = treeInfo.DoorFraming.ResourceImage;
                }
                else if (oElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                {
                    // For windows, a new provider replaces irulePar entirely, with the same tabs,
                    // the window name, the "WindowFraming" tag and the window image.
                    irulePar = new NameIRuleParameterProviderExtended(treeInfo.WindowFraming.DisplayName, _openingVmsManager.GetTabs(), "WindowFraming") { ImageResourceName = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/Resources/Images/Tree/Window_Framing.png" };
                }
            }
            catch
            {
            }

            // The tab is added only after the category check, so whichever provider instance
            // survived the branches is the one shown in the tree.
            treeTabs.Add(
                irulePar
                );
                //Triggers
                _openingVmsManager.ReTriggerBeamTypesOpening();
            // The configuration type is computed again from the frame here, after the beam type
            // retrigger above has run.
            ReInitByConfigurationType(TotalFrameExtensionMethods.GetConfigurationType(frame));

            // The replacement warning is shown on the main window every time an opening form is
            // constructed.
            _formWindow.ShowOldOpeningsWillBeReplacedWithCutomOpeningsWarning();
        }

        /// <summary>
        /// T connection form. Its view model is created before CreateRuleParameters, which needs
        /// the model, the frame and the beam cache.
        /// </summary>
        public DefaultFrameInfoWPF(TJoinInfo tJoinInfoModel,
            TotalFrame frame, 
            Document doc, 
            int mode, 
            MainWindow mainWindow,
            BeamTypesCahce beamCache, FrameHostType ft) : this(ft,
                frame.CommonWallFrameInfo.Filter)
        {

            _formWindow = mainWindow;
            _tJoinInfoModel = tJoinInfoModel;
            _mode = mode;
            _frame = frame;
            _defaultsFrameInfo = _frame.GetDefaultFrameInfo();
            this._doc = doc;
            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();
            tJoinInfo = new TJoinInfoVM(_typesFilter, frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements, _eventAggregator);

            tJoinInfo.CreateRuleParameters(tJoinInfoModel, doc, frame, beamCache, TotalFrameExtensionMethods.GetConfigurationType(frame));

            // The caption is a fixed literal rather than a treeInfo entry, and the provider is
            // built without a tag argument.
            string tAssemblyDisplayName = "T Connection";
            var tabs = new ObservableCollectionEx<IRuleParameterExtendedProvider>
            {
                tJoinInfo
            };
            NameIRuleParameterProviderExtended tJoinInfoTab = new NameIRuleParameterProviderExtended(tAssemblyDisplayName, tabs) { ImageResourceName = @"pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Forms/Resources/Images/Tree/T_Connections.png" };

            treeTabs.Add(tJoinInfoTab);

            //Triggers
            ReTriggerBeamTypesTJoin();
            ReInitByConfigurationType(TotalFrameExtensionMethods.GetConfigurationType(frame));
        }

        #region AdditionalElement
        /// <summary>
        /// Horizontal additional element form. The view model comes from a factory that also
        /// receives the show reason and the event aggregator.
        /// </summary>
        public DefaultFrameInfoWPF(AdditionalElementCreateData additionalElementInfo,
            TotalFrame frame, 
            Document doc, 
            int mode, 
            MainWindow mainWindow,
            BeamTypesCahce beamCache, FrameHostType ft, FormShowReason formShowReason) : this(ft,
                frame.CommonWallFrameInfo.Filter)
        {

            _formWindow = mainWindow;
            _additionlElementInfo = additionalElementInfo;
            _mode = mode;
            _frame = frame;
            _defaultsFrameInfo = _frame.GetDefaultFrameInfo();
            this._doc = doc;
            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();

            _horAdditionalElementInfoVM = HorizontalAdditonalNoggingVmFactory.CreateStandard(_additionlElementInfo, frame, _typesFilter, frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements, doc, formShowReason, _eventAggregator);

            // The rule parameters use the config type stored in the frame defaults.
            // ReInitByConfigurationType below uses the type derived from the frame.
            _horAdditionalElementInfoVM.CreateRuleParameters(doc, "", beamCache, _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType, GLOBAL_STATE.GetCurrentStructuralMaterialType());
            _horAdditionalElementInfoVM.DisplayName = BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingLocalizationUtils.GetString("tabHorizontalAdditionalElements");
            

            string tAssemblyDisplayName = treeInfo.HorAdditionalElements.DisplayName;
            var tabs = new ObservableCollectionEx<IRuleParameterExtendedProvider>
            {
                _horAdditionalElementInfoVM
            };
            NameIRuleParameterProviderExtended tJoinInfoTab = new NameIRuleParameterProviderExtended(tAssemblyDisplayName, tabs, "HorAdditionalElements") { ImageResourceName = treeInfo.HorAdditionalElements.ResourceImage };
            
            treeTabs.Add(tJoinInfoTab);

            //Triggers
            ReTriggerBeamType(_horAdditionalElementInfoVM.RuleParameters);
            ReInitByConfigurationType(TotalFrameExtensionMethods.GetConfigurationType(frame));
        }

        /// <summary>
        /// Stud split form. It sets no _frame or _defaultsFrameInfo and does no retrigger or
        /// re-init, so only the shown view model drives the dialog.
        /// </summary>
        public DefaultFrameInfoWPF(
            StudSplitSettings additionalElementInfo,
            TotalFrame frame,
            Document doc,
            int mode,
            MainWindow mainWindow,
            FrameHostType ft,
            FormShowReason formShowReason, string tabCaption, out SplitStudSettingsVm splitStudSettingsVm) : this(ft,
                frame.CommonWallFrameInfo.Filter)
        {

            _formWindow = mainWindow;
            _mode = mode;
            this._doc = doc;
            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();

            // The view model reports validity through this callback, which enables or disables the
            // main window's OK button directly.
            Action<bool> changedAction = delegate (bool enable)
            {
                mainWindow.buttonOk.IsEnabled = enable;
            };
            
            // The view model is handed back through the out parameter, so the caller can read the
            // edited split settings after the dialog closes.
            splitStudSettingsVm = new SplitStudSettingsVm(additionalElementInfo, tabCaption, changedAction);

            splitStudSettingsVm.CreateRuleParameters(doc, formShowReason);
            splitStudSettingsVm.DisplayName = tabCaption;

            string tAssemblyDisplayName = splitStudSettingsVm.DisplayName;
            var tabs = new ObservableCollectionEx<IRuleParameterExtendedProvider>
            {
                splitStudSettingsVm
            };
            NameIRuleParameterProviderExtended tJoinInfoTab = new NameIRuleParameterProviderExtended(tAssemblyDisplayName, tabs, "XX") { ImageResourceName = treeInfo.HorAdditionalElements.ResourceImage };

            treeTabs.Add(tJoinInfoTab);
        }

        /// <summary>
        /// Vertical block form. Like the stud split form, it returns its view model and skips the
        /// beam type retrigger and configuration re-init.
        /// </summary>
        public DefaultFrameInfoWPF(AdditionalVerticalBlockSettings settings,
            TotalFrame frame,
            Document doc,
            int mode,
            MainWindow mainWindow,
            BeamTypesCahce beamCache, FrameHostType ft, StructuralMaterialType mt,
            string tabCaption, out AdditionalVerticalBlockVm settingsVm) : this(ft,
                frame.CommonWallFrameInfo.Filter)
        {
            _formWindow = mainWindow;
            _mode = mode;
            this._doc = doc;
            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();
            Action<bool> changedAction = delegate (bool enable)
            {
                mainWindow.buttonOk.IsEnabled = enable;
            };
            // AdditionalStudSelectExternalElementChanged is passed in so that the view model can
            // switch the OK button caption between OK and select external element.
            settingsVm = new AdditionalVerticalBlockVm(settings, frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements, AdditionalVerticalBlockVm.GetStudType(),true, frame.CommonWallFrameInfo.Filter, doc,AdditionalStudSelectExternalElementChanged, false, _eventAggregator);

            // The material type comes from the mt argument here, not from GLOBAL_STATE, and the
            // configuration type is derived from the frame.
            settingsVm.CreateCustomJoinRuleParameters(
                beamCache, 
                TotalFrameExtensionMethods.GetConfigurationType(frame),
                mt, true);
            settingsVm.DisplayName = tabCaption;

            string tAssemblyDisplayName = settingsVm.DisplayName;
            var tabs = new ObservableCollectionEx<IRuleParameterExtendedProvider>
            {
                settingsVm
            };
            NameIRuleParameterProviderExtended tJoinInfoTab = new NameIRuleParameterProviderExtended(tAssemblyDisplayName, tabs, "XX") { ImageResourceName = treeInfo.HorAdditionalElements.ResourceImage };

            treeTabs.Add(tJoinInfoTab);
        }
        #region Bracing
        /// <summary>
        /// Brace group form. It wraps braceGroup.Settings in a BraceGroupSettingsVM built with
        /// FormShowReason.ModifyInstanceConfiguration.
        /// </summary>
        public DefaultFrameInfoWPF(BraceGroup braceGroup,
            TotalFrame frame, Document doc, int mode, MainWindow mainWindow, BeamTypesCahce beamCache, FrameHostType ft, FormShowReason formShowReason) : this(ft,
                frame.CommonWallFrameInfo.Filter)
        {
            _formWindow = mainWindow;
            _mode = mode;
            _frame = frame;
            _defaultsFrameInfo = _frame.GetDefaultFrameInfo();
            this._doc = doc;
            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();

            _bracingGroupInfoVM = new BraceGroupSettingsVM(braceGroup.Settings, FormShowReason.ModifyInstanceConfiguration, _typesFilter, TotalFrameExtensionMethods.GetConfigurationType(frame), frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements);
            
            // The rule parameters use the defaults' ConfigType, while the view model constructor
            // above and the re-init below use the configuration type derived from the frame.
            _bracingGroupInfoVM.CreateRuleParameters(doc, "", beamCache, _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType);
            
            string tAssemblyDisplayName = treeInfo.Brace.DisplayName;
            var tabs = new ObservableCollectionEx<IRuleParameterExtendedProvider>
            {
                _bracingGroupInfoVM
            };
            NameIRuleParameterProviderExtended tJoinInfoTab = new NameIRuleParameterProviderExtended(tAssemblyDisplayName, tabs, "Brace") { ImageResourceName = treeInfo.Brace.ResourceImage };
            treeTabs.Add(tJoinInfoTab);

            //Triggers
            ReTriggerBeamType(_bracingGroupInfoVM.RuleParameters);
            ReInitByConfigurationType(TotalFrameExtensionMethods.GetConfigurationType(frame));
        }

        /// <summary>
        /// Bracing form. The same frame-derived configuration type feeds the view model, its rule
        /// parameters and the re-init.
        /// </summary>
        public DefaultFrameInfoWPF(BracingInfo bracingInfo,
            TotalFrame frame, Document doc, 
            int mode, 
            MainWindow mainWindow,
            BeamTypesCahce beamCache, FrameHostType ft) : this(ft,
                frame.CommonWallFrameInfo.Filter)
        {

            _formWindow = mainWindow;
            _mode = mode;
            _frame = frame;
            _defaultsFrameInfo = _frame.GetDefaultFrameInfo();
            this._doc = doc;
            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();
            _bracingInfoVM = new BracingInfoVM(bracingInfo, _typesFilter, TotalFrameExtensionMethods.GetConfigurationType(frame), frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements);
            _bracingInfoVM.CreateRuleParameters(doc, beamCache, TotalFrameExtensionMethods.GetConfigurationType(frame));
            string tAssemblyDisplayName = treeInfo.Brace.DisplayName;
            var tabs = new ObservableCollectionEx<IRuleParameterExtendedProvider>
            {
                _bracingInfoVM
            };
            NameIRuleParameterProviderExtended tJoinInfoTab = new NameIRuleParameterProviderExtended(tAssemblyDisplayName, tabs, "Brace") { ImageResourceName = treeInfo.Brace.ResourceImage };
            treeTabs.Add(tJoinInfoTab);
            //Triggers
            ReTriggerBeamType(_bracingInfoVM.RuleParameters);
            ReInitByConfigurationType(TotalFrameExtensionMethods.GetConfigurationType(frame));
        }
        #endregion

        /// <summary>
        /// Vertical additional element form. isModify decides whether the view model may switch the
        /// OK button caption, and the optional flag adds a start offset element button.
        /// </summary>
        public DefaultFrameInfoWPF(AdditionalVerticalInfo additionalInfo,
            TotalFrame frame, 
            Document doc, 
            int mode, 
            MainWindow mainWindow,
            BeamTypesCahce beamCache, 
            FrameHostType ft, bool isModify, AdditionalElementType additionalElementType, bool showSelectStartOffsetElementButton = false) : this(ft,
                frame.CommonWallFrameInfo.Filter)
        {

            _formWindow = mainWindow;
            _additionlVertElementInfo = additionalInfo;
            _mode = mode;
            _frame = frame;
            _defaultsFrameInfo = _frame.GetDefaultFrameInfo();
            this._doc = doc;
            treeTabs = new ObservableCollectionEx<NameIRuleParameterProviderExtended>();
            // When modifying, no callback is passed, so selecting an external element cannot
            // change the OK caption. Only the create path wires
            // AdditionalStudSelectExternalElementChanged.
            if (isModify)
            {
                _verAdditionalElementInfoVM = new VerAdditionalElementVM(_additionlVertElementInfo, TotalFrameExtensionMethods.GetConfigurationType(frame), _typesFilter, null);
            }
            else
            {
                _verAdditionalElementInfoVM = new VerAdditionalElementVM(_additionlVertElementInfo, TotalFrameExtensionMethods.GetConfigurationType(frame), _typesFilter, AdditionalStudSelectExternalElementChanged);
            }

            // The start offset element button is requested only when
            // showSelectStartOffsetElementButton is true and the element type is
            // SupportStudVertical. Any other type gets false whatever the flag.
            _verAdditionalElementInfoVM.CreateRuleParameters(doc, beamCache, _defaultsFrameInfo.DefaultCommonFramingSettings.ConfigType, GLOBAL_STATE.GetCurrentStructuralMaterialType(), 
                additionalElementType, _eventAggregator, isModify, showSelectStartOffsetElementButton && additionalElementType == AdditionalElementType.SupportStudVertical);

            string tAssemblyDisplayName = treeInfo.HorAdditionalElements.DisplayName;
            var tabs = new ObservableCollectionEx<IRuleParameterExtendedProvider>
            {
                _verAdditionalElementInfoVM
            };
            NameIRuleParameterProviderExtended tJoinInfoTab = new NameIRuleParameterProviderExtended(tAssemblyDisplayName, tabs, "VerAdditionalElements") { ImageResourceName = treeInfo.VerAdditionalElements.ResourceImage };
            treeTabs.Add(tJoinInfoTab);

            //Triggers
            ReTriggerBeamType(_verAdditionalElementInfoVM.RuleParameters);
            ReInitByConfigurationType(TotalFrameExtensionMethods.GetConfigurationType(frame));
        }

        #endregion AdditionalElement

        #region Tools

        /// <summary>
        /// Called by the view models when the select external element option changes. True shows
        /// the localized select external element caption on the OK button, false restores the
        /// localized OK caption.
        /// </summary>
        private void AdditionalStudSelectExternalElementChanged(bool selectExternalElement)
        {
            if (selectExternalElement == true)
            {
                _formWindow.buttonOk.Content = Ac.Mui.Localization.GetString("buttonSelectExternalElement");
            }
            else
            {
                _formWindow.buttonOk.Content = Ac.Mui.Localization.GetString("buttonOK");
            }
        }

        /// <summary>
        /// Re-fires the T join view model's beam type rule parameter, found by the exact name
        /// GroupName plus "ruleBeamType".
        /// </summary>
        private void ReTriggerBeamTypesTJoin()
        {
            // Any exception from the lookup or the retrigger is caught here, so construction of
            // the T connection form continues regardless.
            try
            {
                try
                {
                    // FirstOrDefault returns the first parameter whose name equals the combined
                    // string, or the default when none matches, and that result goes straight to
                    // RetriggerRuleParameter.
                    RetriggerRuleParameter(this.tJoinInfo.RuleParameters.FirstOrDefault(x => x.Name == this.tJoinInfo.GroupName + "ruleBeamType"));
                }
                catch
                {
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Retriggers the first of the dialog view model's rule parameters whose name contains "ruleBeamType". The
        /// match is on a substring, so the group prefix does not matter. A missing match and any
        /// exception are handled the same way as in ReTriggerBeamTypesTJoin.
        /// </summary>
        private void ReTriggerBeamType(IEnumerable<RP.RuleParameterExtended> ruleParameters)
        {
            try
            {
                try
                {
                    // Contains is case sensitive, so a parameter named, for example,
                    // "TopruleBeamType" matches, but "RuleBeamType" alone does not.
                    RetriggerRuleParameter(ruleParameters.FirstOrDefault(x => x.Name.Contains("ruleBeamType")));
                }
                catch
                {
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
