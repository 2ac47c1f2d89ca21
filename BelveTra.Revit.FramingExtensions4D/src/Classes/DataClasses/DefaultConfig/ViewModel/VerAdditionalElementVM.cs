/*
 * Edits one vertical additional element of a default configuration as a list of rule parameters
 * and applies the edits to its AdditionalVerticalInfo. The constructor stores the info and the
 * lock callback and may wrap the types filter. CreateRuleParameters must run next: it sets _doc,
 * _isModify and _temp, and takes the parameter list from the AdditionalVerticalElementBlockVm it
 * builds. Until then, PropertyChangedMy and UpdateFromRuleParameters find _temp null. Static
 * helpers build single parameters (spacing, distance, number, offset, lock-to, insert direction),
 * and RuleLockToChanged keeps the insert direction consistent with the chosen lock.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.FilterTypes.ByUsage;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Prism.Events;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    public class VerAdditionalElementVM : CommonTypeInfoBaseVM, IRuleParameterExtendedProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Info object being edited; CreateRuleParameters passes it to the block view model and may
        /// set its group fields.
        /// </summary>
        AdditionalVerticalInfo _base;
        public AdditionalVerticalInfo _base1 { get => _base; set => _base = value; }
        /// <summary>
        /// Hides the base field; stays null until CreateRuleParameters sets it, and
        /// PropertyChangedMy passes it to the base handler.
        /// </summary>
        private new Document _doc;
        private BelveTra.Revit.WPFStyles.ObservableCollections.ObservableCollectionEx<RuleParameterExtended> _ruleParameters;
        /// <summary>
        /// Hides the base property; CreateRuleParameters sets it to whatever _temp.RuleParameters
        /// returns, replacing any earlier list.
        /// </summary>
        public new BelveTra.Revit.WPFStyles.ObservableCollections.ObservableCollectionEx<RuleParameterExtended> RuleParameters { get => _ruleParameters; set => _ruleParameters = value; }
        [XmlIgnore]
        public bool IsSteel = false;
        public new event PropertyChangedEventHandler PropertyChanged;
        [XmlIgnore]
        public PropertyChangedEventHandler PropertyChangedHandler;
        /// <summary>
        /// Block view model that builds and updates the parameters; null before
        /// CreateRuleParameters, so the null-conditional calls on it do nothing until then.
        /// </summary>
        private AdditionalVerticalElementBlockVm _temp;
        private bool _isModify;
        private StudType _studsType = StudType.VerAdditionalElementStud;

        /// <summary>
        /// The base class gets the filter chosen by InjectAdditionalFilterIfNeeded, so its
        /// _typesFilter, later handed to the block view model, may be the wrapped filter.
        /// </summary>
        public VerAdditionalElementVM(AdditionalVerticalInfo vertInfo, ConfigurationType ct, BelveTra.CommonControls.Filtering.Implementations.Persistance.TypesFilter typesFilter, Action<bool> lockToElementSettingChanged = null) :
            base(vertInfo, InjectAdditionalFilterIfNeeded(typesFilter, ct), ct)
        {
            _lockToElementSettingChanged = lockToElementSettingChanged;
            _base = vertInfo;
        }

        private static BelveTra.CommonControls.Filtering.Implementations.Persistance.TypesFilter InjectAdditionalFilterIfNeeded(BelveTra.CommonControls.Filtering.Implementations.Persistance.TypesFilter typesFilter, ConfigurationType ct)
        {

            // Siding and WoodLog configurations keep the given filter; any other configuration,
            // for example a non-siding wall, gets it wrapped so only types usable as studs pass.
            if (!(ConfigurationTypeUtils.IsSidingConfiguration(ct) || (ct == ConfigurationType.WoodLog)))
            {
                return new TypesFilterWithAdditionalFilter(typesFilter, FilterByUsage.OnlyStud, "FilterByUsage.OnlyStud");
            }
            else
                return typesFilter;

        }

        /// <summary>
        /// Called with true only when the lock-to choice becomes FromSelectedExternal, and with
        /// false for any other visible choice.
        /// </summary>
        private Action<bool> _lockToElementSettingChanged;

        public void CreateRuleParameters(Document doc, BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt,
            AdditionalElementType additionalElementType, IEventAggregator eventAggregator, bool isModify = false, bool showSelectStartOffsetElementButton = true)
        {
            _doc = doc;
            _isModify = isModify;
            // Only an element with no group yet becomes the first member of a fresh group; an
            // existing GroupUid keeps its numbering when parameters are rebuilt.
            if (string.IsNullOrWhiteSpace(_base.GroupUid))
            {
                _base.Number = 1;
                _base.NumberInGroup = 1;
                _base.GroupUid = Guid.NewGuid().ToString();
            }

            // Support studs get their own stud type; every other additional element type uses the
            // plain vertical stud type.
            StudType st = StudType.VerAdditionalElementStud;
            if (additionalElementType == AdditionalElementType.SupportStudVertical)
            {
                st = StudType.VerAdditionalElementSupportStud;
            }
            // The block view model edits the same _base instance, so changes it applies land on
            // the info held here.
            _temp = new AdditionalVerticalElementBlockVm(_base, additionalElementType, st, true, true, _typesFilter, _doc, null, false, eventAggregator);
            _temp.CreateCustomJoinRuleParameters(beamCache, ct, mt, false);

            RuleParameters = _temp.RuleParameters;

            // When the flag is true, the pick-element entry is appended after all parameters the
            // block view model created, so it is listed last.
            if (showSelectStartOffsetElementButton)
            {

                RuleParameters.Add(new RuleParameterExtendedWithCommand()
                {
                    Name = "pickElementToOffsetFrom",
                    Caption = FramingLocalizationUtils.GetString("globalCaptionSelectLineBasedElement"),
                    Command = new RelayCommandWithRS((param)=>{ }, (param)=> { return true; }),
                    CommandCaption = FramingLocalizationUtils.GetString("globalCaptionSelectLineBasedElement")
                });
            }
        }


        /// <summary>
        /// The length is created against doc, and the validator is held through a weak wrapper so
        /// the parameter does not keep the validator's target alive.
        /// </summary>
        public static RuleParameterExtended CreateSpacingParameter(Document doc, double spacing)
        {
            RuleParameterExtended res = RuleParameterExtended.CreateLength(doc, "ruleSpacing", Ac.Mui.Localization.GetString("globalCaptionArraySpacing"), spacing, string.Empty);
            res.ValidationCallback = new BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble);
            return res;
        }

        public static RuleParameterExtended CreateDistanceFromLockedParameter(double distanceFromLock, AdditionalElementType additionalElementType, Document doc)
        {
            string textCapital = Ac.Mui.Localization.GetString("globalCaptionDistanceFromLocked");
            // Support studs measure from the locked start, so they get the start-specific caption;
            // every other type gets the general one.
            if (additionalElementType == AdditionalElementType.SupportStudVertical)
            {
                textCapital = Ac.Mui.Localization.GetString("globalCaptionDistanceFromLockedStart");

            }

            RuleParameterExtended res = RuleParameterExtended.CreateLength(doc, "ruleDistanceFromLocked", textCapital, distanceFromLock, string.Empty);

            res.ValidationCallback = new BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble);
            return res;
        }
        /// <summary>
        /// The limit string uses the same format that PropertyChangedMy swaps between 100 and 500
        /// rows when rotation changes.
        /// </summary>
        public static RuleParameterExtended CreateNumberRule(int number)
        {
            RuleParameterExtended res = new RuleParameterExtended()
            {
                Name = "numberRule",
                Caption = Ac.Mui.Localization.GetString("globalCaptionNumber"),
                ValueString = Convert.ToString(number),
                ToolTipDescription = "maximum100;minimum1"
            };
            res.SetDataType(typeof(int));
            return res;
        }

        /// <summary>
        /// Has the shape of the Predicate&lt;MeasureDirection&gt; filter taken by
        /// CreateLockToParameter. Only when modifying an element already locked to start or end
        /// does it reject other directions; for example, with FromStart locked, a non-start,
        /// non-end direction returns false. Otherwise every direction is allowed.
        /// </summary>
        public bool WhenIsModifyAllowOnlySomePositions(MeasureDirection enu)
        {
            if (_isModify)
            {
                if (MeasureDirectionUtils.IsFromStartOrEnd(_base.Settings.LockToElementSettings.LockDirectionForm))
                {
                    return MeasureDirectionUtils.IsFromStartOrEnd(enu);
                }
            }
            return true;
        }

        public static RuleParameterExtended CreateOffsetParameter(Document doc, double offset)
        {
            string tooltip = "";
            RuleParameterExtended res = RuleParameterExtended.CreateLength(doc, "ruleOffset", Ac.Mui.Localization.GetString("globalCaptionDistanceSpacing"), offset, tooltip);

            res.ValidationCallback = new BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble);
            return res;
        }

        /// <summary>
        /// Keys are enum names and captions come from MeasureDirectionUtils. FromInsertedPoint is
        /// never offered, and the filter can drop more values; the selected value is still written
        /// even if the filter dropped it.
        /// </summary>
        public static RuleParameterExtended CreateLockToParameter(MeasureDirection selectedValue, Predicate<MeasureDirection> filter = null)
        {
            RuleParameterExtended res = new RuleParameterExtended()
            {
                Name = "ruleLockTo",
                Caption = Ac.Mui.Localization.GetString("globalCaptionLockVerticalTo")
            };
            if (filter == null)
            {
                filter = (x) => true;
            }

            foreach (MeasureDirection enu in Enum.GetValues(typeof(MeasureDirection)))
            {
                if (enu != MeasureDirection.FromInsertedPoint)
                {
                    if (filter(enu)) res.AddKeyValue(Enum.GetName(typeof(MeasureDirection), enu), MeasureDirectionUtils.GetCaption(enu), "");
                }
            }
            
            res.ValueString = Enum.GetName(typeof(MeasureDirection), selectedValue);
            res.SetDataType(typeof(string));
            return res;
        }

        /// <summary>
        /// Offers every InsertDirection, keyed by enum name and captioned with its description, so
        /// RuleLockToChanged can set the value by name.
        /// </summary>
        public static RuleParameterExtended CreateDirectionFromSelectedParameter(InsertDirection selectedValue)
        {
            RuleParameterExtended res = new RuleParameterExtended
            {
                Name = "ruleInsertFromDirection",
                Caption = FramingLocalizationUtils.GetString("globalCaptionInsertFromDirection")
            };
            foreach (InsertDirection enu in Enum.GetValues(typeof(InsertDirection)))
            {
                res.AddKeyValue(Enum.GetName(typeof(InsertDirection), enu), EnumHellper.GetDescription(enu), "");
            }
            res.ValueString = Enum.GetName(typeof(InsertDirection), selectedValue);
            res.SetDataType(typeof(string));

            return res;
        }

        /// <summary>
        /// Only forwards to the block view model; before CreateRuleParameters nothing happens.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc, bool updateParams = false)
        {
            _temp?.UpdateCustomJoinParameters();
        }

        /// <summary>
        /// Parses the ruleLockTo value back by enum name; a missing parameter or unknown name
        /// throws, which the caller PropertyChangedMy swallows.
        /// </summary>
        MeasureDirection GetLockDirectionFormValue()
        {
            return (MeasureDirection)(Enum.Parse(typeof(MeasureDirection), _ruleParameters.FindParameter("ruleLockTo").GetValueString()));
        }

        [XmlIgnore]
        public string TAG { get => "Nogging"; set { } }
        public string DisplayName { get; set; }

        [XmlIgnore]
        public new StudType StudsType { get => _studsType; set => _studsType = value; }

        public string GroupName { get=> _base.GroupName; set=> _base.GroupName = value; }

        private new bool _isVisible = true;
        [XmlIgnore]
        public new bool IsVisible { get => _isVisible; set => _isVisible = value; }

        /// <summary>
        /// Handles a parameter edit in three stages: the block view model first, then the shared
        /// base handling with the document and list, then the rotate and lock-to cases below. Any
        /// exception is swallowed, so a failed stage leaves later stages unrun without reporting.
        /// </summary>
        public new void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                _temp?.PropertyChangedMy(sender, e);
                var parExt = sender as RuleParameterExtended;


                if (parExt != null)
                {

                    base.PropertyChanged(parExt, _doc, RuleParameters);

                    if (parExt.Name == "ruleRotate90")
                    {
                        var pn = RuleParameters.FindParameter("numberRule");
                        if (pn != null)
                        {
                            // Rotated elements are counted in rows, allowing up to 500 instead of
                            // 100, and spacing becomes read only; turning rotation off restores
                            // the caption, the 100 limit and editable spacing.
                            if (parExt.GetValueBoolean())
                            {
                                pn.Caption = Ac.Mui.Localization.GetString("globalCaptionNumberOfRows");
                                pn.ToolTipDescription = "maximum500;minimum1";
                                try
                                {
                                    // If no spacing parameter exists, FirstOrDefault returns null
                                    // and the resulting exception is caught here, leaving the
                                    // caption change in place.
                                    RuleParameters.FirstOrDefault((x) => x.Name == "ruleSpacing").ReadOnly = true;
                                }
                                catch { }
                            }
                            else
                            {
                                pn.Caption = Ac.Mui.Localization.GetString("globalCaptionNumber");
                                pn.ToolTipDescription = "maximum100;minimum1";
                                try
                                {
                                    RuleParameters.FirstOrDefault((x) => x.Name == "ruleSpacing").ReadOnly = false;
                                }
                                catch { }
                            }
                        }
                    }
                    else if (parExt.Name == ("ruleLockTo"))
                    {
                        // Hidden lock-to parameters are ignored, so neither the callback nor the
                        // insert-direction update fires for them.
                        if (parExt.IsVisible)
                        {
                            var lockDirectionFormValue = GetLockDirectionFormValue();
                            _lockToElementSettingChanged?.Invoke(lockDirectionFormValue == MeasureDirection.FromSelectedExternal);
                            RuleLockToChanged(_ruleParameters, lockDirectionFormValue);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Static and list-based, so it can run on any parameter list that holds
        /// ruleInsertFromDirection, not only this instance's list.
        /// </summary>
        public static void RuleLockToChanged(BelveTra.Revit.WPFStyles.ObservableCollections.ObservableCollectionEx<RuleParameterExtended> ruleParameters, MeasureDirection lockDirectionFormValue)
        {
            try
            {
                // Insert direction is fixed while locked to start or end and editable for every
                // other lock direction.
                ruleParameters.SetReadOnlyForParameter("ruleInsertFromDirection", MeasureDirectionUtils.IsFromStartOrEnd(lockDirectionFormValue));
                if (MeasureDirectionUtils.IsFromStartOrEnd(lockDirectionFormValue))
                {
                    var tmp_par = ruleParameters.FindParameter("ruleInsertFromDirection");

                    // The value follows the lock: FromStart gives Right and FromEnd gives Left,
                    // written as the enum name to match the keys set in
                    // CreateDirectionFromSelectedParameter.
                    InsertDirection reverseVal = lockDirectionFormValue == MeasureDirection.FromStart ? InsertDirection.Right : InsertDirection.Left;
                    tmp_par.ValueString = reverseVal.ToString();
                }
            }
            catch
            {
            }
        }
    }
}
