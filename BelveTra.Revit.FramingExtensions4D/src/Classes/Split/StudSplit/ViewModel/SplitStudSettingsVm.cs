/*
 * Turns a StudSplitSettings into the rule parameters shown on a dialog tab, rechecks the entered
 * values after every parameter change and reports the result through a callback. It also writes
 * accepted values back on request. CreateRuleParameters has to run first: it builds the list,
 * remembers the document that Validate uses for lengths and hooks the change handler. The
 * parameter names are the keys shared by building, validating and updating, so a name changed in
 * one place must change in all three.
 */
using System;
using System.ComponentModel;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit.ViewModel
{
    /// <summary>
    /// Tab of the stud split dialog. It shows the split layout (direction, first offset, spacing,
    /// count, last split limit, gap, split by slope) and a button to measure the first offset
    /// from a picked element; the button's command is set by StudSplitUiService.
    /// </summary>
    public class SplitStudSettingsVm : RuleParameterProviderBase
    {
        /// <summary>
        /// Public so other code can find the pick button among RuleParameters by name.
        /// </summary>
        public const string PickElementParameterName = "pickElementToOffsetFrom";

        private readonly StudSplitSettings _settings;
        private readonly Action<bool> _changedAction;
        /// <summary>
        /// Set by CreateRuleParameters; Validate reads lengths with it.
        /// </summary>
        private Document _doc;
        private FormShowReason _showReason;

        /// <summary>
        /// Replaced with a new collection on every CreateRuleParameters call, so anything holding
        /// the old collection keeps the old parameters.
        /// </summary>
        public ObservableCollectionEx<RuleParameterExtended> RuleParameters { get; set; } = new ObservableCollectionEx<RuleParameterExtended>();

        public StudSplitSettings Settings => _settings;

        /// <param name="changedAction">Called with false while the entered values are invalid and
        /// true once they are valid again (enables the dialog's OK button).</param>
        public SplitStudSettingsVm(StudSplitSettings settings, string tabCaption, Action<bool> changedAction)
        {
            // A null settings object is replaced by a default one, so Settings is never null.
            _settings = settings ?? new StudSplitSettings();
            _changedAction = changedAction;
            DisplayName = tabCaption;
            TAG = "CustomDisplayName";
            GroupName = "SplitStud";
            StudsType = StudType.VerticalStud;
        }

        public void CreateRuleParameters(Document doc, FormShowReason showReason)
        {
            _doc = doc;
            _showReason = showReason;
            RuleParameters = new ObservableCollectionEx<RuleParameterExtended>();

            var direction = new RuleParameterExtended
            {
                Name = "ruleArrayDirection",
                Caption = FramingLocalizationUtils.GetString("globalCaptionMeasureFrom", "Measure from"),
            };
            foreach (ArrayFromTopBottom value in new[] { ArrayFromTopBottom.FromBottom, ArrayFromTopBottom.FromTop })
            {
                direction.AddKeyValue(Enum.GetName(typeof(ArrayFromTopBottom), value), MultilangEnumerationConv.GetMultilanguageString(value), string.Empty);
            }
            // Only a stored FromTop shows as From top; every other value, including any further
            // member of the enum, shows as From bottom.
            direction.ValueString = Enum.GetName(typeof(ArrayFromTopBottom),
                _settings.ArrayDirection == ArrayFromTopBottom.FromTop ? ArrayFromTopBottom.FromTop : ArrayFromTopBottom.FromBottom);
            direction.SetDataType(typeof(string));
            RuleParameters.Add(direction);

            RuleParameters.Add(RuleParameterExtended.CreateLength(doc, "ruleOffset", FramingLocalizationUtils.GetString("globalCaptionOffset", "Offset"), _settings.Offset, string.Empty));
            RuleParameters.Add(RuleParameterExtended.CreateLength(doc, "ruleOffsetFromSelectedElement", FramingLocalizationUtils.GetString("globalCaptionOffsetFromSelectedElement", "Offset from selected element"), _settings.OffsetFromSelectedElement, string.Empty));
            RuleParameters.Add(new RuleParameterExtendedWithCommand
            {
                Name = PickElementParameterName,
                Caption = FramingLocalizationUtils.GetString("globalCaptionSelectLineBasedElement", "Select element"),
                Command = new RelayCommandWithRS(param => { }, param => true),
                CommandCaption = FramingLocalizationUtils.GetString("globalCaptionSelectLineBasedElement", "Select element"),
            });
            RuleParameters.Add(RuleParameterExtended.CreateLength(doc, "ruleSpacing", FramingLocalizationUtils.GetString("globalCaptionArraySpacing", "Spacing"), _settings.Spacing, string.Empty));
            // This name lacks the rule prefix of the others; UpdateFromRuleParameters and Validate
            // look it up under the same string.
            RuleParameters.Add(RuleParameterExtended.CreateIntParameter("numberRule", FramingLocalizationUtils.GetString("globalCaptionNumber", "Number"), _settings.Number));
            RuleParameters.Add(RuleParameterExtended.CreateLength(doc, "ruleMinimalDistanceOfLastSplit", FramingLocalizationUtils.GetString("globalCaptionMinimalDistanceOfLastSplit", "Minimal distance of last split"), _settings.MinimalDistanceOfLastSplit, string.Empty));
            RuleParameters.Add(RuleParameterExtended.CreateLength(doc, "ruleGap", FramingLocalizationUtils.GetString("globalCaptionGap", "Gap"), _settings.Gap, string.Empty));
            RuleParameters.Add(RuleParameterExtended.CreateBooleanParameter("ruleSplitBySlope", FramingLocalizationUtils.GetString("globalCaptionSplitBySlope", "Split by slope"), _settings.SplitBySlope));

            // The handler is attached only after every parameter is added. The immediate Validate
            // then reports the starting state, so stored settings with Number 0 disable OK as soon
            // as the tab is built.
            RuleParameters.SetPropertyChangedEventHandler(PropertyChangedMy);
            Validate();
        }

        /// <summary>
        /// Writes the dialog values back into the settings; a missing or unparsable value keeps
        /// the stored one.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            var rps = RuleParameters;
            if (rps == null)
            {
                return;
            }
            _settings.ArrayDirection = rps.UpdateEnum("ruleArrayDirection", _settings.ArrayDirection);
            _settings.Offset = rps.UpdateDoubleLength("ruleOffset", doc, _settings.Offset);
            _settings.OffsetFromSelectedElement = rps.UpdateDoubleLength("ruleOffsetFromSelectedElement", doc, _settings.OffsetFromSelectedElement);
            _settings.Spacing = rps.UpdateDoubleLength("ruleSpacing", doc, _settings.Spacing);
            // Unlike Validate, which rejects such values, this clamps them: an entered Number of 0
            // is stored as 1 and a Gap of -5 as 0. Spacing is stored unclamped.
            _settings.Number = Math.Max(1, rps.UpdateInt("numberRule", _settings.Number));
            _settings.MinimalDistanceOfLastSplit = rps.UpdateDoubleLength("ruleMinimalDistanceOfLastSplit", doc, _settings.MinimalDistanceOfLastSplit);
            _settings.Gap = Math.Max(0, rps.UpdateDoubleLength("ruleGap", doc, _settings.Gap));
            _settings.SplitBySlope = rps.UpdateBoolean("ruleSplitBySlope", _settings.SplitBySlope);
        }

        public void PropertyChangedMy(object sender, PropertyChangedEventArgs e)
        {
            // Only changes raised by a rule parameter trigger validation; other senders are
            // ignored.
            if (sender is RuleParameterExtended)
            {
                Validate();
            }
        }

        /// <summary>
        /// Values are valid when at least one split is asked for, the spacing is positive when
        /// there is more than one split, and the gap is not negative.
        /// </summary>
        private void Validate()
        {
            bool ok = true;
            try
            {
                // Reads the same way as UpdateFromRuleParameters, so a missing or unparsable entry
                // is judged by its stored value.
                int number = RuleParameters.UpdateInt("numberRule", _settings.Number);
                double spacing = RuleParameters.UpdateDoubleLength("ruleSpacing", _doc, _settings.Spacing);
                double gap = RuleParameters.UpdateDoubleLength("ruleGap", _doc, _settings.Gap);
                // Number 3 with Spacing 0 is invalid, while Number 1 with Spacing 0 is valid
                // because spacing is not checked for a single split. Any negative Gap fails.
                ok = number >= 1 && (number == 1 || spacing > 0) && gap >= 0;
            }
            catch
            {
                // Any exception while reading counts as invalid rather than escaping to the
                // caller.
                ok = false;
            }
            // The callback gets the result after every check, valid or not.
            _changedAction?.Invoke(ok);
        }
    }
}
