/*
 * Holds a list of additional-detail view models and forwards three calls to each of them: building
 * rule parameters, refreshing from rule parameters, and assigning numbered display names. The
 * document, length format, cache and configuration type are stored only by the four-argument
 * CreateRuleParameters. The single-view-model overload therefore depends on that call having run
 * first.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.DB;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.DetailVm.AdditionalDetailsVm
{
    public class AdditionalDetailVmManager
    {
        public List<AdditionalDetailsVM> ViewModels = new List<AdditionalDetailsVM>();

        private Document _doc;
        string _lengthFormat;
        private BeamTypesCahce _globalHoles;
        private ConfigurationType _ct;

        public void Add(AdditionalDetailsVM model)
        {
            ViewModels.Add(model);
        }

        /// <summary>
        /// Stores the context first, then builds rule parameters for every view model already in
        /// the list. Later calls to the one-argument overload reuse this context.
        /// </summary>
        public void CreateRuleParameters(Document doc, string lengthFormat, BeamTypesCahce globalHoles, ConfigurationType ct)
        {
            _ct = ct;
            _globalHoles = globalHoles;
            _lengthFormat = lengthFormat;
            _doc = doc;
            ViewModels.ForEach(CreateRuleParameters);
        }

        /// <summary>
        /// Before the four-argument overload has run, this passes null references and a default
        /// configuration type.
        /// </summary>
        public void CreateRuleParameters(AdditionalDetailsVM vm)
        {
            vm.CreateRuleParameters(_doc, _lengthFormat, _globalHoles, _ct);
        }


        /// <summary>
        /// Names depend only on list position. For example, the third entry gets the localized
        /// caption plus " " plus GetRomanNumberFromIndex(3), and a blank numeral leaves the caption
        /// alone. Call this again after the list changes.
        /// </summary>
        public void UpdateNames()
        {
            string captionPattern = Localization.GetString("globalCaptionAdditionalDetailsTab");
            for (int i = 0; i < ViewModels.Count; i++)
            {
                AdditionalDetailsVM vm = ViewModels[i];

                string nameStr = captionPattern;

                string romanStr = NoggingInfoVM.GetRomanNumberFromIndex(i + 1);
                if (!string.IsNullOrWhiteSpace(romanStr))
                {
                    nameStr += " " + romanStr;
                }
                vm.DisplayName = nameStr;
            }
        }

        public void UpdateFromRuleParameters(Document doc)
        {
            ViewModels.ForEach(vm => vm.UpdateFromRuleParameters(doc));
        }
    }
}
