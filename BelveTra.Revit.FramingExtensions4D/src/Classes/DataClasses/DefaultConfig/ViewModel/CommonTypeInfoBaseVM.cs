/*
 * Builds and reads back a list of editable RuleParameterExtended rows for one CommonTypeInfoBase:
 * a material row, a family-type row, width and depth rows, and optional depth-by-core,
 * extend-ends, rotation and type-preview rows. CreateRuleParameters fills the list from the
 * wrapped object and the Revit document. PropertyChanged reacts to single edits by refreshing
 * dependent rows. UpdateFromRuleParameters and UpdateFromRotateRuleParameters copy values back
 * into the object. All of these find rows by name (group name plus a fixed suffix), so the reading
 * methods only work on a list built first and with the same explicit group name. The wrapped
 * object, the types filter and the configuration type are set once in the constructor and shared
 * by every call.
 */
using Ac.Mui;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// View-model wrapper that turns a CommonTypeInfoBase into UI rule rows and writes edited rows
    /// back into that same instance, so every change made here lands directly on the wrapped
    /// object.
    /// </summary>
    public class CommonTypeInfoBaseVM
    {
        /// <summary>
        /// Backing store for MaterialClassTypes. Each call to the main CreateRuleParameters
        /// overload replaces it with the cache passed in, before the material and type rows are
        /// filled from it.
        /// </summary>
        private BeamTypesCahce _materialClassTypes;

        /// <summary>
        /// Reset to a one-element list holding the wrapped object at the start of each
        /// CreateRuleParameters call.
        /// </summary>
        [XmlIgnore]
        public List<object> TypeProviders { get; set; }


        [XmlIgnore]
        public BeamTypesCahce MaterialClassTypes
        {
            get { return _materialClassTypes; }
            set { _materialClassTypes = value; }
        }

        private CommonTypeInfoBase _base;

        /// <summary>
        /// Public delegate field, invoked only after a beam-type change resolves to a family
        /// symbol. It receives the whole row collection as sender and null as the event arguments.
        /// </summary>
        [XmlIgnore]
        public PropertyChangedEventHandler PropertyChangedHandler2;

        /// <summary>
        /// Handed unchanged to FillBeamTypesWithFamilySymbols to decide which family symbols the
        /// type combo offers.
        /// </summary>
        protected TypesFilter _typesFilter;

        /// <summary>
        /// Configuration type fixed at construction and passed to the type filling. It is separate
        /// from the ct arguments that some methods take per call.
        /// </summary>
        private ConfigurationType _ct;
        /// <summary>
        /// Only stores its arguments and builds no rows. Call CreateRuleParameters before any
        /// update or change handler, because those expect the named rows to exist already.
        /// </summary>
        public CommonTypeInfoBaseVM(CommonTypeInfoBase commonTypeInfoBase,
            TypesFilter typesFilter,
            ConfigurationType ct)
        {
            _ct = ct;
            _typesFilter = typesFilter;
            _base = commonTypeInfoBase;
        }

        /// <summary>
        /// The form the vertical-holes rows call. Types are always listed and stored by UniqueId
        /// here, and the further switches are off in that caller, so only the strict type filter
        /// is handed on.
        /// </summary>
        public void CreateRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParametersEX, Document doc, string lengthFormat, BeamTypesCahce beamCache, List<string> typeFilter,
            bool useTypeUIDInsteadOfTypeName, bool updateLengthParamaterAsNewStyle, bool useTypeFilterStrict, Family family,
            bool strictLengthForDetail, bool requiredFunding, bool changed_frame_GROUP)
        {
            // Forwards only the row list, document, length format, cache, type filter and strict
            // flag. Every other option takes its default, so the depth-by-core row starts hidden,
            // no rotated-stud label is added and the stored type is still reselected because
            // fillBeamTypes defaults to true.
            CreateRuleParameters(ruleParametersEX, doc, lengthFormat, beamCache, typeFilter, useTypeFilterStrict: useTypeFilterStrict);
        }

        public void CreateRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParametersEX, Document doc, string lengthFormat, BeamTypesCahce beamCache, List<string> typeFilter,
            bool depthByCoreVisible = false, bool includeRotatdedStud = false, bool useTypeFilterStrict = false,
            string explicitGroupName = null, bool fillBeamTypes = true, bool useExplicitGroup = false,
            bool fillAllBeamsByMaterial = false, bool isNonRotatedStud = true, bool allowMetalAndWoodPlusFilter = false)
        {
            // Rows are appended in this order: optional label, material, type, width, depth,
            // depth-by-core. An exception at any step is swallowed, which leaves the rows added so
            // far in the list and skips the rest.
            try
            {
                TypeProviders = new List<object>() { _base };

                // An explicit group name changes only the row-name prefix. The Group property of
                // the rows keeps _base.GroupName unless useExplicitGroup also writes the explicit
                // name into the object, and only then does the depth-by-core row get added.
                var isDifferentGroupName = false;
                var groupName = _base.GroupName;
                if (!string.IsNullOrWhiteSpace(explicitGroupName))
                {
                    groupName = explicitGroupName;
                    isDifferentGroupName = true;

                    if (useExplicitGroup)
                    {
                        _base.GroupName = groupName;
                        isDifferentGroupName = false;
                    }
                }

                // Must be set before the fill calls below, which read the cache through this
                // property.
                MaterialClassTypes = beamCache;
                if (includeRotatdedStud)
                {
                    // Caption-only label row without a Group. It is visible only when the
                    // depth-by-core option is hidden, and its name is prefixed so several groups
                    // can share one list.
                    var rLabel = new RuleParameterExtended
                    {
                        IsVisible = !depthByCoreVisible,
                        Name = groupName + "ruleEmpty",
                        Caption = "",
                    };
                    rLabel.SetDataType(typeof(Label));
                    rLabel.ValueString = "  " + FramingLocalizationUtils.GetString("globalCaptionRotatedStud", "") + ":";

                    // The non-rotated caption replaces the rotated one only when the explicit
                    // group is applied and isNonRotatedStud is true, which is its default.
                    if (useExplicitGroup & isNonRotatedStud)
                    {
                        rLabel.ValueString = "  " + FramingLocalizationUtils.GetString("globalCaptionNonRotatedStud", "") + ":";
                    }

                    ruleParametersEX.Add(rLabel);
                }

                RuleParameterExtended ruleMaterial = new RuleParameterExtended()
                {
                    IsVisible = GLOBAL_SETTINGS.MATERIAL_VISIBLE,
                    ReadOnly = GLOBAL_SETTINGS.LOCK_MATERIAL,
                    Group = _base.GroupName,
                    Name = groupName + "ruleMaterial",
                    Caption = Localization.GetString("globalCaptionMaterial"),
                };

                // Fills the material row's choices and value from the cache and the current
                // structural material type. It is typed as string, so UpdateFromRuleParameters
                // later parses its ValueString back to a StructuralMaterialType name.
                DefaultSettingsUtilities.FillMaterialClass(ruleMaterial,
                    MaterialClassTypes,
                    GLOBAL_STATE.GetCurrentStructuralMaterialType());

                ruleMaterial.SetDataType(typeof(string));
                ruleParametersEX.Add(ruleMaterial);


                // Starts with the stored TypeUID as its value and an empty combo view-model that
                // the next call populates.
                RuleParameterExtended ruleTypes = new RuleParameterExtended()
                {
                    Group = _base.GroupName,
                    Name = groupName + "ruleBeamType",
                    Caption = Localization.GetString("globalCaptionType"),
                    ValueString = _base.TypeUID,
                    ComboBoxRevitVMDataContext = new ComboBoxRevitVM()
                };

                // Populates the type combo and KeyValues with family symbols matching the filters.
                // fillAllBeamsByMaterial and allowMetalAndWoodPlusFilter widen the candidate set,
                // and useTypeFilterStrict tightens it.
                DefaultSettingsUtilities.FillBeamTypesWithFamilySymbols(doc,
                                                                        _typesFilter,
                                                                        MaterialClassTypes,
                                                                        GLOBAL_STATE.GetCurrentStructuralMaterialType(),
                                                                        ruleTypes,
                                                                        typeFilter,
                                                                        _ct,
                                                                        useTypeFilterStrict,
                                                                        fillAllBeamsByMaterial,
                                                                        allowMetalAndWoodPlusFilter);

                ruleTypes.ToolTipDescription = "RevitStyle";

                if (fillBeamTypes)
                {
                    try
                    {
                        string uid;
                        // Keeps the stored type if the combo offers it, otherwise picks the first
                        // item that has a TypeUID. For example, with stored "A" and items [null,
                        // "B", "C"] the selection becomes "B". With no usable item, FirstOrDefault
                        // gives null, the access throws, and the empty catch leaves ValueString at
                        // the stored TypeUID.
                        if (ruleTypes.ComboBoxRevitVMDataContext.Items.Any(x => x.TypeUID == _base.TypeUID))
                        {
                            uid = _base.TypeUID;
                        }
                        else
                        {
                            uid = ruleTypes.ComboBoxRevitVMDataContext.Items.FirstOrDefault(x => x.TypeUID != null)
                                .TypeUID;
                        }

                        ruleTypes.ValueString = uid;

                        // Value and combo selection are set to the same UID so that the displayed
                        // item and the value read back later agree.
                        ruleTypes.ComboBoxRevitVMDataContext.SetSelectedItem(uid);
                    }
                    catch
                    {
                    }
                }

                ruleTypes.SetDataType(typeof(string));
                ruleParametersEX.Add(ruleTypes);

                // A brand-new entry, with no type and zero width and depth, is seeded from the
                // first KeyValues entry's B and H values. If that key does not resolve to a
                // FamilySymbol, the outer catch ends row creation here.
                if (string.IsNullOrWhiteSpace(_base.TypeUID) && _base.Width.IsZero() && _base.Depth.IsZero())
                {
                    var element = CollectorUtils.GetElement(doc,
                                        ruleTypes.KeyValues.FirstOrDefault()
                                        .Key) as FamilySymbol;
                    _base.Width = element.GetB();
                    _base.Depth = element.GetH();
                }

                // The symbol behind the chosen type supplies the unit types: typeUID holds the
                // unit type of the B parameter, used for the width row, and wUnit that of H, used
                // for the depth row.
                var fs = CollectorUtils.GetElement(doc, ruleTypes.ValueString) as FamilySymbol;

                var typeUID = fs.GetBParameterUnitType();
                var wUnit = fs.GetHParameterUnitType();

                // Width is display-only and always read-only. It is refreshed from the symbol's B
                // value when the type changes in PropertyChanged.
                var rUleWidth = new RuleParameterExtended(doc, groupName + "ruleWidth",
                    Localization.GetString("ruleWidth"),
                    typeUID, _base.Width, lengthFormat, true, false, _base.GroupName)
                {
                    ReadOnly = true
                };
                ruleParametersEX.Add(rUleWidth);

                // Depth is also created read-only. PropertyChanged can unlock it when
                // depth-by-core is cleared and the global always-read-only flag is off.
                var rUleDepth = new RuleParameterExtended(doc, groupName + "ruleDepth",
                    Localization.GetString("ruleDepth"),
                    wUnit,
                    _base.Depth, lengthFormat, true, false, _base.GroupName)
                {
                    ReadOnly = true
                };
                ruleParametersEX.Add(rUleDepth);

                // Only the depth row gets a validator, wrapped in a WeakFunc; the width row has
                // none.
                rUleDepth.ValidationCallback = new WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDoubleValuePossitive);

                // The depth-by-core row is skipped when the explicit group name was only used as a
                // prefix. This keeps such a group from holding a second checkbox bound to the same
                // UseCoreData.
                if (!isDifferentGroupName)
                {
                    var rUleUseCutBack = new RuleParameterExtended()
                    {
                        Group = _base.GroupName,
                        Name = groupName + "ruleDepthByCore",
                        Caption = Localization.GetString("globalCaptionDepthByCore"),
                        ValueString = Convert.ToString(_base.UseCoreData)
                    };
                    rUleUseCutBack.SetDataType(typeof(bool));
                    ruleParametersEX.Add(rUleUseCutBack);

                    rUleUseCutBack.IsVisible = depthByCoreVisible;

                    try
                    {
                        var ruleConfigType = ruleParametersEX.FirstOrDefault(x => x.Name == "ruleConfigurationType");
                        if (ruleConfigType != null)
                        {
                            var ct =
                               (ConfigurationType)Enum.Parse(
                                   typeof(ConfigurationType),
                                   ruleConfigType.GetValueString());

                            if (ct == ConfigurationType.Wood)
                            {
                                rUleUseCutBack.ReadOnly = false;
                            }
                        }
                    }
                    catch { }



                    // This line sets the final editability: the checkbox is locked for wood
                    // configurations of the wrapped object unless the global setting unlocks it
                    // for all.
                    rUleUseCutBack.ReadOnly = _base.IsWoodConfiguration() && !GLOBAL_SETTINGS.DEPTH_BY_CORE_IS_NOT_READONLY_FORALL;
                    rUleUseCutBack.IsVisible = true;

                    // Both the core-data flag and the global always-read-only setting keep depth
                    // locked at creation.
                    if (_base.UseCoreData)
                    {
                        try
                        {
                            rUleDepth.ReadOnly = true;
                        }
                        catch
                        {
                        }
                    }

                    if (GLOBAL_SETTINGS.DEPTH_OF_BEAM_IS_ALWAYS_READONLY)
                    {
                        try
                        {
                            rUleDepth.ReadOnly = true;
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// The row name groupName + "rpExtendEnds" is the one UpdateFromRuleParameters reads back.
        /// The row is returned, not added, so the caller places it in the list.
        /// </summary>
        public RuleParameterExtended CreateExtendEndsParameter(string groupName, bool extendEndsEnabled)
        {

            var ruleParameter = RuleParameterExtended.CreateBooleanParameter(groupName + "rpExtendEnds",
                FramingLocalizationUtils.GetString("globalCaptionExtendEnds"),
                _base.ExtendEnds);

            ruleParameter.IsVisible = extendEndsEnabled;
            ruleParameter.ToolTipDescription = "BooleanDataTemplateGreen";

            return ruleParameter;
        }

        /// <summary>
        /// Adds the preview row only when type preview is enabled for the given configuration. Any
        /// failure, such as the stored type not resolving, is swallowed and adds nothing.
        /// </summary>
        public void CreateTypePreviewRuleParameter(ObservableCollectionEx<RuleParameterExtended> ruleParametersEX, Document doc, ConfigurationType ct)
        {
            try
            {
                if (GLOBAL_SETTINGS.IsTypePreviewVsible(ct))
                {

                    // The preview view-model is built from the element of the currently stored
                    // TypeUID, so it shows whatever type the object held when the rows were
                    // created.
                    var vm = new ParameterGroupVM(CollectorUtils.GetElement(doc, _base.TypeUID));

                    // The name "ruleParG" carries no group prefix, so a list holds one preview
                    // row. PropertyChanged finds it by that fixed name.
                    var ruleParG = new RuleParameterExtended()
                    {
                        IsVisible = GLOBAL_SETTINGS.IsTypePreviewVsible(ct),
                        Name = "ruleParG",
                        Caption = "",
                        ValueString = "ruleParG"
                    };
                    ruleParG.SetDataType(typeof(ParameterGroupVM));
                    ruleParG.ValueObject = vm;
                    ruleParametersEX.Add(ruleParG);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies edited row values back into the wrapped object. Each field sits in its own try,
        /// so a missing or unparsable row leaves only that field at its previous value.
        /// </summary>
        public void UpdateFromRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParametersEX,
            Document doc,
            bool updateParams = false,
            string explicitGroupName = null)
        {
            try
            {
                var groupName = _base.GroupName;
                if (!string.IsNullOrWhiteSpace(explicitGroupName))
                {
                    groupName = explicitGroupName;
                }

                // A missing extend-ends row is expected to leave the current value in place, since
                // that value is passed in as the default.
                _base.ExtendEnds = ruleParametersEX.UpdateBoolean(groupName + "rpExtendEnds", _base.ExtendEnds);


                try
                {
                    // Matched by prefixed name and by Group equal to _base.GroupName. If no row
                    // matches, the null access throws inside this try and UseCoreData is
                    // unchanged.
                    var ruleDepthByCore = ruleParametersEX.ToList()
                                .Find(x => x.Name == groupName + "ruleDepthByCore"
                                        && x.Group == _base.GroupName);
                    _base.UseCoreData = Convert.ToBoolean(ruleDepthByCore.ValueString);
                }
                catch
                {
                }

                try
                {
                    var ruleMaterial = ruleParametersEX.ToList().Find(x => x.Name == groupName + "ruleMaterial"
                                       && x.Group == _base.GroupName);
                    // The material row's text must be a StructuralMaterialType member name. It is
                    // stored as the enum's integer value, so for example "Steel" becomes
                    // (int)StructuralMaterialType.Steel.
                    _base.MaterialClass = (int)(StructuralMaterialType)Enum.Parse(typeof(StructuralMaterialType), ruleMaterial.ValueString);
                }
                catch
                {
                }

                FamilySymbol typeInfo = null;
                try
                {
                    // The type row is required to exist before TypeUID is overwritten, so an
                    // absent row keeps the old type. UpdateTypeInfo is then called with the new
                    // TypeUID already in place.
                    var ruleBeamType = ruleParametersEX.ToList().Find(x => x.Name == groupName + "ruleBeamType"
                        && x.Group == _base.GroupName);
                    if (ruleBeamType != null)
                    {
                        _base.TypeUID = ruleBeamType.ValueString;
                        typeInfo = _base.UpdateTypeInfo(doc);
                    }
                }
                catch
                {
                }

                try
                {
                    // Width and depth rows are found by name alone, without a group check, and the
                    // current value is passed along with each. A missing width row throws before
                    // depth is read, so both keep their values.
                    _base.Width = ruleParametersEX.ToList().Find(x => x.Name == groupName + "ruleWidth").GetLenghtValueDoubleFromDoubleOfFractional(doc, _base.Width);

                    _base.Depth = ruleParametersEX.ToList().Find(x => x.Name == groupName + "ruleDepth").GetLenghtValueDoubleFromDoubleOfFractional(doc, _base.Depth);
                }
                catch
                {
                }

                UpdateParameterGroup(ruleParametersEX);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The rotation rows carry no group prefix in their names and are matched by Group instead.
        /// This matches how CreateRotate90Parameter and CreateRotate180Parameter set Group to
        /// _base.GroupName. A missing row leaves that rotation flag as it was.
        /// </summary>
        public void UpdateFromRotateRuleParameters(ObservableCollectionEx<RuleParameterExtended> ruleParameters)
        {
            var groupName = _base.GroupName;

            try
            {
                _base.Rotate90 =
                        ruleParameters.ToList().Find(x => x.Name == "ruleRotate90" && x.Group == groupName)
                            .GetValueBoolean();
            }
            catch { }

            try
            {
                _base.Rotate180 =
                            ruleParameters.ToList().Find(x => x.Name == "ruleRotate180" && x.Group == groupName)
                                .GetValueBoolean();
            }
            catch
            {
            }
        }

        public static void UpdateParameterGroup(ObservableCollectionEx<RuleParameterExtended> ruleParametersEX)
        {
            try
            {
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reacts to one edited row, chosen by its name. Type changes refresh width, depth and the
        /// preview; depth-by-core toggles the depth lock; configuration changes lock the checkbox
        /// or force steel material. Any exception is swallowed, leaving the rows as far as they
        /// got.
        /// </summary>
        public void PropertyChanged(RuleParameterExtended rp,
                Document doc,
            ObservableCollectionEx<RuleParameterExtended> ruleParameters,
            string explicitGroupName = null
            )
        {
            try
            {
                if (rp != null)
                {
                    var groupName = _base.GroupName;
                    if (!string.IsNullOrWhiteSpace(explicitGroupName))
                    {
                        groupName = explicitGroupName;
                    }

                    if (rp.Name == groupName + "ruleBeamType")
                    {
                        // The new type goes into the wrapped object immediately, not only on the
                        // next UpdateFromRuleParameters call, so later lookups in this method see
                        // it.
                        _base.TypeUID = rp.ValueString;
                        _base.UpdateTypeInfo(doc);

                        var fs = CollectorUtils.GetElement(doc, _base.TypeUID) as FamilySymbol;

                        if (fs != null)
                        {
                            var w = fs.GetB();
                            // Prefers a width row of this group and falls back to any row with the
                            // prefixed name. The fallback covers rows whose Group differs from the
                            // prefix, as happens when an explicit group name was only used as a
                            // prefix.
                            var ruleWidth = ruleParameters.ToList()
                                .Find(x => x != null
                                           && x.Group == groupName
                                           && x.Name == groupName + "ruleWidth");

                            if (ruleWidth == null)
                            {
                                ruleWidth = ruleParameters.ToList()
                                    .Find(x => x != null
                                               && x.Name == groupName + "ruleWidth");
                            }

                            if (ruleWidth != null)
                            {
                                // The API value is converted to display text using the B
                                // parameter's unit type, so the read-only width shows in the
                                // document's units.
                                ruleWidth.ValueString = MyUnit.ConvertFromApiToVisibleStringValue(w, doc, fs.GetBParameterUnitType(), false, null);
                            }

                            var h = fs.GetH();
                            var ruleDepth = ruleParameters.ToList()
                                .Find(x => x != null
                                           && x.Group == groupName
                                           && x.Name == groupName + "ruleDepth");

                            if (ruleDepth == null)
                            {
                                ruleDepth = ruleParameters.ToList()
                                    .Find(x => x != null
                                               && x.Name == groupName + "ruleDepth");
                            }

                            if (ruleDepth != null)
                            {
                                ruleDepth.ValueString = MyUnit.ConvertFromApiToVisibleStringValue(h, doc, fs.GetHParameterUnitType(), false, null);
                            }

                            try
                            {
                                // The preview row is swapped only if it already holds a
                                // ParameterGroupVM. The value is cleared to null and then set to a
                                // view-model built from the newly selected symbol.
                                var rParG = ruleParameters.FirstOrDefault(x => x.Name == "ruleParG");
                                if (rParG != null)
                                {
                                    var vm = rParG.ValueObject as ParameterGroupVM;
                                    if (vm != null)
                                    {
                                        var updatedVM = new ParameterGroupVM(fs);
                                        if (updatedVM != null)
                                        {
                                            ruleParameters.First(x => x.Name == "ruleParG").ValueObject = null;
                                            ruleParameters.First(x => x.Name == "ruleParG").ValueObject = updatedVM;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }

                            if (PropertyChangedHandler2 != null)
                            {
                                PropertyChangedHandler2(ruleParameters, null);
                            }
                        }
                    }
                    else if (rp.Name == groupName + "ruleDepthByCore")
                    {
                        // With the global always-read-only flag off, depth is editable exactly
                        // when depth-by-core is unchecked. With the flag on, depth stays locked
                        // either way. A missing depth row throws, and the outer catch swallows it.
                        if (GLOBAL_SETTINGS.DEPTH_OF_BEAM_IS_ALWAYS_READONLY == false)
                        {
                            if (rp.GetValueBoolean())
                            {
                                ruleParameters.ToList().Find(x => x != null && x.Group == groupName
                                    && x.Name == groupName + "ruleDepth").ReadOnly = true;
                            }
                            else
                            {
                                ruleParameters.ToList().Find(x => x != null && x.Group == groupName
                                    && x.Name == groupName + "ruleDepth").ReadOnly = false;
                            }
                        }
                        else
                        {
                            ruleParameters.ToList().Find(x => x != null && x.Group == groupName
                                    && x.Name == groupName + "ruleDepth").ReadOnly = true;
                        }
                    }
                    else if (rp.Name == "ruleConfigurationType")
                    {
                        try
                        {
                            // "ruleConfigurationType" is not group-prefixed. Wood locks the
                            // depth-by-core checkbox and any other type unlocks it. If the group
                            // has no depth-by-core row, First throws and the material is not
                            // touched either.
                            var depthByCore = ruleParameters.First(x => x.Name == groupName + "ruleDepthByCore");
                            var ct =
                               (ConfigurationType)Enum.Parse(
                                   typeof(ConfigurationType),
                                   rp.GetValueString());

                            if (ct == ConfigurationType.Wood)
                            {
                                depthByCore.ReadOnly = true;
                            }
                            else
                            {
                                depthByCore.ReadOnly = false;
                            }

                            var mat = ruleParameters.First(x => x.Name == groupName + "ruleMaterial");
                            if (mat != null)
                            {
                                // Only Steel forces the material row's value; other configurations
                                // leave the material as chosen.
                                if (ct == ConfigurationType.Steel)
                                {
                                    mat.ValueString = StructuralMaterialType.Steel.ToString();
                                }
                            }


                        }
                        catch
                        {
                        }
                    }

                    // Runs for any row whose name ends in ruleBeamType, whatever its prefix, and
                    // keeps the combo selection in step with the value after the branches above.
                    if (rp.Name.EndsWith("ruleBeamType"))
                    {
                        rp.ComboBoxRevitVMDataContext.SetSelectedItem(rp.ValueString);
                    }
                }
            }
            catch
            {
            }
        }

        public RuleParameterExtended CreateRotate90Parameter(ConfigurationType ct)
        {
            var rPp = new RuleParameterExtended();
            // Locked only when the wood read-only setting is on and ct is not the enum's zero
            // value. The row name has no group prefix and relies on Group to tell groups apart.
            rPp.ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD && ct != 0;
            rPp.Group = _base.GroupName;
            rPp.Name = "ruleRotate90";
            rPp.Caption = Localization.GetString("globalCaptionRotate90");
            rPp.ValueString = Convert.ToString(_base.Rotate90);
            rPp.SetDataType(typeof(bool));

            return rPp;
        }

        public RuleParameterExtended CreateRotate180Parameter()
        {
            // Unlike the 90° row, the lock here follows the global setting alone, whatever the
            // configuration, and visibility comes from a global check.
            var rPp = new RuleParameterExtended();
            rPp.IsVisible = GLOBAL_SETTINGS.IsRotate180Visible();
            rPp.ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD;
            rPp.Group = _base.GroupName;
            rPp.Name = "ruleRotate180";
            rPp.Caption = Localization.GetString("globalCaptionRotate180");
            rPp.ValueString = Convert.ToString(_base.Rotate180);
            rPp.SetDataType(typeof(bool));

            return rPp;
        }
    }
}
