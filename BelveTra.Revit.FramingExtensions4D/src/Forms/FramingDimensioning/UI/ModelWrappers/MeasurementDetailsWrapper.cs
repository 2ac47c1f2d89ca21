using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers
{
    /// <summary>
    /// Exposes one MeasurementDetails tab of a rule, with the view and the kind of measurement
    /// it belongs to.
    /// </summary>
    public class MeasurementDetailsWrapper : ModelWrapper<MeasurementDetails>
    {
        public MeasurementDetailsWrapper(MeasurementDetails model, ElementViewType viewType, MeasurementType measurementType) : base(model)
        {
            ViewType = viewType;
            MeasurementType = measurementType;
        }

        public ElementViewType ViewType { get; private set; }

        public MeasurementType MeasurementType { get; private set; }
    }
}
