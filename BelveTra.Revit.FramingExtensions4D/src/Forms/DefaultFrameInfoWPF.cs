/*
 * Builds the framing-configuration form's detail tabs and keeps its rule parameters in step when
 * the user edits them. The constructor creates four managers: details on plates, holes on plates,
 * details on studs, and additional details. Each manager is wrapped in a collapsed tab appended to
 * treeTabs, and the tab names are set last. PropertyChanged routes edits by parameter name.
 * Sharing toggles and common-tab values are copied to the stud and plate parameters, and
 * configuration or material changes trigger a control refresh. ReInitByConfigurationType swaps the
 * tree info for a new configuration type, and SetNoggings rebuilds one nogging view model's
 * parameters.
 */
using BelveTra.CollectionExtensions;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using System;
using System.Linq;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Classes.Configuration.ConfigurationFilters;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.DetailVm;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.FilterTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups.VM;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.DetailVm.AdditionalDetailsVm;
using System.Runtime.InteropServices;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.CommonOpeningConfiguration;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Ridge;

namespace BelveTra.Revit.FramingExtensions4D.Forms;

public partial class DefaultFrameInfoWPF
{
    /// <summary>
    /// Chains to the two-argument constructor with an empty types filter before anything here runs,
    /// then assigns the shared fields used later by PropertyChanged and ReInitByConfigurationType.
    /// </summary>
    public DefaultFrameInfoWPF(FrameDetailsConfiguration detailConfiguration,
        Document doc,
        BeamTypesCahce globalDetails,
        MainWindow mainWindow,
        FrameHostType ft,
        ConfigurationType ct,
        Action<ConfigurationType, Autodesk.Revit.DB.Structure.StructuralMaterialType> refreshControls,
        Autodesk.Revit.DB.Structure.StructuralMaterialType mt)
        : this(ft, GetEmptyTypesFilter())
    {
        // Any exception ends the rest of construction silently, so managers after the failing step
        // stay unassigned and treeTabs holds only the tabs added so far.
        try
        {
            DetailsConfiguration = detailConfiguration;
            // tf is never assigned, so every VerticalHolesElementVM built below receives a null
            // types filter.
            TypesFilter? tf = null;

            _refreshControls = refreshControls;
            _formWindow = mainWindow;
            _doc = doc;
            // Uses GLOBAL_STATE.FRAME_HOST_TYPE rather than the ft argument; the display names and
            // image resources for the tabs below come from this object.
            treeInfo = new TreeNodesInfoVM(GLOBAL_STATE.FRAME_HOST_TYPE, mt);

            treeTabs = new();

            // The first view model wraps the main DetailsOnPlates configuration with a localized
            // caption, and each additional tab follows with an empty name. Of the two flags, the
            // first is true for detail managers and false for the holes manager, and the second is
            // true only for stud details.
            DetailsOnPlateManager = new DetailsOnPlateVmManager(doc, "", globalDetails, ct);
            DetailsOnPlateManager.Add(new VerticalHolesElementVM(detailConfiguration.DetailsOnPlates, ct, true, false, Ac.Mui.Localization.GetString("globalCaptionDetails"), tf));
            detailConfiguration.DetailsOnPlates.AdditionalTabs.ForEach(t => DetailsOnPlateManager.Add(new VerticalHolesElementVM(t, ct, true, false, string.Empty, tf)));

            // The order is: add every view model, then create rule parameters, then update names,
            // then wrap ViewModels in a tab. This way the parameters and names cover the
            // additional tabs too.
            DetailsOnPlateManager.CreateRuleParameters();
            DetailsOnPlateManager.UpdateNames(Ac.Mui.Localization.GetString("globalCaptionDetails"));
            {
                // The bare block scopes d so each tab section can reuse the name. The tab gets a
                // new collection built from the manager's ViewModels at this point, plus the TAG
                // "DetailsOnHorElements".
                var d = new NameIRuleParameterProviderExtended(treeInfo.DetailsOnHorElements.DisplayName,
                        new(DetailsOnPlateManager.ViewModels), "DetailsOnHorElements", Visibility.Collapsed)
                { ImageResourceName = treeInfo.DetailsOnHorElements.ResourceImage };
                treeTabs.Add(d);
            }

            // Same sequence as the plate details, but both flags are false and the caption is the
            // vertical-holes one.
            HolesOnPlateManager = new DetailsOnPlateVmManager(doc, "", globalDetails, ct);
            HolesOnPlateManager.Add(new VerticalHolesElementVM(detailConfiguration.HolesOnPlates, ct, false, false, Ac.Mui.Localization.GetString("tabVerticalHoles"), tf));
            detailConfiguration.HolesOnPlates.AdditionalTabs.ForEach(t => HolesOnPlateManager.Add(new VerticalHolesElementVM(t, ct, false, false, string.Empty, tf)));

            HolesOnPlateManager.CreateRuleParameters();
            HolesOnPlateManager.UpdateNames(Ac.Mui.Localization.GetString("tabVerticalHoles"));
            {
                // Tagged "VerHoleElements"; the TAG string is what other code can match tabs by,
                // as ReInitByConfigurationType does with "Nogging".
                var d = new NameIRuleParameterProviderExtended(treeInfo.VertHolesElements.DisplayName,
                        new(HolesOnPlateManager.ViewModels), "VerHoleElements", Visibility.Collapsed)
                { ImageResourceName = treeInfo.VertHolesElements.ResourceImage };
                treeTabs.Add(d);
            }

            // Stud details use a separate manager type. Both flags are true, and UpdateNames is
            // called with no caption argument.
            DetailsOnStudManager = new DetailOnStudVmManager(doc, "", globalDetails, ct);
            DetailsOnStudManager.Add(new VerticalHolesElementVM(detailConfiguration.DetailsOnStud, ct, true, true, Ac.Mui.Localization.GetString("globalCaptionDetails"), tf));

            detailConfiguration.DetailsOnStud.AdditionalTabs.ForEach(t => DetailsOnStudManager.Add(new VerticalHolesElementVM(t, ct, true, true, string.Empty, tf)));

            DetailsOnStudManager.CreateRuleParameters();
            DetailsOnStudManager.UpdateNames();

            {
                var d = new NameIRuleParameterProviderExtended(treeInfo.DetailsOnStud.DisplayName,
                        new(DetailsOnStudManager.ViewModels), "DetailsOnStud", Visibility.Collapsed)
                { ImageResourceName = treeInfo.DetailsOnStud.ResourceImage };
                treeTabs.Add(d);
            }

            // The additional-details tab takes its caption straight from localization instead of
            // from treeInfo.
            string treeName = Ac.Mui.Localization.GetString("globalCaptionAdditionalDetailsTab");

            // This manager is built without the document. Instead, doc, globalDetails and ct are
            // handed to CreateRuleParameters after every additional tab has been added.
            AdditionalDetailsManager = new AdditionalDetailVmManager();
            detailConfiguration.AdditionalDetails.AdditionalTabs.ForEachExt(t => AdditionalDetailsManager.Add(new AdditionalDetailsVM(t, string.Empty)));

            AdditionalDetailsManager.CreateRuleParameters(doc, "", globalDetails, ct);
            AdditionalDetailsManager.UpdateNames();
            {
                // Reuses the stud-details image resource for this tab.
                var d = new NameIRuleParameterProviderExtended(treeName,
                        new(AdditionalDetailsManager.ViewModels), "AdditionalDetails", Visibility.Collapsed)
                { ImageResourceName = treeInfo.DetailsOnStud.ResourceImage };
                treeTabs.Add(d);
            }

            // Runs only after all four tabs exist, so it can name each of them for the given
            // material.
            TreeInfo.SetTabNames(TreeTabs, mt);
        }
        catch
        { 
        }
    }

