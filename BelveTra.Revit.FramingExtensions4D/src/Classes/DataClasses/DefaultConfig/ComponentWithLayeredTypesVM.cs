/*
 * Builds the rows of a settings grid for framing components whose beam types are set per layer,
 * and keeps those rows in step. Each Add method creates one RuleParameterExtended, mostly from a
 * SerializedType layer, and appends it to the inherited _ruleParameters list, so rows appear in
 * the order the methods are called. The type row records its layer index in a map keyed by row
 * name. When that row later changes, BeamTypePropertyChanged reads the index to find the matching
 * width and depth rows, rewrites them from the chosen family symbol, and then forwards the event.
 * Two subclasses add an Init overload that also stores an opening or joined-opening config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Потомок с типами по слоям
    /// </summary>
    public class ComponentWithLayeredTypesVM: ComponentWithTypeVM
    {
        /// <summary>
        /// Maps a type row's full name to the layer index given when it was created. The row's
        /// ToolTipDescription is overwritten with "RevitStyle" once its combo box is filled, so
        /// this map is what keeps the index for BeamTypePropertyChanged.
        /// </summary>
        private readonly Dictionary<string, string> _typeRuleIndexByName = new Dictionary<string, string>();
        public ComponentWithLayeredTypesVM(TypesFilter typesFilter) : base(typesFilter)
        {
        }

        /// <summary>
        /// Outer listener (the settings window) told of every rule row change after the type rows
        /// have been handled, like the PropertyChangedHandler of the other settings view models.
        /// </summary>
        public System.ComponentModel.PropertyChangedEventHandler PropertyChangedHandler;

        /// <summary>
        /// Adds a boolean row showing the layer's Rotate180 flag, with visibility and read-only
        /// state taken from global settings. Its name is "ruleRotate180SerializedItem" plus the
        /// index, without the GroupName prefix the other rows carry.
        /// </summary>
        protected void AddBeamRotateRule(int index, string ruleCaption, SerializedType st, StructuralMaterialType mt)
        {
            var ruleBeamDepth = new RuleParameterExtended()
            {
                IsVisible = GLOBAL_SETTINGS.IsRotate180Visible(),
                ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD,
                Group = GroupName,
                Name = "ruleRotate180SerializedItem" + index,
                Caption = ComponentWithTypeVM.GroupIdent + ruleCaption,
                ValueString = Convert.ToString(st.Rotate180)
            };
            ruleBeamDepth.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleBeamDepth);
        }
        /// <summary>
        /// Adds a read-only length row for the layer depth, named GroupName plus ruleName, and
        /// returns it. BeamTypePropertyChanged finds it only if ruleName is "ruleDepth" plus the
        /// same index used for the type row.
        /// </summary>
        protected RuleParameterExtended AddBeamDepthRule(SerializedType st, string ruleName, string ruleCaption, ForgeTypeId ut)
        {
            var ruleBeamDepth = new RuleParameterExtended(this.dma, GroupName + ruleName,
                ComponentWithTypeVM.GroupIdent + ruleCaption, ut, st.Depth,
                ComponentWithTypeVM.LengthFormat, true, false, GroupName);
            ruleBeamDepth.ReadOnly = true;
            _ruleParameters.Add(ruleBeamDepth);
            return ruleBeamDepth;
        }

        /// <summary>
        /// Convenience overload that discards the row and returns only the first key of its
        /// KeyValues, or an empty string when there are none.
        /// </summary>
        protected string AddBeamTypeRule(string ruleName, string ruleCaption, SerializedType st, string index,
            StructuralMaterialType mt, TypesFilter typesFilter)
        {
            RuleParameterExtended ruleDefaultBeamType;
            AddBeamTypeRule(ruleName, ruleCaption, st, index, mt, out ruleDefaultBeamType, typesFilter);
            
            string type = "";
            if (ruleDefaultBeamType?.KeyValues != null && ruleDefaultBeamType.KeyValues.Any())
            {
                type = ruleDefaultBeamType.KeyValues.FirstOrDefault().Key;
            }

            return type;
        }
        /// <summary>
        /// Adds the beam type combo row for one layer. After the combo is filled with family
        /// symbols matching the filter, material and configuration, the layer's stored TypeUID is
        /// kept if the combo lists it. Otherwise the first key of
        /// GlobalBeams.TypeUniqueIdToSymbolDataMap is written back into st.TypeUID, so the
        /// serialized layer is changed as a side effect. For BeamTypePropertyChanged to react,
        /// ruleName must start with "ruleBeamType".
        /// </summary>
        protected string AddBeamTypeRule(string ruleName, string ruleCaption, SerializedType st, string index,
            StructuralMaterialType mt, out RuleParameterExtended ruleDefaultBeamType,
            TypesFilter typesFilter)
        {
            ruleDefaultBeamType = new RuleParameterExtended
            {
                Group = GroupName,
                Name = GroupName + ruleName,
                Caption = ComponentWithTypeVM.GroupIdent + ruleCaption,
                ValueString = st.TypeUID,
                ToolTipDescription = index,
                ComboBoxRevitVMDataContext = new CommonControls.UI.ItemsSelection.ComboBoxRevitVM()
            };
            // Recorded before the tooltip is replaced below; the key is the full row name,
            // matching rp.Name in BeamTypePropertyChanged.
            _typeRuleIndexByName[ruleDefaultBeamType.Name] = index;

            DefaultSettingsUtilities.FillBeamTypesWithFamilySymbols(dma,
                    typesFilter, GlobalBeams, mt, ruleDefaultBeamType,
                    GLOBAL_STATE.GetFamilyFilter(dma, ct, false, false),
                    ct, GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct, false), false, false);
            ruleDefaultBeamType.ToolTipDescription = "RevitStyle";

            {
                // Any failure while choosing or selecting the type is swallowed; the row is still
                // typed and added below with whatever ValueString it holds at that point.
                try
                {
                    string bt;
                    if (ruleDefaultBeamType.ComboBoxRevitVMDataContext.Items.Any(x => x.TypeUID == st.TypeUID))
                    {
                        bt = st.TypeUID;
                    }
                    else
                    {
                        // Falls back to the first cached type; if the cache is empty this is null
                        // and st.TypeUID becomes null.
                        var fir = GlobalBeams.TypeUniqueIdToSymbolDataMap.Keys.FirstOrDefault();
                        st.TypeUID = fir;
                        bt = st.TypeUID;
                    }

                    ruleDefaultBeamType.ValueString = bt;
                    ruleDefaultBeamType.ComboBoxRevitVMDataContext.SetSelectedItem(bt);
                }
                catch
                {
                }

                ruleDefaultBeamType.SetDataType(typeof(string));
                _ruleParameters.Add(ruleDefaultBeamType);
            }
            // The returned key is the first entry in KeyValues, not the selected type bt.
            string type = "";
            if (ruleDefaultBeamType.KeyValues != null && ruleDefaultBeamType.KeyValues.Any())
            {
                type = ruleDefaultBeamType.KeyValues.FirstOrDefault().Key;
            }

            return type;
        }


        protected RuleParameterExtended AddBeamWidthRule(SerializedType st, string ruleName, string ruleCaption, ForgeTypeId ut)
        {
            // Same as the depth row: read-only, named GroupName plus ruleName, and updated by
            // BeamTypePropertyChanged only if ruleName is "ruleWidth" plus the type row's index.
            var ruleBeamWidth = new RuleParameterExtended(this.dma, GroupName + ruleName,
                ComponentWithTypeVM.GroupIdent + ruleCaption, ut, st.Width,
                ComponentWithTypeVM.LengthFormat, true, false, GroupName);
            ruleBeamWidth.ReadOnly = true;
            _ruleParameters.Add(ruleBeamWidth);
            return ruleBeamWidth;
        }
        

        /// <summary>
        /// Ensures a layer has a type and dimensions, returning the symbol it used or null.
        /// Example: a blank TypeUID with width and depth both 0 loads the default symbol and copies
        /// its B and H, but leaves TypeUID blank. A blank TypeUID with a nonzero width sets TypeUID
        /// to the default first, then overwrites width and depth from that symbol.
        /// </summary>
        protected FamilySymbol FillTypeDimensions(SerializedType firstLayerOfType, string defaultTypeUid)
        {
            FamilySymbol fs = null;
            try
            {
                if (string.IsNullOrWhiteSpace(firstLayerOfType.TypeUID) &&
                    firstLayerOfType.Width == 0 && firstLayerOfType.Depth == 0)
                {
                    fs = CollectorUtils.GetElement(this.dma, defaultTypeUid) as FamilySymbol;
                    firstLayerOfType.Width = FramingBeamUtils.GetB(fs);
                    firstLayerOfType.Depth = FramingBeamUtils.GetH(fs);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(firstLayerOfType.TypeUID))
                    {
                        firstLayerOfType.TypeUID = defaultTypeUid;
                    }

                    try
                    {
                        fs = CollectorUtils.GetElement(this.dma, firstLayerOfType.TypeUID) as FamilySymbol;
                    }
                    catch
                    {
                    }

                    // If the symbol cannot be found, the stored width and depth are kept as they
                    // are.
                    if (fs != null)
                    {
                        firstLayerOfType.Width = FramingBeamUtils.GetB(fs);
                        firstLayerOfType.Depth = FramingBeamUtils.GetH(fs);
                    }
                }
            }
            catch
            {
            }
            return fs;
        }

        /// <summary>
        /// Adds a boolean row for IsDepthDefinedByExternalSources, named with GroupName,
        /// "ruleDepthByCore" and the index.
        /// </summary>
        protected RuleParameterExtended AddDepthByCoreRule(SerializedTypeByDepth st, int index)
        {
            var rp = new RuleParameterExtended()
            {
                IsVisible = true,
                Group = GroupName,
                Name = GroupName + "ruleDepthByCore" + index,
                Caption = ComponentWithTypeVM.GroupIdent + Ac.Mui.Localization.GetString("globalCaptionDepthByCore"),
                ValueString = Convert.ToString(st.IsDepthDefinedByExternalSources)
            };
            rp.SetDataType(typeof(bool));
            _ruleParameters.Add(rp);
            return rp;
        }

        /// <summary>
        /// Handler for rows held in this view model's own RuleParameters collection.
        /// </summary>
        protected void BeamTypePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.BeamTypePropertyChanged(sender, e, this.RuleParameters);
        }

        /// <summary>
        /// Overload that searches a caller-given row collection, for width and depth rows held
        /// outside this view model. Only type rows update dimensions; every other
        /// RuleParameterExtended sender is just forwarded to PropertyChangedHandler. All exceptions
        /// are swallowed, so a failed lookup leaves the rows unchanged.
        /// </summary>
        protected void BeamTypePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e, Revit.WPFStyles.ObservableCollections.ObservableCollectionEx<RuleParameterExtended> ruleParametersExternal)
        {
            try
            {
                if (sender is RuleParameterExtended rp)
                {
                    // A ValueString that does not resolve to a FamilySymbol leaves the dimension
                    // rows unchanged, though the event is still forwarded below.
                    if (rp.Name.StartsWith(GroupName + "ruleBeamType"))
                    {
                        if (CollectorUtils.GetElement(this.dma, rp.ValueString) is FamilySymbol typeSym)
                        {
                            double beamWidth = FramingBeamUtils.GetB(typeSym);
                            double beamDepth = FramingBeamUtils.GetH(typeSym);

                            // The width and depth rows are found by the layer index recorded
                            // for the type row, so that value must match the suffix used
                            // when those rows were named.
                            string suffix;
                            // Example: a type row named GroupName + "ruleBeamType2" and created
                            // with index "2" updates GroupName + "ruleWidth2" and GroupName +
                            // "ruleDepth2". Rows not added through AddBeamTypeRule fall back to
                            // their ToolTipDescription as the suffix.
                            if (!_typeRuleIndexByName.TryGetValue(rp.Name, out suffix))
                            {
                                suffix = rp.ToolTipDescription;
                            }
                            var ruleWidthName = "ruleWidth" + suffix;
                            // ToList searches a copy of the collection; null entries and rows of
                            // other groups are skipped.
                            var ruleWidthNew = ruleParametersExternal.ToList().Find((x) => x != null &&
                                x.Group == GroupName && x.Name == (GroupName + ruleWidthName));
                            if (ruleWidthNew != null)
                            {
                                // The symbol's dimensions are in internal API units and are shown
                                // in the document's display units for the B or H parameter.
                                ruleWidthNew.ValueString = MyUnit.ConvertFromApiToVisibleStringValue(beamWidth, dma,
                                    FramingBeamUtils.GetBParameterUnitType(typeSym));
                            }
                            var ruleDepthName = "ruleDepth" + suffix;
                            var ruleDepthNew = ruleParametersExternal.ToList().Find((x) => x != null &&
                                x.Group == GroupName && x.Name == (GroupName + ruleDepthName));
                            if (ruleDepthNew != null)
                            {
                                ruleDepthNew.ValueString = MyUnit.ConvertFromApiToVisibleStringValue(beamDepth, dma,
                                    FramingBeamUtils.GetHParameterUnitType(typeSym));
                            }
                        }
                    }
                    try
                    {
                        PropertyChangedHandler?.Invoke(sender, e);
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

    }

    /// <summary>
    /// Component view model for opening frames: Init stores the opening info, and AddMaterialRule
    /// adds a material choice row.
    /// </summary>
    public class OpenigComponentWithTypeVM : ComponentWithLayeredTypesVM
    {
        protected DefaultOpeningFrameInfoBase openingInfo;
        public OpenigComponentWithTypeVM(TypesFilter typesFilter) : base(typesFilter)
        {
        }

        /// <summary>
        /// Runs the base Init first, then keeps the opening info in the protected field.
        /// </summary>
        public void Init(Document doc, BeamTypesCahce beamCache, ConfigurationType ct,
            DefaultOpeningFrameInfoBase openingInfo)
        {
            Init(doc, beamCache, ct);
            this.openingInfo = openingInfo;
        }

        /// <summary>
        /// Adds a material combo row listing each material key present in
        /// GlobalBeams.TypeUniqueIdToSymbolDataMapp, skipping the key whose value is 0. Each entry
        /// uses the enum name as both key and caption.
        /// </summary>
        protected void AddMaterialRule(int material)
        {
            var rp = new RuleParameterExtended()
            {
                IsVisible = GLOBAL_SETTINGS.MATERIAL_VISIBLE,
                ReadOnly = GLOBAL_SETTINGS.LOCK_MATERIAL,
                Group = GroupName,
                Name = GroupName + "ruleMaterial",
                Caption = ComponentWithTypeVM.GroupIdent + Ac.Mui.Localization.GetString("globalCaptionMaterial")
            };

            foreach (var t in this.GlobalBeams.TypeUniqueIdToSymbolDataMapp.Keys)
            {
                if ((int)t != 0)
                {
                    string name = System.Enum.GetName(typeof(StructuralMaterialType), t);
                    rp.AddKeyValue(name, name, "");
                }
            }

            try
            {
                // Example: a material value of 99 that names no enum member turns into "99",
                // matches no key and selects the first listed material. With no keys at all, First
                // throws, the catch swallows it, and ValueString stays unset.
                var matType = (StructuralMaterialType)material;
                if (rp.KeyValues.Any((x) => x.Key == matType.ToString()))
                {
                    rp.ValueString = matType.ToString();
                }
                else
                {
                    rp.ValueString = rp.KeyValues.First().Key;
                }
            }
            catch
            {
            }

            rp.SetDataType(typeof(string));
            _ruleParameters.Add(rp);
        }
        
    }

    /// <summary>
    /// Потомок с соединениями
    /// </summary>
    public class JoinedOpenigComponentWithTypeVM : ComponentWithLayeredTypesVM
    {
        /// <summary>
        /// Joined opening config stored by Init after the base Init has run.
        /// </summary>
        protected BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.JoinedOpeningConfig joinedOpeningConfig;

        public JoinedOpenigComponentWithTypeVM(TypesFilter typesFilter) : base(typesFilter)
        {
        }

        public void Init(Document doc, BeamTypesCahce beamCache, ConfigurationType ct,
            BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.JoinedOpeningConfig joinedOpeningConfig)
        {
            Init(doc, beamCache, ct);
            this.joinedOpeningConfig = joinedOpeningConfig;
        }
    }

}
