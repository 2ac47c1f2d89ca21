/*
 * Connects the framing-problem resolution settings to an editable list of rule parameters and maps
 * the stored choices to framing actions. CreateRuleParameters adds three parameters to a UI
 * collection under fixed names. UpdateFromRuleParameters reads values back under those same names,
 * so the names must stay identical in both methods and in AutoSolvePropertyChanged.
 * AutoSolvePropertyChanged locks or unlocks the two choice lists from the auto-resolve flag.
 * ResolveAlreadyFramed and ResolveMissingData turn the stored choices into decisions.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Actions;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    public class ResolveFramingQuestionsOptions
    {
        public bool AutoResolveQuestions { get; set; }
        public FrameHostAlreadyFramedResolveOptions AlreadyFramedResolveType { get; set; }
        public FrameLinkOrOtherDataIsMissingResolveOptions MissingLinkOrOtherDataResolveType { get; set; }
    
        public void CreateRuleParameters(ObservableCollectionEx<RuleParameterExtended> typeParametersSkipFramingProblems)
        {
            // The boolean parameter starts with the current AutoResolveQuestions value.
            var rpAutoResolve = RuleParameterExtended.CreateBooleanParameter("rpSolveFrameProblemsAutomatically",
               FramingLocalizationUtils.GetString("globalCaptionSolveFrameProblemsAutomatically"),
               AutoResolveQuestions, true);

            var rpFrameHostAlreadyFramedResolveType = new RuleParameterExtended()
            {
                Name = "rpFrameHostAlreadyFramedResolveOption",
                Caption = FramingLocalizationUtils.GetString("globalCaptionHostAlreadyFramedResolveType")
            };
            // Each enum member becomes one option. Its key is the member name, which UpdateEnum
            // later turns back into the value, and its displayed text is the member's description.
            foreach (FrameHostAlreadyFramedResolveOptions option in Enum.GetValues(typeof(FrameHostAlreadyFramedResolveOptions)))
            {
                rpFrameHostAlreadyFramedResolveType.AddKeyValue(Enum.GetName(typeof(FrameHostAlreadyFramedResolveOptions), option),
                                       option.GetDescription(), string.Empty);
            }
            rpFrameHostAlreadyFramedResolveType.SetDataType(typeof(string));
            // Selects the option whose key matches the current setting, so the list opens on the
            // stored choice.
            rpFrameHostAlreadyFramedResolveType.ValueString = Enum.GetName(typeof(FrameHostAlreadyFramedResolveOptions), AlreadyFramedResolveType);

            var rpMissingLinkOrOtherDataResolveType = new RuleParameterExtended()
            {
                Name = "rpMissingLinkOrOtherDataResolveOption",
                Caption = FramingLocalizationUtils.GetString("globalCaptionConfigurationOrOtherDataMisingResolveType")
            };
            foreach (FrameLinkOrOtherDataIsMissingResolveOptions option in Enum.GetValues(typeof(FrameLinkOrOtherDataIsMissingResolveOptions)))
            {
                rpMissingLinkOrOtherDataResolveType.AddKeyValue(Enum.GetName(typeof(FrameLinkOrOtherDataIsMissingResolveOptions), option),
                                                                option.GetDescription(), string.Empty);
            }
            rpMissingLinkOrOtherDataResolveType.SetDataType(typeof(string));
            rpMissingLinkOrOtherDataResolveType.ValueString = Enum.GetName(typeof(FrameLinkOrOtherDataIsMissingResolveOptions), MissingLinkOrOtherDataResolveType);

            // The three parameters are added in this order: flag, already-framed choice,
            // missing-data choice.
            typeParametersSkipFramingProblems.Add(rpAutoResolve);
            typeParametersSkipFramingProblems.Add(rpFrameHostAlreadyFramedResolveType);
            typeParametersSkipFramingProblems.Add(rpMissingLinkOrOtherDataResolveType);

            // Runs once after adding so the two choice lists start read-only whenever auto-resolve
            // is off.
            AutoSolvePropertyChanged(typeParametersSkipFramingProblems);
        }

        /// <summary>
        /// Each update passes the current value, so that value is the fallback used by
        /// UpdateBoolean and UpdateEnum.
        /// </summary>
        public void UpdateFromRuleParameters(ObservableCollectionEx<RuleParameterExtended> allParameters)
        {
            AutoResolveQuestions = allParameters.UpdateBoolean("rpSolveFrameProblemsAutomatically", AutoResolveQuestions);
            AlreadyFramedResolveType = allParameters.UpdateEnum("rpFrameHostAlreadyFramedResolveOption", AlreadyFramedResolveType);
            MissingLinkOrOtherDataResolveType = allParameters.UpdateEnum("rpMissingLinkOrOtherDataResolveOption", MissingLinkOrOtherDataResolveType);
        }

        /// <summary>
        /// This method is static and takes the whole collection, so it can be rerun whenever the
        /// flag changes. It does nothing if the collection is null or has no auto-resolve
        /// parameter, and it skips whichever choice parameter is missing.
        /// </summary>
        public static void AutoSolvePropertyChanged(ObservableCollectionEx<RuleParameterExtended> parameters)
        {
            var autoResolve = parameters?.FindParameter("rpSolveFrameProblemsAutomatically");
            if (autoResolve is not null)
            {
                var frameHost = parameters.FindParameter("rpFrameHostAlreadyFramedResolveOption");
                var missingData = parameters.FindParameter("rpMissingLinkOrOtherDataResolveOption");

                // Turning auto-resolve off makes both choice lists read-only. Their values are
                // kept, not cleared.
                bool enabled = autoResolve.GetValueBoolean();
                if (frameHost is not null) frameHost.ReadOnly = !enabled;
                if (missingData is not null) missingData.ReadOnly = !enabled;
            }
        }

        /// <summary>
        /// Resolutions are available exactly when AutoResolveQuestions is true; the two choice
        /// types are not checked here.
        /// </summary>
        public bool HasResolutions()
        {
            if (AutoResolveQuestions == false) return false;
            return true;
        }
        /// <summary>
        /// Skip maps to Skip, Delete maps to DeleteAndReframe, and Update maps to Update.
        /// </summary>
        public FrameAction ResolveAlreadyFramed()
        {
            switch (AlreadyFramedResolveType)
            {
                case FrameHostAlreadyFramedResolveOptions.Skip:
                    return FrameAction.Skip;
                case FrameHostAlreadyFramedResolveOptions.Delete:
                    return FrameAction.DeleteAndReframe;
                case FrameHostAlreadyFramedResolveOptions.Update:
                    return FrameAction.Update;
            }
            // Any value not matched above also resolves to Skip.
            return FrameAction.Skip;
        }
        public bool ResolveMissingData()
        {
            // Only Cancel stops framing; every other missing-data option lets it continue.
            if (MissingLinkOrOtherDataResolveType == FrameLinkOrOtherDataIsMissingResolveOptions.Cancel) return false;

            return true;
        }
    }
}
