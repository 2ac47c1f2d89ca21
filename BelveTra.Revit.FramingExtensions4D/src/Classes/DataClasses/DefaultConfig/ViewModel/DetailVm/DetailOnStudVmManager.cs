/*
 * Keeps the stud-detail view models in one list and forwards rule-parameter creation, refresh and
 * naming to each entry. Unlike the additional-details manager, the document, length format, cache
 * and configuration type are fixed in the constructor, so both CreateRuleParameters overloads can
 * be called at any time. CreateVm only constructs a view model; the caller still has to pass it to
 * Add before the bulk calls or UpdateNames reach it.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.DB;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.DetailVm
{
    public class DetailOnStudVmManager
    {
        public List<VerticalHolesElementVM> ViewModels = new List<VerticalHolesElementVM>();

        private Document _doc;
        string _lengthFormat;
        private BeamTypesCahce _globalHoles;
        private ConfigurationType _ct;

        public DetailOnStudVmManager(Document doc, string lengthFormat, BeamTypesCahce globalHoles, ConfigurationType ct)
        {
            _ct = ct;
            _globalHoles = globalHoles;
            _lengthFormat = lengthFormat;
            _doc = doc;
        }

        public void Add(VerticalHolesElementVM model)
        {
            ViewModels.Add(model);
        }

        public void CreateRuleParameters()
        {
            // Does not clear earlier rule parameters itself; what repeated calls do depends on the
            // view model.
            ViewModels.ForEach(vm => vm.CreateRuleParameters(_doc, _lengthFormat, _globalHoles, _ct));
        }

        public void CreateRuleParameters(VerticalHolesElementVM vm)
        {
            vm.CreateRuleParameters(_doc, _lengthFormat, _globalHoles, _ct);
        }

        /// <summary>
        /// Uses the document passed in here, not the one captured by the constructor.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            ViewModels.ForEach(vm => vm.UpdateFromRuleParameters(doc));
        }

        /// <summary>
        /// Passes true for both flags, in the same positions that DetailsOnPlateVmManager fills
        /// with isDetail and isDetailOnStud.
        /// </summary>
        public VerticalHolesElementVM CreateVm(VerticalHolesInfo settings)
        {
            return new VerticalHolesElementVM(settings, _ct,
                true, true, string.Empty, null);
        }

        /// <summary>
        /// Each entry gets the "globalCaptionDetails" caption followed by the Roman numeral of its
        /// position plus one. For example, index 1 is numbered with GetRomanNumberFromIndex(2).
        /// </summary>
        public void UpdateNames()
        {
            string captionPattern = Localization.GetString("globalCaptionDetails");
            for (int i = 0; i < ViewModels.Count; i++)
            {
                VerticalHolesElementVM vm = ViewModels[i];

                string nameStr = captionPattern;

                string romanStr = NoggingInfoVM.GetRomanNumberFromIndex(i + 1);
                if (!string.IsNullOrWhiteSpace(romanStr))
                {
                    nameStr += " " + romanStr;
                }
                vm.DisplayName = nameStr;
            }
        }
    }
}