    /// <summary>
    /// Holds the configuration passed to the constructor; its DetailsOnPlates, HolesOnPlates,
    /// DetailsOnStud and AdditionalDetails sections feed the four managers.
    /// </summary>
    public FrameDetailsConfiguration DetailsConfiguration { get; set; }

    #region Imported methods
    /// <summary>
    /// Win32 call that releases a GDI object handle such as a bitmap handle; it returns false if
    /// the handle is not valid.
    /// </summary>
    [DllImport("gdi32.dll")]
    public static extern bool DeleteObject(IntPtr hObject);
    #endregion

    #region Private fields
    /// <summary>
    /// Nearly all of these fields are shared across the partial class; only some are assigned in
    /// the code shown.
    /// </summary>
    bool _valueChanging = false;
    TotalFrame _frame;
    DefaultFrameInfo _defaultsFrameInfo;
    Document _doc;
    ObservableCollectionEx<NameIRuleParameterProviderExtended> treeTabs;

    /// <summary>
    /// Starts at -1 before any mode is chosen.
    /// </summary>
    int _mode = -1;
    FrameOpening _fOpening;
    DefaultOpeningFrameInfo _fOpeningSettings;
    OpeningVmsManager _openingVmsManager;
    JoindeOpeningVmsManager _joinedOpeningVmsManager;
    CommonFramingSettingsVM commonSettingsVM;
    public InstanceToolSettingsVM instanceToolSettingsVM;
    public TypeToolSettingsVM typeToolSettingsVM;

