/*
 * Builds and reads back the editable settings for one stud group's framing member: material, beam
 * type, width, depth, depth-by-core and rotate-180. CreateRuleParametersBASE first stores the
 * document and beam cache, then hooks PropertyChangedMy to the collection and adds parameters
 * named GroupName plus a fixed suffix. UpdateFromRuleParametersBASE finds those parameters by name
 * and copies their values into the inherited properties. The three-argument PropertyChangedMy
 * reacts to edits of the beam type or depth-by-core. Failures are swallowed by empty catch blocks,
 * so a failing step leaves values unchanged instead of raising.
 */
#region Namespaces
using Ac.Mui;
using BelveTra.BimCore;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Wpf.UI.Implementations.TreeViews.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Xml.Serialization;
using static BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util.DefaultSettingsUtilities;
using static BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingBeamUtils;
using static BelveTra.Revit.FramingExtensions4D.Forms.RP.ObservableRuleParametersExtensions;
#endregion
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Every parameter this class creates or looks up is keyed by GroupName, so several instances
    /// can share one collection without clashing.
    /// </summary>
    public class StudGroupFrameInfoBase : CommonTypeInfoBase, IRuleParameterExtendedProvider, System.ComponentModel.INotifyPropertyChanged
    {
        public StudGroupFrameInfoBase() { }

        /// <summary>
        /// Keeps the given TotalFrame in the public, XML-ignored field _totalWallFrame.
        /// </summary>
        public StudGroupFrameInfoBase(TotalFrame totalWallFrame)
        {
            _totalWallFrame = totalWallFrame;
        }

        /// <summary>
        /// Set from the beamCache argument by InitOnCreateRuleParameters, so it is only populated
        /// after CreateRuleParametersBASE has run.
        /// </summary>
        private BeamTypesCahce _materialClassTypes;
        [XmlIgnore]
        public BeamTypesCahce MaterialClassTypes
        {
            get
            {
                return _materialClassTypes; ;
            }
            set { _materialClassTypes = value; }
        }

        private string materialName;

        public string MaterialName { get => materialName; set => materialName = value; }

        #region Parameters

        /// <summary>
        /// Adds the parameters in a fixed order: material, beam type, width, depth, depth-by-core,
        /// rotate-180. Because one try covers the whole body, an exception partway stops all later
        /// parameters from being added.
        /// </summary>
        public void CreateRuleParametersBASE(BelveTra.Revit.WPFStyles.ObservableCollections.ObservableCollectionEx<RuleParameterExtended> ruleParametersEX, Document doc, string lengthFormat, string groupIdent, BeamTypesCahce beamCache, TypesFilter typesFilter, ConfigurationType ct, string beamTypeCaption = "")
        {
            try
            {
                // Must run before the material loop below, which reads MaterialClassTypes.
                InitOnCreateRuleParameters(doc, beamCache);

                // In weak mode, the lambda lets the wrapper detach itself from
                // ruleParametersEX.PropertyChanged.
                if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
                {
                    ruleParametersEX.SetPropertyChangedEventHandler(Revit.WPFStyles.EventsHandlers.EventHandlerUtils.MakeWeakSpecial<System.ComponentModel.PropertyChangedEventHandler>(PropertyChangedMy, h => ruleParametersEX.PropertyChanged -= h));
                }
                else
                {
                    ruleParametersEX.SetPropertyChangedEventHandler(PropertyChangedMy);
                }

                RuleParameterExtended param = new RuleParameterExtended();
                param.IsVisible = GLOBAL_SETTINGS.MATERIAL_VISIBLE;
                param.ReadOnly = GLOBAL_SETTINGS.LOCK_MATERIAL;
                param.Group = GroupName;
                param.Name = GroupName + "ruleMaterial";
                param.Caption = groupIdent + Localization.GetString("globalCaptionMaterial");


                // The cache keys are material enum values. Value 0 is skipped, and each other
                // value is listed by its enum name, used as both key and shown text.
                foreach (var item in MaterialClassTypes.TypeUniqueIdToSymbolDataMapp.Keys)
                {
                    if ((int)item == 0)
                    {
                        continue;
                    }
                    string v = Enum.GetName(typeof(StructuralMaterialType), item);
                    param.AddKeyValue(v, v, "");
                }
                try
                {
                    // Selects the current material if it is listed, otherwise the first entry.
                    // With no entries First throws, the catch swallows it, and ValueString stays
                    // unset.
                    if (param.KeyValues.Any(x => x.Key == GetStrMaterialType().ToString())) { param.ValueString = GetStrMaterialType().ToString(); } else { param.ValueString = param.KeyValues.First().Key; }
                }
                catch { }

                param.SetDataType(typeof(string));
                ruleParametersEX.Add(param);

                RuleParameterExtended param1 = new RuleParameterExtended();
                param1.Group = GroupName;
                param1.Name = GroupName + "ruleBeamType";
                if (string.IsNullOrWhiteSpace(beamTypeCaption))
                {
                    param1.Caption = groupIdent + Localization.GetString("globalCaptionType");
                }
                else
                {
                    param1.Caption = groupIdent + beamTypeCaption;
                }
                // Pre-set before FillBeamTypes, then checked below against the types it actually
                // lists.
                param1.ValueString = TypeUID;
                // Fills param1's choices with beam types filtered by the current structural
                // material type and the family filter for this configuration type.
                DefaultSettingsUtilities.FillBeamTypes(doc, typesFilter, beamCache, GLOBAL_STATE.GetCurrentStructuralMaterialType(), param1, GLOBAL_STATE.GetFamilyFilter(doc, ct, false, false), ct, GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct, false), false, false);
                try
                {
                    // Keeps the stored type only if it survived the filter, otherwise falls back
                    // to the first listed type.
                    if (param1.KeyValues.Any(x => x.Key == TypeUID)) { param1.ValueString = TypeUID; } else { param1.ValueString = param1.KeyValues.FirstOrDefault().Key; }
                }
                catch { }
                param1.SetDataType(typeof(string));
                ruleParametersEX.Add(param1);

                // Symbol used below to read unit types for width and depth.
                var bif = ElementUtils.CollectorUtils.GetElement(doc, TypeUID) as FamilySymbol;

                // ==== save original size
                if (string.IsNullOrWhiteSpace(TypeUID) && Width == 0 && Depth == 0)
                {
                    bif = ElementUtils.CollectorUtils.GetElement(doc, param1.KeyValues.FirstOrDefault().Key) as FamilySymbol;
                    Width = GetB(bif);
                    Depth = GetH(bif);
                }


                ForgeTypeId typeUnitTypeW = bif.GetBParameterUnitType();
                ForgeTypeId typeUnitTypeD = bif.GetHParameterUnitType();

                // Width is always read-only, while depth stays editable unless locked below.
                RuleParameterExtended pwr1 = new RuleParameterExtended(doc, GroupName + "ruleWidth", groupIdent + Localization.GetString("ruleWidth"), typeUnitTypeW, Width, lengthFormat, true, false, GroupName);
                pwr1.ReadOnly = true;
                ruleParametersEX.Add(pwr1);
                ruleParametersEX.Add(new RuleParameterExtended(doc, GroupName + "ruleDepth", groupIdent + Localization.GetString("ruleDepth"), typeUnitTypeD, Depth, lengthFormat, true, false, GroupName));

                RuleParameterExtended param2 = new RuleParameterExtended();
                param2.IsVisible = true;
                param2.Group = GroupName;
                param2.Name = GroupName + "ruleDepthByCore";
                param2.Caption = groupIdent + Localization.GetString("globalCaptionDepthByCore");
                // Convert.ToString on a bool gives "True" or "False", which Convert.ToBoolean
                // reads back in UpdateFromRuleParametersBASE.
                param2.ValueString = Convert.ToString(UseCoreData);
                param2.SetDataType(typeof(System.Boolean));
                ruleParametersEX.Add(param2);

                RuleParameterExtended param3 = new RuleParameterExtended();
                param3.IsVisible = GLOBAL_SETTINGS.IsRotate180Visible();
                param3.ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD;
                param3.Group = GroupName;
                param3.Name = GroupName + "ruleRotate180";
                param3.Caption = groupIdent + Localization.GetString("globalCaptionRotate180");
                param3.ValueString = Convert.ToString(Rotate180);
                param3.SetDataType(typeof(System.Boolean));
                ruleParametersEX.Add(param3);

                // Depth is locked when it comes from core data, or when the global setting always
                // locks it.
                if (UseCoreData)
                {
                    try { ruleParametersEX.ToList().Find(x => x != null && x.Name == GroupName + "ruleDepth").ReadOnly = true; } catch { }
                }
                if (GLOBAL_SETTINGS.DEPTH_OF_BEAM_IS_ALWAYS_READONLY) { try { ruleParametersEX.First(x => x != null && x.Name == GroupName + "ruleDepth").ReadOnly = true; } catch { } }
            }
            catch { }

        }

        /// <summary>
        /// Stores state shared by the other methods: Doc and the beam cache used for the material
        /// list.
        /// </summary>
        protected void InitOnCreateRuleParameters(Document doc, BeamTypesCahce beamCache)
        {
            Doc = doc;
            MaterialClassTypes = beamCache;
        }

        /// <summary>
        /// Each value is read in its own try, so a missing or unparsable parameter leaves only that
        /// property unchanged.
        /// </summary>
        public virtual void UpdateFromRuleParametersBASE(BelveTra.Revit.WPFStyles.ObservableCollections.ObservableCollectionEx<RuleParameterExtended> ruleParametersEX, Document doc, bool updateParams = false)
        {
            try
            {
                RuleParameter param5 = ruleParametersEX.ToList().Find(x => x.Name == GroupName + "ruleDepthByCore" && x.Group == GroupName);
                UseCoreData = Convert.ToBoolean(param5.ValueString);
            }
            catch { }

            try
            {
                RuleParameter param1 = ruleParametersEX.ToList().Find(x => x.Name == GroupName + "ruleMaterial" && x.Group == GroupName);
                // Reverses the name produced in CreateRuleParametersBASE back to the enum's
                // integer. A name that fails Enum.Parse leaves MaterialClass as it was.
                MaterialClass = (int)Enum.Parse(typeof(StructuralMaterialType), ((RuleParameterExtended)param1).ValueString);

            }
            catch { }

            FamilySymbol beamType = null;
            try
            {
                RuleParameter param2 = ruleParametersEX.ToList().Find(x => x.Name == GroupName + "ruleBeamType" && x.Group == GroupName);
                if (param2 != null)
                {
                    string v = ((RuleParameterExtended)param2).ValueString;
                    TypeUID = v;
                    // UpdateTypeInfo is called after TypeUID is assigned so it works with the
                    // newly chosen type.
                    beamType = UpdateTypeInfo(doc);
                }

            }
            catch { }

            try
            {
                // Looked up by name only; the current Width and Depth are passed as the second
                // argument of the conversion call.
                Width = ruleParametersEX.First(x => x.Name == GroupName + "ruleWidth").GetLenghtValueDoubleFromDoubleOfFractional(doc, Width);
                Depth = ruleParametersEX.First(x => x.Name == GroupName + "ruleDepth").GetLenghtValueDoubleFromDoubleOfFractional(doc, Depth);
            }
            catch { }

            try
            {

                RuleParameter param4 = ruleParametersEX.ToList().Find(x => x.Name == GroupName + "ruleRotate180" && x.Group == GroupName);
                Rotate180 = ((RuleParameterExtended)param4).GetValueBoolean();
            }
            catch { }

            // Runs after every field has been read, whether or not the reads above succeeded.
            CommonTypeInfoBaseVM.UpdateParameterGroup(ruleParametersEX);
        }

        public void NotifyCollectionChangedEventHandler(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No-op handler registered on the collection by CreateRuleParametersBASE; subclasses can
        /// override it.
        /// </summary>
        public virtual void PropertyChangedMy(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles one edited parameter. It changes related parameters in the same collection
        /// rather than the stored fields, except for TypeUID.
        /// </summary>
        public void PropertyChangedMy(RuleParameterExtended rp, Document _doc, BelveTra.Revit.WPFStyles.ObservableCollections.ObservableCollectionEx<RuleParameterExtended> RuleParameters)
        {
            try
            {
                if (rp != null)
                {
                    if (rp.Name == GroupName + "ruleBeamType")
                    {
                        // The new type is stored before the lookup below, which uses TypeUID.
                        TypeUID = rp.ValueString;
                        UpdateTypeInfo(_doc);

                        FamilySymbol bif1 = ElementUtils.CollectorUtils.GetElement(_doc, TypeUID) as FamilySymbol;
                        if (bif1 != null)
                        {

                            // Width and depth display strings are recomputed from the new symbol's
                            // B and H, converted to visible units with each parameter's own unit
                            // type.
                            double b = GetB(bif1);
                            RuleParameterExtended pwr1 = RuleParameters.ToList().Find(x => x != null && x.Group == GroupName && x.Name == GroupName + "ruleWidth");
                            if (pwr1 != null)
                            {
                                pwr1.ValueString = MyUnit.ConvertFromApiToVisibleStringValue(b, _doc, bif1.GetBParameterUnitType(), false);
                            }

                            double h = GetH(bif1);
                            RuleParameterExtended pdr1 = RuleParameters.ToList().Find(x => x != null && x.Group == GroupName && x.Name == GroupName + "ruleDepth");
                            if (pdr1 != null)
                            {
                                pdr1.ValueString = MyUnit.ConvertFromApiToVisibleStringValue(h, _doc, bif1.GetHParameterUnitType(), false);
                            }

                            try
                            {
                                // If a parameter group view model is present, it is replaced by
                                // one built for the new symbol, set to null first and then to the
                                // new instance.
                                RuleParameterExtended rpG = RuleParameters.FindParameter("ruleParG");
                                if (rpG != null)
                                {
                                    ParameterGroupVM pgv = rpG.ValueObject as ParameterGroupVM;
                                    if (pgv != null)
                                    {
                                        ParameterGroupVM pgv1 = new ParameterGroupVM(bif1);
                                        if (pgv1 != null)
                                        {
                                            rpG.ValueObject = null;
                                            rpG.ValueObject = pgv1;
                                        }
                                    }
                                }
                            }
                            catch { }

                            try
                            {
                                if (PropertyChanged != null)
                                {
                                    // Raised with the collection as sender and null event args, so
                                    // handlers must not rely on a property name.
                                    PropertyChanged.Invoke(RuleParameters, null);
                                }
                            }
                            catch { }


                        }

                    }
                    else if (rp.Name == GroupName + "ruleDepthByCore")
                    {
                        // Depth's read-only state follows the checkbox unless the global setting
                        // forces it read-only.
                        if (!GLOBAL_SETTINGS.DEPTH_OF_BEAM_IS_ALWAYS_READONLY)
                        {
                            if (rp.GetValueBoolean())
                            {
                                RuleParameters.ToList().Find(x => x != null && x.Group == GroupName && x.Name == GroupName + "ruleDepth").ReadOnly = true;
                            }
                            else
                            {
                                RuleParameters.ToList().Find(x => x != null && x.Group == GroupName && x.Name == GroupName + "ruleDepth").ReadOnly = false;
                            }
                        }
                        else { RuleParameters.First(x => x != null && x.Group == GroupName && x.Name == GroupName + "ruleDepth").ReadOnly = true; }
                    }
                }
            }
            catch { }
        }

        #endregion RuleParameters

        #region Common Properties

        /// <summary>
        /// TAG mirrors GroupName and ignores assignments, so setting it has no effect.
        /// </summary>
        [XmlIgnore]
        public string TAG { get { return GroupName; } set { } }
        [XmlIgnore]
        public string DisplayName { get; set; }

        /// <summary>
        /// Starts as INVALID until a caller assigns a stud type.
        /// </summary>
        private StudType _studsType = StudType.INVALID;
        [XmlIgnore]
        public StudType StudsType { get { return _studsType; } set { _studsType = value; } }

        /// <summary>
        /// Holds the TotalFrame given to the constructor; XmlIgnore keeps it out of serialization.
        /// </summary>
        [XmlIgnore]
        public TotalFrame _totalWallFrame;

        #endregion Common Properties
    }
}
