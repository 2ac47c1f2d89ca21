/*
 * Holds the vertical-stud settings of a framing configuration and turns them into an editable list
 * of rule parameters and back. CreateRuleParameters must run first: it stores the document, builds
 * RuleParameters, wires change notifications to PropertyChangedMy and attaches Validate as the
 * validation callback for the length entries. UpdateFromRuleParameters later copies the edited
 * values back into the properties, so it relies on the collection built earlier. The stud block
 * comes from the lazily filled Block property and contributes its own rule parameters through a
 * CustomJoinVmBase.
 */
using Ac.Mui;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Block;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Prism.Events;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Its public read/write properties without XmlIgnore are the values XmlSerializer writes,
    /// while the rule-parameter collection and handlers are rebuilt each time CreateRuleParameters
    /// runs.
    /// </summary>
    public class VerticalStudsFrameInfo : StudGroupFrameInfoBase
    {
        /// <summary>
        /// Set only by CreateRuleParameters, and later read by PropertyChangedMy and the validation
        /// helpers, so those need that call to have happened first.
        /// </summary>
        private Document _doc;

        /// <summary>
        /// Called after the base change handling in PropertyChangedMy, with the same sender and
        /// arguments, and only when the sender is a RuleParameterExtended.
        /// </summary>
        [XmlIgnore]
        public PropertyChangedEventHandler PropertyChangedHandler;
        public VerticalStudsFrameInfo()
        {
            GroupName = "Vertical Studs";
            StudsType = StudType.VerticalStud;
        }

        private CustomConnectionBase _block;

        /// <summary>
        /// The getter fills the field on first read from FormOldSettingsMigrator.Migrate, given
        /// this instance, and caches the result; the setter stores any value, null included, so a
        /// later read runs the migration again.
        /// </summary>
        public CustomConnectionBase Block
        {
            get
            {
                if (_block == null)
                {
                    _block = FormOldSettingsMigrator.Migrate(this);
                }
                return _block;
            }
            set
            {
                _block = value;
            }
        }
        #region public fields

        public bool AddStuds { get; set; } = true;
        public bool AllignWithGrid { get; set; } = false;
        /// <summary>
        /// -1 marks "not set yet": CreateRuleParameters replaces it with DGL1 before building the
        /// SPACING entry.
        /// </summary>
        public double Spacing { get; set; } = -1;
        public double SPLM { get; set; } = 2.0;
        public double DGL1 { get; set; } = 2.0;
        public double DGR1 { get; set; } = 2.0;
        public bool SameStartEndOffset { get; set; } = false;
        public SpacingType StudSpacingType { get; set; } = SpacingType.Start;

        #endregion
        /// <summary>
        /// Re-entry guard: while the add-studs toggle changes ReadOnly flags, any PropertyChangedMy
        /// call that this triggers returns at once.
        /// </summary>
        private bool addStudsChanging = false;
        CustomJoinVmBase _studBlockVm;

        #region RuleParameters
        [XmlIgnore]
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters { get; set; }
        /// <summary>
        /// Rebuilds RuleParameters from scratch each call, so parameter objects from a previous
        /// call are no longer updated; the optional flag decides whether DGR1 stays editable and
        /// whether the calculated start and end values are shown.
        /// </summary>
        public void CreateRuleParameters(Document doc, string lengthFormat, string groupIdent,
                BeamTypesCahce beamCache, TypesFilter typesFilter, ConfigurationType ct, IEventAggregator eventAggregator, bool includeEndStudOffset = true)
        {
            _doc = doc;
            RuleParameters = new ObservableCollectionEx<RuleParameterExtended>();
            InitOnCreateRuleParameters(doc, beamCache);

            if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
            {
                // With weak events the handler is wrapped so it can detach itself from
                // RuleParameters.PropertyChanged.
                RuleParameters.SetPropertyChangedEventHandler(EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(PropertyChangedMy, h => RuleParameters.PropertyChanged -= h));
            }
            else
            {
                RuleParameters.SetPropertyChangedEventHandler(PropertyChangedMy);
            }

            var ruleAddStuds = RuleParameterExtended.CreateBooleanParameter("ruleAddStuds", groupIdent + 
                FramingLocalizationUtils.GetString("globalCaptionAddStuds"), AddStuds);
            RuleParameters.Add(ruleAddStuds);

            RuleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleAllignWithGrid", groupIdent + 
                FramingLocalizationUtils.GetString("globalCaptionAllignWithGrid"), AllignWithGrid, 
                ConfigurationTypeUtils.IsMainFrame(ct)));

            var ruleSPLM = RuleParameterExtended.CreateLength(doc, "SPLM", groupIdent + FramingLocalizationUtils.GetString("globalCaptionSPLM"), SPLM, lengthFormat);
            var ruleDGL1 = RuleParameterExtended.CreateLength(doc, "DGL1", groupIdent + Localization.GetString("globalCaptionDGL1"), DGL1, lengthFormat);

            // Example: a fresh instance has Spacing -1 and DGL1 2.0, so SPACING starts at 2.0.
            if (Spacing == -1)
            {
                Spacing = DGL1;
            }
            // SPACING reuses the DGL1 caption and starts hidden, so the user edits it only through
            // the spacing view model.
            var ruleSPACING = RuleParameterExtended.CreateLength(doc, "SPACING", groupIdent + Localization.GetString("globalCaptionDGL1"), Spacing, lengthFormat);
            var ruleDGR1 = RuleParameterExtended.CreateLength(doc, "DGR1", groupIdent + Localization.GetString("globalCaptionDGR1"), DGR1, lengthFormat);
            RuleParameters.Add(ruleSPLM);
            RuleParameters.Add(ruleDGL1);
            ruleSPACING.IsVisible = false;
            RuleParameters.Add(ruleSPACING);

            if (includeEndStudOffset)
            {
                RuleParameters.Add(ruleDGR1);
            }
            else
            {
                // This branch hides DGL1 and locks DGR1, though the three hide statements below
                // hide DGL1, DGR1 and SPACING in both branches anyway.
                ruleDGR1.ReadOnly = true;
                ruleDGL1.IsVisible = false;
                RuleParameters.Add(ruleDGR1);
            }

            ruleDGR1.IsVisible = false;
            ruleDGL1.IsVisible = false;
            ruleSPACING.IsVisible = false;

            RuleParameterExtended ruleStudSpacingVm = new RuleParameterExtended();
            // The view model receives the very parameter objects added to RuleParameters, so edits
            // made through it change the collection entries directly.
            var vm = new VerticalSpacingVM();
            vm.RuleDGL1 = ruleDGL1;
            vm.RuleSPACING = ruleSPACING;
            vm.RuleSPLM = ruleSPLM;
            vm.RuleDGR1 = ruleDGR1;
            vm.RuleStudSpacingVm = ruleStudSpacingVm;
            vm.StudSpacingType = StudSpacingType;
            vm.FormDefaultConfig = !includeEndStudOffset;

            var ruleCalculatedDGL1 = new RuleParameterExtended();
            ruleCalculatedDGL1.IsVisible = false;
            ruleCalculatedDGL1.Name = "ruleCalculatedDGL1";
            ruleCalculatedDGL1.Caption = "ruleCalculatedDGL1";
            // Copies only the current text; later edits to DGL1 do not reach this entry from here.
            ruleCalculatedDGL1.ValueString = ruleDGL1.ValueString;
            ruleCalculatedDGL1.SetDataType(typeof(string));
            var ruleCalculatedDGR1 = new RuleParameterExtended();
            ruleCalculatedDGR1.IsVisible = false;
            ruleCalculatedDGR1.Name = "ruleCalculatedDGR1";
            ruleCalculatedDGR1.Caption = "ruleCalculatedDGR1";
            if (includeEndStudOffset)
            {
                ruleCalculatedDGR1.ValueString = ruleDGR1.ValueString;
            }
            else
            {
                // Without the end-stud offset the calculated end value starts empty.
                ruleCalculatedDGR1.ValueString = "";
            }
            ruleCalculatedDGR1.SetDataType(typeof(string));

            vm.RuleCalculatedDGL1 = ruleCalculatedDGL1;
            vm.RuleCalculatedDGR1 = ruleCalculatedDGR1;

            ruleStudSpacingVm.IsVisible = false;
            ruleStudSpacingVm.Name = "ruleStudSpacingVM";
            ruleStudSpacingVm.Caption = groupIdent + Localization.GetString("globalCaptionSameStartEndStudOffset");
            ruleStudSpacingVm.ValueString = "ruleStudSpacingVM";
            ruleStudSpacingVm.SetDataType(typeof(VerticalSpacingVM));
            // Carried as a hidden entry so that UpdateFromRuleParameters can find the view model
            // again by the name ruleStudSpacingVM.
            ruleStudSpacingVm.ValueObject = vm;

            RuleParameters.Add(ruleStudSpacingVm);

            if (includeEndStudOffset)
            {
                vm.RuleCalculatedDGL1.IsVisible = true;
                vm.RuleCalculatedDGR1.IsVisible = true;
            }

            // Set here regardless of the flag, but the PropertyChangedMy call at the end sets
            // ReadOnly to the opposite of AddStuds, so DGR1 ends up editable whenever AddStuds is
            // true.
            ruleDGR1.ReadOnly = true;
            // One shared delegate serves all four length entries; Validate tells them apart by
            // name.
            var wf = new WeakFunc<Document, RuleParameterExtended, string>(Validate);
            ruleSPLM.ValidationCallback = wf;
            ruleDGL1.ValidationCallback = wf;
            ruleDGR1.ValidationCallback = wf;
            ruleSPACING.ValidationCallback = wf;

            // Reading Block here may run the migration on first use.
            _studBlockVm = new CustomJoinVmBase(Block, false, StudType.VerticalStud, false, typesFilter, _doc, false, eventAggregator,
                FrameOpeningType.StandardOpening, WallJoinType.T);
            _studBlockVm.CreateCustomJoinRuleParameters(beamCache, ct, GLOBAL_STATE.GetCurrentStructuralMaterialType(), false);
            RuleParameters.AddRange(_studBlockVm.RuleParameters);

            // Simulates a change of the add-studs entry so the read-only states match the stored
            // AddStuds value from the start.
            PropertyChangedMy(ruleAddStuds, null);
        }

        /// <summary>
        /// Values are applied one after another, and the outer catch swallows any failure, so an
        /// exception keeps the fields assigned before it and leaves the rest unchanged.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            try
            {
                AddStuds = RuleParameters.UpdateBoolean("ruleAddStuds", AddStuds);
                AllignWithGrid = RuleParameters.UpdateBoolean("ruleAllignWithGrid", AllignWithGrid);
                DGL1 = RuleParameters.UpdateDoubleLength("DGL1", doc, DGL1);
                SPLM = RuleParameters.UpdateDoubleLength("SPLM", doc, SPLM);

                Spacing = RuleParameters.UpdateDoubleLength("SPACING", doc, Spacing);
                DGR1 = RuleParameters.UpdateDoubleLength("DGR1", doc, DGR1);
                // The stored Spacing is checked against SPLM and 1.5 × Width, and the fallback
                // resets Spacing. For example, with Width 0.5 and Spacing 0.6, 0.6 <
                // 0.75, so Spacing becomes SPLM.
                if (!IsDGL1Valid(Spacing))
                {
                    Spacing = SPLM;
                }

                // ruleSameStartEnd and ruleRotate90 are not added by CreateRuleParameters here, so
                // they are looked up by name in the collection as it stands.
                SameStartEndOffset = RuleParameters.UpdateBoolean("ruleSameStartEnd", SameStartEndOffset);
                Rotate90 = RuleParameters.UpdateBoolean("ruleRotate90", Rotate90);

                try
                {
                    // If the entry is missing or holds something other than a VerticalSpacingVM,
                    // the inner catch keeps the previous StudSpacingType.
                    StudSpacingType = (RuleParameters.FindParameter("ruleStudSpacingVM").ValueObject as VerticalSpacingVM).StudSpacingType;
                }
                catch
                { }

                _studBlockVm?.UpdateCustomJoinParameters();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the base handling and the external handler for every rule change; the add-studs
        /// entry additionally locks or unlocks all spacing-related entries.
        /// </summary>
        public override void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            if (addStudsChanging)
            {
                return;
            }

            RuleParameterExtended rule = sender as RuleParameterExtended;
            if (rule != null)
            {
                // Calls the base overload, which takes the document and collection explicitly.
                PropertyChangedMy(rule, _doc, RuleParameters);
                PropertyChangedHandler?.Invoke(sender, e);
                try
                {
                    if (rule.Name == "ruleAddStuds")
                    {
                        try
                        {
                            addStudsChanging = true;
                            bool addStuds = rule.GetValueBoolean();

                            var names = new List<string>()
                            {
                               "DGL1","SPLM","SPACING","DGR1","ruleStudSpacingVM"
                            };
                            foreach (RuleParameterExtended r in RuleParameters)
                            {
                                if (names.Contains(r.Name))
                                {
                                    // FlipReadOnly always leaves ReadOnly equal to !addStuds, so
                                    // entries reached twice, such as ruleStudSpacingVM here and
                                    // below, end in the same state.
                                    FlipReadOnly(r,addStuds);
                                }
                            }
                            // Matched by substring, so the first entry whose name contains
                            // ruleRotate180 is used; if none exists, FlipReadOnly ignores null.
                            var ra2 = RuleParameters.FirstOrDefault(x => x.Name.Contains("ruleRotate180"));
                            FlipReadOnly(ra2,addStuds);

                            var vsp = RuleParameters.FirstOrDefault(x => x.Name == "ruleStudSpacingVM");
                            if (vsp != null && vsp.ValueObject != null)
                            {
                                FlipReadOnly(vsp,addStuds);
                                var vm = vsp.ValueObject as VerticalSpacingVM;
                                FlipReadOnly(vm.RuleDGL1, addStuds);
                                FlipReadOnly(vm.RuleSPACING, addStuds);
                                FlipReadOnly(vm.RuleSPLM, addStuds);
                                FlipReadOnly(vm.RuleDGR1, addStuds);
                                FlipReadOnly(vm.RuleStudSpacingVm, addStuds);
                                FlipReadOnly(vm.RuleCalculatedDGL1, addStuds);
                                FlipReadOnly(vm.RuleCalculatedDGR1,addStuds);
                            }

                        }
                        finally
                        {
                            addStudsChanging = false;
                        }

                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sets ReadOnly to !addStuds: with addStuds true and ReadOnly true it flips to false, and
        /// with ReadOnly already false nothing changes.
        /// </summary>
        private void FlipReadOnly(RuleParameterExtended r, bool addStuds)
        {
            try
            {
                if (r != null)
                {
                    if (r.ReadOnly == addStuds)
                        r.ReadOnly = !r.ReadOnly;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null when the value is accepted or the name has no case; DGL1 and DGR1 therefore
        /// always pass, and any exception, such as a missing SPACING entry, also yields null.
        /// </summary>
        public string Validate(Document doc, RuleParameterExtended rp)
        {
            string error = null;
            try
            {
                switch (rp.Name)
                {
                    case "SPLM":
                        ValidateDouble(doc, rp, out error);
                        if (error == null)
                        {
                            // A valid new SPLM moves the upper limit for SPACING, so SPACING is
                            // checked again.
                            ReValidateDGL1();
                        }
                        break;

                    case "SPACING":
                        ValidateDGL1(doc, rp, out error);
                        break;

                    // The width entry's name is the group caption followed by ruleWidth; a width
                    // change moves SPACING's lower limit, so SPACING is rechecked and the width
                    // itself gets no error.
                    case "Vertical StudsruleWidth":
                        ReValidateDGL1();
                        break;

                }
            }
            catch
            { }

            return error;
        }

        private void ReValidateDGL1()
        {
            var rp1 = RuleParameters.ToList().Find((x) => x.Name == "SPACING");
            // Assigning the text to itself makes the ValueString setter run again with the new
            // SPLM or width in place, without changing the value.
            rp1.ValueString = rp1.ValueString;
        }

        /// <summary>
        /// Both bounds are checked in turn, and the lower-bound message overwrites the upper-bound
        /// one if both fail; the return value and the out parameter are the same string.
        /// </summary>
        private string ValidateDGL1(Document doc, RuleParameterExtended rp, out string error)
        {
            error = null;
            double value = ValidateDouble(doc, rp, out error);
            if (error == null)
            {
                var splmP = RuleParameters.ToList().Find((x) => x.Name == "SPLM");
                var splm = splmP.GetLenghtValueDoubleFromDoubleOfFractional(_doc, 0);

                double stud_splm = splm;
                // The limit here is SPLM scaled by AllowedSpacingCoef, whereas IsDGL1Valid
                // compares against SPLM itself.
                stud_splm = CommonFrameInfo.AllowedSpacingCoef * splm;

                if (!DoubleUtilities.IsLessOrEqual(value, stud_splm))
                {
                    error = string.Format(Localization.GetString("globalMessageValueLesserThan"),
                        Localization.GetString("globalCaptionDGL1"), FramingLocalizationUtils.GetString("globalCaptionSPLM"));
                }

                double framingW = Width;
                // Example: Width 0.5 gives a minimum of 0.75, so 0.6 is rejected.
                if (value < (1.5 * framingW))
                {
                    error = string.Format(Localization.GetString("globalMessageValueGreatherThan"),
                       Localization.GetString("globalCaptionDGL1"), "1.5 * " + Localization.GetString("globalCaptionWallWidth"));
                }
            }
            return error;
        }

        /// <summary>
        /// Valid means Width × 1.5 ≤ dgl1 ≤ SPLM; with Width 0.5 and SPLM 2.0, 0.8 passes while 2.1
        /// fails.
        /// </summary>
        private bool IsDGL1Valid(double dgl1)
        {
            if (dgl1 > SPLM)
                return false;

            if (dgl1 < (1.5 * Width))
                return false;
            return true;
        }

        /// <summary>
        /// Returns the parsed length, or the sentinel when parsing fails, and reads through _doc
        /// rather than the doc argument.
        /// </summary>
        private double ValidateDouble(Document doc, RuleParameterExtended rp, out string error)
        {
            error = null;
            double failValue = -9.912399e+06;
            double value = rp.GetLenghtValueDoubleFromDoubleOfFractional(_doc, failValue);
            if (DoubleUtilities.IsDoublesEqual(value, failValue))
            {
                error = Localization.GetString("messageEnterNumericValue");
            }

            // The sentinel is itself negative, so an unparsable entry also reaches this branch and
            // ends with the positive-number message.
            if (value < 0)
            {
                error = Localization.GetString("messageEnterPossitiveNumericValue");
            }
            return value;
        }  
        
        /// <summary>
        /// Goes through the Block getter, so it may trigger the migration, and picks the first
        /// symbol matching the given layer width.
        /// </summary>
        public FamilySymbol GetDefaultSymbol(Document doc, double currentLayerWidth)
        {
            return Block.Definition.GetFirstSymbol(doc, currentLayerWidth);
        }
        #endregion
    }
}
