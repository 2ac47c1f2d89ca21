/*
 * Keeps the frame defaults form's view models in step as settings change.
 * ReInitByConfigurationTypeOp rebuilds the tree info for a configuration type, pushes it into
 * TreeInfo and then TreeTabs, and renames the tabs. CopyValuesSetChanged and CopyValuesSetReadOnly
 * pass one rule parameter change, or a read-only state, on to the stud, join, bracing, nogging,
 * plate, ridge and additional-element groups through CommonSettingsVm. The property-changed
 * handlers react to stud spacing edits and beam type edits; a beam type edit renders a 128×128
 * preview of the chosen type. Most steps sit in empty catch blocks, so a failure inside a block
 * skips the rest of that block without any message.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BelveTra.CommonControls;
using BelveTra.Revit.FramingExtensions4D;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelveTra.Utilities;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BelveTra.Revit.FramingExtensions4D.Forms
{
    public partial class DefaultFrameInfoWPF
    {
        /// <summary>
        /// Rebuilds the mark configuration, tree info and tab contents for the configuration type
        /// ct. Any exception is caught and dropped, and the form keeps whatever state was reached
        /// before the failure.
        /// </summary>
        private void ReInitByConfigurationTypeOp(
            Config.ConfigurationType ct)
        {
            try
            {
                // The current structural material type feeds the default tree info, the nogging
                // managers and the tab names, so it is read once up front.
                var st = GLOBAL_STATE.GetCurrentStructuralMaterialType();

                _formWindow.MarkConf = MarkConfig.GetConfig(ct);

                // This default info stays in use for every type the switch below does not replace,
                // such as Wood, Steel and SecondaryFrame. Five types swap in a specialised builder
                // instead.
                var info = new TreeNodesInfoVM(_frameType, st);

                // set prop
                switch (ct)
                {
                    case Config.ConfigurationType.VerticalSiding:
                        info = TreeNodesInfoVM.GetVerticalSidingInfo(_frameType);
                        break;
                    case Config.ConfigurationType.Siding:
                        info = TreeNodesInfoVM.GetSidingInfo(_frameType);
                        break;
                    case Config.ConfigurationType.Batting:
                        info = TreeNodesInfoVM.GetBattenInfo(_frameType);
                        break;
                    case Config.ConfigurationType.WoodNailer:
                        // Of the five builders, only the nailer builder also receives the
                        // configuration type.
                        info = TreeNodesInfoVM.GetNailerInfo(_frameType, ct);
                        break;
                    case Config.ConfigurationType.WoodLog:
                        info = TreeNodesInfoVM.GetLogInfo(_frameType);
                        break;
                    default:
                        break;
                }

                try
                {
                    // This second switch decides how the info is applied. Wood, Steel, WoodNailer
                    // and SecondaryFrame copy it directly. Log, siding, batten and vertical siding
                    // types first reconfigure the nogging managers, and only when
                    // _defaultsFrameInfo exists. For any other type, TreeInfo and TreeTabs are
                    // left unchanged and only the tab names are refreshed.
                    switch (ct)
                    {
                        case Config.ConfigurationType.Wood:
                        case Config.ConfigurationType.Steel:
                        case Config.ConfigurationType.WoodNailer:
                        case Config.ConfigurationType.SecondaryFrame:
                            // The order matters: info goes into TreeInfo first, then TreeInfo into
                            // TreeTabs. The Nogging tab read below therefore already reflects the
                            // new configuration.
                            info.SetTo(TreeInfo);
                            TreeInfo.SetTo(TreeTabs);
                            try
                            {
                                // Gives the Nogging tab's Nogging rule-parameter provider the
                                // display name of TreeInfo's nogging entry as its group name. If
                                // the tab or provider is missing, the group name stays as it was.
                                var t = TreeTabs.FirstOrDefault(x => x.TAG == "Nogging");
                                if (t != null)
                                {
                                    var p = t.RuleParamProvider.FirstOrDefault(x => x.TAG == "Nogging");
                                    if (p != null)
                                    {
                                        p.GroupName = TreeInfo.Nogging.DisplayName;
                                    }
                                }
                            }
                            catch { }

                            break;
                        case Config.ConfigurationType.WoodLog:
                        case Config.ConfigurationType.Siding:
                        case Config.ConfigurationType.Batting:
                        case Config.ConfigurationType.VerticalSiding:

                            if (_defaultsFrameInfo != null)
                            {
                                try
                                {
                                    // Each nogging manager is reset from the default studs'
                                    // material class types, the configuration type and the
                                    // material. Managers that are null are skipped. An exception
                                    // in one manager skips the remaining ones, but the tree info
                                    // below is still applied.
                                    StandartNoggingsManager?.SetNoggings(_doc,
                                        _defaultsFrameInfo.DefaultVerticalStudsInfo.MaterialClassTypes, ct, st);
                                    VerticalNoggingsManager?.SetNoggings(_doc,
                                        _defaultsFrameInfo.DefaultVerticalStudsInfo.MaterialClassTypes, ct, st);
                                    VerticalFreeNoggingsManager?.SetNoggings(_doc,
                                        _defaultsFrameInfo.DefaultVerticalStudsInfo.MaterialClassTypes, ct, st);
                                    CutOpeningNoggingsManager?.SetNoggings(_doc,
                                        _defaultsFrameInfo.DefaultVerticalStudsInfo.MaterialClassTypes, ct, st);
                                }
                                catch { }
                                info.SetTo(TreeInfo);
                                TreeInfo.SetTo(TreeTabs);
                                try
                                {
                                    // First throws when nothing matches. The empty catch then
                                    // leaves the group name as it was, which is the same end
                                    // result as the FirstOrDefault lookup in the branch above.
                                    var t = TreeTabs.First(x => x.TAG == "Nogging");
                                    if (t != null)
                                    {
                                        var p = t.RuleParamProvider.First(x => x.TAG == "Nogging");
                                        if (p != null)
                                        {
                                            p.GroupName = TreeInfo.Nogging.DisplayName;
                                        }
                                    }
                                }
                                catch { }
                            }

                            break;
                        default:
                            break;
                    }
                }
                catch { }
                // Runs after either branch, and also when the second switch threw. It does not run
                // if anything before that switch failed.
                TreeInfo.SetTabNames(TreeTabs, st);
            }
            catch { }
        }

        /// <summary>
        /// Copies a change of the rule parameter called name from the common settings into the
        /// matching groups. horizontal covers plates, standard noggings and the horizontal
        /// additional element. vertical covers studs, bracing, joins, frame ends, vertical
        /// noggings, ridges, vertical free noggings and the vertical additional element.
        /// </summary>
        private void CopyValuesSetChanged(string name, bool vertical, bool horizontal)
        {
            if (horizontal)
            {
                try
                {
                    // Plate rule parameters are passed with an empty group name, while the
                    // additional element passes its own GroupName. The horizontal groups are
                    // passed true as the first flag.
                    _plateVmsManager.ExecuteOnRuleParameters(x => CommonSettingsVm.CopyValuesSetChanged(true, x, "", name));
                    CommonSettingsVm.CopyValuesSetChanged(true, _horAdditionalElementInfoVM.RuleParameters, _horAdditionalElementInfoVM.GroupName, name);
                    StandartNoggingsManager
                        .ExecuteOnRuleParameters(x => CommonSettingsVm.CopyValuesSetChanged(true, x.RuleParameters, x.GroupName, name));
                }
                catch { }
            }

            if (vertical)
            {
                try
                {
                    // The default vertical studs are handled in their own try, so a failure here
                    // does not stop the bracing and join updates that follow.
                    CommonSettingsVm.CopyValuesSetChanged(false, _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters, _defaultsFrameInfo.DefaultVerticalStudsInfo.GroupName, name);

                }
                catch { }
                // Bracing and corner bracing do not receive depth-by-core, beam type, width or
                // depth changes; every other name reaches them. This block has no try of its own,
                // so an exception here leaves the method before the groups below are updated.
                if (name != "ruleDepthByCore" && name != "ruleBeamType" && name != "ruleWidth" && name != "ruleDepth")
                {
                    CommonSettingsVm.CopyValuesSetChanged(false, _bracingInfoVM.RuleParameters, _bracingInfoVM.GroupName, name);
                    CommonSettingsVm.CopyValuesSetChanged(false, _bracingCornerInfoVM.RuleParameters, _bracingCornerInfoVM.GroupName, name);
                }
                try
                {
                    // The bracing group is updated twice, under CommonTypeInfoBase and under
                    // HorizontalTypeVm, because its parameters are copied per group name.
                    CommonSettingsVm.CopyValuesSetChanged(false, _bracingGroupInfoVM.RuleParameters, "CommonTypeInfoBase", name);
                    CommonSettingsVm.CopyValuesSetChanged(false, _bracingGroupInfoVM.RuleParameters, "HorizontalTypeVm", name);

                    // L and T joins, vertical joins, free joins and frame ends are updated under
                    // CommonTypeInfoBase here and again under LNonRotatableType further down.
                    CommonSettingsVm.CopyValuesSetChanged(false, lJoinInfoOuter.RuleParameters, "CommonTypeInfoBase", name);
                    CommonSettingsVm.CopyValuesSetChanged(false, lJoinInfoInternal.RuleParameters, "CommonTypeInfoBase", name);
                    CommonSettingsVm.CopyValuesSetChanged(false, tJoinInfo.RuleParameters, "CommonTypeInfoBase", name);

                    // The join managers hand their lambdas a bare parameter collection, so the
                    // group name is given here. The nogging managers instead hand an item that
                    // carries its own RuleParameters and GroupName.
                    VJoinsManager.ExecuteOnRuleParameters(x => CommonSettingsVm.CopyValuesSetChanged(false, x, "CommonTypeInfoBase", name));
                    FreeJoinsManager.ExecuteOnRuleParameters(x => CommonSettingsVm.CopyValuesSetChanged(false, x, "CommonTypeInfoBase", name));
                    _bothFrameEndsModifyVm?.ExecuteOnRuleParameters(x => CommonSettingsVm.CopyValuesSetChanged(false, x, "CommonTypeInfoBase", name));

                    CommonSettingsVm.CopyValuesSetChanged(false, lJoinInfoOuter.RuleParameters, "LNonRotatableType", name);
                    CommonSettingsVm.CopyValuesSetChanged(false, lJoinInfoInternal.RuleParameters, "LNonRotatableType", name);
                    CommonSettingsVm.CopyValuesSetChanged(false, tJoinInfo.RuleParameters, "LNonRotatableType", name);

                    FreeJoinsManager.ExecuteOnRuleParameters(x => CommonSettingsVm.CopyValuesSetChanged(false, x, "LNonRotatableType", name));
                    _bothFrameEndsModifyVm?.ExecuteOnRuleParameters(x => CommonSettingsVm.CopyValuesSetChanged(false, x, "LNonRotatableType", name));
                    VJoinsManager.ExecuteOnRuleParameters(x => CommonSettingsVm.CopyValuesSetChanged(false, x, "LNonRotatableType", name));
                    // Vertical noggings go last in this try, so a failure in any join update above
                    // skips them.
                    VerticalNoggingsManager
                        .ExecuteOnRuleParameters(x => CommonSettingsVm.CopyValuesSetChanged(false, x.RuleParameters, x.GroupName, name));

                }
                catch { }
                try
                {
                    // Ridges get their own try, so a ridge failure does not prevent the free
                    // nogging and additional element updates below.
                    _ridgeVmsManager?.ExecuteOnRuleParameters(x => CommonSettingsVm.CopyValuesSetChanged(false, x, "", name));
                }
                catch { }
                try
                {
                    // Vertical free noggings are passed true even though this is the vertical
                    // branch, and the vertical additional element below is passed false.
                    VerticalFreeNoggingsManager
                        .ExecuteOnRuleParameters(x => CommonSettingsVm.CopyValuesSetChanged(true, x.RuleParameters, x.GroupName, name));
                    CommonSettingsVm.CopyValuesSetChanged(false, _verAdditionalElementInfoVM.RuleParameters, _verAdditionalElementInfoVM.GroupName, name);
                }
                catch { }
            }




        }

        /// <summary>
        /// Applies CommonSettingsVm.SetForAll with copyValues and onlyDepthByCore to the same kinds
        /// of groups as CopyValuesSetChanged. Bracing is not included here. vertical and horizontal
        /// select which side is processed.
        /// </summary>
        private void CopyValuesSetReadOnly(bool copyValues, bool onlyDepthByCore = false, bool setForAllIsTrue = true, bool vertical = true, bool horizontal = true)
        {
            try
            {
                if (vertical)
                {
                    // A side is processed when setForAllIsTrue is set, or when copyValues and
                    // onlyDepthByCore are both false. For example, setForAllIsTrue=false with
                    // copyValues=true does nothing, while setForAllIsTrue=false with
                    // copyValues=false and onlyDepthByCore=false still resets every group.
                    if (setForAllIsTrue || (!copyValues && !onlyDepthByCore))
                    {
                        //студы
                        CommonSettingsVm.SetForAll(false, _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters, _defaultsFrameInfo.DefaultVerticalStudsInfo.GroupName, copyValues, onlyDepthByCore);
                        CommonSettingsVm.SetForAll(false, lJoinInfoOuter.RuleParameters, "CommonTypeInfoBase", copyValues, onlyDepthByCore);
                        CommonSettingsVm.SetForAll(false, lJoinInfoInternal.RuleParameters, "CommonTypeInfoBase", copyValues, onlyDepthByCore);
                        CommonSettingsVm.SetForAll(false, tJoinInfo.RuleParameters, "CommonTypeInfoBase", copyValues, onlyDepthByCore);

                        VJoinsManager.ExecuteOnRuleParameters(x => CommonSettingsVm.SetForAll(false, x, "CommonTypeInfoBase", copyValues, onlyDepthByCore));
                        FreeJoinsManager.ExecuteOnRuleParameters(x => CommonSettingsVm.SetForAll(false, x, "CommonTypeInfoBase", copyValues, onlyDepthByCore));
                        _bothFrameEndsModifyVm?.ExecuteOnRuleParameters(x => CommonSettingsVm.SetForAll(false, x, "CommonTypeInfoBase", copyValues, onlyDepthByCore));
                        // The LNonRotatableType pass has its own try, so a failure there still
                        // lets the ridge, nogging and additional-element steps run.
                        try
                        {
                            CommonSettingsVm.SetForAll(false, lJoinInfoOuter.RuleParameters, "LNonRotatableType", copyValues, onlyDepthByCore);
                            CommonSettingsVm.SetForAll(false, lJoinInfoInternal.RuleParameters, "LNonRotatableType", copyValues, onlyDepthByCore);
                            CommonSettingsVm.SetForAll(false, tJoinInfo.RuleParameters, "LNonRotatableType", copyValues, onlyDepthByCore);

                            FreeJoinsManager.ExecuteOnRuleParameters(x => CommonSettingsVm.SetForAll(false, x, "LNonRotatableType", copyValues, onlyDepthByCore));
                            _bothFrameEndsModifyVm?.ExecuteOnRuleParameters(x => CommonSettingsVm.SetForAll(false, x, "LNonRotatableType", copyValues, onlyDepthByCore));
                            VJoinsManager.ExecuteOnRuleParameters(x => CommonSettingsVm.SetForAll(false, x, "LNonRotatableType", copyValues, onlyDepthByCore));
                        }
                        catch { }
                        try
                        {
                            _ridgeVmsManager?.ExecuteOnRuleParameters(x => CommonSettingsVm.SetForAll(false, x, "", copyValues, onlyDepthByCore));
                        }
                        catch { }
                        // Vertical noggings are passed false and vertical free noggings true. The
                        // horizontal block below flips the free noggings to false, so both sides
                        // address them with opposite flags.
                        VerticalNoggingsManager
                            .ExecuteOnRuleParameters(x => CommonSettingsVm.SetForAll(false, x.RuleParameters, x.GroupName, copyValues, onlyDepthByCore));
                        VerticalFreeNoggingsManager
                            .ExecuteOnRuleParameters(x => CommonSettingsVm.SetForAll(true, x.RuleParameters, x.GroupName, copyValues, onlyDepthByCore));

                        CommonSettingsVm.SetForAll(false, _verAdditionalElementInfoVM.RuleParameters, _verAdditionalElementInfoVM.GroupName, copyValues, onlyDepthByCore);
                    }
                }

                if (horizontal)
                {
                    if (setForAllIsTrue || (!copyValues && !onlyDepthByCore))
                    {
                        try
                        {
                            // Plates use an empty group name, as in CopyValuesSetChanged. A
                            // failure anywhere in this try skips the remaining horizontal groups.
                            _plateVmsManager?.ExecuteOnRuleParameters(x =>
                             CommonSettingsVm.SetForAll(true, x, "", copyValues, onlyDepthByCore));
                            StandartNoggingsManager
                                .ExecuteOnRuleParameters(x => CommonSettingsVm.SetForAll(true, x.RuleParameters, x.GroupName, copyValues, onlyDepthByCore));
                            VerticalFreeNoggingsManager
                                .ExecuteOnRuleParameters(x => CommonSettingsVm.SetForAll(false, x.RuleParameters, x.GroupName, copyValues, onlyDepthByCore));
                            CommonSettingsVm.SetForAll(true, _horAdditionalElementInfoVM.RuleParameters, _horAdditionalElementInfoVM.GroupName, copyValues, onlyDepthByCore);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Reacts to edits of vertical stud rule parameters; the event args are not used. Only
        /// RuleParameterExtended senders named SPLM, SPACING or ruleStudSpacingVM trigger any work,
        /// and every path first calls Start(null).
        /// </summary>
        public void VerticalStudPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {


                if (sender is RuleParameterExtended rp)
                {
                    if (rp.Name == "SPLM" || rp.Name == "SPACING")
                    {
                        Start(null);
                    }
                    else if (rp.Name == "ruleStudSpacingVM")
                    {
                        Start(null);

                        // The spacing value is parsed by enum name from ValueString. A value that
                        // does not parse stops here, after Start(null) has run.
                        if (System.Enum.TryParse(rp.ValueString, out SpacingType st))
                        {
                            // First throws if there is no SPACING parameter, and the outer catch
                            // ends the handler. The parameter is made visible and editable for
                            // every spacing type here; only FreeBoth then hides and locks it
                            // again.
                            var spacingParameter = _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "SPACING");

                            if (spacingParameter != null)
                            {
                                spacingParameter.IsVisible = true;
                                spacingParameter.ReadOnly = false;
                            }

                            // vm is null when ValueObject is not a VerticalSpacingVM. End checks
                            // for that before use.
                            var vm = rp.ValueObject as VerticalSpacingVM;
                            // Start, ElementInCenter, SpacingInCenter and LastCentered go to
                            // Start2. End and FirstCentered go to End, and Both goes to Both.
                            // FreeBoth only hides SPACING, and any other value makes no further
                            // call.
                            switch (st)
                            {
                                case SpacingType.Start:
                                case SpacingType.ElementInCenter:
                                case SpacingType.SpacingInCenter:
                                case SpacingType.LastCentered:
                                    Start2(vm);
                                    break;
                                case SpacingType.End:
                                case SpacingType.FirstCentered:
                                    End(vm);
                                    break;
                                case SpacingType.Both:
                                    Both(vm);
                                    break;
                                case SpacingType.FreeBoth:

                                    if (spacingParameter != null)
                                    {
                                        spacingParameter.IsVisible = false;
                                        spacingParameter.ReadOnly = true;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only a sender that is an ObservableCollectionEx of rule parameters refreshes the
        /// preview; other senders are ignored.
        /// </summary>
        public void BeamTypePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (sender is ObservableCollectionEx<RuleParameterExtended> collection)
                {
                    SetTypePreviewImage(collection);
                }
            }
            catch { }
        }

        /// <summary>
        /// Shows a preview of the beam type chosen in ruleParameters, but only while the ruleParG
        /// parameter exists and is visible. Any failure leaves the previous ImageTypePreview in
        /// place.
        /// </summary>
        public void SetTypePreviewImage(ObservableCollectionEx<RuleParameterExtended> ruleParameters)
        {
            try
            {
                if (ruleParameters != null)
                {
                    var previewParameter = ruleParameters.FindParameter("ruleParG");

                    if (previewParameter != null && previewParameter.IsVisible)
                    {
                        // Takes the first parameter whose name contains ruleBeamType. First throws
                        // when there is none, and the outer catch ends the method.
                        var beamTypeParameter = ruleParameters.First(x => x.Name.Contains("ruleBeamType"));
                        if (beamTypeParameter != null)
                        {
                            // ValueString is looked up through Document.GetElement's string
                            // overload. The result counts only if it is an ElementType; any other
                            // element, or none, leaves the preview unchanged.
                            var type = _doc.GetElement(beamTypeParameter.ValueString) as ElementType;
                            if (type != null)
                            {
                                // The preview bitmap is requested at 128×128 and disposed by the
                                // using block once converted.
                                using (var img = type.GetPreviewImage(new System.Drawing.Size(128, 128)))
                                {
                                    if (img != null)
                                    {
                                        // GetHbitmap creates a GDI bitmap that must be freed by
                                        // the caller. The finally block releases it with
                                        // DeleteObject whether or not the WPF conversion succeeds.
                                        var handle = img.GetHbitmap();
                                        try
                                        {
                                            // The WPF BitmapSource is built from the GDI handle
                                            // and sized 128×128 to match the requested preview
                                            // size.
                                            _formWindow.ImageTypePreview = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(handle,
                                            IntPtr.Zero, System.Windows.Int32Rect.Empty,
                                            BitmapSizeOptions.FromWidthAndHeight(128, 128));
                                        }
                                        finally
                                        {
                                            try
                                            {
                                                DeleteObject(handle);
                                            }
                                            catch { }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Fills the calculated left and right offsets of an end-aligned spacing view model from
        /// the default studs' DGL1 and DGR1 values. A null vm is ignored.
        /// </summary>
        private void End(VerticalSpacingVM vm)
        {
            if (vm != null)
            {
                // With FormDefaultConfig set, only the right offset is taken from DGR1 and the
                // left one is cleared to an empty string. Otherwise both are copied. First throws
                // if DGR1 or DGL1 is missing, which the calling handler's catch absorbs.
                if (vm.FormDefaultConfig)
                {
                    vm.RuleCalculatedDGR1.ValueString =
                    _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "DGR1").ValueString;
                    vm.RuleCalculatedDGL1.ValueString = "";

                }
                else
                {
                    vm.RuleCalculatedDGL1.ValueString =
                    _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "DGL1").ValueString;
                    vm.RuleCalculatedDGR1.ValueString =
                   _defaultsFrameInfo.DefaultVerticalStudsInfo.RuleParameters.First(x => x.Name == "DGR1").ValueString;
                }
            }
        }
    }
}
