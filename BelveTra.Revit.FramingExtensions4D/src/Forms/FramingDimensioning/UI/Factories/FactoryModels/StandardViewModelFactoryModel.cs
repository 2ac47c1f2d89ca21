namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Factories.FactoryModels
{
    /// <summary>
    /// The input of StandardMeasureRuleViewModelFactory; no file gives it members.
    /// </summary>
    public class StandardViewModelFactoryModel
    {
    }
}
