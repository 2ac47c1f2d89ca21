namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations
{
    public enum NestedElementsFiltering
    {
        Separately,
        CombinedWithMain,
        /// <summary>
        /// The name the measuring reads for the choice the rule window offers as CombinedWithMain.
        /// </summary>
        SharedNestedElementsAsMainElement = CombinedWithMain
    }
}
