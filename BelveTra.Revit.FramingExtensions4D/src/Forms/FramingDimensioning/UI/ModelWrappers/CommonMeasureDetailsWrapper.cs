using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Base;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers
{
    /// <summary>
    /// Exposes the settings of a measure rule that hold for all its view tabs.
    /// </summary>
    public class CommonMeasureDetailsWrapper : ModelWrapper<CommonMeasureDetails>
    {
        public CommonMeasureDetailsWrapper(CommonMeasureDetails model) : base(model)
        {
        }
    }
}
