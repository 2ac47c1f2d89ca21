namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations
{
    public enum NestedElementsFiltering
    {
        Separately,
        CombinedWithMain,
        SharedNestedElementsAsMainElement
    }
}