    TJoinInfo _tJoinInfoModel;
    FrameConfigurationsFilterVm _configurationsFilter;
    public FilterTypesVm _filterTypesVm;

    AdditionalElementCreateData _additionlElementInfo;
    AdditionalVerticalInfo _additionlVertElementInfo;
    EndFrameSegment _endSegment;
    NoggingBlockVm _horAdditionalElementInfoVM;
    VerAdditionalElementVM _verAdditionalElementInfoVM;
    BracingInfoVM _bracingInfoVM;
    BracingInfoVM _bracingCornerInfoVM;
    BraceGroupSettingsVM _bracingGroupInfoVM;

    LJoinInfoVM lJoinInfoOuter;
    LJoinInfoVM lJoinInfoInternal;
    TJoinInfoVM tJoinInfo;
    /// <summary>
    /// The join managers are kept alongside the nogging managers below as part of the form's
    /// per-tab view-model state.
    /// </summary>
    FJoinsVmManager FreeJoinsManager;
    VJoinsVmManager VJoinsManager;

    /// <summary>
    /// ReInitByConfigurationType calls SetNoggings on each of these four managers when the
    /// configuration changes to a log, siding or batten type.
    /// </summary>
    public NoggingInfoVmsManager StandartNoggingsManager;
    public NoggingInfoVmsManager VerticalNoggingsManager;
    public NoggingInfoVmsManager VerticalFreeNoggingsManager;
    NoggingInfoVmsManager CutOpeningNoggingsManager;

    public DetailOnStudVmManager DetailsOnStudManager;
    public DetailsOnPlateVmManager DetailsOnPlateManager;
    public DetailsOnPlateVmManager HolesOnPlateManager;
    public AdditionalDetailVmManager AdditionalDetailsManager;

    RidgeVmsManager _ridgeVmsManager;
    PlateVmsManager _plateVmsManager;

    /// <summary>
    /// Refreshed with the new material whenever the common material parameter changes.
    /// </summary>
    public ITemporaryOpeningConfigOrOpeningToOpeningJoinManager CC;
    /// <summary>
    /// Fallback refresh callback, used only when FormMultiConfigController is null.
    /// </summary>
    Action<ConfigurationType, Autodesk.Revit.DB.Structure.StructuralMaterialType> _refreshControls;
    FrameInfoOpeningConfig _openingConfig;
    JoinedTrimmerVM _joinedTrimmerVM;
    JoinedBottomTrimmerVM _joinedBottomTrimmerVm;
    JoinedBottomTrimmerCustomVm _joinedBottomTrimmerCustomVm;
    JoinedOpeningConfig _joinedOpeningConfig;
    BothEndModifyVmManager _bothFrameEndsModifyVm;
    TypesFilter _typesFilter;
    public CommonOpeningConfigurationVM _commonOpeningConfigTab;
    #endregion

