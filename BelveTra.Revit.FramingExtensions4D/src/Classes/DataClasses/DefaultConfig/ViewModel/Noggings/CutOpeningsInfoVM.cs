/*
 * Wraps one nogging info as the view model of the cut-openings nogging row and keeps its
 * configuration type, so the rule parameters can be built later without the caller passing that
 * type again.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
    /// <summary>
    /// The settings of the cut-openings nogging row: the nogging rules of its configuration type.
    /// </summary>
    public class CutOpeningsInfoVM : NoggingInfoVM
    {
        private readonly ConfigurationType _ct;

        /// <summary>
        /// The base receives the configuration type and a fixed cut-openings nogging kind, so every
        /// instance of this class describes the same row kind.
        /// </summary>
        public CutOpeningsInfoVM(NoggingInfo noggingInfo, TypesFilter typesFilter, ConfigurationType ct)
            : base(noggingInfo, ct, TypeOfNogging.CutOpeningsNogging, 0, typesFilter)
        {
            _ct = ct;
        }

        public void CreateRuleParameters(Document doc, BeamTypesCahce beamCache, StructuralMaterialType mt)
        {
            // Passes string.Empty as the second argument and the stored configuration type to the
            // base overload.
            CreateRuleParameters(doc, string.Empty, beamCache, _ct, mt);
        }
    }
}
