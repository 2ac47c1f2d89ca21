/*
 * Presents the settings of one VerticalHolesInfo as an editable list of RuleParameterExtended
 * entries, keeps lock and visibility rules among those entries, and writes edited values back into
 * the same info. The constructor stores the info and picks the stud type. CreateRuleParameters
 * then adjusts the info, builds the list, attaches PropertyChangedMy to it and runs that handler
 * twice to set the starting locks. Changes reported by the list go to PropertyChangedMy, which
 * runs the base handler, applies the local rules (calling SetReadOnly for the ruleCutHoles switch)
 * and forwards the change to PropertyChangedHandler. UpdateFromRuleParameters reads values back by
 * parameter name, so the name strings must match across creation, handlers, SetReadOnly and
 * write-back.
 */
using Ac.Mui;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.CommonControls.UI.ItemsSelection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.Clases.DialogBox;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// The base class receives the info, the types filter and the configuration type in its
    /// constructor. It supplies _typesFilter, the shared CreateRuleParameters builder, the shared
    /// UpdateFromRuleParameters write-back and the four-argument PropertyChanged method used below.
    /// </summary>
    public class VerticalHolesElementVM : CommonTypeInfoBaseVM, IRuleParameterExtendedProvider, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// The tag is fixed. The empty setter lets serialization assign it without changing it.
        /// </summary>
        [XmlIgnore]
        public new string TAG {
            // Because the property is declared with new, code that reads TAG through a
            // CommonTypeInfoBaseVM reference gets the base member, not this constant.
            get => "VerHoleElement";
            set { }
        }

        /// <summary>
        /// Filled from the constructor's dispalyName argument. It carries no XmlIgnore, so unlike
        /// TAG, StudsType and IsVisible, XmlSerializer writes and reads it.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Defaults to VerHoleElement, which is what the parameterless constructor leaves in place.
        /// The value decides which InsertLocation options are offered, several captions, and the
        /// visibility of the cover, pad, both-sides and nested-plates parameters.
        /// </summary>
        private StudType _studsType = StudType.VerHoleElement;
        [XmlIgnore]
        public StudType StudsType {
            get => _studsType;
            set => _studsType = value;
        }
        /// <summary>
        /// Reads and writes go straight to the stored info, which must be set first.
        /// </summary>
        public string GroupName { get => _base.GroupName; set => _base.GroupName = value; }

        /// <summary>
        /// Every parameter is read from this object and written back into it. CreateRuleParameters
        /// also changes it before any edit, through the two FixOpenClosed calls and
        /// UpdateNoneByOnOff, so building the list alone can alter the stored values.
        /// </summary>
        private VerticalHolesInfo _base;
        /// <summary>
        /// This public accessor, with no XmlIgnore, is how XmlSerializer reads and writes the
        /// stored info. After the parameterless constructor it is also the only way to set _base.
        /// </summary>
        public VerticalHolesInfo _base1 { get => _base; set => _base = value; }

        /// <summary>
        /// Null until CreateRuleParameters runs. Each later call replaces it with a new collection.
        /// </summary>
        private ObservableCollectionEx<RuleParameterExtended> _ruleParameters;
        /// <summary>
        /// The setter only swaps the reference. A collection assigned here does not get
        /// PropertyChangedMy attached, so the lock rules apply only to lists built by
        /// CreateRuleParameters.
        /// </summary>
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters {
            get {
                return _ruleParameters;
            }
            set {
                _ruleParameters = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A public field, not an event. It is invoked at the end of PropertyChangedMy with the
        /// changed RuleParameterExtended as sender, not this view model. The null-conditional call
        /// makes it optional.
        /// </summary>
        [XmlIgnore]
        public PropertyChangedEventHandler PropertyChangedHandler;
        /// <summary>
        /// Captured in CreateRuleParameters and handed to base.PropertyChanged for each change. It
        /// stays null until the first build.
        /// </summary>
        private Document _doc;

        /// <summary>
        /// Starts true. The XmlIgnore on IsVisible means a deserialized instance is visible again,
        /// whatever the value was before.
        /// </summary>
        private bool _isVisible = true;
        [XmlIgnore]
        public bool IsVisible {
            get => _isVisible;
            set => _isVisible = value;
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless constructor, as XmlSerializer needs. _base stays null until _base1 is set,
        /// so GroupName throws until then.
        /// </summary>
        public VerticalHolesElementVM() : base(null, null, ConfigurationType.NONE) { }

        /// <summary>
        /// Example: with isDetail true and isDetailsOnStud false, the stud type becomes
        /// DetailsOnHorizontal. That type switches several captions to the insert-on wording and
        /// narrows the InsertLocation lists through IsValid.
        /// </summary>
        public VerticalHolesElementVM(VerticalHolesInfo vertHolesInfo
            , ConfigurationType ct
            , bool isDetail
            , bool isDetailsOnStud
            , string dispalyName
            , TypesFilter typesFilter)
            : base(vertHolesInfo, typesFilter, ct)
        {
            DisplayName = dispalyName;
            _base = vertHolesInfo;
            // isDetailsOnStud is checked second, so it wins when both flags are true. With neither
            // flag set the type stays VerHoleElement.
            if (isDetail)
            {
                _studsType = StudType.DetailsOnHorizontal;
            }

            if (isDetailsOnStud)
            {
                _studsType = StudType.DetailsOnStud;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Rebuilds the whole parameter list from the stored info and replaces any earlier list. It
        /// also keeps doc for later handler calls. It must run before UpdateFromRuleParameters,
        /// PropertyChangedMy or SetReadOnly, which all read _ruleParameters.
        /// </summary>
        public void CreateRuleParameters(Document doc
            , string lengthFormat, BeamTypesCahce globalHoles
            , ConfigurationType ct)
        {
            // Both fix-ups run on the stored info before any of its values are copied into a
            // parameter below. Moving them later would show unadjusted values.
            InsertLocationUtils.FixOpenClosed(_base, _studsType);
            OffsetFromTypeUtils.FixOpenClosed(_base);


            // A new empty list is passed to the shared builder on each call. Nothing later in this
            // method reads it.
            List<String> zalomaty = new List<string>();
            // Stored before the list is built, so the closing PropertyChangedMy calls already pass
            // this document to base.PropertyChanged.
            _doc = doc;
            // Every parameter below goes into this new list. Lookups use First, Find or
            // FindParameter, which stop at the first match, so each Name must occur only once for
            // write-back and locking to hit the intended entry.
            _ruleParameters = new ObservableCollectionEx<RuleParameterExtended>();
            if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
            {
                // The weak variant is handed a detach action that removes the handler from the
                // collection's PropertyChanged. The non-weak branch subscribes this instance
                // directly.
                _ruleParameters.SetPropertyChangedEventHandler(EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(PropertyChangedMy, h => _ruleParameters.PropertyChanged -= h));
            }
            else
            {
                _ruleParameters.SetPropertyChangedEventHandler(PropertyChangedMy);
            }
            // The stored info is adjusted before it is read. UpdateFromRuleParameters calls the
            // counterpart UpdateOnOffByNone after writing back. A throw here leaves the stored
            // values as they are.
            try { _base.UpdateNoneByOnOff(); } catch { }

            // The shared parameters are created first. The ruleBeamType and ruleDepthByCore
            // lookups that follow need them to exist already.
            CreateRuleParameters(_ruleParameters, doc, lengthFormat, globalHoles, zalomaty, useTypeUIDInsteadOfTypeName: true, updateLengthParamaterAsNewStyle: false, GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct), family: null, strictLengthForDetail: false, requiredFunding: false, changed_frame_GROUP: false);
            // The depth-by-core parameter name carries the group name as a prefix. It is shown
            // only for wood configurations.
            try { _ruleParameters.SetVisibilityForParameter(_base.GroupName + "ruleDepthByCore", _base.IsWoodConfiguration()); } catch { }
            // The whole beam-type setup shares one try. If filling the combo box fails, the list
            // simply has no selected beam type, and the parameters built after this block are
            // still added.
            try
            {
                // The name carries the same group-name prefix as ruleDepthByCore. The null check
                // lets a list in which the shared builder made no such parameter skip this block.
                var ruleBeamType = _ruleParameters.FindParameter(_base.GroupName + "ruleBeamType");
                if (ruleBeamType != null)
                {
                    // A new combo box view model is set each time, so the items filled next
                    // replace anything the shared builder attached.
                    ruleBeamType.ComboBoxRevitVMDataContext = new ComboBoxRevitVM();

                    // Types are filled by UID rather than by name (useTypeUIDInsteadOfTypeName:
                    // true), which is why the selection below compares TypeUID values. The
                    // material type of the stored info and the family restriction for ct narrow
                    // the list.
                    DefaultSettingsUtilities.FillBeamTypesWithFamilySymbols(doc, _typesFilter, globalHoles, _base.GetStrMaterialType(),
                        ruleBeamType, new List<string>(), ct, GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct), useTypeUIDInsteadOfTypeName: true, checkExists: false);


                    try
                    {
                        // The stored TypeUID is kept only if the filled combo box offers it.
                        // Otherwise the first item with a non-null TypeUID is chosen. If there is
                        // no such item, FirstOrDefault returns null and reading TypeUID throws.
                        // The catch then leaves ValueString and the selection unset.
                        ruleBeamType.ValueString = (ruleBeamType.ComboBoxRevitVMDataContext.Items.Any(x => x.TypeUID == _base.TypeUID) ? _base.TypeUID : ruleBeamType.ComboBoxRevitVMDataContext.Items.FirstOrDefault(x => x.TypeUID != null).TypeUID);
                        // Example: stored TypeUID "A", items with TypeUIDs null, "B" and "C". "A"
                        // is not offered, so ValueString becomes "B", and SetSelectedItem marks
                        // the "B" item in the combo box so the two agree.
                        ruleBeamType.ComboBoxRevitVMDataContext.SetSelectedItem(ruleBeamType.ValueString);
                    }
                    catch { }
                }
            }
            catch { }
            // The main switch for this view model. Convert.ToString on a bool gives "True" or
            // "False", the same text GetValueBoolean reads back. It is kept in a local because the
            // closing PropertyChangedMy pass receives it.
            var ruleCutHoles = new RuleParameterExtended
            {
                Name = "ruleCutHoles",
                Caption = Localization.GetString("globalCaptionInsertDetails"),
                ValueString = Convert.ToString(_base.CutHoles)
            };
            ruleCutHoles.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleCutHoles);
            // This name has no rule prefix. UpdateBoolean and SetReadOnly look it up by exactly
            // this string. It is always visible.
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("AddDetailsOnlyIfVerticalElementHasLeftRight",
               caption: Localization.GetString("globalCaptionIfStudsAreLeftOrRight"),
               value: _base.AddDetailsOnlyIfVerticalElementHasLeftRight,
               isVisible: true));
            var ruleUseAddDetailsCommand = new RuleParameterExtended
            {
                Name = "ruleUseAddDetailsCommand",
                Caption = Localization.GetString("globalCaptionUseAddDetailsCommand"),
                ValueString = Convert.ToString(_base.UseAddDetailsCommand)
            };
            // Hidden, but still written back and locked together with ruleCutHoles like the
            // visible options.
            ruleUseAddDetailsCommand.IsVisible = false;
            ruleUseAddDetailsCommand.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleUseAddDetailsCommand);

            // Locked and unlocked with ruleCutHoles through SetReadOnlyForParameter, and written
            // back to FlipWorkPlane.
            var ruleFlipWorkPlane = new RuleParameterExtended
            {
                Name = "ruleFlipWorkPlane",
                Caption = Localization.GetString("globalCaptionFlipWorkPlane"),
                ValueString = Convert.ToString(_base.FlipWorkPlane)
            };
            ruleFlipWorkPlane.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleFlipWorkPlane);

            // Locked at creation only when ROTATE180_READONLY_WOOD is set and ct is not the zero
            // value of ConfigurationType. The closing ruleCutHoles pass then runs SetReadOnly,
            // which assigns ruleRotate90 from the ruleCutHoles value with no test of that setting,
            // so this creation value is replaced whenever that pass reaches SetReadOnly.
            var ruleRotate90 = new RuleParameterExtended
            {
                ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD && ct != default(ConfigurationType),
                Name = "ruleRotate90",
                Caption = Localization.GetString("globalCaptionRotate90"),
                ValueString = Convert.ToString(_base.Rotate90)
            };
            ruleRotate90.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleRotate90);

            // With the setting off, this starts editable and SetReadOnly then ties it to
            // ruleCutHoles. With the setting on, SetReadOnly leaves it alone.
            var ruleRotate180 = new RuleParameterExtended
            {
                ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD,
                Name = "ruleRotate180",
                Caption = Localization.GetString("globalCaptionRotate180"),
                ValueString = Convert.ToString(_base.Rotate180)
            };
            ruleRotate180.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleRotate180);

            // The caption is replaced below for DetailsOnStud. The selected OffsetFrom value also
            // controls the locks on ruleOffset and ruleOffsetFromLocationLine through
            // PropertyChangedMy and SetReadOnly.
            var ruleOffsetFrom = new RuleParameterExtended
            {
                Name = "ruleOffsetFrom",
                Caption = FramingLocalizationUtils.GetString("globalCaptionVertHoleOffsetFrom")
            };

            if (_studsType == StudType.DetailsOnStud)
            {
                ruleOffsetFrom.Caption = Localization.GetString("globalCaptionVertHoleOffsetFromElement");
            }

            // Only the offset-from values valid for this stud type are offered. The key is the
            // enum name, which Enum.Parse reads back later.
            foreach (var ef in (OffsetFromType[])Enum.GetValues(typeof(OffsetFromType)))
            {
                // The filter looks at the value alone. The stud type changes only the caption that
                // GetCaption returns. These options are not sorted, so they follow Enum.GetValues,
                // which lists members by underlying value.
                if (OffsetFromTypeUtils.IsValid(ef))
                {
                    ruleOffsetFrom.AddKeyValue(Enum.GetName(typeof(OffsetFromType), ef), ef.GetCaption(_studsType));
                }
            }
            // This is set from the stored value whether or not that value passed IsValid, so it
            // can name an option missing from the list. If it is left unedited, write-back parses
            // the same name again.
            ruleOffsetFrom.ValueString = Enum.GetName(typeof(OffsetFromType), _base.OffsetFrom);
            ruleOffsetFrom.SetDataType(typeof(string));
            _ruleParameters.Add(ruleOffsetFrom);

            // Always true here, so every InsertLocation list is filtered as for a closed frame.
            bool closedFrame = true;


            // Built from the stored Offset using the caller's length format.
            // Validator.ValidateDouble checks typed text, and UpdateFromRuleParameters converts
            // the text back using the same doc.
            var ruleOffset = RuleParameterExtended.CreateLength(doc, "ruleOffset", Localization.GetString("globalCaptonOffset"), _base.Offset, lengthFormat);
            ruleOffset.ValidationCallback = new BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble, false);
            _ruleParameters.Add(ruleOffset);

            // This parameter and ruleConnectToWebFaces exclude each other only through
            // PropertyChangedMy. The closing passes run neither of their branches, so if both
            // stored flags are true, both stay ticked until one of them is edited.
            var ruleOffsetFromLocationLine = new RuleParameterExtended
            {

                Name = "ruleOffsetFromLocationLine",
                Caption = Localization.GetString("globalCaptionOffsetFromLocationLine"),
                ValueString = Convert.ToString(_base.OffsetFromLocationLine)
            };
            ruleOffsetFromLocationLine.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleOffsetFromLocationLine);

            // The caption changes for DetailsOnStud, while the value always comes from
            // ConnectToWebFaces. Each change is mirrored onto ruleOffsetFromLocationLine by
            // PropertyChangedMy.
            var ruleConnectToWebFaces = new RuleParameterExtended
            {
                Name = "ruleConnectToWebFaces",
                Caption = FramingLocalizationUtils.GetString("globalCaptionConnectToWebFaces"),
                ValueString = Convert.ToString(_base.ConnectToWebFaces),
            };

            if (_studsType == StudType.DetailsOnStud)
            {
                ruleConnectToWebFaces.Caption = Localization.GetString("globalCaptionConnectToWebFacesFloorStud");
            }
            ruleConnectToWebFaces.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleConnectToWebFaces);

            var ruleCutTop = new RuleParameterExtended
            {
                Name = "ruleCutTop",
                Caption = FramingLocalizationUtils.GetString("globalCaptionCutTopPlates"),
                ValueString = Convert.ToString(_base.CutTop)
            };
            // The caption switches on the group name here, while the sloped-plate captions below
            // switch on the stud type.
            if (_base1.GroupName == "DetailsOnHorizontalElements")
            {
                ruleCutTop.Caption = FramingLocalizationUtils.GetString("globalCaptionInsertOnTopPlates");
            }
            ruleCutTop.SetDataType(typeof(bool));
            // The Cut flag is hidden. Its value is still written back in UpdateFromRuleParameters
            // and locked by SetReadOnly.
            ruleCutTop.IsVisible = false;
            _ruleParameters.Add(ruleCutTop);

            // One of seven location pickers built the same way: a caption chosen by stud type,
            // options filtered by IsValid with the fixed closed-frame flag, sorted by key, and
            // preset from the matching stored field.
            var ruleTopInsertLocation = new RuleParameterExtended
            {
                Name = "ruleTopInsertLocation",
                Caption = FramingLocalizationUtils.GetString("globalCaptionLocationonTopPlates")
            };

            if (_studsType == StudType.DetailsOnStud)
            {
                ruleTopInsertLocation.Caption = FramingLocalizationUtils.GetString("globalCaptionLocationonTopPlatesStud");
            }

            foreach (var kv in (InsertLocation[])Enum.GetValues(typeof(InsertLocation)))
            {
                if (kv.IsValid(closedFrame, _studsType))
                {
                    // StudsType reads the same field as _studsType, so the filter and the caption
                    // agree on the stud type.
                    ruleTopInsertLocation.AddKeyValue(Enum.GetName(typeof(InsertLocation), kv), kv.GetCaption(StudsType));
                }
            }
            // Sorting by Key orders the options alphabetically by enum name, not by enum value.
            ruleTopInsertLocation.KeyValues = ruleTopInsertLocation.KeyValues.OrderBy(x => x.Key).ToList();
            // As with ruleOffsetFrom, a stored value that IsValid excludes is still set here. The
            // picker then holds a name that is not among its options until the user picks another.
            ruleTopInsertLocation.ValueString = Enum.GetName(typeof(InsertLocation), _base.TopInsertLocation);
            ruleTopInsertLocation.SetDataType(typeof(string));
            _ruleParameters.Add(ruleTopInsertLocation);

            // The fourth argument hides it. The caption is a literal, not a localized string.
            // SetReadOnly does not touch it, so ruleCutHoles never locks it, and UpdateBoolean
            // writes it back with the current CutTopCover as fallback.
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleCutTopCover", "Cut Top Cover Plates", _base.CutTopCover, false));

            // Cover and pad plate locations are hidden for DetailsOnStud.
            var ruleTopCoverInsertLocation = new RuleParameterExtended
            {
                Name = "ruleTopCoverInsertLocation",
                IsVisible = (_studsType != StudType.DetailsOnStud),
                Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnTopCoverPlates")
            };

            // Same filter and captions as the top-plate list, but preset from
            // TopCoverInsertLocation. SetReadOnly locks this picker with the others even when it
            // is hidden for DetailsOnStud.
            foreach (var kv in (InsertLocation[])Enum.GetValues(typeof(InsertLocation)))
            {
                if (kv.IsValid(closedFrame, _studsType))
                {
                    ruleTopCoverInsertLocation.AddKeyValue(Enum.GetName(typeof(InsertLocation), kv), kv.GetCaption(StudsType));
                }
            }
            ruleTopCoverInsertLocation.KeyValues = ruleTopCoverInsertLocation.KeyValues.OrderBy(x => x.Key).ToList();
            ruleTopCoverInsertLocation.ValueString = Enum.GetName(typeof(InsertLocation), _base.TopCoverInsertLocation);
            ruleTopCoverInsertLocation.SetDataType(typeof(string));
            _ruleParameters.Add(ruleTopCoverInsertLocation);


            // Hidden like ruleCutTop. Its caption switches on the group name, and CutBottom is
            // still written back from it and locked by SetReadOnly.
            var ruleCutBottom = new RuleParameterExtended
            {
                Name = "ruleCutBottom",
                Caption = FramingLocalizationUtils.GetString("globalCaptionCutBottomPlates"),
                ValueString = Convert.ToString(_base.CutBottom)
            };
            if (_base1.GroupName == "DetailsOnHorizontalElements")
            {
                ruleCutBottom.Caption = FramingLocalizationUtils.GetString("globalCaptionInsertOnBottomPlates");
            }
            ruleCutBottom.SetDataType(typeof(bool));
            ruleCutBottom.IsVisible = false;
            _ruleParameters.Add(ruleCutBottom);

            // The bottom-plate picker. The DetailsOnStud caption swap and the filtering match the
            // top-plate picker, and the preset comes from BottomInsertLocation.
            var ruleBottomInsertLocation = new RuleParameterExtended
            {
                Name = "ruleBottomInsertLocation",
                Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnBottomPlates")
            };

            if (_studsType == StudType.DetailsOnStud)
            {
                ruleBottomInsertLocation.Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnBottomPlatesStud");
            }

            foreach (var kv in (InsertLocation[])Enum.GetValues(typeof(InsertLocation)))
            {
                if (kv.IsValid(closedFrame, _studsType))
                {
                    ruleBottomInsertLocation.AddKeyValue(Enum.GetName(typeof(InsertLocation), kv), kv.GetCaption(StudsType));
                }
            }
            ruleBottomInsertLocation.KeyValues = ruleBottomInsertLocation.KeyValues.OrderBy(x => x.Key).ToList();
            ruleBottomInsertLocation.ValueString = Enum.GetName(typeof(InsertLocation), _base.BottomInsertLocation);
            ruleBottomInsertLocation.SetDataType(typeof(string));
            _ruleParameters.Add(ruleBottomInsertLocation);

            // Hidden by its fourth argument and, like ruleCutTopCover, left out of SetReadOnly. It
            // is written back to CutBottomPad through UpdateBoolean.
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleCutBottomPad", "Cut Bottom Pad Plates", _base.CutBottomPad, false));
            // Hidden for DetailsOnStud, like the top-cover picker, and preset from
            // BottomPadInsertLocation below.
            var ruleBottomPadInsertLocation = new RuleParameterExtended
            {

                IsVisible = (_studsType != StudType.DetailsOnStud),
                Name = "ruleBottomPadInsertLocation",
                Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnBottomPadPlates")
            };

            foreach (var kv in (InsertLocation[])Enum.GetValues(typeof(InsertLocation)))
            {
                if (kv.IsValid(closedFrame, _studsType))
                {
                    ruleBottomPadInsertLocation.AddKeyValue(Enum.GetName(typeof(InsertLocation), kv), kv.GetCaption(StudsType));
                }
            }
            ruleBottomPadInsertLocation.KeyValues = ruleBottomPadInsertLocation.KeyValues.OrderBy(x => x.Key).ToList();
            ruleBottomPadInsertLocation.ValueString = Enum.GetName(typeof(InsertLocation), _base.BottomPadInsertLocation);
            ruleBottomPadInsertLocation.SetDataType(typeof(string));
            _ruleParameters.Add(ruleBottomPadInsertLocation);

            // Visible, unlike the other Cut flags. PropertyChangedMy ticks it when
            // ruleCutOnlySlopedTopBottom is ticked, and SetReadOnly locks it with ruleCutHoles.
            var ruleCutSlopedTopBottom = new RuleParameterExtended
            {
                Name = "ruleCutSlopedTopBottom",
                Caption = FramingLocalizationUtils.GetString("globalCaptionCutSlopedTopBottomPlates"),
                ValueString = Convert.ToString(_base.CutSlopedTopBottom)
            };
            if (_studsType == StudType.DetailsOnHorizontal)
            {
                ruleCutSlopedTopBottom.Caption = FramingLocalizationUtils.GetString("globalCaptionInsertOnSlopedTopBottomPlates");
            }

            ruleCutSlopedTopBottom.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleCutSlopedTopBottom);

            // Ticking this ticks ruleCutSlopedTopBottom, but only on a change. At build time a
            // stored true here beside a false sloped flag stays as it is until this parameter is
            // edited.
            var ruleCutOnlySlopedTopBottom = new RuleParameterExtended
            {
                Name = "ruleCutOnlySlopedTopBottom",
                Caption = FramingLocalizationUtils.GetString("globalCaptionCutOnlySlopedTopBottomPlates"),
                ValueString = Convert.ToString(_base.CutOnlySlopedTopBottom)
            };
            if (_studsType == StudType.DetailsOnHorizontal)
            {
                ruleCutOnlySlopedTopBottom.Caption = FramingLocalizationUtils.GetString("globalCaptionInsertOnlyOnSlopedTopBottomPlates");
            }
            ruleCutOnlySlopedTopBottom.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleCutOnlySlopedTopBottom);

            // Hidden. The caption switches on the group name, and the value is written back to
            // CutNogging and locked by SetReadOnly.
            var ruleCutNogging = new RuleParameterExtended
            {
                Name = "ruleCutNogging",
                Caption = FramingLocalizationUtils.GetString("globalCaptionCutNogging"),
                ValueString = Convert.ToString(_base.CutNogging),

            };
            if (_base1.GroupName == "DetailsOnHorizontalElements")
            {
                ruleCutNogging.Caption = FramingLocalizationUtils.GetString("globalCaptionInsertOnNogging");
            }
            ruleCutNogging.SetDataType(typeof(bool));
            ruleCutNogging.IsVisible = false;
            _ruleParameters.Add(ruleCutNogging);

            // The nogging picker, built like the others and preset from NoggingInsertLocation.
            var ruleNoggingInsertLocation = new RuleParameterExtended
            {
                Name = "ruleNoggingInsertLocation",
                Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnNogging")
            };

            if (_studsType == StudType.DetailsOnStud)
            {
                ruleNoggingInsertLocation.Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnNoggingStud");
            }

            foreach (var kv in (InsertLocation[])Enum.GetValues(typeof(InsertLocation)))
            {
                if (kv.IsValid(closedFrame, _studsType))
                {
                    ruleNoggingInsertLocation.AddKeyValue(Enum.GetName(typeof(InsertLocation), kv), kv.GetCaption(StudsType));
                }
            }
            ruleNoggingInsertLocation.KeyValues = ruleNoggingInsertLocation.KeyValues.OrderBy(x => x.Key).ToList();
            ruleNoggingInsertLocation.ValueString = Enum.GetName(typeof(InsertLocation), _base.NoggingInsertLocation);
            ruleNoggingInsertLocation.SetDataType(typeof(string));
            _ruleParameters.Add(ruleNoggingInsertLocation);

            // The parameter name spells Horizontal in full while the stored field is
            // CutAdditionalHor. Only the string in write-back ties the two together.
            var ruleCutAdditionalHorizontal = new RuleParameterExtended
            {
                Name = "ruleCutAdditionalHorizontal",
                Caption = FramingLocalizationUtils.GetString("globalCaptionCutAdditionalHorizontal"),
                ValueString = Convert.ToString(_base.CutAdditionalHor)
            };
            if (_base1.GroupName == "DetailsOnHorizontalElements")
            {
                ruleCutAdditionalHorizontal.Caption = FramingLocalizationUtils.GetString("globalCaptionInsertOnAdditionalHorizontal");
            }
            ruleCutAdditionalHorizontal.SetDataType(typeof(bool));
            ruleCutAdditionalHorizontal.IsVisible = false;

            _ruleParameters.Add(ruleCutAdditionalHorizontal);

            // Preset from AdditionalHorInsertLocation. Write-back uses the same long name to find
            // this picker.
            var ruleAdditionalHorizontalInsertLocation = new RuleParameterExtended
            {
                Name = "ruleAdditionalHorizontalInsertLocation",
                Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnAdditional")
            };

            if (_studsType == StudType.DetailsOnStud)
            {
                ruleAdditionalHorizontalInsertLocation.Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnAdditionalStud");
            }

            foreach (var kv in (InsertLocation[])Enum.GetValues(typeof(InsertLocation)))
            {
                if (kv.IsValid(closedFrame, _studsType))
                {
                    ruleAdditionalHorizontalInsertLocation.AddKeyValue(Enum.GetName(typeof(InsertLocation), kv), kv.GetCaption(StudsType));
                }
            }
            ruleAdditionalHorizontalInsertLocation.KeyValues = ruleAdditionalHorizontalInsertLocation.KeyValues.OrderBy(x => x.Key).ToList();
            ruleAdditionalHorizontalInsertLocation.ValueString = Enum.GetName(typeof(InsertLocation), _base.AdditionalHorInsertLocation);
            ruleAdditionalHorizontalInsertLocation.SetDataType(typeof(string));
            _ruleParameters.Add(ruleAdditionalHorizontalInsertLocation);

            // Hidden. The caption switches on the group name, and the value is written back to
            // CutHeader.
            var ruleCutHeader = new RuleParameterExtended
            {
                Name = "ruleCutHeader",
                Caption = FramingLocalizationUtils.GetString("globalCaptionCutHeader"),
                ValueString = Convert.ToString(_base.CutHeader),

            };
            if (_base1.GroupName == "DetailsOnHorizontalElements")
            {
                ruleCutHeader.Caption = FramingLocalizationUtils.GetString("globalCaptionInsertOnHeader");
            }
            ruleCutHeader.SetDataType(typeof(bool));
            ruleCutHeader.IsVisible = false;
            _ruleParameters.Add(ruleCutHeader);

            // The header picker, preset from HeaderInsertLocation and locked with ruleCutHoles.
            var ruleHeaderInsertLocation = new RuleParameterExtended
            {
                Name = "ruleHeaderInsertLocation",
                Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnHeader")
            };

            if (_studsType == StudType.DetailsOnStud)
            {
                ruleHeaderInsertLocation.Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnHeaderStud");
            }

            foreach (var kv in (InsertLocation[])Enum.GetValues(typeof(InsertLocation)))
            {
                if (kv.IsValid(closedFrame, _studsType))
                {
                    ruleHeaderInsertLocation.AddKeyValue(Enum.GetName(typeof(InsertLocation), kv), kv.GetCaption(StudsType));
                }
            }
            ruleHeaderInsertLocation.KeyValues = ruleHeaderInsertLocation.KeyValues.OrderBy(x => x.Key).ToList();
            ruleHeaderInsertLocation.ValueString = Enum.GetName(typeof(InsertLocation), _base.HeaderInsertLocation);
            ruleHeaderInsertLocation.SetDataType(typeof(string));
            _ruleParameters.Add(ruleHeaderInsertLocation);

            // Shown only for walls, unless OPEN_ALL_TREE forces it.
            var ruleTopSupportHeaderInsertLocation = new RuleParameterExtended
            {
                IsVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE || GLOBAL_STATE.IsWall(),
                Name = "ruleTopSupportHeaderInsertLocation",
                Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnTopSupportHeader")
            };

            // For DetailsOnStud this caption key does not contain Location, unlike the other stud
            // captions.
            if (_studsType == StudType.DetailsOnStud)
            {
                ruleTopSupportHeaderInsertLocation.Caption = FramingLocalizationUtils.GetString("globalCaptionTopSupportHeader");
            }

            foreach (var kv in (InsertLocation[])Enum.GetValues(typeof(InsertLocation)))
            {
                if (kv.IsValid(closedFrame, _studsType))
                {
                    ruleTopSupportHeaderInsertLocation.AddKeyValue(Enum.GetName(typeof(InsertLocation), kv), kv.GetCaption(StudsType));
                }
            }
            ruleTopSupportHeaderInsertLocation.KeyValues = ruleTopSupportHeaderInsertLocation.KeyValues.OrderBy(x => x.Key).ToList();
            ruleTopSupportHeaderInsertLocation.ValueString = Enum.GetName(typeof(InsertLocation), _base.TopSupportHeaderInsertLocation);
            ruleTopSupportHeaderInsertLocation.SetDataType(typeof(string));
            _ruleParameters.Add(ruleTopSupportHeaderInsertLocation);

            // Hidden. The caption switches on the group name, and the value is written back to
            // CutSill.
            var ruleCutSill = new RuleParameterExtended
            {
                Name = "ruleCutSill",
                Caption = FramingLocalizationUtils.GetString("globalCaptionCutSill"),
                ValueString = Convert.ToString(_base.CutSill),

            };
            if (_base1.GroupName == "DetailsOnHorizontalElements")
            {
                ruleCutSill.Caption = FramingLocalizationUtils.GetString("globalCaptionInsertOnSill");
            }
            ruleCutSill.SetDataType(typeof(bool));
            ruleCutSill.IsVisible = false;
            _ruleParameters.Add(ruleCutSill);

            // The sill picker, preset from SillInsertLocation. SetReadOnly assigns its lock
            // together with the other pickers.
            var ruleSillInsertLocation = new RuleParameterExtended
            {
                Name = "ruleSillInsertLocation",
                Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnSill")
            };

            if (_studsType == StudType.DetailsOnStud)
            {
                ruleSillInsertLocation.Caption = FramingLocalizationUtils.GetString("globalCaptionLocationOnSillStud");
            }

            foreach (var kv in (InsertLocation[])Enum.GetValues(typeof(InsertLocation)))
            {
                if (kv.IsValid(closedFrame, _studsType))
                {
                    ruleSillInsertLocation.AddKeyValue(Enum.GetName(typeof(InsertLocation), kv), kv.GetCaption(StudsType));
                }
            }
            ruleSillInsertLocation.KeyValues = ruleSillInsertLocation.KeyValues.OrderBy(x => x.Key).ToList();
            ruleSillInsertLocation.ValueString = Enum.GetName(typeof(InsertLocation), _base.SillInsertLocation);
            ruleSillInsertLocation.SetDataType(typeof(string));
            _ruleParameters.Add(ruleSillInsertLocation);

            // A visible flag locked with ruleCutHoles and written back to IncludeOpenings.
            var ruleIncludeOpenings = new RuleParameterExtended
            {
                Name = "ruleIncludeOpenings",
                Caption = Localization.GetString("globalCaptionCutHolesIncludeOpenings"),
                ValueString = Convert.ToString(_base.IncludeOpenings)
            };
            ruleIncludeOpenings.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleIncludeOpenings);

            // Built and checked like ruleOffset. Write-back passes the current
            // MinDistanceBetweenStuds as the fallback for text that cannot be read.
            var ruleMinDistanceBetweenStuds = RuleParameterExtended.CreateLength(doc, "ruleMinDistanceBetweenStuds", FramingLocalizationUtils.GetString("globalCaptonMidDistanceBetweenStuds"), _base.MinDistanceBetweenStuds,
                lengthFormat);
            ruleMinDistanceBetweenStuds.ValidationCallback = new BelveTra.Revit.WPFStyles.EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble, false);
            _ruleParameters.Add(ruleMinDistanceBetweenStuds);

            // Visible only with OPEN_ALL_TREE. While hidden, it is still locked by SetReadOnly and
            // written back to UpdateHolesPositions.
            var ruleIUpdateHolesPositions = new RuleParameterExtended
            {
                Name = "ruleIUpdateHolesPositions",
                IsVisible = GLOBAL_SETTINGS.OPEN_ALL_TREE,
                Caption = Localization.GetString("globalCaptionUpdateDetailsPositions"),
                ValueString = Convert.ToString(_base.UpdateHolesPositions)
            };
            ruleIUpdateHolesPositions.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleIUpdateHolesPositions);
            // The captions of this parameter and ruleUseOnlyThenJoistIsCrossingHost swap with the
            // stud type. For DetailsOnStud this one reads as the stud or joist crossing the host.
            // Otherwise it reads as the host crossing the stud or joist. The stored field stays
            // the same.
            var ruleUseOnlyThenSupportIsCrossedTotalyByHost = new RuleParameterExtended
            {
                Name = "ruleUseOnlyThenSupportIsCrossedTotalyByHost",
            };

            // Example: DetailsOnStud with a wall frame gives this parameter the stud-crossing-host
            // caption and the next parameter the host-crossing-stud caption. Any other stud type
            // with a wall frame swaps the two. A non-wall host uses the joist captions the same
            // way.
            if (_studsType == StudType.DetailsOnStud)
            {
                if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                {
                    ruleUseOnlyThenSupportIsCrossedTotalyByHost.Caption = Localization.GetString("globalCaptionStudIsCrossingHost");
                }
                else
                {
                    ruleUseOnlyThenSupportIsCrossedTotalyByHost.Caption = Localization.GetString("globalCaptionJoistIsCrossingHost");
                }
            }

            else
            {
                if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                {
                    ruleUseOnlyThenSupportIsCrossedTotalyByHost.Caption = Localization.GetString("globalCaptionHostIsCrossingStud");
                }
                else
                {
                    ruleUseOnlyThenSupportIsCrossedTotalyByHost.Caption = Localization.GetString("globalCaptionHostIsCrossingJoist");
                }
            }
            // The value always comes from the same stored field. Only the caption above depends on
            // stud type and host type.
            ruleUseOnlyThenSupportIsCrossedTotalyByHost.ValueString = Convert.ToString(_base.UseOnlyThenSupportIsCrossedTotalyByHost);
            ruleUseOnlyThenSupportIsCrossedTotalyByHost.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleUseOnlyThenSupportIsCrossedTotalyByHost);

            // The captions here are the opposite of those on
            // ruleUseOnlyThenSupportIsCrossedTotalyByHost for the same stud type and host type.
            var ruleUseOnlyThenJoistIsCrossingHost = new RuleParameterExtended
            {
                Name = "ruleUseOnlyThenJoistIsCrossingHost",
            };
            if (_studsType == StudType.DetailsOnStud)
            {
                if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                {
                    ruleUseOnlyThenJoistIsCrossingHost.Caption = Localization.GetString("globalCaptionHostIsCrossingStud");
                }
                else
                {
                    ruleUseOnlyThenJoistIsCrossingHost.Caption = Localization.GetString("globalCaptionHostIsCrossingJoist");
                }
            }

            else
            {
                if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                {
                    ruleUseOnlyThenJoistIsCrossingHost.Caption = Localization.GetString("globalCaptionStudIsCrossingHost");
                }
                else
                {
                    ruleUseOnlyThenJoistIsCrossingHost.Caption = Localization.GetString("globalCaptionJoistIsCrossingHost");
                }
            }
            // Stored in UseOnlyThenJoistIsCrossingHost whichever caption was chosen above.
            ruleUseOnlyThenJoistIsCrossingHost.ValueString = Convert.ToString(_base.UseOnlyThenJoistIsCrossingHost);
            ruleUseOnlyThenJoistIsCrossingHost.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleUseOnlyThenJoistIsCrossingHost);

            // Kept in a local for the closing pass, which sets the starting lock of
            // allowBothSidesOfConnection from this value.
            var ruleUseOnlyThenLConnection = new RuleParameterExtended
            {
                Name = "ruleUseOnlyThenLConnection",
                Caption = Localization.GetString("globalCaptionLConnectionDetails"),
                ValueString = Convert.ToString(_base.UseOnlyThenLConnection)
            };
            ruleUseOnlyThenLConnection.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleUseOnlyThenLConnection);
            // Shown only for DetailsOnStud.
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("allowBothSidesOfConnection",
                Localization.GetString("globalCaptionAllowBothSidesOfConnection"),
                _base.AllowBothSidesOfConnection,
                _studsType == StudType.DetailsOnStud));


            // Always visible. Its value sets whether AddDetailsOnAllPlatesIfStudsAreNested may be
            // edited, both in PropertyChangedMy and in SetReadOnly.
            var ruleUseNestedElements = RuleParameterExtended.CreateBooleanParameter("UseNestedElements",
                Localization.GetString("globalCaptionUseOnlyNestedElementFaces"),
                _base.UseNestedElements,
                true);
            _ruleParameters.Add(ruleUseNestedElements);
            // Shown only for VerHoleElement.
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("AddDetailsOnAllPlatesIfStudsAreNested",
                caption: Localization.GetString("globalCaptionAddDetailsOnAllPlatesIfStudsAreNested"),
                value: _base.AddDetailsOnAllPlatesIfStudsAreNested,
                isVisible: _studsType == StudType.VerHoleElement));

            // These two calls run only after every parameter has been added, because SetReadOnly
            // and the handlers look parameters up with First, which throws when a name is missing.
            // The order matters: the ruleCutHoles pass calls SetReadOnly, which also unlocks
            // allowBothSidesOfConnection when holes are on. The ruleUseOnlyThenLConnection pass
            // that follows then clears and relocks it if L-connection is off. Swapping them would
            // leave allowBothSidesOfConnection editable with L-connection off. Both calls pass
            // null event args, and that null is forwarded to PropertyChangedHandler.
            PropertyChangedMy(ruleCutHoles, null);
            // Example: stored CutHoles true, UseOnlyThenLConnection false,
            // AllowBothSidesOfConnection true. The first pass runs SetReadOnly(false), which
            // unlocks allowBothSidesOfConnection. The second pass sets it to "False" and locks it.
            // A later UpdateFromRuleParameters then stores false.
            PropertyChangedMy(ruleUseOnlyThenLConnection, null);


        }

        /// <summary>
        /// Writes the edited parameters back into the stored info after the base class has written
        /// its own. Each field has its own try, so a missing parameter or an unparsable value
        /// leaves only that field unchanged. Enum.Parse throws for a name that is not an enum
        /// member.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            // The shared parameters are written first, then the fields of this info. Write-back
            // ignores ReadOnly, so locked and hidden parameters are stored too.
            UpdateFromRuleParameters(_ruleParameters, doc);
            // Find on a ToList copy returns null for a missing name, and the call on null throws.
            // First throws for a missing name. In both cases the catch keeps the stored value.
            // Enum.Parse matches case by default, so "top" does not match a member named Top.
            try { _base.TopInsertLocation = (InsertLocation)Enum.Parse(typeof(InsertLocation), _ruleParameters.ToList().Find(x => x.Name == "ruleTopInsertLocation").GetValueString()); } catch { }
            // FindParameter is used here and in the next line in place of Find. A missing name
            // still ends in the catch and leaves the field unchanged.
            try { _base.TopCoverInsertLocation = (InsertLocation)Enum.Parse(typeof(InsertLocation), _ruleParameters.FindParameter("ruleTopCoverInsertLocation").GetValueString()); } catch { }
            try { _base.BottomPadInsertLocation = (InsertLocation)Enum.Parse(typeof(InsertLocation), _ruleParameters.FindParameter("ruleBottomPadInsertLocation").GetValueString()); } catch { }
            try { _base.BottomInsertLocation = (InsertLocation)Enum.Parse(typeof(InsertLocation), _ruleParameters.ToList().Find(x => x.Name == "ruleBottomInsertLocation").GetValueString()); } catch { }
            try { _base.AdditionalHorInsertLocation = (InsertLocation)Enum.Parse(typeof(InsertLocation), _ruleParameters.ToList().Find(x => x.Name == "ruleAdditionalHorizontalInsertLocation").GetValueString()); } catch { }
            try { _base.NoggingInsertLocation = (InsertLocation)Enum.Parse(typeof(InsertLocation), _ruleParameters.ToList().Find(x => x.Name == "ruleNoggingInsertLocation").GetValueString()); } catch { }
            try { _base.HeaderInsertLocation = (InsertLocation)Enum.Parse(typeof(InsertLocation), _ruleParameters.ToList().Find(x => x.Name == "ruleHeaderInsertLocation").GetValueString()); } catch { }
            try { _base.TopSupportHeaderInsertLocation = (InsertLocation)Enum.Parse(typeof(InsertLocation), _ruleParameters.ToList().Find(x => x.Name == "ruleTopSupportHeaderInsertLocation").GetValueString()); } catch { }
            try { _base.SillInsertLocation = (InsertLocation)Enum.Parse(typeof(InsertLocation), _ruleParameters.ToList().Find(x => x.Name == "ruleSillInsertLocation").GetValueString()); } catch { }

            // Rotate90 is stored from the parameter even while it is locked, so a value locked at
            // creation is written back unchanged.
            try { _base.Rotate90 = _ruleParameters.ToList().Find(x => x.Name == "ruleRotate90").GetValueBoolean(); } catch { }
            try { _base.Rotate180 = _ruleParameters.ToList().Find(x => x.Name == "ruleRotate180").GetValueBoolean(); } catch { }
            // The current stored offset is passed as the fallback for text that cannot be read as
            // a length.
            try { _base.Offset = _ruleParameters.First(x => x.Name == "ruleOffset").GetLenghtValueDoubleFromDoubleOfFractional(doc, _base.Offset); } catch { }

            // Any enum member name parses, including one that IsValid kept out of the option list.
            try { _base.OffsetFrom = (OffsetFromType)Enum.Parse(typeof(OffsetFromType), _ruleParameters.ToList().Find(x => x.Name == "ruleOffsetFrom").GetValueString()); } catch { }
            try { _base.OffsetFromLocationLine = _ruleParameters.ToList().Find(x => x.Name == "ruleOffsetFromLocationLine").GetValueBoolean(); } catch { }

            // The hidden Cut flags are written back like the visible ones. Their values only
            // change through code, since they are not shown.
            try { _base.CutHeader = _ruleParameters.ToList().Find(x => x.Name == "ruleCutHeader").GetValueBoolean(); } catch { }
            try { _base.CutSill = _ruleParameters.ToList().Find(x => x.Name == "ruleCutSill").GetValueBoolean(); } catch { }
            try { _base.ConnectToWebFaces = _ruleParameters.ToList().Find(x => x.Name == "ruleConnectToWebFaces").GetValueBoolean(); } catch { }
            try { _base.CutTop = _ruleParameters.ToList().Find(x => x.Name == "ruleCutTop").GetValueBoolean(); } catch { }
            // UpdateBoolean gets the current value as its fallback, so these lines need no try of
            // their own.
            _base.CutTopCover = _ruleParameters.UpdateBoolean("ruleCutTopCover", _base.CutTopCover);
            _base.CutBottomPad = _ruleParameters.UpdateBoolean("ruleCutBottomPad", _base.CutBottomPad);
            // CutBottom lies between the UpdateBoolean lines, but each line is independent, so the
            // order of these assignments does not change the result.
            try { _base.CutBottom = _ruleParameters.ToList().Find(x => x.Name == "ruleCutBottom").GetValueBoolean(); } catch { }

            try { _base.CutSlopedTopBottom = _ruleParameters.ToList().Find(x => x.Name == "ruleCutSlopedTopBottom").GetValueBoolean(); } catch { }
            try { _base.CutOnlySlopedTopBottom = _ruleParameters.ToList().Find(x => x.Name == "ruleCutOnlySlopedTopBottom").GetValueBoolean(); } catch { }
            // ruleCutHoles is stored like any other flag. The locks it set in the view have no
            // effect on what is written here.
            try { _base.CutHoles = _ruleParameters.ToList().Find(x => x.Name == "ruleCutHoles").GetValueBoolean(); } catch { }
            try { _base.UseAddDetailsCommand = _ruleParameters.ToList().Find(x => x.Name == "ruleUseAddDetailsCommand").GetValueBoolean(); } catch { }
            try { _base.FlipWorkPlane = _ruleParameters.ToList().Find(x => x.Name == "ruleFlipWorkPlane").GetValueBoolean(); } catch { }
            try { _base.IncludeOpenings = _ruleParameters.ToList().Find(x => x.Name == "ruleIncludeOpenings").GetValueBoolean(); } catch { }
            // Passes the current value as fallback, as ruleOffset does.
            try { _base.MinDistanceBetweenStuds = _ruleParameters.First(x => x.Name == "ruleMinDistanceBetweenStuds").GetLenghtValueDoubleFromDoubleOfFractional(doc, _base.MinDistanceBetweenStuds); } catch { }
            try { _base.UpdateHolesPositions = _ruleParameters.ToList().Find(x => x.Name == "ruleIUpdateHolesPositions").GetValueBoolean(); } catch { }
            try { _base.CutNogging = _ruleParameters.ToList().Find(x => x.Name == "ruleCutNogging").GetValueBoolean(); } catch { }
            try { _base.CutAdditionalHor = _ruleParameters.ToList().Find(x => x.Name == "ruleCutAdditionalHorizontal").GetValueBoolean(); } catch { }

            try
            {
                // Runs after the Cut and InsertLocation fields are written and before the
                // connection flags. It is the reverse of the UpdateNoneByOnOff call made before
                // building.
                _base.UpdateOnOffByNone();
            }
            catch { }


            // Written after UpdateOnOffByNone, so if that call changes these fields, the parameter
            // values replace its result.
            try { _base.UseOnlyThenSupportIsCrossedTotalyByHost = _ruleParameters.ToList().Find(x => x.Name == "ruleUseOnlyThenSupportIsCrossedTotalyByHost").GetValueBoolean(); } catch { }

            try { _base.UseOnlyThenJoistIsCrossingHost = _ruleParameters.ToList().Find(x => x.Name == "ruleUseOnlyThenJoistIsCrossingHost").GetValueBoolean(); } catch { }
            try { _base.UseOnlyThenLConnection = _ruleParameters.ToList().Find(x => x.Name == "ruleUseOnlyThenLConnection").GetValueBoolean(); } catch { }
            // UpdateBoolean gets the current field as fallback. A value cleared by the
            // L-connection rule is stored as false here.
            _base.AllowBothSidesOfConnection = _ruleParameters.UpdateBoolean("allowBothSidesOfConnection", _base.AllowBothSidesOfConnection);
            _base.UseNestedElements = _ruleParameters.UpdateBoolean("UseNestedElements", _base.UseNestedElements);
            _base.AddDetailsOnAllPlatesIfStudsAreNested = _ruleParameters.UpdateBoolean("AddDetailsOnAllPlatesIfStudsAreNested", _base.AddDetailsOnAllPlatesIfStudsAreNested);
            // The last four fields use names without the rule prefix and must match the strings
            // given at creation.
            _base.AddDetailsOnlyIfVerticalElementHasLeftRight = _ruleParameters.UpdateBoolean("AddDetailsOnlyIfVerticalElementHasLeftRight", _base.AddDetailsOnlyIfVerticalElementHasLeftRight);
        }
        #endregion

        #region PropertyChanged

        /// <summary>
        /// Central dependency handler for the rule parameters. Senders that are not
        /// RuleParameterExtended are ignored and not forwarded. The base handler runs first, then
        /// the local locking rules, then PropertyChangedHandler. Any exception inside skips the
        /// forwarding for that change.
        /// </summary>
        public void PropertyChangedMy(Object sender, PropertyChangedEventArgs e)
        {
            // One try covers the whole handler. A throw from a First lookup or from
            // base.PropertyChanged skips the remaining rules and the forwarding for this change.
            try
            {
                // Other senders, such as a collection-level notification, fall through with
                // nothing done.
                if (sender is RuleParameterExtended)
                {
                    RuleParameterExtended ruleParameter = sender as RuleParameterExtended;

                    // RuleParameters returns the same list as _ruleParameters. _doc is null if
                    // this runs before CreateRuleParameters has stored a document.
                    base.PropertyChanged(ruleParameter, _doc, RuleParameters, null);

                    // The names compared here must match the Name given at creation exactly.
                    if (ruleParameter.Name == "ruleCutHoles")
                    {
                        // With ruleCutHoles off every dependent option is locked. With it on they
                        // are unlocked, apart from the exceptions SetReadOnly reapplies.
                        SetReadOnly(!ruleParameter.GetValueBoolean());
                    }
                    else if (ruleParameter.Name == "ruleOffsetFrom")
                    {
                        try
                        {
                            // Parsed from the list entry, not from ruleParameter. Both are the
                            // same object when this branch runs.
                            OffsetFromType offsetFromType = (OffsetFromType)
                          Enum.Parse(typeof(OffsetFromType), (_ruleParameters.First(x => x.Name == "ruleOffsetFrom").GetValueString()));

                            // FromCenter locks the offset and the location-line option. Any other
                            // choice unlocks them only while ruleCutHoles is ticked, so they stay
                            // locked while holes are off.
                            if (offsetFromType == OffsetFromType.FromCenter)
                            {
                                _ruleParameters.First(x => x.Name == "ruleOffset").ReadOnly = true;
                                _ruleParameters.First(x => x.Name == "ruleOffsetFromLocationLine").ReadOnly = true;
                            }
                            else
                            {
                                // Example: ruleCutHoles False and a choice other than FromCenter
                                // leaves both parameters with the lock SetReadOnly(true) gave
                                // them. Re-ticking ruleCutHoles later unlocks them through
                                // SetReadOnly.
                                if (_ruleParameters.First(x => x.Name == "ruleCutHoles").GetValueBoolean())
                                {
                                    _ruleParameters.First(x => x.Name == "ruleOffset").ReadOnly = false;
                                    _ruleParameters.First(x => x.Name == "ruleOffsetFromLocationLine").ReadOnly = false;
                                }
                            }
                        }
                        catch { }
                    }
                    else if (ruleParameter.Name == "ruleOffsetFromLocationLine")
                    {
                        // ruleOffsetFromLocationLine and ruleConnectToWebFaces exclude each other.
                        // Ticking one clears the other and locks it. Unticking it unlocks the
                        // other only while ruleCutHoles is ticked.
                        var ruleConnectToWebFaces = _ruleParameters.First(x => x.Name == "ruleConnectToWebFaces");

                        if (ruleConnectToWebFaces != null)
                        {
                            // Example: ruleConnectToWebFaces True, and the user ticks this one.
                            // The other becomes "False" and locked. Unticking this one with
                            // ruleCutHoles False leaves the other locked.
                            if (ruleParameter.GetValueBoolean())
                            {
                                if (ruleConnectToWebFaces.GetValueBoolean())
                                {
                                    // false.ToString() gives "False", the same text
                                    // Convert.ToString produced at creation, so GetValueBoolean
                                    // reads it back.
                                    ruleConnectToWebFaces.ValueString = false.ToString();
                                }

                                if(!ruleConnectToWebFaces.ReadOnly)
                                {
                                    ruleConnectToWebFaces.ReadOnly = true;
                                }
                            }
                            else
                            {
                                if (ruleConnectToWebFaces.ReadOnly)
                                {
                                    // Re-checking ruleCutHoles stops the mutual-exclusion rule
                                    // from unlocking a parameter while the whole group is locked.
                                    if(_ruleParameters.First(x => x.Name == "ruleCutHoles").GetValueBoolean())
                                    {
                                        ruleConnectToWebFaces.ReadOnly = false;
                                    }                            
                                }
                            }
                        }
                    }
                    else if (ruleParameter.Name == "ruleConnectToWebFaces")
                    {
                        // Mirror of the ruleOffsetFromLocationLine branch with the two roles
                        // swapped. Keep both branches in step when changing either.
                        var ruleOffsetFromLocationLine = _ruleParameters.First(x => x.Name == "ruleOffsetFromLocationLine");

                        // The same rule as the ruleOffsetFromLocationLine branch with the roles
                        // swapped. Ticking web faces clears and locks the location-line option.
                        if (ruleOffsetFromLocationLine != null)
                        {
                            if (ruleParameter.GetValueBoolean())
                            {
                                if (ruleOffsetFromLocationLine.GetValueBoolean())
                                {
                                    ruleOffsetFromLocationLine.ValueString = false.ToString();
                                }

                                if (!ruleOffsetFromLocationLine.ReadOnly)
                                {
                                    ruleOffsetFromLocationLine.ReadOnly = true;
                                }
                            }
                            else
                            {
                                if (ruleOffsetFromLocationLine.ReadOnly)
                                {
                                    // As in the mirrored branch, the unlock waits on ruleCutHoles
                                    // being ticked.
                                    if (_ruleParameters.First(x => x.Name == "ruleCutHoles").GetValueBoolean())
                                    {
                                        ruleOffsetFromLocationLine.ReadOnly = false;
                                    }
                                }
                            }
                        }
                    }
                    else if (ruleParameter.Name == "ruleCutOnlySlopedTopBottom")
                    {
                        // Ticking ruleCutOnlySlopedTopBottom also ticks ruleCutSlopedTopBottom.
                        // Unticking it leaves ruleCutSlopedTopBottom as it is.
                        if (ruleParameter.GetValueBoolean())
                        {
                            // The inner try keeps a missing ruleCutSlopedTopBottom from skipping
                            // the forwarding below.
                            try
                            { _ruleParameters.First(x => x.Name == "ruleCutSlopedTopBottom").ValueString = true.ToString(); }
                            catch { }
                        }
                    }
                    else if (ruleParameter.Name == "ruleUseOnlyThenLConnection")
                    {
                        // allowBothSidesOfConnection follows ruleUseOnlyThenLConnection. It is
                        // unlocked only when L-connection is ticked and itself editable. When
                        // L-connection is unticked it is cleared and locked, so a stale true is
                        // never written back.
                        if (ruleParameter.GetValueBoolean())
                        {
                            // FindParameter is null-checked here, so a missing
                            // allowBothSidesOfConnection only skips this step.
                            var allowBothSidesOfConnection = _ruleParameters.FindParameter("allowBothSidesOfConnection");

                            if (allowBothSidesOfConnection != null)
                            {
                                // Example: during the closing pass with CutHoles False,
                                // SetReadOnly(true) has just locked ruleUseOnlyThenLConnection.
                                // Even if L-connection is True, allowBothSidesOfConnection stays
                                // locked because its driver is read-only.
                                if(allowBothSidesOfConnection.ReadOnly && !ruleParameter.ReadOnly)
                                {
                                    allowBothSidesOfConnection.ReadOnly = false;
                                }
                            }
                        }
                        else
                        {
                            var allowBothSidesOfConnection = _ruleParameters.FindParameter("allowBothSidesOfConnection");

                            if (allowBothSidesOfConnection != null)
                            {
                                if (allowBothSidesOfConnection.GetValueBoolean())
                                {
                                    allowBothSidesOfConnection.ValueString = false.ToString();
                                }

                                // Locking after clearing means the user cannot tick it again until
                                // L-connection is ticked.
                                if (!allowBothSidesOfConnection.ReadOnly)
                                {
                                    allowBothSidesOfConnection.ReadOnly = true;
                                }
                            }
                        }
                    }
                    else if (ruleParameter.Name == "UseNestedElements")
                    {
                        // Changes to UseNestedElements are ignored while it is read-only. That
                        // covers the case where ruleCutHoles has locked everything, so SetReadOnly
                        // alone decides the dependent lock then.
                        if (!ruleParameter.ReadOnly)
                        {
                            // This branch runs only for an editable UseNestedElements. SetReadOnly
                            // locks both parameters when ruleCutHoles is off and applies the same
                            // dependency when unlocking.
                            var addDetailsOnAllPlatesIfStudsAreNested = _ruleParameters.FindParameter("AddDetailsOnAllPlatesIfStudsAreNested");

                            if (addDetailsOnAllPlatesIfStudsAreNested != null)
                            {
                                // Ticking unlocks the dependent option. Unticking clears it to
                                // "False" and then locks it, so a true hidden behind a lock is not
                                // kept.
                                if(ruleParameter.GetValueBoolean())
                                {
                                    addDetailsOnAllPlatesIfStudsAreNested.ReadOnly = false;
                                }
                                else
                                {
                                    if(addDetailsOnAllPlatesIfStudsAreNested.GetValueBoolean())
                                    {
                                        addDetailsOnAllPlatesIfStudsAreNested.ValueString = false.ToString();
                                    }

                                    addDetailsOnAllPlatesIfStudsAreNested.ReadOnly = true;
                                }
                            }
                        }
                    }

                    // Runs after all local changes, so a listener sees this parameter's change
                    // with the dependent locks and values already updated. e is whatever the
                    // caller passed, null during the closing passes.
                    PropertyChangedHandler?.Invoke(sender, e);
                }
            }
            catch { }
        }



        /// <summary>
        /// Locks or unlocks every option that depends on ruleCutHoles, then reapplies the narrower
        /// rules: the Rotate180 setting, the nested-elements dependency and FromCenter. Errors are
        /// swallowed at each level.
        /// </summary>
        public void SetReadOnly(bool readOnly)
        {
            // The outer try wraps three inner blocks, each with its own catch, so a failure in one
            // block does not stop the next.
            try
            {
                try
                {
                    // When ROTATE180_READONLY_WOOD is set, ruleRotate180 keeps the ReadOnly it got
                    // at creation, so ruleCutHoles never unlocks it.
                    if (!GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD)
                    {
                        // Applied only when the wood setting is off. Otherwise the lock chosen at
                        // creation stays.
                        _ruleParameters.First(x => x.Name == ("ruleRotate180")).ReadOnly = readOnly;
                    }
                }
                catch { }
                // Every First in this block throws InvalidOperationException when its name is
                // absent. That ends the whole block, so the parameters after a missing one keep
                // their previous lock state. The SetReadOnlyForParameter and FindParameter calls
                // below share the same try, so a throw above also skips them.
                try
                {
                    // Every call passes the same readOnly value. Which entries end up editable is
                    // narrowed afterwards by the FromCenter check and by the later handler pass
                    // for L-connection.
                    _ruleParameters.First(x => x.Name == ("ruleRotate90")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleOffset")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleOffsetFrom")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleCutTop")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleCutBottom")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleCutSlopedTopBottom")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleIncludeOpenings")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleMinDistanceBetweenStuds")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleCutNogging")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleCutAdditionalHorizontal")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleIUpdateHolesPositions")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleConnectToWebFaces")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleCutHeader")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleCutSill")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleTopInsertLocation")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleBottomInsertLocation")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleAdditionalHorizontalInsertLocation")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleNoggingInsertLocation")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleHeaderInsertLocation")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleTopSupportHeaderInsertLocation")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleSillInsertLocation")).ReadOnly = readOnly;

                    _ruleParameters.First(x => x.Name == ("ruleSillInsertLocation")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleConnectToWebFaces")).ReadOnly = readOnly;
                    // Both crossing-host flags follow ruleCutHoles regardless of which caption
                    // they were given.
                    _ruleParameters.First(x => x.Name == ("ruleUseOnlyThenSupportIsCrossedTotalyByHost")).ReadOnly = readOnly;
                    _ruleParameters.First(x => x.Name == ("ruleUseOnlyThenJoistIsCrossingHost")).ReadOnly = readOnly;
                    // Unlocking L-connection here is paired with unlocking
                    // allowBothSidesOfConnection below. The ruleUseOnlyThenLConnection handler
                    // pass then narrows that second unlock.
                    _ruleParameters.First(x => x.Name == ("ruleUseOnlyThenLConnection")).ReadOnly = readOnly;

                    // Same group-name prefix as when visibility was set during creation.
                    _ruleParameters.SetReadOnlyForParameter(_base1.GroupName + "ruleDepthByCore", readOnly);
                    // These go through SetReadOnlyForParameter by name instead of First. They sit
                    // in the same try, so an earlier First that throws skips them as well.
                    _ruleParameters.SetReadOnlyForParameter("ruleFlipWorkPlane", readOnly);
                    _ruleParameters.SetReadOnlyForParameter("ruleOffsetFromLocationLine", readOnly);
                    _ruleParameters.SetReadOnlyForParameter("ruleUseAddDetailsCommand", readOnly);

                    _ruleParameters.SetReadOnlyForParameter("ruleCutOnlySlopedTopBottom", readOnly);
                    // FindParameter followed by .ReadOnly throws if the name is missing, which
                    // ends the block and leaves the later lines unapplied.
                    _ruleParameters.FindParameter("UseNestedElements").ReadOnly = readOnly;
                    // AddDetailsOnAllPlatesIfStudsAreNested unlocks only when this view model is
                    // editable and UseNestedElements is ticked. This repeats the rule enforced in
                    // the UseNestedElements branch of PropertyChangedMy.
                    _ruleParameters.FindParameter("AddDetailsOnAllPlatesIfStudsAreNested").ReadOnly = readOnly || !_ruleParameters.FindParameter("UseNestedElements").GetValueBoolean();
                    // Follows ruleCutHoles with no other condition, even though it is always
                    // visible.
                    _ruleParameters.FindParameter("AddDetailsOnlyIfVerticalElementHasLeftRight").ReadOnly = readOnly;


                    // Locked and unlocked even when hidden for DetailsOnStud, so their stored
                    // locations are kept from edits while ruleCutHoles is off.
                    _ruleParameters.SetReadOnlyForParameter("ruleTopCoverInsertLocation", readOnly);
                    _ruleParameters.SetReadOnlyForParameter("ruleBottomPadInsertLocation", readOnly);

                    // This unlocks it whenever ruleCutHoles is on, whatever L-connection holds.
                    // During the build, the closing pass for ruleUseOnlyThenLConnection follows
                    // and locks it again if needed.
                    _ruleParameters.SetReadOnlyForParameter("allowBothSidesOfConnection", readOnly);


                }
                catch { }

                // This runs after the unlock above, so FromCenter keeps ruleOffset locked even
                // while ruleCutHoles is on. It has to come last, or the blanket assignment would
                // overwrite it.
                try
                {
                    // Parses the current ruleOffsetFrom value. A name that is not an enum member
                    // throws here, and only this block's catch runs.
                    OffsetFromType offsetFromType = (OffsetFromType)
                  Enum.Parse(typeof(OffsetFromType), (_ruleParameters.First(x => x.Name == "ruleOffsetFrom").GetValueString()));



                    // Unlike the ruleOffsetFrom branch of PropertyChangedMy, this relocks only
                    // ruleOffset. ruleOffsetFromLocationLine keeps the lock set in the block
                    // above.
                    if (offsetFromType == OffsetFromType.FromCenter)
                    {
                        // Example: FromCenter with ruleCutHoles ticked. The blanket block unlocks
                        // ruleOffset, then this line locks it again.
                        _ruleParameters.First(x => x.Name == "ruleOffset").ReadOnly = true;
                    }

                }
                catch { }
            }
            catch { }
        }
        #endregion
    }
}
