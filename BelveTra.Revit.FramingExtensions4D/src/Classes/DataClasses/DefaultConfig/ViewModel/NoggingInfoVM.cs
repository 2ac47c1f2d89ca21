/*
 * Turns one NoggingInfo into editable rule rows, reacts to edits of those rows and writes them
 * back into the same NoggingInfo. CreateRuleParameters builds a new row list and keeps the
 * document for later handling. It then calls PropertyChangedMy once for the insert flag and once
 * for the alternating flag, so the read-only states match the stored values. After that,
 * PropertyChangedMy handles each edit and notifies listeners, and UpdateFromRuleParameters reads
 * the rows back by name. Row names are shared by these three methods and the base class, so a
 * renamed row must change in all of them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.WPFStyles.EventsHandlers;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    /// <summary>
    /// Editor view model of one nogging row (NoggingInfo). CreateRuleParameters builds the rule
    /// list from _base1 and UpdateFromRuleParameters writes the edits back into the same instance.
    /// The two nogging arrays are shown as parameter groups "ArrayN1" and "ArrayN2".
    /// </summary>
    public class NoggingInfoVM : CommonTypeInfoBaseVM, IRuleParameterExtendedProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the insert row: used when the row is built, when its edits lock the other rows,
        /// when SetReadOnly skips it, and when it is written back.
        /// </summary>
        public const string InsertNoggingsRuleName = "insertNoggings_Rule";

        /// <summary>
        /// The wrapped row itself, not a copy: UpdateFromRuleParameters writes into it, so the
        /// caller's NoggingInfo changes.
        /// </summary>
        public NoggingInfo _base1;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Second listener, called with the edited row and the original event args;
        /// PropertyChanged, by contrast, only reports RuleParameters as changed.
        /// </summary>
        [XmlIgnore]
        public PropertyChangedEventHandler PropertyChangedHandler;

        /// <summary>
        /// Null until CreateRuleParameters runs; passed to the base class when it handles an edited
        /// row.
        /// </summary>
        protected Document _doc;
        protected readonly ConfigurationType _ct;
        protected readonly TypeOfNogging _typeOfNogging;
        protected readonly bool _extendEndsEnabled;
        /// <summary>
        /// CreateRuleParameters replaces this collection with a new one, so references to the old
        /// list keep its old rows.
        /// </summary>
        private ObservableCollectionEx<RuleParameterExtended> _ruleParameters = new ObservableCollectionEx<RuleParameterExtended>();
        private bool _isVisible = true;
        /// <summary>
        /// Nogging for horizontal rows; the constructor switches it to VerticalNogging for the
        /// vertical and vertical-free types.
        /// </summary>
        private string _tag = "Nogging";

        public NoggingInfoVM(NoggingInfo noggingInfo, ConfigurationType ct, TypeOfNogging typeOfNogging, int index, TypesFilter typesFilter, bool extendEndsEnabled = false)
            : base(noggingInfo, typesFilter, ct)
        {
            _base1 = noggingInfo;
            _ct = ct;
            _typeOfNogging = typeOfNogging;
            _extendEndsEnabled = extendEndsEnabled;
            Index = index;
            if (typeOfNogging == TypeOfNogging.VerticalNogging || typeOfNogging == TypeOfNogging.VerticalFreeNogging)
            {
                _tag = "VerticalNogging";
            }
        }

        /// <summary>
        /// One-based number of the row; shown as a Roman numeral in the captions.
        /// </summary>
        public int Index { get; set; }

        public TypeOfNogging TypeOfNogging => _typeOfNogging;

        public string DisplayName { get; set; }

        public string GroupName
        {
            get { return _base1.GroupName; }
            // GroupName always follows the wrapped info.
            set { }
        }

        [XmlIgnore]
        public bool IsVisible
        {
            get { return _isVisible; }
            set { _isVisible = value; }
        }

        [XmlIgnore]
        public string TAG
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// Reads and writes StudsType on the wrapped row, so setting it changes the stored info
        /// directly.
        /// </summary>
        [XmlIgnore]
        public StudType StudsType
        {
            get { return _base1.StudsType; }
            set { _base1.StudsType = value; }
        }

        /// <summary>
        /// Setting replaces the list without subscribing PropertyChangedMy to it; only
        /// CreateRuleParameters subscribes.
        /// </summary>
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters
        {
            get { return _ruleParameters; }
            set { _ruleParameters = value; }
        }

        /// <summary>
        /// True for the vertical and vertical-free types, or when the stud type is a vertical
        /// nogging. It picks the insert caption, hides diagonal placement and chooses the vertical
        /// cut captions.
        /// </summary>
        protected bool IsVertical => _typeOfNogging == TypeOfNogging.VerticalNogging
                                     || _typeOfNogging == TypeOfNogging.VerticalFreeNogging
                                     || StudsType.IsVerticalNogging();

        /// <summary>
        /// Caption of the insert check box, e.g. "Insert noggings II".
        /// </summary>
        public string GetInsertNoggingsCaption()
        {
            string caption = IsVertical
                ? FramingLocalizationUtils.GetString("globalCaptionInsertVerticalNoggings", "Insert vertical noggings")
                : FramingLocalizationUtils.GetString("globalCaptionInsertNoggings", "Insert noggings");
            string roman = GetRomanNumberFromIndex(Index);
            // There is no numeral for an Index of zero or below, so the caption then has no
            // trailing space.
            return string.IsNullOrEmpty(roman) ? caption : $"{caption} {roman}";
        }

        /// <summary>
        /// 1 gives "I", 4 gives "IV", 12 gives "XII". Zero or less gives an empty string.
        /// </summary>
        public static string GetRomanNumberFromIndex(int index)
        {
            if (index <= 0)
            {
                return string.Empty;
            }
            // The values descend and include the subtractive pairs, so the greedy loop gives
            // standard numerals. For 14 it takes X (rest 4), skips 9 and 5, then takes IV, giving
            // XIV. There is no upper limit: 3000 gives MMM.
            int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            var sb = new StringBuilder();
            int rest = index;
            for (int i = 0; i < values.Length; i++)
            {
                while (rest >= values[i])
                {
                    sb.Append(numerals[i]);
                    rest -= values[i];
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Rebuilds the whole list. Unless the row is a custom nogging block (whose member types
        /// come from its joint block), the common type rows (material, type, width, depth) are
        /// built first.
        /// </summary>
        public virtual void CreateRuleParameters(Document doc, string lengthFormat, BeamTypesCahce beamCache, ConfigurationType ct, StructuralMaterialType mt, bool isCustomNoggingBlock = false)
        {
            _doc = doc;
            // A fresh collection each time, so rows from an earlier call are dropped.
            _ruleParameters = new ObservableCollectionEx<RuleParameterExtended>();
            // The global flag chooses between two options: a weak wrapper, given a lambda that
            // unsubscribes it from this collection, or a direct subscription to PropertyChangedMy.
            if (GLOBAL_SETTINGS.USE_WEAK_EVENTS)
            {
                _ruleParameters.SetPropertyChangedEventHandler(EventHandlerUtils.MakeWeakSpecial<PropertyChangedEventHandler>(PropertyChangedMy, h => _ruleParameters.PropertyChanged -= h));
            }
            else
            {
                _ruleParameters.SetPropertyChangedEventHandler(PropertyChangedMy);
            }

            // The insert row comes first and starts from the stored InsertNoggings value.
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter(InsertNoggingsRuleName, GetInsertNoggingsCaption(), _base1.InsertNoggings));

            var description = new RuleParameterExtended
            {
                Name = "Description",
                Caption = FramingLocalizationUtils.GetString("globalCaptionDescription", "Description"),
                ValueString = _base1.Description ?? string.Empty,
            };
            description.SetDataType(typeof(string));
            _ruleParameters.Add(description);

            // A custom nogging block gets neither the common type rows nor the extend-ends row.
            if (!isCustomNoggingBlock)
            {
                // The family filter and its strict flag both come from the configuration type.
                CreateRuleParameters(_ruleParameters, doc, lengthFormat, beamCache,
                    GLOBAL_STATE.GetFamilyFilter(doc, ct, false), true, false,
                    GLOBAL_STATE.GetFamilyStrictByFiltervalue(ct));
                // The extend-ends row is built for GroupName, which always comes from the wrapped
                // info.
                _ruleParameters.Add(CreateExtendEndsParameter(GroupName, _extendEndsEnabled));
            }

            _ruleParameters.Add(CreateEnumParameter("BayType", FramingLocalizationUtils.GetString("globalCaptionBayType", "Bays"), _base1.BayType));
            // Kept in step with BayType; other view models react to its changes.
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleUseShortNoggings", FramingLocalizationUtils.GetString("globalCaptionUseShortNoggings", "Short noggings"), _base1.UseShortNoggings, false));
            _ruleParameters.Add(CreateEnumParameter("ruleFrameHostStructuralFilter", FramingLocalizationUtils.GetString("globalCaptionFrameHostStructuralFilter", "Structural hosts"), _base1.StructuralFilter));

            var joinFilter = CreateEnumParameter("ruleFrameHostJoinTypeFilter", FramingLocalizationUtils.GetString("globalCaptionFrameHostJoinTypeFilter", "Host join type"), _base1.FrameHostJoinTypeFilter);
            // Shown only while FRAME_HOST_TYPE holds its default value.
            joinFilter.IsVisible = GLOBAL_STATE.FRAME_HOST_TYPE == default(FrameHostType);
            _ruleParameters.Add(joinFilter);

            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("alignWithProjectBasePoint", FramingLocalizationUtils.GetString("globalCaptionAlignWithProjectBasePoint", "Align with project base point"), _base1.AlignWithProjectBasePoint));
            // The last argument is true for siding configuration types or for rows that act as
            // siding.
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleUseLastRow", FramingLocalizationUtils.GetString("globalCaptionUseLastRow", "Use last row"), _base1.CutLastRow, ct.IsSidingConfiguration() || _base1.ActAsSiding));

            var diagonal = CreateEnumParameter("ruleDiagonalNoggingPlacementType", FramingLocalizationUtils.GetString("globalCaptionDiagonalNoggingPlacementType", "Diagonal placement"), _base1.DiagonalSettings.PlacementType);
            // Diagonal placement is hidden for vertical rows but still built, so
            // UpdateFromRuleParameters still finds it.
            diagonal.IsVisible = !IsVertical;
            _ruleParameters.Add(diagonal);

            // Both cut rows list every BridgingCutType value, captioned by the vertical or bracing
            // subtype.
            var cutType = CreateCutTypeParameter("ruleCutType", FramingLocalizationUtils.GetString("globalCaptionCutStuds", "Cut"), _base1.CutType);
            _ruleParameters.Add(cutType);
            _ruleParameters.Add(CreateCutTypeParameter("ruleCutEndsType", FramingLocalizationUtils.GetString("globalCaptionCutEnds", "Cut ends"), _base1.CutEndsType));

            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("cutBracing_Rule", FramingLocalizationUtils.GetString("globalCaptionCutBracing", "Cut bracing"), _base1.CutBracing));
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("rotateBySlope", FramingLocalizationUtils.GetString("globalCaptionRotateBySlope", "Rotate by slope"), _base1.RotateBySlope));
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleCrossTopToStud", FramingLocalizationUtils.GetString("globalCaptionCrossTopBottomToStud", "Cross top/bottom to stud"), _base1.CrossTopBottomToStud));
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleCrossDiagonalCripple", FramingLocalizationUtils.GetString("globalCaptionCrossDiagonalCripple", "Cross diagonal cripples"), _base1.CrossDiagonalCrippleStuds));
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleCrossVerticalCripple", FramingLocalizationUtils.GetString("globalCaptionCrossVerticalCripple", "Cross vertical cripples"), _base1.CrossVerticalCrippleStuds));

            // The three bay counts are shown as stored; they are clamped only when written back.
            _ruleParameters.Add(RuleParameterExtended.CreateIntParameter("ruleNumberOfBays", FramingLocalizationUtils.GetString("globalCaptionNumberOfBays", "Number of bays"), _base1.NumberOfBays));
            _ruleParameters.Add(RuleParameterExtended.CreateIntParameter("ruleEveryNumberOfBays", FramingLocalizationUtils.GetString("globalCaptionEveryNumberOfBays", "Every n-th bay"), _base1.EveryNumberOfBays));
            _ruleParameters.Add(RuleParameterExtended.CreateIntParameter("ruleStartBaysFromIndex", FramingLocalizationUtils.GetString("globalCaptionStartBaysFromIndex", "Start from bay"), _base1.StartBaysFromIndex));
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleForFirstAndLast", FramingLocalizationUtils.GetString("globalCaptionForFirstAndLast", "First and last bay"), _base1.ForFirstAndLast));
            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleExceptFirstAndLast", FramingLocalizationUtils.GetString("globalCaptionExceptFirstAndLast", "Except first and last bay"), _base1.ExceptFirstAndLast));
            _ruleParameters.Add(CreateEnumParameter("ruleBayPossition", FramingLocalizationUtils.GetString("globalCaptionBayPosition", "Bay position"), _base1.BayPossition));

            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleUseAlternatingOffset", FramingLocalizationUtils.GetString("globalCaptionUseAlternatingOffset", "Alternating offset"), _base1.UseAlternatingOffset));
            // Starts editable; the call at the end locks it when alternating offset is off.
            _ruleParameters.Add(RuleParameterExtended.CreateLength(doc, "ruleAlternatingOffset", FramingLocalizationUtils.GetString("globalCaptionAlternatingOffset", "Alternating offset value"), _base1.AlternatingOffset, lengthFormat));

            // Only VerticalNogging counts here; VerticalFreeNogging passes false.
            bool isHorizontalVertical = _typeOfNogging == TypeOfNogging.VerticalNogging;
            // The suffixes 1 and 2 name the array groups and must match the suffixes used in
            // UpdateFromRuleParameters.
            _ruleParameters.Add(_base1.Array1.CreateRuleParameters(StudsType, _base1.RotateBySlope, doc, lengthFormat, ct, "1", isHorizontalVertical));
            _ruleParameters.Add(_base1.Array2.CreateRuleParameters(StudsType, _base1.RotateBySlope, doc, lengthFormat, ct, "2", isHorizontalVertical));

            _ruleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleBuildInPlace", FramingLocalizationUtils.GetString("labelBuildInPlace", "Build in place"), _base1.BuilInPlace));

            // Runs the handler once for the insert row and once for the alternating row with null
            // args, so the read-only states match the stored values. Listeners are also notified,
            // with those null args.
            PropertyChangedMy(_ruleParameters.FindParameter(InsertNoggingsRuleName), null);
            PropertyChangedMy(_ruleParameters.FindParameter("ruleUseAlternatingOffset"), null);
        }

        /// <summary>
        /// Keys are enum names and captions are their localized strings. A value not defined in the
        /// enum leaves ValueString null, because Enum.GetName returns null for it.
        /// </summary>
        private static RuleParameterExtended CreateEnumParameter<T>(string name, string caption, T value) where T : struct
        {
            var rp = new RuleParameterExtended { Name = name, Caption = caption };
            foreach (T v in Enum.GetValues(typeof(T)))
            {
                rp.AddKeyValue(Enum.GetName(typeof(T), v), MultilangEnumerationConv.GetMultilanguageString(v), string.Empty);
            }
            rp.ValueString = Enum.GetName(typeof(T), value);
            rp.SetDataType(typeof(string));
            return rp;
        }

        private RuleParameterExtended CreateCutTypeParameter(string name, string caption, BridgingCutType value)
        {
            // Vertical rows take the vertical-nogging captions; all others take the
            // bracing-nogging captions.
            var subType = IsVertical ? BridgingCutTypeSubTypes.VerticalNogging : BridgingCutTypeSubTypes.BracingNogging;
            var rp = new RuleParameterExtended { Name = name, Caption = caption };
            foreach (BridgingCutType v in Enum.GetValues(typeof(BridgingCutType)))
            {
                rp.AddKeyValue(Enum.GetName(typeof(BridgingCutType), v), BridgingCutTypeUtils.GetCutTypeCaption(v, subType), string.Empty);
            }
            rp.ValueString = Enum.GetName(typeof(BridgingCutType), value);
            rp.SetDataType(typeof(string));
            return rp;
        }

        /// <summary>
        /// Writes the edits back. Each field keeps its stored value when its parameter is missing
        /// or does not parse.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            var rps = _ruleParameters;
            // Null only if RuleParameters was set to null.
            if (rps == null)
            {
                return;
            }
            // The base rows, such as material and type, are written first.
            UpdateFromRuleParameters(rps, doc, false);

            // Each field is written in its own Try, so a failing row leaves that field alone and
            // the next field is still written.
            Try(() => _base1.InsertNoggings = rps.UpdateBoolean(InsertNoggingsRuleName, _base1.InsertNoggings));
            Try(() => _base1.Description = rps.UpdateText("Description", _base1.Description));
            // BayType also sets UseShortNoggings.
            Try(() => _base1.BayType = rps.UpdateEnum("BayType", _base1.BayType));
            Try(() => _base1.StructuralFilter = rps.UpdateEnum("ruleFrameHostStructuralFilter", _base1.StructuralFilter));
            Try(() => _base1.FrameHostJoinTypeFilter = rps.UpdateEnum("ruleFrameHostJoinTypeFilter", _base1.FrameHostJoinTypeFilter));
            Try(() => _base1.AlignWithProjectBasePoint = rps.UpdateBoolean("alignWithProjectBasePoint", _base1.AlignWithProjectBasePoint));
            Try(() => _base1.CutLastRow = rps.UpdateBoolean("ruleUseLastRow", _base1.CutLastRow));
            Try(() => _base1.DiagonalSettings.PlacementType = rps.UpdateEnum("ruleDiagonalNoggingPlacementType", _base1.DiagonalSettings.PlacementType));
            Try(() => _base1.CutType = rps.UpdateEnum("ruleCutType", _base1.CutType));
            Try(() => _base1.CutEndsType = rps.UpdateEnum("ruleCutEndsType", _base1.CutEndsType));
            Try(() => _base1.CutBracing = rps.UpdateBoolean("cutBracing_Rule", _base1.CutBracing));
            Try(() => _base1.RotateBySlope = rps.UpdateBoolean("rotateBySlope", _base1.RotateBySlope));
            Try(() => _base1.CrossTopBottomToStud = rps.UpdateBoolean("ruleCrossTopToStud", _base1.CrossTopBottomToStud));
            Try(() => _base1.CrossDiagonalCrippleStuds = rps.UpdateBoolean("ruleCrossDiagonalCripple", _base1.CrossDiagonalCrippleStuds));
            Try(() => _base1.CrossVerticalCrippleStuds = rps.UpdateBoolean("ruleCrossVerticalCripple", _base1.CrossVerticalCrippleStuds));
            // Counts are clamped: a bay count of -2 is stored as 0, and an every-n-th or start-bay
            // value of 0 is stored as 1.
            Try(() => _base1.NumberOfBays = Math.Max(0, rps.UpdateInt("ruleNumberOfBays", _base1.NumberOfBays)));
            Try(() => _base1.EveryNumberOfBays = Math.Max(1, rps.UpdateInt("ruleEveryNumberOfBays", _base1.EveryNumberOfBays)));
            Try(() => _base1.StartBaysFromIndex = Math.Max(1, rps.UpdateInt("ruleStartBaysFromIndex", _base1.StartBaysFromIndex)));
            Try(() => _base1.ForFirstAndLast = rps.UpdateBoolean("ruleForFirstAndLast", _base1.ForFirstAndLast));
            Try(() => _base1.ExceptFirstAndLast = rps.UpdateBoolean("ruleExceptFirstAndLast", _base1.ExceptFirstAndLast));
            Try(() => _base1.BayPossition = rps.UpdateEnum("ruleBayPossition", _base1.BayPossition));
            Try(() => _base1.UseAlternatingOffset = rps.UpdateBoolean("ruleUseAlternatingOffset", _base1.UseAlternatingOffset));
            Try(() => _base1.AlternatingOffset = rps.UpdateDoubleLength("ruleAlternatingOffset", doc, _base1.AlternatingOffset));
            Try(() => _base1.BuilInPlace = rps.UpdateBoolean("ruleBuildInPlace", _base1.BuilInPlace));
            // The arrays are read last, with the same suffixes used when they were built.
            Try(() => _base1.Array1.UpdateFromRuleParameters(rps, doc, "1"));
            Try(() => _base1.Array2.UpdateFromRuleParameters(rps, doc, "2"));
        }

        /// <summary>
        /// Swallows every exception; when the lookup or parse throws, the assignment never happens
        /// and the field keeps its value.
        /// </summary>
        private static void Try(System.Action action)
        {
            try
            {
                action();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reacts to edits: the insert flag locks or unlocks the row, the bay type keeps the
        /// short-noggings flag in step, the alternating flag locks its value. Listeners are told last.
        /// </summary>
        public virtual void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            var rp = sender as RuleParameterExtended;
            // Senders that are not rule rows, null included, return before any listener is
            // notified.
            if (rp == null)
            {
                return;
            }
            try
            {
                // Base handling runs first, with the document saved by CreateRuleParameters; its
                // exceptions are swallowed so the local reactions below still run.
                base.PropertyChanged(rp, _doc, RuleParameters, null);
            }
            catch
            {
            }

            if (rp.Name == InsertNoggingsRuleName)
            {
                // Unchecking insert makes every other row except the description read-only;
                // checking it makes them editable again.
                SetReadOnly(!rp.GetValueBoolean());
            }
            else if (rp.Name == "BayType")
            {
                try
                {
                    // An unparsable bay type is ignored. The short-noggings row is written only
                    // when it differs from what the bay type implies: a short-bay type with the
                    // row false sets it to True.
                    var bayType = (NoggingBayType)Enum.Parse(typeof(NoggingBayType), rp.GetValueString());
                    var shortRule = RuleParameters.FindParameter("ruleUseShortNoggings");
                    if (shortRule != null && shortRule.GetValueBoolean() != bayType.IsShortBays())
                    {
                        shortRule.ValueString = bayType.IsShortBays().ToString();
                    }
                }
                catch
                {
                }
            }
            else if (rp.Name == "ruleUseAlternatingOffset")
            {
                // The offset value is editable only while alternating offset is checked.
                RuleParameters.SetReadOnlyForParameter("ruleAlternatingOffset", !rp.GetValueBoolean());
            }

            // PropertyChangedHandler gets the row and args as received; PropertyChanged reports
            // only that RuleParameters changed.
            PropertyChangedHandler?.Invoke(sender, e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RuleParameters)));
        }

        private void SetReadOnly(bool readOnly)
        {
            // Works on a copy of the list, and ReadOnly failures on single rows are ignored.
            foreach (var rp in RuleParameters.ToList())
            {
                // The insert row must stay editable, or the row could not be turned back on; the
                // description stays editable as well.
                if (rp == null || rp.Name == InsertNoggingsRuleName || rp.Name == "Description")
                {
                    continue;
                }
                try
                {
                    rp.ReadOnly = readOnly;
                }
                catch
                {
                }
            }
        }
    }
}
