namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// On which frame lines the bars grouped by plane are dimensioned.
    /// </summary>
    public enum RebarDimensionPositioningRules
    {
        TopAndBottom,
        TopOnly,
        BottomOnly
    }

    /// <summary>
    /// Dimensioning options of the bars grouped by plane in a view.
    /// </summary>
    public class RebarsCommonDimensioningSettings
    {
        public RebarDimensionPositioningRules PositioningRule { get; set; } = RebarDimensionPositioningRules.TopAndBottom;
    }

    /// <summary>
    /// Which kinds of reinforcement are dimensioned.
    /// </summary>
    public class ReinforcementCategoriesAndTypes
    {
        public bool Rebar { get; set; } = true;
        public bool AreaReinforcement { get; set; } = true;
        public bool PathReinforcement { get; set; } = true;
        public bool RebarContainer { get; set; } = true;
    }
}
