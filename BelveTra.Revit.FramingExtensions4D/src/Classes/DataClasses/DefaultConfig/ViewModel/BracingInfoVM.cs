/*
 * Wraps one brace configuration object (`BracingInfo`) as a list of editable rule parameters for a
 * WPF grid, and writes the edited values back into that object. The constructor stores the object
 * and picks the tag. `CreateRuleParameters` then builds `_ruleParameters` and subscribes
 * `PropertyChangedMy` to its changes. `PropertyChangedMy` reacts to edits by switching related
 * parameters between read-only and editable, then forwards the event to `PropertyChangedHandler`.
 * `UpdateFromRuleParameters` copies each parameter value back into `_base`. `CreateRuleParameters`
 * must run first, because it creates the collection and sets `_doc`, which the other methods read.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Utilities;
using Ac.Mui;
using EventsHandlers = BelveTra.Revit.WPFStyles.EventsHandlers;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// View model for a single bracing group; each parameter it builds is looked up again by its
    /// `Name` string, so the names used in `CreateRuleParameters`, `PropertyChangedMy` and
    /// `UpdateFromRuleParameters` must stay identical.
    /// </summary>
    public class BracingInfoVM : CommonTypeInfoBaseVM, IRuleParameterExtendedProvider, INotifyPropertyChanged
    {
        #region Fileds

        /// <summary>
        /// The wrapped configuration: its values seed the parameters when they are created and
        /// receive the edited values in `UpdateFromRuleParameters`; its `GroupName` prefixes the
        /// names of group-scoped parameters such as `ruleMaterial`.
        /// </summary>
        public BracingInfo _base;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Invoked at the end of `PropertyChangedMy` for every change coming from a rule parameter;
        /// `XmlIgnore` keeps the delegate out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public PropertyChangedEventHandler PropertyChangedHandler;
        private bool _isVisible = true;
        /// <summary>
        /// Null until `CreateRuleParameters` stores the document; `PropertyChangedMy` and
        /// `Validate` use this stored value rather than a document argument.
        /// </summary>
        private Document _doc;
        /// <summary>
        /// Created anew on every `CreateRuleParameters` call, so a second call drops the earlier
        /// parameters together with their subscription.
        /// </summary>
        private ObservableCollectionEx<RuleParameterExtended> _ruleParameters;
        private StudType _studsType = StudType.BracingStud;
        /// <summary>
        /// Stays "Brace" unless the constructor finds a corner brace, in which case it becomes
        /// "CornerBrace".
        /// </summary>
        private string _tag = "Brace";
        /// <summary>
        /// Fixed at construction; it feeds the family filter, the extend-ends parameter and the
        /// visibility of the cut-top/bottom-plate parameter.
        /// </summary>
        private bool _extendEndsIsEnabled;

        #endregion //Fileds

        #region	Constructors

        /// <summary>
        /// The filter goes through a static helper because base-constructor arguments cannot use
        /// instance members; `_base` is assigned only after the base constructor has run.
        /// </summary>
        public BracingInfoVM(BracingInfo bracingInfo, TypesFilter typesFilter, ConfigurationType ct, bool extendEndsIsEnabled
        )
            : base(bracingInfo, InjectAdditionalFilterIfNeeded(typesFilter), ct)
        {
            _extendEndsIsEnabled = extendEndsIsEnabled;
            _base = bracingInfo;
            if (bracingInfo.IsCornerBrace)
            {
                TAG = "CornerBrace";
            }
        }

        /// <summary>
        /// Returns the filter unchanged, so the base class receives the caller's `TypesFilter`
        /// as-is.
        /// </summary>
        private static TypesFilter InjectAdditionalFilterIfNeeded(TypesFilter typesFilter)
        {
            return typesFilter;
        }

        #endregion	Constructors

        public string DisplayName { get; set; }

        /// <summary>
        /// Always reads through to `_base.GroupName`; assignments are ignored, so renaming the
        /// group has to happen on the wrapped `BracingInfo`.
        /// </summary>
        public string GroupName
        {
            get { return _base.GroupName; }
            set { /*Don't use*/}
        }

        [XmlIgnore]
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        public ObservableCollectionEx<RuleParameterExtended> RuleParameters
        {
            get { return _ruleParameters; }
            set { _ruleParameters = value; }
        }

        [XmlIgnore]
        public StudType StudsType
        {
            get { return _studsType; }
            set { _studsType = value; }
        }

        [XmlIgnore]
        public string TAG
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// Initializes parameter properties for editing in the WPF interface.
        /// </summary>
        public void CreateRuleParameters(Document doc, BeamTypesCahce beamCache, ConfigurationType ct)
        {
            // Empty text handed to the parameter factories below; nothing in this method reads it
            // afterwards.
            var errorText = String.Empty;
            _doc = doc;
            _ruleParameters = new ObservableCollectionEx<RuleParameterExtended>();
            // With weak events enabled, the handler is wrapped weakly and given a lambda that
            // removes it from `_ruleParameters.PropertyChanged`, so the collection does not keep
            // this view model alive through a strong delegate.
            if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
            {
                _ruleParameters.SetPropertyChangedEventHandler(
                    EventHandlerUtils.MakeWeakSpecial((PropertyChangedEventHandler)PropertyChangedMy,
                        h => _ruleParameters.PropertyChanged -= h));
            }
            else
            {
                _ruleParameters.SetPropertyChangedEventHandler(
                    new PropertyChangedEventHandler(PropertyChangedMy));
            }

            // The shared base routine adds the group-prefixed parameters first; the lookups below
            // search for names such as `GroupName + "ruleBeamType"` and `GroupName + "ruleDepth"`
            // among what it added.
            var autoSelectFirstItem = true;
            CreateRuleParameters(_ruleParameters, doc, errorText, beamCache,
                GLOBAL_STATE.GetFamilyFilter(doc, ct, true, _extendEndsIsEnabled), autoSelectFirstItem,
                false, GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct, true));


            // `First` throws when no parameter matches, and the empty catch turns that into
            // skipping the beam-type refill instead of aborting the whole build.
            try
            {
                var ruleBeamType =
                    RuleParameters.First(x => x.Name == _base.GroupName + "ruleBeamType");
                if (ruleBeamType != null)
                {
                    DefaultSettingsUtilities.FillBeamTypes(doc, _typesFilter, MaterialClassTypes,
                        GLOBAL_STATE.GetCurrentStructuralMaterialType(),
                        ruleBeamType, GLOBAL_STATE.GetFamilyFilter(doc, ct, true, _extendEndsIsEnabled), ct,
                        GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct, true));
                }
            }
            catch
            {
            }

            // Locks the depth parameter when the global setting demands it; a missing depth
            // parameter is silently ignored.
            if (GLOBAL_SETTINGS.DEPTH_OF_BEAM_IS_ALWAYS_READONLY)
            {
                try
                {
                    RuleParameters
                        .First(x => x.Name == _base.GroupName + "ruleDepth")
                         .ReadOnly = true;
                }
                catch
                {
                }
            }

            // Despite the variable name this is the Rotate90 parameter; it is read-only only when
            // `ROTATE180_READONLY_WOOD` is set and the configuration is not Steel, e.g. Steel with
            // the setting on stays editable.
            var ruleRotate180 = new RuleParameterExtended()
            {
                ReadOnly =
                    GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD && ct != ConfigurationType.Steel,
                Name = "ruleRotate90",
                Caption = Localization.GetString("globalCaptionRotate90"),
                ValueString = Convert.ToString(_base.Rotate90),
            };
            ruleRotate180.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleRotate180);

            // Adds the extend-ends flag for this group.
            _ruleParameters.Add(CreateExtendEndsParameter(GroupName, _extendEndsIsEnabled));

            // The same variable is reused for the real Rotate180 parameter, whose read-only state
            // follows the global setting regardless of configuration type.
            ruleRotate180 = new RuleParameterExtended
            {
                ReadOnly = GLOBAL_SETTINGS.ROTATE180_READONLY_WOOD,
                Name = "ruleRotate180",
                Caption = Localization.GetString("globalCaptionRotate180"),
                ValueString = Convert.ToString(_base.Rotate180),
            };
            ruleRotate180.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleRotate180);

            // Both angle parameters use `Validate`, which only checks parameters named
            // `deltaY_Rule`; for `ruleMinAngle` and `ruleMaxAngle` it returns null, meaning no
            // error.
            var ruleMinAngle = RuleParameterExtended.CreateDoubleAngleParameter("ruleMinAngle",
                Localization.GetString("globalCaptionMinimumAngle"), _base.MinimumAngle, doc);
            ruleMinAngle.ValidationCallback = new EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, string>(Validate);
            _ruleParameters.Add(ruleMinAngle);

            var ruleMaxAngle = RuleParameterExtended.CreateDoubleAngleParameter("ruleMaxAngle",
                Localization.GetString("globalCaptionMaximumAngle"), _base.MaximumAngle, doc);
            ruleMaxAngle.ValidationCallback = new EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, string>(Validate);
            _ruleParameters.Add(ruleMaxAngle);

            // Hidden when extend ends is enabled unless `OPEN_ALL_TREE` is set: extend ends off
            // gives visible; on with the setting off gives hidden; on with the setting on gives
            // visible. Its value is still written back either way.
            RuleParameterExtended ruleIsTrimmedByTopPlate = new RuleParameterExtended
            {
                IsVisible = !_extendEndsIsEnabled || GLOBAL_SETTINGS.OPEN_ALL_TREE,
                ReadOnly = false,
                Name = "ruleCutTopBottomPlate",
                Caption = FramingLocalizationUtils.GetString("globalCutTopBottomPlate", String.Empty),
                ValueString = Convert.ToString(_base.CutTopBottomPlates),
            };
            ruleIsTrimmedByTopPlate.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleIsTrimmedByTopPlate);

            CreateTypePreviewRuleParameter(_ruleParameters, doc, ct);

            #region ruleCutInd

            // Keys are enum member names and captions come from `BridgingCutTypeUtils` for
            // vertical bracing; the stored value is the enum name of `_base.CutType`, so
            // `UpdateFromRuleParameters` can turn it back with `Enum.Parse`.
            RuleParameterExtended ruleArrayCutInd = new RuleParameterExtended
            {
                Name = "ruleArrayCutType",
                Caption = FramingLocalizationUtils.GetString("globalCaptionCutStuds", String.Empty),
            };
            foreach (BridgingCutType val in Enum.GetValues(typeof(BridgingCutType)))
            {
                ruleArrayCutInd.AddKeyValue(Enum.GetName(typeof(BridgingCutType), val),
                    BridgingCutTypeUtils.GetCutTypeCaption(val, BridgingCutTypeSubTypes.BracingVertical), String.Empty);
            }

            ruleArrayCutInd.ValueString = Enum.GetName(typeof(BridgingCutType), _base.CutType);
            ruleArrayCutInd.SetDataType(typeof(string));
            _ruleParameters.Add(ruleArrayCutInd);

            #endregion ruleCutInd

            #region ruleCutNoggingType

            // Same key/caption scheme as the stud cut list, but captions use the nogging subtype
            // and the value comes from `CutTypeNogging`.
            RuleParameterExtended ruleCutNoggingType = new RuleParameterExtended
            {
                Name = "ruleCutNoggingType",
                Caption = Localization.GetString("globalCaptionBracingCutBridgingNogging"),
            };
            foreach (BridgingCutType val in Enum.GetValues(typeof(BridgingCutType)))
            {
                ruleCutNoggingType.AddKeyValue(Enum.GetName(typeof(BridgingCutType), val),
                    BridgingCutTypeUtils.GetCutTypeCaption(val, BridgingCutTypeSubTypes.BracingNogging), String.Empty);
            }

            ruleCutNoggingType.ValueString = Enum.GetName(typeof(BridgingCutType), _base.CutTypeNogging);
            ruleCutNoggingType.SetDataType(typeof(string));
            _ruleParameters.Add(ruleCutNoggingType);

            #endregion ruleCutNoggingType

            // Both branches create a parameter with the same name and value; a corner brace only
            // swaps in a different caption.
            var ruleHorizontalOffset = RuleParameterExtended.CreateLength(
                doc,
                "ruleHorizontalOffset",
            FramingLocalizationUtils.GetString("globalCaptionHorizontalOffsetBrace", String.Empty),
                    _base.HorizontalOffset, errorText);
            if (_base.IsCornerBrace)
            {
                ruleHorizontalOffset = RuleParameterExtended.CreateLength(
                    doc,
                    "ruleHorizontalOffset",
                    FramingLocalizationUtils.GetString("globalCaptionHorizontalOffsetBraceCornerBrace", String.Empty),
                        _base.HorizontalOffset, errorText);
            }

            ruleHorizontalOffset.ValidationCallback = new EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble);
            _ruleParameters.Add(ruleHorizontalOffset);

            var ruleVerticalOffset = RuleParameterExtended.CreateLength(
                doc,
                    "ruleVerticalOffset",
                FramingLocalizationUtils.GetString("globalCaptionVerticalOffsetBrace", String.Empty),
                    _base.VerticalOffset, errorText);
            ruleVerticalOffset.ValidationCallback = new EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble);
            _ruleParameters.Add(ruleVerticalOffset);

            // These two parameters exist only for corner braces, which is why
            // `UpdateFromRuleParameters` reads them only when `IsCornerBrace` is set.
            if (_base.IsCornerBrace)
            {
                RuleParameterExtended ruleCornerBracePlacementType = new RuleParameterExtended
                {
                    Name = "ruleCornerBracePlacementType",
                    Caption = FramingLocalizationUtils.GetString("globalCornerBracePlacementType", String.Empty),
                };
                foreach (CornerBracePlacementType val in Enum.GetValues(typeof(CornerBracePlacementType)))
                {
                    ruleCornerBracePlacementType.AddKeyValue(Enum.GetName(typeof(CornerBracePlacementType), val),
                        val.GetDescription(), String.Empty);
                }

                ruleCornerBracePlacementType.ValueString = Enum.GetName(typeof(CornerBracePlacementType),
                        _base.CornerBracePlacementType);
                ruleCornerBracePlacementType.SetDataType(typeof(string));
                _ruleParameters.Add(ruleCornerBracePlacementType);

                var ruleCornerBraceSlope = RuleParameterExtended.CreateDoubleAngleParameter("ruleCornerBraceSlope",
                    Localization.GetString("globalCaptionAngle"), _base.CornerBraceSlope, doc);
                ruleCornerBraceSlope.ValidationCallback = new EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateAngle);
                _ruleParameters.Add(ruleCornerBraceSlope);

                // Runs the change handler once by hand so that the slope starts read-only when the
                // saved placement is `BothEndsByOffsets`; it must follow the slope's `Add`, since
                // the handler looks the slope up. This call also reaches the base handler and
                // `PropertyChangedHandler`, with null event args.
                PropertyChangedMy(ruleCornerBracePlacementType, null);
            }

            RuleParameterExtended rpAddToSide = new RuleParameterExtended
            {
                Name = "addToSideRule",
                Caption = FramingLocalizationUtils.GetString("globalCaptionFrameSide", String.Empty),
            };
            // Offers only the side positions that `BraceAddPossitonUtils` accepts for bracing
            // studs, keyed by enum name.
            foreach (BraceAddPossiton bp in Enum.GetValues(typeof(BraceAddPossiton)))
            {
                if (BraceAddPossitonUtils.IsValidForUserInterface(bp, StudType.BracingStud))
                {
                    rpAddToSide.AddKeyValue(Enum.GetName(typeof(BraceAddPossiton), bp),
                        BraceAddPossitonUtils.GetCaption(bp, StudType.BracingStud), String.Empty);
                }
            }

            rpAddToSide.ValueString = Enum.GetName(typeof(BraceAddPossiton), _base.AddToSide);
            rpAddToSide.SetDataType(typeof(string));
            _ruleParameters.Add(rpAddToSide);

            // Hidden from the grid but still created, so `UpdateFromRuleParameters` keeps
            // round-tripping `MaxSearchDistance`.
            var ruleMaxSearchDistance = RuleParameterExtended.CreateLength(
                doc,
                "ruleMaxSearchDistance",
                Localization.GetString("globalCaptionMaxSearchDistance"),
                    _base.MaxSearchDistance, errorText);
            ruleMaxSearchDistance.IsVisible = false;
            ruleMaxSearchDistance.ValidationCallback = new EventsHandlers.WeakAction.WeakFunc<Document, RuleParameterExtended, string>(Validator.ValidateDouble);
            _ruleParameters.Add(ruleMaxSearchDistance);


            var ruleBuildInPlace = new RuleParameterExtended()
            {
                Name = "ruleBuildInPlace",
                Caption = Localization.GetString("labelBuildInPlace"),
                ValueString = Convert.ToString(_base.BuildInPlace),
            };
            ruleBuildInPlace.SetDataType(typeof(bool));
            _ruleParameters.Add(ruleBuildInPlace);
        }

        /// <summary>
        /// Rules PropertyChanged.
        /// </summary>
        public void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            // Senders that are not `RuleParameterExtended` are ignored completely, including no
            // forwarding to `PropertyChangedHandler`.
            var rp = sender as RuleParameterExtended;
            if (rp != null)
            {
                //Обработка событий вида Combobox выбор таких как Steel, Wood для каждого из типов элементов.
                base.PropertyChanged(rp, _doc, RuleParameters, null);

                // Unchecking `insertBracing_Rule` (value false) calls `SetReadOnly` with true,
                // locking the side, angle and Rotate180 parameters; checking it unlocks them.
                if (rp.Name == $"insertBracing_Rule")
                {
                    SetReadOnly(GroupName, !rp.GetValueBoolean());
                }
                else if (rp.Name == _base.GroupName + "ruleMaterial")
                {
                    // Requires both the group's material parameter and `ruleCutTopBottomPlate` to
                    // exist, because these `First` calls are not inside a try. For Steel the plate
                    // cut is forced to true and locked; any other material unlocks it but keeps
                    // its current value.
                    var structuralMaterialType = (StructuralMaterialType)Enum.Parse(typeof(StructuralMaterialType), RuleParameters.First(x => x?.Group == _base.GroupName && x.Name == _base.GroupName + "ruleMaterial")
                        .GetValueString());
                    var ruleCutTopBottomPlate = RuleParameters.First(x => x.Name == "ruleCutTopBottomPlate");
                    if (ruleCutTopBottomPlate != null)
                    {
                        if (structuralMaterialType == StructuralMaterialType.Steel)
                        {
                            ruleCutTopBottomPlate.ValueString = Convert.ToString(true);
                            ruleCutTopBottomPlate.ReadOnly = true;
                        }
                        else
                        {
                            ruleCutTopBottomPlate.ReadOnly = false;
                        }
                    }
                }
                else if (rp.Name == "ruleCornerBracePlacementType")
                {
                    // For a non-corner brace the slope parameter is never created, so the null
                    // check leaves nothing to do; for a corner brace the slope is read-only
                    // exactly when placement is `BothEndsByOffsets`.
                    var ruleCornerBraceDepth = RuleParameters.FindParameter("ruleCornerBraceSlope");
                    if (ruleCornerBraceDepth != null)
                    {
                        ruleCornerBraceDepth.ReadOnly = (GetCornerBracePlacementType() == CornerBracePlacementType.BothEndsByOffsets);
                    }
                }

                // Forwarded after the local adjustments, so listeners see the read-only and value
                // changes already applied.
                PropertyChangedHandler?.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Set read only.
        /// </summary>
        public void SetReadOnly(string @group, Boolean readOnly)
        {
            // Each lookup sits in its own try, so a missing parameter name leaves the remaining
            // parameters still updated; the `@group` argument is not used in the lookups.
            try
            {
                RuleParameters
                    .First(x => x.Name == "ruleExternalSide")
                     .ReadOnly = readOnly;
            }
            catch
            {
            }

            try
            {
                RuleParameters
                    .First(x => x.Name == "ruleMinAngle")
                     .ReadOnly = readOnly;
            }
            catch
            {
            }

            try
            {
                RuleParameters
                    .First(x => x.Name == "ruleMaxAngle")
                     .ReadOnly = readOnly;
            }
            catch
            {
            }


            try
            {
                RuleParameters
                    .First(x => x.Name == "ruleRotate180")
                     .ReadOnly = readOnly;
            }
            catch
            {
            }
        }

        //Update wrapped (in XmlElement) data fields.
        public void UpdateFromRuleParameters(Document doc)
        {
            // The base routine writes back the group-prefixed parameters first; each field below
            // then has its own try, so a missing parameter or an unparsable value leaves only that
            // field at its previous value.
            UpdateFromRuleParameters(_ruleParameters, doc, false);

            try
            {
                _base.CutType =
                    (BridgingCutType)Enum.Parse(typeof(BridgingCutType),
                    _ruleParameters
                    .FindParameter("ruleArrayCutType")
                    .GetValueString());
            }
            catch
            {
            }

            try
            {
                _base.CutTypeNogging =
                    (BridgingCutType)Enum.Parse(typeof(BridgingCutType),
                    _ruleParameters
                    .FindParameter("ruleCutNoggingType")
                    .GetValueString());
            }
            catch
            {
            }

            try
            {
                // The field's current value goes in as the second argument, matching how
                // `Validate` passes a sentinel and compares the result against it.
                _base.HorizontalOffset = RuleParameters.FindParameter("ruleHorizontalOffset")
                    .GetLenghtValueDoubleFromDoubleOfFractional(doc, _base.HorizontalOffset);
            }
            catch
            {
            }

            try
            {
                _base.VerticalOffset = RuleParameters.FindParameter("ruleVerticalOffset")
                    .GetLenghtValueDoubleFromDoubleOfFractional(doc, _base.VerticalOffset);
            }
            catch
            {
            }

            try
            {
                _base.MaxSearchDistance = RuleParameters.FindParameter("ruleMaxSearchDistance")
                    .GetLenghtValueDoubleFromDoubleOfFractional(doc, _base.MaxSearchDistance);
            }
            catch
            {
            }

            try
            {
                _base.Rotate90 =
                    _ruleParameters
                    .FindParameter("ruleRotate90")
                    .GetValueBoolean();
            }
            catch
            {
            }

            try
            {
                _base.Rotate180 =
                    _ruleParameters
                    .FindParameter("ruleRotate180")
                    .GetValueBoolean();
            }
            catch
            {
            }

            try
            {
                // Read back here although this class never creates `insertBracing_Rule`; without
                // it the catch keeps the old `InsertBraces`.
                _base.InsertBraces =
                    _ruleParameters
                    .FindParameter("insertBracing_Rule")
                    .GetValueBoolean();
            }
            catch
            {
            }

            try
            {
                _base.ExternalSide =
                    _ruleParameters
                    .FindParameter("ruleExternalSide")
                    .GetValueBoolean();
            }
            catch
            {
            }

            try
            {
                _base.MinimumAngle =
                    RuleParameters
                    .FindParameter("ruleMinAngle")
                    .GetAngleValueDouble(doc, _base.MinimumAngle);
            }
            catch
            {
            }

            try
            {
                _base.MaximumAngle =
                    RuleParameters
                    .FindParameter("ruleMaxAngle")
                    .GetAngleValueDouble(doc, _base.MaximumAngle);
            }
            catch
            {
            }

            try
            {
                _base.CutTopBottomPlates =
                    _ruleParameters
                    .FindParameter("ruleCutTopBottomPlate")
                    .GetValueBoolean();
            }
            catch
            {
            }



            try
            {
                _base.BuildInPlace =
                    _ruleParameters
                    .FindParameter("ruleBuildInPlace")
                    .GetValueBoolean();
            }
            catch
            {
            }

            try
            {
                // Corner-brace fields are skipped for ordinary braces, whose collections lack
                // these parameters.
                if (_base.IsCornerBrace)
                {
                    _base.CornerBracePlacementType = GetCornerBracePlacementType();
                }
            }
            catch
            {
            }

            try
            {
                if (_base.IsCornerBrace)
                {
                    _base.CornerBraceSlope = RuleParameters
                    .FindParameter("ruleCornerBraceSlope")
                    .GetAngleValueDouble(doc, _base.CornerBraceSlope);
                }
            }
            catch
            {
            }

            try
            {
                _base.AddToSide =
                    (BraceAddPossiton)Enum.Parse(typeof(BraceAddPossiton),
                        _ruleParameters
                        .FindParameter("addToSideRule")
                        .GetValueString());
            }
            catch
            {
            }

        }

        /// <summary>
        /// Throws if the placement parameter is absent or holds a name that is not a
        /// `CornerBracePlacementType` member; the `UpdateFromRuleParameters` caller wraps it in a
        /// try, while `PropertyChangedMy` calls it only when the changed parameter is the placement
        /// list.
        /// </summary>
        private CornerBracePlacementType GetCornerBracePlacementType()
        {
            return (CornerBracePlacementType)Enum.Parse(typeof(CornerBracePlacementType),
                        _ruleParameters
                        .FindParameter("ruleCornerBracePlacementType")
                        .GetValueString());
        }

        /// <summary>
        /// Returns null for valid input and a localized message otherwise; any exception is
        /// swallowed and also yields null.
        /// </summary>
        public string Validate(Document doc, RuleParameterExtended rp)
        {
            string errorText = null;
            try
            {
                // Sentinel passed as the fallback to the length reader; getting it back means the
                // text could not be read as a number.
                var invalidVal = -9.912399e+06;

                if (rp.Name == "deltaY_Rule")
                {
                    var value = rp.GetLenghtValueDoubleFromDoubleOfFractional(_doc, invalidVal);
                    if (value.IsDoublesEqual(invalidVal))
                    {
                        errorText = Localization.GetString("messageEnterNumericValue");
                    }

                    // A reading below zero replaces any earlier message with the positive-number
                    // message.
                    if (value < 0)
                    {
                        errorText = Localization.GetString("messageEnterPossitiveNumericValue");
                    }
                }
            }
            catch
            {
            }

            return errorText;
        }
    }
}