    /// <summary>
    /// Reacts only when the sender is a RuleParameterExtended and ignores any other sender.
    /// Exceptions from the handler are swallowed.
    /// </summary>
    public void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        try
        {
            if (sender is RuleParameterExtended rp)
            {

                PropertyChanged(rp);
            }
        }
        catch
        { 
        }
    }

    /// <summary>
    /// Dispatches on the parameter name. The final else branch catches every name not matched
    /// above, so a new special-case name must be tested before it.
    /// </summary>
    private void PropertyChanged(RuleParameterExtended rp)
    {
        // some parameters are common for entire tabs (category), so
        // they are duplicated
        // if value is being changed in one parameter, it should be duplicated 
        // to another parameter(s)
        // done in PropertyChanged

        if (rp.Name == "UseForAllFramingElementsStud")
        {
            // The last two arguments select studs and plates, as the depth-by-core branch below
            // shows by passing useForStuds and useForPlates there. Turning stud sharing on sets
            // the first and third flags; turning it off clears them but still targets studs.
            if (rp.GetValueBoolean())
            {
                CopyValuesSetReadOnly(true, false, true, true, false);
            }
            else
            {
                CopyValuesSetReadOnly(false, false, false, true, false);
            }
        }
        else if (rp.Name == "UseForAllFramingElementsPlate")
        {
            // Mirrors the stud toggle with the plate flag in the fifth position.
            if (rp.GetValueBoolean())
            {
                CopyValuesSetReadOnly(true, false, true, false, true);
            }
            else
            {
                CopyValuesSetReadOnly(false, false, false, false, true);
            }
        }
        else if (rp.Name == "ruleConfigurationType")
        {
            try
            {
                // Enum.Parse throws on an unknown name, and the outer catch then skips the refresh
                // entirely.
                var mode = (ConfigurationType)Enum.Parse(typeof(ConfigurationType), rp.GetValueString());

                try
                {
                    // Stays Undefined if the common material parameter is missing or unparsable.
                    // First throws in that case, the inner catch absorbs it, and the refresh still
                    // runs.
                    Autodesk.Revit.DB.Structure.StructuralMaterialType smt = Autodesk.Revit.DB.Structure.StructuralMaterialType.Undefined;

                    try
                    {
                        smt = (Autodesk.Revit.DB.Structure.StructuralMaterialType)Enum.Parse(typeof(Autodesk.Revit.DB.Structure.StructuralMaterialType),
                            CommonSettingsVm.RuleParameters.First(x => x.Name == "CommonTypeInfoBaseruleMaterial").GetValueString());
                    }
                    catch
                    { 
                    }

                    // A multi-configuration controller takes priority; otherwise the constructor's
                    // callback is invoked, if one was given.
                    if (FormMultiConfigController != null)
                    {
                        FormMultiConfigController.RefreshControls(mode, smt);
                    }
                    else
                    {
                        _refreshControls?.Invoke(mode, smt);
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
        }
        else if (rp.Name == "CommonTypeInfoBaseruleDepthByCore")
        {
            // from common tab
            var useForStuds = CommonSettingsVm.RuleParameters.UpdateBoolean("UseForAllFramingElementsStud");
            // Both toggles are read from the common tab. For example, studs on and plates off
            // gives useForAny true and calls CopyValuesSetReadOnly(true, true, true, true, false).
            var useForPlates = CommonSettingsVm.RuleParameters.UpdateBoolean("UseForAllFramingElementsPlate");
            var useForAny = useForStuds || useForPlates;

            CopyValuesSetReadOnly(true, true, useForAny, useForStuds, useForPlates);
        }
        else if (rp.Name == "CommonTypeInfoBaseruleMaterial")
        {
            // from common tab (for NONE configuration only)
            try
            {
                // If the value does not parse as a structural material type, nothing is copied and
                // neither refresh runs.
                var v = (Autodesk.Revit.DB.Structure.StructuralMaterialType)Enum.Parse(typeof(Autodesk.Revit.DB.Structure.StructuralMaterialType), rp.GetValueString());
                try
                {
                    // Copies to ruleMaterial on both studs and plates regardless of the UseForAll
                    // toggles, then refreshes controls for configuration NONE with the new
                    // material.
                    CopyValuesSetChanged("ruleMaterial", true, true);

                    if (FormMultiConfigController != null)
                    {
                        FormMultiConfigController.RefreshControls(ConfigurationType.NONE, v);
                    }
                    else
                    {
                        _refreshControls?.Invoke(ConfigurationType.NONE, v);
                    }
                }
                catch
                {
                }

                // Kept in its own try so a failure in the copy or refresh above does not stop CC
                // from being refreshed, and the reverse also holds.
                try
                {
                    CC?.RefreshControls(v);
                }
                catch
                {
                }
            }
            catch
            {
            }
        }
        // if parameter is common, just delete "CommonTypeInfoBase"
        // example: CommonTypeInfoBaseruleMaterial becomes ruleMaterial
        // then copy the value to studs and/or plates, where enabled
        else
        {
            try
            {
                // Example: "CommonTypeInfoBaseruleWidth" becomes "ruleWidth". A name without the
                // prefix passes through unchanged. Any name containing the horizontal-group
                // beam-type key is forced to "ruleBeamType".
                string r = rp.Name.Replace("CommonTypeInfoBase", "");
                if (rp.Name.Contains("GroupHorizontalCommonTyperuleBeamType"))
                {
                    r = "ruleBeamType";
                }

                // Each toggle is checked on its own, so with both on the value is copied to studs
                // and then to plates.
                if (CommonSettingsVm.RuleParameters.UpdateBoolean("UseForAllFramingElementsStud"))
                {
                    CopyValuesSetChanged(r, true, false);
                }
                if (CommonSettingsVm.RuleParameters.UpdateBoolean("UseForAllFramingElementsPlate"))
                {
                    CopyValuesSetChanged(r, false, true);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Re-reads the current material from GLOBAL_STATE and resets the window's mark configuration
    /// for the new type. It then rebuilds the tree labels and, for some types, the noggings.
    /// </summary>
    private void ReInitByConfigurationType(ConfigurationType ct)
    {
        try
        {
            Autodesk.Revit.DB.Structure.StructuralMaterialType mt = GLOBAL_STATE.GetCurrentStructuralMaterialType();
            _formWindow.MarkConf = MarkConfig.GetConfig(ct, null, null);

            // The default tree info built from _frameType stays in use for every type not listed
            // below. WoodNailer is the only case that also passes the configuration type.
            TreeNodesInfoVM configurationTreeInfo = new TreeNodesInfoVM(_frameType, mt);
            switch (ct)
            {
                case ConfigurationType.VerticalSiding:
                    configurationTreeInfo = TreeNodesInfoVM.GetVerticalSidingInfo(_frameType);
                    break;
                case ConfigurationType.Siding:
                    configurationTreeInfo = TreeNodesInfoVM.GetSidingInfo(_frameType);
                    break;
                case ConfigurationType.Batting:
                    configurationTreeInfo = TreeNodesInfoVM.GetBattenInfo(_frameType);
                    break;
                case ConfigurationType.WoodNailer:
                    configurationTreeInfo = TreeNodesInfoVM.GetNailerInfo(_frameType, ct);
                    break;
                case ConfigurationType.WoodLog:
                    configurationTreeInfo = TreeNodesInfoVM.GetLogInfo(_frameType);
                    break;
            }

            try
            {
                // Only two groups of types act here, and only when _defaultsFrameInfo is set. Any
                // other type skips this switch and only has its tab names refreshed on the last
                // line.
                switch (ct)
                {
                    case ConfigurationType.Wood:
                    case ConfigurationType.Steel:
                    case ConfigurationType.WoodNailer:
                    case ConfigurationType.SecondaryFrame:
                        if (_defaultsFrameInfo != null)
                        {
                            _defaultsFrameInfo.DefaultVerticalStudsInfo.IsVisible = true;
                            // Order matters: the new labels are copied into TreeInfo first, and
                            // then TreeInfo is applied to the tabs.
                            configurationTreeInfo.SetTo(TreeInfo);
                            TreeInfo.SetTo(TreeTabs);

                            try
                            {
                                // First throws if no tab is tagged "Nogging"; the catch then
                                // leaves the group names as they were.
                                var noggingTab = TreeTabs.First(x => string.Equals(x.TAG, "Nogging"));

                                if (noggingTab != null)
                                {
                                    var noggingProvider = noggingTab.RuleParamProvider.First(x => string.Equals(x.TAG, "Nogging"));

                                    if (noggingProvider != null)
                                    {
                                        // Keeps the nogging provider's group label equal to the
                                        // nogging display name from the newly applied tree info.
                                        noggingProvider.GroupName = TreeInfo.Nogging.DisplayName;
                                    }
                                }
                            }
                            catch
                            { 
                            }
                        }
                        break;
                    case ConfigurationType.WoodLog:
                    case ConfigurationType.Siding:
                    case ConfigurationType.Batting:
                    case ConfigurationType.VerticalSiding:
                        if (_defaultsFrameInfo != null)
                        {
                            try
                            {
                                // Each manager may be null and is then skipped. An exception in
                                // one manager skips the managers after it but not the label update
                                // below.
                                StandartNoggingsManager?.SetNoggings(_doc, _defaultsFrameInfo.DefaultVerticalStudsInfo.MaterialClassTypes, ct, mt);
                                VerticalNoggingsManager?.SetNoggings(_doc, _defaultsFrameInfo.DefaultVerticalStudsInfo.MaterialClassTypes, ct, mt);
                                VerticalFreeNoggingsManager?.SetNoggings(_doc, _defaultsFrameInfo.DefaultVerticalStudsInfo.MaterialClassTypes, ct, mt);
                                CutOpeningNoggingsManager?.SetNoggings(_doc, _defaultsFrameInfo.DefaultVerticalStudsInfo.MaterialClassTypes, ct, mt);
                            }
                            catch
                            {
                            }

                            configurationTreeInfo.SetTo(TreeInfo);
                            TreeInfo.SetTo(TreeTabs);

                            try
                            {
                                var noggingTab = TreeTabs.First(x => string.Equals(x.TAG, "Nogging"));
                                // Same nogging relabelling as the wood and steel group, using a
                                // null-conditional access instead of nested checks.
                                var noggingProvider = noggingTab?.RuleParamProvider.First(x => string.Equals(x.TAG, "Nogging"));
                                if (noggingProvider != null)
                                {
                                    noggingProvider.GroupName = TreeInfo.Nogging.DisplayName;
                                }
                            }
                            catch
                            { 
                            }
                        }
                        break;
                }
            }
            catch
            { 
            }

            // Runs for every configuration type, even when the switch above failed or matched
            // nothing.
            TreeInfo.SetTabNames(TreeTabs, mt);
        }
        catch
        { 
        }
    }

    /// <summary>
    /// Rebuilds one nogging view model's parameters for the given configuration type and material.
    /// It then fires its change handler for the insert rule and for the beam type so that dependent
    /// values update.
    /// </summary>
    private void SetNoggings(NoggingInfoVM noggingInfoVm,
        ConfigurationType ct,
        Autodesk.Revit.DB.Structure.StructuralMaterialType mt,
        bool isFreeVerticalNoggings)
    {
        if (isFreeVerticalNoggings)
        {
            // For free vertical noggings the bay count is reset to 0 before the parameters are
            // created, so the new parameters start from that count.
            noggingInfoVm._base1.NumberOfBays = 0;
        }

        // Dereferences _defaultsFrameInfo outside any try, so a null value here throws to the
        // caller.
        noggingInfoVm.CreateRuleParameters(_doc, "", _defaultsFrameInfo.DefaultVerticalStudsInfo.MaterialClassTypes, ct, mt, false);

        try
        {
            try
            {
                // The insert-noggings rule is fired in its own try, so a missing parameter does
                // not prevent the beam-type update.
                noggingInfoVm.PropertyChangedMy(noggingInfoVm.RuleParameters.First(x => string.Equals(x.Name, "insertNoggings_Rule")), null);
            }
            catch
            { 
            }

            // The beam-type parameter name is the group name plus "ruleBeamType", for example
            // group "Std" gives "StdruleBeamType". If no parameter has that name, First throws and
            // the catch skips the update.
            noggingInfoVm.PropertyChangedMy(noggingInfoVm.RuleParameters.First(x => string.Equals(x.Name, noggingInfoVm._base1.GroupName + "ruleBeamType")), null);
        }
        catch
        {
        }
    }
}
