/*
 * Builds a flat list of editable rule parameters from a CommonFramingSettings object and writes
 * the edited values back into it. Rows for the main (vertical) member type come from the base
 * class, and rows for horizontal plates come from a second CommonTypeInfoBaseVM.
 * CreateRuleParameters must run first, because UpdateFromRuleParameters, PropertyChangedMy and
 * SetForAll all read the _ruleParameters list and the _doc it sets. SetForAll and
 * CopyValuesSetChanged copy these common values into group-prefixed rows of another parameter
 * list. They also push them into custom join definitions, which are held as ValueObject on rows
 * whose names start with "customJoinRuleParameter".
 */
using BelveTra.CollectionExtensions;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.CompoundStructureExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Mui = Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// Adapts one CommonFramingSettings to the rule parameter UI: the main type is handled by the
    /// base class and horizontal plates by horizontalTypeVM, with extra rows for configuration
    /// type, UseForAll flags, frame panels and siding.
    /// </summary>
    public class CommonFramingSettingsVM : CommonTypeInfoBaseVM, IRuleParameterExtendedProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Settings object edited in place; UpdateFromRuleParameters writes every value back here.
        /// </summary>
        private CommonFramingSettings _base;
        /// <summary>
        /// Wraps HorizontalPlatesTypeInfo; its rows share _ruleParameters but carry the
        /// "GroupHorizontalCommonType" name prefix.
        /// </summary>
        public readonly CommonTypeInfoBaseVM horizontalTypeVM;
        /// <summary>
        /// Stays null until CreateRuleParameters runs, and each call replaces it with a new
        /// collection.
        /// </summary>
        private ObservableCollectionEx<RuleParameterExtended> _ruleParameters;
        /// <summary>
        /// Document captured by CreateRuleParameters and used later by PropertyChangedMy and the
        /// unit conversion in SetForAll.
        /// </summary>
        private Document _doc;
        /// <summary>
        /// Extra listener called from PropertyChangedMy after the base class has handled a row
        /// change.
        /// </summary>
        [XmlIgnore]
        public PropertyChangedEventHandler PropertyChangedHandler;

        public CommonFramingSettings Base { get => _base; set => _base = value; }

        public ObservableCollectionEx<RuleParameterExtended> RuleParameters
        {
            get => _ruleParameters; set => _ruleParameters = value;
        }
        /// <summary>
        /// The base class and the horizontal view model get the same filter and configuration type;
        /// only the wrapped settings differ (the whole object versus its HorizontalPlatesTypeInfo).
        /// </summary>
        public CommonFramingSettingsVM(CommonFramingSettings commonFramingSettings, TypesFilter typesFilter,
            ConfigurationType ct) : base(commonFramingSettings, typesFilter, ct)
        {
            this._base = commonFramingSettings;
            this.horizontalTypeVM = new CommonTypeInfoBaseVM(commonFramingSettings.HorizontalPlatesTypeInfo, typesFilter, ct);
        }

        /// <summary>
        /// Create rule parameters for ViewModel. It will generate whole viewmodel dynamically
        /// </summary>
        public void CreateRuleParameters(Document doc, string lengthFormat, BeamTypesCahce beamCache, ConfigurationType ct)
        {
            // The document is kept because change handling and SetForAll need it after this method
            // returns.
            this._doc = doc;
            _ruleParameters = new ObservableCollectionEx<RuleParameterExtended>();

            // With weak events on, the wrapped handler is given a callback that unsubscribes it
            // from _ruleParameters.PropertyChanged; otherwise PropertyChangedMy is attached
            // directly.
            if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
            {
                _ruleParameters.SetPropertyChangedEventHandler(EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(PropertyChangedMy, (h) => this._ruleParameters.PropertyChanged -= h));
            }
            else
            {
                _ruleParameters.SetPropertyChangedEventHandler(PropertyChangedMy);
            }

            // Hidden row holding the configuration type; it is row 0 until other rows are inserted
            // and is read back by name in UpdateFromRuleParameters.
            var rp = new RuleParameterExtended
            {
                IsVisible = false,
                Name = "ruleConfigurationType",
                Caption = "Configuration Type"
            };

            // Adds one entry per enum member, using the enum name as key, the localized
            // description for display, and ToString as the value.
            foreach (ConfigurationType value in Enum.GetValues(typeof(ConfigurationType)))
            {
                rp.AddKeyValue(Enum.GetName(typeof(ConfigurationType), value), GetDescription(value), value.ToString());
            }

            // Entries are reordered by their Value so the list does not follow declaration order.
            rp.KeyValues = rp.KeyValues.OrderBy(x => x.Value).ToList();

            // Selects the current type by its enum name; UpdateFromRuleParameters turns it back
            // into the enum with Enum.Parse.
            rp.ValueString = Enum.GetName(typeof(ConfigurationType), _base.ConfigType);
            rp.SetDataType(typeof(string));
            _ruleParameters.Add(rp);

            // Appends the main type rows; their names are prefixed with _base.GroupName, as the
            // lookups below rely on.
            CreateRuleParameters(_ruleParameters, doc, lengthFormat, beamCache, GLOBAL_STATE.GetFamilyFilter(doc, ct, false, false), true, false,
                (GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct, false)), null, true);

            try
            {
                // First throws when the beam type row is absent, and the empty catch then keeps
                // the default caption.
                string m = FramingLocalizationUtils.GetString("globalCaptionMainTypeVertical", "");
                _ruleParameters.First(x => x.Name == _base.GroupName + "ruleBeamType").Caption = m;
            }
            catch { }

            try
            {
                RuleParameterExtended rpPlates = _ruleParameters.First(x => x.Name == _base.GroupName + "ruleBeamType");
                rpPlates.ValueString = _ruleParameters.First(x => x.Name == _base.GroupName + "ruleBeamType").ValueString;
            }
            catch { }

            // Added after the main type rows so the plate flag sits just ahead of the horizontal
            // rows.
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("UseForAllFramingElementsPlate", Mui.Localization.GetString("globalCaptionUseForAllFramingElementsPlate"), _base.UseForAllFramingElementsPlate, true, null));

            // Horizontal rows use the "GroupHorizontalCommonType" prefix, giving names such as
            // "GroupHorizontalCommonTyperuleBeamType".
            horizontalTypeVM.CreateRuleParameters(_ruleParameters, doc, lengthFormat, beamCache, GLOBAL_STATE.GetFamilyFilter(doc, ct, false, false), true, false,
                (GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct, false)), "GroupHorizontalCommonType");

            try
            {
                string m = FramingLocalizationUtils.GetString("globalCaptionMainTypeHorizontal", "");
                _ruleParameters.First(x => x.Name == "GroupHorizontalCommonTyperuleBeamType").Caption = m;
            }
            catch { }

            try
            {
                _ruleParameters.First(x => x.Name == "GroupHorizontalCommonTyperuleBeamType").ValueString = _ruleParameters.First(x => x.Name == "GroupHorizontalCommonTyperuleBeamType").ValueString;
            }
            catch { }

            // Move depths by core
            try
            {
                // Remove then Add moves the depth-by-core row behind every row added so far; rows
                // appended below still follow it.
                RuleParameterExtended rpPl = _ruleParameters.First(x => x.Name == _base.GroupName + "ruleDepthByCore");
                _ruleParameters.Remove(rpPl);
                _ruleParameters.Add(rpPl);
            }
            catch { }

            // Index 1 puts the stud flag directly after the configuration type row at index 0,
            // shifting all other rows down by one.
            _ruleParameters.Insert(1, RuleParameterExtended.CreateBooleanParameter("UseForAllFramingElementsStud",
                Mui.Localization.GetString("globalCaptionUseForAllFramingElementsStud"), _base.UseForAllFramingElementsStud, true, null));

            bool framePanelsVisible = true;
            // Frame panels are always shown, but they are editable only for the main wood
            // (ConfigurationType.Wood) or SecondaryFrame configurations of a wall frame in the
            // wood tool (panels are split at wall T/V joins). Otherwise the stored value is shown
            // read-only and still written back.
            bool framePanelsEnabled = (_base.ConfigType == ConfigurationType.Wood ||
                _base.ConfigType == ConfigurationType.SecondaryFrame) &&
                GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame && GLOBAL_STATE.IsWoodTool();

            RuleParameterExtended framePanels = new RuleParameterExtended
            {
                IsVisible = framePanelsVisible,
                ReadOnly = !framePanelsEnabled,
                Name = "framePanels_Rule",
                Caption = FramingLocalizationUtils.GetString("globalCaptionFramePanels", ""),
                ValueString = Convert.ToString(_base.FramePanels),
            };
            // Convert.ToString on a bool yields "True" or "False", which the bool data type is
            // expected to parse back in GetValueBoolean.
            framePanels.SetDataType(typeof(bool));
            _ruleParameters.Add(framePanels);

            // This row is visible only when GLOBAL_SETTINGS.AGA_BUILD is true, but it is always
            // added and always read back.
            RuleParameterExtended useHorizontalFaceGererateHost = new RuleParameterExtended
            {
                IsVisible = GLOBAL_SETTINGS.AGA_BUILD,
                Name = "horizontalFaceGenericModel_Rule",
                Caption = "GenericModel Siding on Horizontal Face",
                ValueString = Convert.ToString(_base.UseHorizontalFaceForGenericSiding),
            };
            useHorizontalFaceGererateHost.SetDataType(typeof(bool));
            _ruleParameters.Add(useHorizontalFaceGererateHost);

            // The type preview row is created last, so it ends the list.
            this.CreateTypePreviewRuleParameter(_ruleParameters, doc, ct);
        }

        /// <summary>
        /// Creates a new LocalizedEnum on each call to get the display text for one configuration
        /// type.
        /// </summary>
        string GetDescription(ConfigurationType confType)
        {
            return new LocalizedEnum(typeof(ConfigurationType)).GetMultilanguageString(confType);
        }

        /// <summary>
        /// The base class writes the main type first and the horizontal view model second, then the
        /// flags are read by name. Each read after the base step is wrapped on its own, so a
        /// missing row leaves only that property unchanged.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            this.UpdateFromRuleParameters(_ruleParameters, doc);
            try
            {
                this.horizontalTypeVM.UpdateFromRuleParameters(_ruleParameters, doc, false, "GroupHorizontalCommonType");
            }
            catch
            {
            }
            // UpdateBoolean is given the current value, so the stored flag is passed along with
            // the row name.
            _base.UseForAllFramingElementsPlate = _ruleParameters.UpdateBoolean("UseForAllFramingElementsPlate", _base.UseForAllFramingElementsPlate);
            _base.UseForAllFramingElementsStud = _ruleParameters.UpdateBoolean("UseForAllFramingElementsStud", _base.UseForAllFramingElementsStud);
            try
            {
                // If the row is missing, FindParameter's result makes GetValueBoolean throw, and
                // the catch keeps the stored value.
                _base.UseHorizontalFaceForGenericSiding = _ruleParameters.FindParameter("horizontalFaceGenericModel_Rule").GetValueBoolean();
            }
            catch
            {
            }

            try
            {
                _base.FramePanels = _ruleParameters.FindParameter("framePanels_Rule").GetValueBoolean();
            }
            catch
            {
            }

            try
            {
                // Parses the enum name stored by CreateRuleParameters; an unknown or missing name
                // leaves ConfigType as it was.
                _base.ConfigType = (ConfigurationType)Enum.Parse(typeof(ConfigurationType), _ruleParameters.FindParameter("ruleConfigurationType").GetValueString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides the base member with new. Base handling runs first so dependent rows are updated
        /// before the external handler sees the change. The horizontal view model only reacts to
        /// its own beam type row.
        /// </summary>
        new public void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            if (sender is RuleParameterExtended rp)
            {
                base.PropertyChanged(rp, this._doc, this.RuleParameters);
                this.PropertyChangedHandler?.Invoke(sender, e);

                try
                {
                    if (rp.Name == "GroupHorizontalCommonTyperuleBeamType")
                    {
                        this.horizontalTypeVM.PropertyChanged(rp, this._doc, this.RuleParameters, "GroupHorizontalCommonType");
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Copies the common values of this view model into the rows of ruleParameters whose names
        /// start with group, and sets their read-only state. With setValue false, only read-only
        /// states change. With onlyDepthByCore true, only the depth-by-core flag and the custom
        /// joins are touched.
        /// </summary>
        public void SetForAll(bool isHorizontal, ObservableCollectionEx<RuleParameterExtended> ruleParameters,
            string group, bool setValue, bool onlyDepthByCore = false)
        {
            try
            {
                bool core = true;
                // The source depth-by-core row is always looked up with the main group prefix,
                // even for horizontal members.
                RuleParameterExtended rpDepthByCore = this.RuleParameters.FindParameter(this._base.GroupName + "ruleDepthByCore");
                if (!onlyDepthByCore)
                {
                    // Determine the layers group name to use.
                    var groupName = _base.GroupName;  // Default to current group.

                    // For horizontal layers, use the horizontal common group.
                    if (isHorizontal)
                    {
                        // Horizontal members take beam type, width and depth from the horizontal
                        // rows, while material and depth-by-core still use the main group prefix.
                        groupName = "GroupHorizontalCommonType";
                    }

                    // Determine readonly state, based on settings and layer type (horizontal or vertical).
                    var ro = false;
                    try
                    {
                        if (isHorizontal)
                        {
                            // ro comes from the matching UseForAll flag, so turning on "use for
                            // all" locks the individual rows against editing.
                            ro = this._ruleParameters.UpdateBoolean("UseForAllFramingElementsPlate", ro);
                        }
                        else
                        {
                            ro = this._ruleParameters.UpdateBoolean("UseForAllFramingElementsStud", ro);
                        }
                    }
                    catch
                    {
                    }

                    // Process the various control parameters, and also sets all _individual_ layer control
                    //  parameters, based off the All (common) parameters for this layer type.
                    try
                    {
                        // Target row for depth-by-core inside the given group.
                        RuleParameterExtended rpdepthByCore = ruleParameters.FindParameter(group + "ruleDepthByCore");
                        if (rpdepthByCore != null)
                        {
                            // Always copy from All control, if the All control exists and user has selected to set them - they really want to.
                            if (setValue && rpDepthByCore != null)
                            {
                                if (core)
                                {
                                    // Use by main Core setting is separate. Set only if it's not already checked.
                                    if (!rpdepthByCore.GetValueBoolean())
                                    {
                                        rpdepthByCore.ValueString = rpDepthByCore.ValueString;
                                    }
                                }
                                else
                                {
                                    // Not for Core - always set the value to match for all layers of this type.
                                    rpdepthByCore.ValueString = rpDepthByCore.ValueString;
                                }
                            }

                            // Always properly set/reset readonly state.
                            rpdepthByCore.ReadOnly = ro;
                        }

                        // Now update the CustomJoin to use the configured parameter state, whether setting all or not.
                        if (setValue)
                        {
                            // Set custom join depth by core for all My Layer host rows.
                            SetTypeForCustomConnection(ruleParameters, "ruleDepthByCore", rpDepthByCore);
                        }
                        // Set custom join readonly state for all My Layer host rows.
                        SetReadOnlyForCustomConnection(ruleParameters, ro);
                    }
                    catch
                    {
                    }

                    // Finally, always set the readonly state on the individual layer controls, based on the All (common) control's setting.
                    // Material!
                    try
                    {
                        // Set material only if all requested.
                        if (setValue)
                        {
                            // Material always comes from the main group prefix, unlike beam type,
                            // which follows groupName.
                            RuleParameterExtended rpMaterial = this.RuleParameters.FindParameter(this._base.GroupName + "ruleMaterial");
                            if (rpMaterial != null)
                            {
                                ruleParameters.SetValueStringForParameter(group + "ruleMaterial",
                                    rpMaterial.ValueString);
                            }
                        }
                        if (!GLOBAL_SETTINGS.LOCK_MATERIAL)
                        {
                            // Only set readonly state for material if not set by global. No need to do it twice.
                            ruleParameters.SetReadOnlyForParameter(group + "ruleMaterial", ro);
                        }
                    }
                    catch
                    {
                    }
                    // Beam Type! Also sets the type for the combobox VM in case it matters later.
                    try
                    {
                        try
                        {
                            // Set selected type only if all requested.
                            if (setValue)
                            {
                                RuleParameterExtended rpBeamType = this.RuleParameters.FindParameter(groupName + "ruleBeamType");
                                if (rpBeamType != null)
                                {
                                    ruleParameters.SetValueStringForParameter(group + "ruleBeamType",
                                        rpBeamType.ValueString);
                                    // Every row with a combo box data context, not just the beam
                                    // type row, resyncs its selection from its ValueString.
                                    ruleParameters.ForEachExt(x =>
                                    {
                                        if (x.ComboBoxRevitVMDataContext != null)
                                        {
                                            x.ComboBoxRevitVMDataContext.SetSelectedItem(x.ValueString);
                                        }
                                    });
                                }

                                // Always update the CustomJoin list to make sure the new selected beam type gets used.
                                SetTypeForCustomConnection(ruleParameters, "ruleBeamType", rpBeamType);
                            }
                            // Always set readonly state for the combobox, based on group's settings - if control doesn't exist, skips without exception.
                            ruleParameters.SetReadOnlyForParameter(group + "ruleBeamType", ro);

                            // Always also re-set readonly state for CustomJoin list.
                            SetReadOnlyForCustomConnection(ruleParameters, ro);
                        }
                        catch
                        {
                        }

                        // The affects the beam type rules for Plates - it also sets _individual_ beam type combo controls for Plates (not covering upper and lower members).
                        try
                        {
                            if (setValue)
                            {
                                RuleParameterExtended rpBeamType = this.RuleParameters.FindParameter(groupName + "ruleBeamType");
                                if (rpBeamType != null)
                                {
                                    // Set all individual control rpBeamType parameters.
                                    foreach (var rp in ruleParameters.FindParameterStartingWith(group + "ruleBeamType"))
                                    {
                                        rp.ValueString = rpBeamType.ValueString;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    catch
                    {
                    }

                    // Width
                    try
                    {
                        // Width is copied as a double. The unit spec defaults to length and
                        // switches to the target row's unit type only when MyUnit accepts it.
                        RuleParameterExtended rpWidth = ruleParameters.FindParameter(@group + "ruleWidth");
                        if (rpWidth != null)
                        {
                            if (setValue)
                            {
                                // First throws when the source width row is absent, and since the
                                // depth block shares this try, it is skipped as well.
                                RuleParameterExtended rpwd =
                                    RuleParameters.First(x => x.Name == groupName + "ruleWidth");
                                if (rpwd != null)
                                {
                                    ForgeTypeId fsType = SpecTypeId.Length;
                                    try
                                    {
                                        if (MyUnit.IsValidUnitType(rpWidth.UnitType))
                                            fsType = rpWidth.UnitType;
                                    }
                                    catch
                                    {
                                    }
                                    rpWidth.SetValueDouble(_doc, fsType, rpwd.ValueDouble);
                                }

                                // Width is only ever locked here, never unlocked.
                                if (ro)
                                    rpWidth.ReadOnly = ro;
                            }
                        }

                        RuleParameterExtended rpDepth = ruleParameters.FindParameter(@group + "ruleDepth");
                        if (rpDepth != null)
                        {
                            if (setValue)
                            {
                                // Same conversion as width: the target's unit type is used when
                                // valid, otherwise a length spec.
                                RuleParameterExtended rpd =
                                    RuleParameters.First(x => x.Name == groupName + "ruleDepth");
                                if (rpd != null)
                                {
                                    ForgeTypeId fsType = SpecTypeId.Length;
                                    try
                                    {
                                        if (MyUnit.IsValidUnitType(rpDepth.UnitType))
                                            fsType = rpDepth.UnitType;
                                    }
                                    catch
                                    {
                                    }
                                    rpDepth.SetValueDouble(_doc, fsType, rpd.ValueDouble);
                                }
                            }

                            // A row whose depth follows the core stays locked when UseForAll is off.
                            rpDepth.ReadOnly = ro || ruleParameters.FindParameter(@group + "ruleDepthByCore")?.GetValueBoolean() == true;

                            // This global setting overrides both ro and depth-by-core, so depth
                            // stays locked in every case.
                            if (GLOBAL_SETTINGS.DEPTH_OF_BEAM_IS_ALWAYS_READONLY)
                            {
                                rpDepth.ReadOnly = true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Only change EDepthByCoreWrapper
                    try
                    {
                        // Depth-by-core only: the same target OR source copy as above, then the
                        // custom joins are updated.
                        if (rpDepthByCore != null)
                        {
                            RuleParameterExtended rpdepthByCore = ruleParameters.FindParameter(group + "ruleDepthByCore");
                            if (rpdepthByCore != null)
                            {
                                if (setValue)
                                {
                                    if (core)
                                    {
                                        if (!rpdepthByCore.GetValueBoolean())
                                        {
                                            rpdepthByCore.ValueString = rpDepthByCore.ValueString;
                                        }
                                    }
                                    else
                                    {
                                        rpdepthByCore.ValueString = rpDepthByCore.ValueString;
                                    }
                                }
                            }
                            if (setValue)
                            {
                                if (core)
                                {
                                    SetTypeForCustomConnection(ruleParameters, "ruleDepthByCore", rpDepthByCore);
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Always returns the localized caption, and the setter discards any value assigned to it.
        /// </summary>
        public string GroupName
        {
            get
            {
                return Mui.Localization.GetString("globalCaptionConfigurationSettings","Configuration Settings");
            }
            set
            {
            }
        }

        /// <summary>
        /// Defaults to true and is kept out of XML serialization.
        /// </summary>
        bool _isVisible = true;
        [XmlIgnore]
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        /// <summary>
        /// Copies one named rule from this view model into group+name in the target list, then
        /// updates the custom joins. Example: isHorizontal true, name "ruleBeamType", group "G1"
        /// gives source "GroupHorizontalCommonTyperuleBeamType" and target "G1ruleBeamType". Any
        /// other name uses the main prefix.
        /// </summary>
        internal void CopyValuesSetChanged(bool isHorizontal, ObservableCollectionEx<RuleParameterExtended> ruleParameters, string group, string name)
        {
            try
            {
                string gl = this._base.GroupName;
                if (isHorizontal && name.Contains("ruleBeamType"))
                {
                    gl = "GroupHorizontalCommonType";
                }
                RuleParameterExtended rpBeamType = this.RuleParameters.FindParameter(gl + name);
                if (rpBeamType != null)
                {
                    RuleParameterExtended rpbt = ruleParameters.FindParameter(group + name);
                    if (rpbt != null)
                    {
                        rpbt.ValueString = rpBeamType.ValueString;
                    }
                    SetTypeForCustomConnection(ruleParameters, name, rpBeamType);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Visits each row whose name starts with "customJoinRuleParameter" and whose ValueObject
        /// is a CustomConnectionBase, then updates each definition item. A depth-by-core name sets
        /// the external-depth and DepthByLayer flags, and a beam type name sets TypeUID from the
        /// source ValueString. A non-null setReadOnly sets IsTypeAndDepthByCoreEnabled to its
        /// negation.
        /// </summary>
        private static void SetTypeForCustomConnection(ObservableCollectionEx<RuleParameterExtended> ruleParameters, string name, RuleParameterExtended rpSource, bool? setReadOnly = null)
        {
            try
            {
                // Contains is used rather than equality, so prefixed names such as
                // "G1ruleBeamType" also match.
                if (name.Contains("ruleBeamType") || name.Contains("ruleDepthByCore"))
                {
                    foreach (RuleParameterExtended rp in ruleParameters.FindParameterStartingWith("customJoinRuleParameter"))
                    {
                        CustomConnectionBase customConnection = rp?.ValueObject as CustomConnectionBase;
                        if (customConnection != null)
                        {
                            if (name.Contains("ruleDepthByCore"))
                            {
                                // Read once per connection, before its items are visited.
                                bool depthByCore = rpSource.GetValueBoolean();
                                //DepthByCore
                                customConnection?.Definition?.Items?.ForEachExt(item =>
                                {
                                    if (item != null)
                                    {
                                        if (item.TypeDefinition != null)
                                        {
                                            item.TypeDefinition.IsDepthDefinedByExternalSources = depthByCore;
                                            // DepthByLayer is set on JoinItemDefinition in both
                                            // branches, so the item's own definition and its join
                                            // definition get the same flag.
                                            item.JoinItemDefinition.DepthByLayer = depthByCore;
                                        }
                                        if (item.JoinItemDefinition?.TypeDefinition != null)
                                        {
                                            item.JoinItemDefinition.TypeDefinition.IsDepthDefinedByExternalSources = depthByCore;
                                            item.JoinItemDefinition.DepthByLayer = depthByCore;
                                        }
                                    }
                                });
                            }
                            if (name.Contains("ruleBeamType"))
                            {
                                //Type selection
                                customConnection?.Definition?.Items?.ForEachExt(item =>
                                {
                                    if (item != null)
                                    {
                                        if (item.TypeDefinition != null)
                                        {
                                            // The beam type row's ValueString is used directly as
                                            // the type UID.
                                            item.TypeDefinition.TypeUID = rpSource.ValueString;
                                        }
                                        if (item.JoinItemDefinition?.TypeDefinition != null)
                                        {
                                            item.JoinItemDefinition.TypeDefinition.TypeUID = rpSource.ValueString;
                                        }
                                    }
                                });
                            }
                            if (setReadOnly != null)
                            {
                                //Readonly
                                customConnection?.Definition?.Items?.ForEachExt(item =>
                                {
                                    if (item?.JoinItemDefinition != null)
                                    {
                                        // Enabled is the opposite of read-only, so true locks type
                                        // and depth-by-core editing in the join.
                                        item.JoinItemDefinition.IsTypeAndDepthByCoreEnabled = !(bool)setReadOnly;
                                    }
                                });
                            }
                        }
                    }
                }
            }
            catch
            {

            }

        }


        /// <summary>
        /// Sets IsTypeAndDepthByCoreEnabled to !readOnly on every item of every custom join row,
        /// without changing values.
        /// </summary>
        private static void SetReadOnlyForCustomConnection(ObservableCollectionEx<RuleParameterExtended> ruleParameters, bool readOnly)
        {
            try
            {
                foreach (RuleParameterExtended rp in ruleParameters.FindParameterStartingWith("customJoinRuleParameter"))
                {
                    CustomConnectionBase customConnection = rp?.ValueObject as CustomConnectionBase;
                    if (customConnection != null)
                    {

                        //CustomConnection
                        customConnection?.Definition?.Items?.ForEachExt(item =>
                        {
                            if (item?.JoinItemDefinition != null)
                            {
                                item.JoinItemDefinition.IsTypeAndDepthByCoreEnabled = !readOnly;
                            }
                        });
                    }
                }
            }
            catch
            {

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fixed tag; assignments are ignored and it is excluded from XML.
        /// </summary>
        [XmlIgnore]
        public string TAG { get => "CommonSettings"; set { } }
        public string DisplayName { get; set; }

        /// <summary>
        /// Starts as StudType.INVALID until a value is assigned.
        /// </summary>
        private StudType _studsType = StudType.INVALID;
        [XmlIgnore]
        public StudType StudsType
        {
            get => _studsType;
            set => _studsType = value;
        }
    }
}
