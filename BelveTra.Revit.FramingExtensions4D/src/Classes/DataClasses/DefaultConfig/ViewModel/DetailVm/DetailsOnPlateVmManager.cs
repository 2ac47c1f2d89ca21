/*
 * Manages the plate-detail view models with the same pattern as the stud manager. The context is
 * captured once in readonly fields, and every rule-parameter call goes out to the listed view
 * models. Two things differ from the stud manager: CreateVm lets the caller choose both flags that
 * the stud manager always sets to true, and UpdateNames takes its caption as an argument instead
 * of reading a localized string. A view model built by CreateVm is not in ViewModels until Add is
 * called.
 */
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.DetailVm
{
    public class DetailsOnPlateVmManager
    {
        public List<VerticalHolesElementVM> ViewModels = new List<VerticalHolesElementVM>();

        /// <summary>
        /// Readonly, so the context cannot change after construction.
        /// </summary>
        readonly Document _doc;
        readonly string _lengthFormat;
        readonly BeamTypesCahce _globalHoles;
        readonly ConfigurationType _ct;

        public DetailsOnPlateVmManager(Document doc, string lengthFormat, BeamTypesCahce globalHoles, ConfigurationType ct)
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
            ViewModels.ForEach(vm => vm.CreateRuleParameters(_doc, _lengthFormat, _globalHoles, _ct));
        }

        public void CreateRuleParameters(VerticalHolesElementVM vm)
        {
            vm.CreateRuleParameters(_doc, _lengthFormat, _globalHoles, _ct);
        }

        /// <summary>
        /// Only constructs the view model; it must be passed to Add before the bulk calls or naming
        /// include it.
        /// </summary>
        public VerticalHolesElementVM CreateVm(VerticalHolesInfo settings, bool isDetail, bool isDetailOnStud)
        {
            return new VerticalHolesElementVM(settings, _ct,
                isDetail, isDetailOnStud, string.Empty, null);
        }

        /// <summary>
        /// The document given here is used instead of the stored _doc.
        /// </summary>
        public void UpdateFromRuleParameters(Document doc)
        {
            ViewModels.ForEach(vm => vm.UpdateFromRuleParameters(doc));
        }


        /// <summary>
        /// The caption comes from the caller, so the same manager can be labelled differently. For
        /// example, passing "X" names the second entry "X " followed by GetRomanNumberFromIndex(2).
        /// </summary>
        public void UpdateNames(string additionalDetailTabName)
        {
            for (int i = 0; i < ViewModels.Count; i++)
            {
                VerticalHolesElementVM vm = ViewModels[i];

                string nameStr = additionalDetailTabName;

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
