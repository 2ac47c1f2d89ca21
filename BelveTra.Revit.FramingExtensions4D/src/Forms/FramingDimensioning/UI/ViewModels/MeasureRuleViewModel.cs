namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels
{
    /// <summary>
    /// The view model StandardMeasureRuleViewModelFactory makes for a measure rule; no file
    /// gives it members.
    /// </summary>
    public class MeasureRuleViewModel
    {
    }
}
