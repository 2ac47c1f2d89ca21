/*
 * Holds the settings for vertical free noggings and exposes them as editable rule parameters.
 * VerticalFreeNogingInfo stores which frame members noggings are added to and aligned with.
 * VerticalFreeNogingInfoVM builds a list of named rule parameters from that info and later reads
 * the edited values back into the same instance. CreateRuleParameters has to run before
 * UpdateFromRuleParameters, because the update looks parameters up by the names the create step
 * registered. PropertyChangedMyy keeps dependent rows read-only while their controlling switch is
 * off. BottomPlateFrameInfo adds a pad property that is kept out of XML serialization.
 */
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.Frame;
using System;
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{

    /// <summary>
    /// Adds no members of its own and only chains to the base default constructor.
    /// </summary>
    public class VerticalFreeNogingSettings : FetchVerticalLinesAndBeamsSettings
    {
        public VerticalFreeNogingSettings() : base()
        {
            
        }
    }
    public class VerticalFreeNogingInfo : ViewModel.Noggings.NoggingInfo
    {
        /// <summary>
        /// A null value means no choice has been made yet; the property getter resolves it on first
        /// read.
        /// </summary>
        private bool? _sillHeaderSplitsNoggingsOnEndPoints;

        /// <summary>
        /// Each instance starts from GetDefaultSettings until a constructor or
        /// UpdateFromRuleParameters replaces or edits it.
        /// </summary>
        public FetchVerticalLinesAndBeamsSettings Settings = FetchVerticalLinesAndBeamsSettings.GetDefaultSettings();

        public FrameSource AddByFrame { get; set; } = FrameSource.MainFrame;
        public VerticalFreeNogingInfo()
        {
            
        }


        /// <summary>
        /// On the first read with no stored value, the getter computes true only when AddByFrame is
        /// CurrentFrame and stores that result. After that, changing AddByFrame has no effect. For
        /// example, a read while AddByFrame is MainFrame fixes the value at false. Setting null
        /// brings back the lazy default. The getter never returns null.
        /// </summary>
        public bool? SillHeaderSplitsNoggingsOnEndPoints
        {
            get
            {
                if (_sillHeaderSplitsNoggingsOnEndPoints == null)
                {
                    _sillHeaderSplitsNoggingsOnEndPoints = AddByFrame == FrameSource.CurrentFrame;
                }

                return _sillHeaderSplitsNoggingsOnEndPoints;
            }
            set => _sillHeaderSplitsNoggingsOnEndPoints = value;
        }

        /// <summary>
        /// Copies only the base nogging fields. Settings, AddByFrame and the sill/header flag keep
        /// their defaults.
        /// </summary>
        public VerticalFreeNogingInfo(ViewModel.Noggings.NoggingInfo fromBase)
        {
            CopyFields(fromBase);
        }

        /// <summary>
        /// Chains to the base-copy constructor, then copies the vertical-specific members. Settings
        /// is a class reference, so the copy and the source share one settings object, and edits
        /// through either show in both. Reading the source's flag resolves its lazy default, so the
        /// copy always gets a concrete value.
        /// </summary>
        public VerticalFreeNogingInfo(VerticalFreeNogingInfo fromBase, bool temp) : this((ViewModel.Noggings.NoggingInfo)fromBase)
        {
            Settings = fromBase.Settings;
            AddByFrame = fromBase.AddByFrame;
            SillHeaderSplitsNoggingsOnEndPoints = fromBase.SillHeaderSplitsNoggingsOnEndPoints;
        }
    }

    public class VerticalFreeNogingInfoVM : ViewModel.NoggingInfoVM
    {
        /// <summary>
        /// The instance that UpdateFromRuleParameters writes into, so edits reach every other
        /// holder of this object.
        /// </summary>
        private readonly VerticalFreeNogingInfo _noggingInfo;
        private NoggingSettings _settings;
        private bool _isCustomNoggingBlock;

        /// <summary>
        /// Passes the VerticalFreeNogging nogging type and the number 1 to the base view-model
        /// along with the shared filter and configuration type.
        /// </summary>
        public VerticalFreeNogingInfoVM(VerticalFreeNogingInfo noggingInfo, TypesFilter typesFilter, ConfigurationType ct, NoggingSettings settings):base(noggingInfo,ct,TypeOfNogging.VerticalFreeNogging, 1, typesFilter)
        {
            _settings = settings;
            _noggingInfo = noggingInfo;
        }

        /// <summary>
        /// Lets the base build the common parameters first, then routes change events through
        /// PropertyChangedMyy. It then appends this type's rows in display order: the frame source
        /// choice, the sill/header flag placed right after ruleUseShortNoggings, a caption label,
        /// the indented member checkboxes and the framing side.
        /// </summary>
        public override void CreateRuleParameters(Document doc, string lengthFormat, BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, bool isCustomNoggingBlock = false)
        {
            _isCustomNoggingBlock = isCustomNoggingBlock;
            base.CreateRuleParameters(doc, lengthFormat, beamCache, ct, mt, isCustomNoggingBlock);
            RuleParameters.SetPropertyChangedEventHandler(PropertyChangedMyy);
            // Indentation prefix, so the checkbox captions appear nested under the caption label
            // added below.
            var p4 = $"    ";
            AddAddAndAllignWithFrameRule();


            // Calling .Value cannot throw here, because the getter replaces null before returning.
            var newParam = RuleParameterExtended.CreateBooleanParameter(
                "SillHeaderSplitsNoggingsOnEndPoints",
                FramingLocalizationUtils.GetString("globalCaptionSillHeaderSplitsVerticalNoggingOnEndPoints"),
                _noggingInfo.SillHeaderSplitsNoggingsOnEndPoints.Value);


            // Places the flag directly after ruleUseShortNoggings. If Insert throws, for instance
            // on an index outside the list, the flag is appended at the end instead.
            var location = RuleParameters.GetIndexOfParameter("ruleUseShortNoggings");
            try
            {
                RuleParameters.Insert(location + 1, newParam);
            }
            catch
            {
                RuleParameters.Add(newParam);
            }
            


            // A label row with no editable value that heads the checkbox group below.
            AddEmptyRule($"{FramingLocalizationUtils.GetString("globalCaptionAddAndAllignWith")}:", $"   ");
            AddBoolRule("includeFrameEnds", $"{p4}{FramingLocalizationUtils.GetString("globalCaptionEndConnectionStud")}", _noggingInfo.Settings.FrameEnds);
            AddBoolRule("includeStuds", $"{p4}{FramingLocalizationUtils.GetString("globalCaptionVerticalStud")}", _noggingInfo.Settings.Studs);
            AddBoolRule("includeTopRidges", $"{p4}{FramingLocalizationUtils.GetString("globalCaptionTopRidgeStuds")}", _noggingInfo.Settings.TopRidges);
            AddBoolRule("includeBottomRidges", $"{p4}{FramingLocalizationUtils.GetString("globalCaptionBottomRidgeStuds")}", _noggingInfo.Settings.BottomRidges);
            AddBoolRule("includeTJoinStuds", $"{p4}{FramingLocalizationUtils.GetString("globalCaptionTConnection")}", _noggingInfo.Settings.Tjoin);
            AddBoolRule("includeKings", $"{p4}{FramingLocalizationUtils.GetString("globalCaptionKingStud")}", _noggingInfo.Settings.OpeningSettings.King);
            AddBoolRule("includeTrimmers", $"{p4}{FramingLocalizationUtils.GetString("globalCaptionTrimmer")}", _noggingInfo.Settings.OpeningSettings.Trimmer);
            AddBoolRule("includeTopTrimmers", $"{p4}{FramingLocalizationUtils.GetString("globalCaptionTopTrimmer")}", _noggingInfo.Settings.OpeningSettings.TopTrimmer);
            AddBoolRule("includeBottomTrimmers", $"{p4}{FramingLocalizationUtils.GetString("globalCaptionBottomTrimmer")}", _noggingInfo.Settings.OpeningSettings.BottomTrimmer);
            AddBoolRule("includeTopCripples", $"{p4}{FramingLocalizationUtils.GetString("globalCaptionTopCripple")}", _noggingInfo.Settings.OpeningSettings.TopCripple);
            AddBoolRule("includeBottomCripples", $"{p4}{FramingLocalizationUtils.GetString("globalCaptionBottomCripple")}", _noggingInfo.Settings.OpeningSettings.BottomCripple);
            AddGetOpeningElementAtSideRule();





            // Replays the handler for the three controlling parameters so read-only states match
            // the initial values before any edit. insertNoggings_Rule is replayed before
            // ruleUseShortNoggings, so the later call decides the initial lock on the sill/header
            // flag.
            PropertyChangedMyy(RuleParameters.FindParameter("insertNoggings_Rule"), null);
            PropertyChangedMyy(RuleParameters.FindParameter("ruleUseShortNoggings"), null);
            PropertyChangedMyy(RuleParameters.FindParameter("BayType"), null);
        }

        /// <summary>
        /// Offers every FrameSource value, keyed by its enum name and captioned with its
        /// description. The stored value is the enum name, which GetEnum parses back.
        /// </summary>
        private void AddAddAndAllignWithFrameRule()
        {
            var param = new RuleParameterExtended()
            {
                Name = "addAndAllignWithFrame",
                Caption = Localization.GetString("globalCaptionAddAndAllignWithFrame"),
                ValueString = Enum.GetName(typeof(FrameSource), _noggingInfo.AddByFrame)
            };
            foreach (FrameSource frameSide in Enum.GetValues(typeof(FrameSource)))
            {
                param.AddKeyValue(
                    Enum.GetName(typeof(FrameSource), frameSide),
                    frameSide.GetDescription(),
                    "");
            }
            param.SetDataType(typeof(string));
            RuleParameters.Add(param);
        }

        /// <summary>
        /// Offers only the sides that IsValidOpeningSide accepts. The current side's name is still
        /// used as the initial value.
        /// </summary>
        private void AddGetOpeningElementAtSideRule()
        {
            var param = new RuleParameterExtended()
            {
                Name = "ruleGetOpeningElementsAtSide",
                Caption = Localization.GetString("globalCaptionFramingSide"),
                ValueString = Enum.GetName(typeof(FrameSide), _noggingInfo.Settings.OpeningSettings.Side)
            };
            param.SetDataType(typeof(string));
            foreach (FrameSide frameSide in Enum.GetValues(typeof(FrameSide)))
            {
                if (BelveTra.Revit.FramingExtensions4D.Frame.FrameSideUtilities.IsValidOpeningSide(frameSide))
                {
                    param.AddKeyValue(
                        Enum.GetName(typeof(FrameSide), frameSide),
                        BelveTra.Revit.FramingExtensions4D.Frame.FrameSideUtilities.GetOpeningSideCaption(frameSide),
                        "");
                }
            }

            RuleParameters.Add(param);
        }
        /// <summary>
        /// Stores the flag as its ToString text, either True or False, with a bool data type, so
        /// the row reads back through GetValueBoolean.
        /// </summary>
        private void AddBoolRule(string name, string caption, bool value)
        {
            var rule = new RuleParameterExtended()
            {
                Name = name,
                Caption = caption,
                ValueString = value.ToString(),
            };
            rule.SetDataType(typeof(bool));
            RuleParameters.Add(rule);
        }

        /// <summary>
        /// The Label data type turns this into a caption row. Its name is built from GroupName plus
        /// a fixed suffix.
        /// </summary>
        protected void AddEmptyRule(string caption, string value)
        {
            var rule = new RuleParameterExtended()
            {
                Name = GroupName + $"ruleEmpty",
                Caption = caption,
            };
            rule.SetDataType(typeof(Label));
            rule.ValueString = value;
            RuleParameters.Add(rule);
        }

        /// <summary>
        /// All steps share one catch that swallows every exception. If any step fails, the
        /// assignments before it stay applied and the ones after it are skipped.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc, bool updateParams = false)
        {
            try
            {
                base.UpdateFromRuleParameters(doc);
                // Keeps the current frame source when the parameter is missing or its text does
                // not parse.
                _noggingInfo.AddByFrame = GetEnum( _noggingInfo.AddByFrame);
                _noggingInfo.Settings.FrameEnds = GetValueBoolean("includeFrameEnds");
                _noggingInfo.Settings.Studs = GetValueBoolean("includeStuds");
                _noggingInfo.Settings.TopRidges = GetValueBoolean("includeTopRidges");
                _noggingInfo.Settings.BottomRidges = GetValueBoolean("includeBottomRidges");
                _noggingInfo.Settings.Tjoin = GetValueBoolean("includeTJoinStuds");
                // There is no separate row for additional studs, support studs or additional
                // support studs, so all three follow the Studs checkbox.
                _noggingInfo.Settings.AdditionalSupportStuds = _noggingInfo.Settings.SupportStuds = _noggingInfo.Settings.AdditionalStuds = _noggingInfo.Settings.Studs;
                _noggingInfo.Settings.OpeningSettings.King = GetValueBoolean("includeKings");
                _noggingInfo.Settings.OpeningSettings.Trimmer = GetValueBoolean("includeTrimmers");
                _noggingInfo.Settings.OpeningSettings.TopTrimmer = GetValueBoolean("includeTopTrimmers");
                _noggingInfo.Settings.OpeningSettings.BottomTrimmer = GetValueBoolean("includeBottomTrimmers");
                _noggingInfo.Settings.OpeningSettings.TopCripple = GetValueBoolean("includeTopCripples");
                _noggingInfo.Settings.OpeningSettings.BottomCripple = GetValueBoolean("includeBottomCripples");
                // Enum.Parse throws if the side parameter is missing or holds an unknown name. The
                // outer catch then leaves the sill/header flag below unchanged.
                _noggingInfo.Settings.OpeningSettings.Side = (FrameSide)Enum.Parse(typeof(FrameSide), RuleParameters.FindParameter("ruleGetOpeningElementsAtSide").GetValueString());

                // Sends the current value along with the parameter name. The getter never yields
                // null, so .Value does not throw.
                _noggingInfo.SillHeaderSplitsNoggingsOnEndPoints =
                    RuleParameters.UpdateBoolean(
                        "SillHeaderSplitsNoggingsOnEndPoints", _noggingInfo.SillHeaderSplitsNoggingsOnEndPoints.Value);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The null-conditional operator skips the whole chain when RuleParameters is null and
        /// passes null to Enum.Parse. That call throws, and so does an unknown name or a missing
        /// parameter. In each of these cases the fallback is returned.
        /// </summary>
        private FrameSource GetEnum(FrameSource fallBackValue)
        {
            try
            {
                return (FrameSource) Enum.Parse(typeof(FrameSource),  RuleParameters?.FindParameter("addAndAllignWithFrame")
                       .GetValueString());
            }
            catch
            {
                return fallBackValue;
            }
        }

        /// <summary>
        /// Returns false when the list or the named parameter is absent, so a missing row reads as
        /// unchecked.
        /// </summary>
        private bool GetValueBoolean(string name)
        {
            if (RuleParameters != null)
            {
                var param = RuleParameters.FindParameter(name);
                if (param != null)
                {
                    return param.GetValueBoolean();

                }
            }

            return false;
        }

        /// <summary>
        /// Runs the base handler first, then applies this type's dependencies. When
        /// insertNoggings_Rule is unchecked, every row this class added becomes read-only. When
        /// ruleUseShortNoggings is unchecked, only the sill/header flag is locked. Other
        /// parameters, including BayType, are handled only by the base.
        /// </summary>
        public void PropertyChangedMyy(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var parameter = sender as RuleParameterExtended;
            PropertyChangedMy(sender, e);
            if (parameter != null)
            {
                if (parameter.Name == "insertNoggings_Rule")
                {
                    SetReadOnly(!parameter.GetValueBoolean());
                }
                else if (parameter.Name == "ruleUseShortNoggings")
                {
                    SetReadOnlyFlag("SillHeaderSplitsNoggingsOnEndPoints", !parameter.GetValueBoolean());
                }
            }
        }

        /// <summary>
        /// Lists every editable row added in CreateRuleParameters. A new row needs an entry here to
        /// follow the insertNoggings_Rule switch.
        /// </summary>
        private void SetReadOnly(bool readOnly)
        {
            SetReadOnlyFlag("includeFrameEnds", readOnly);
            SetReadOnlyFlag("includeStuds", readOnly);
            SetReadOnlyFlag("includeKings", readOnly);
            SetReadOnlyFlag("includeTrimmers", readOnly);
            SetReadOnlyFlag("includeTopTrimmers", readOnly);
            SetReadOnlyFlag("includeBottomTrimmers", readOnly);
            SetReadOnlyFlag("includeTopCripples", readOnly);
            SetReadOnlyFlag("includeBottomCripples", readOnly);
            SetReadOnlyFlag("includeTopRidges", readOnly);
            SetReadOnlyFlag("includeBottomRidges", readOnly);
            SetReadOnlyFlag("includeTJoinStuds", readOnly);
            SetReadOnlyFlag("SillHeaderSplitsNoggingsOnEndPoints", readOnly);
            SetReadOnlyFlag("addAndAllignWithFrame", readOnly);

            SetReadOnlyFlag("ruleGetOpeningElementsAtSide", readOnly);
        }

        private void SetReadOnlyFlag(string name, bool readOnly)
        {
            RuleParameters.SetReadOnlyForParameter(name, readOnly);
        }
    }

    public partial class BottomPlateFrameInfo : BottomPlateFrameInfoSingle
    {
        /// <summary>
        /// Backing field for PadInfo.
        /// </summary>
        private DefaultBottomPlatePad _padInfo;
        public BottomPlateFrameInfo()
        {

        }

        /// <summary>
        /// XmlSerializer skips this property, so a deserialized instance has no pad until code sets
        /// one.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DefaultBottomPlatePad PadInfo
        {
            get => _padInfo;
            set => _padInfo = value;
        }

    }
}
