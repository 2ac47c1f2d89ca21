namespace BelveTra.GeometryAnalyzer.GeometryParsers.Cuts
{
    public static class BoolExtentionMethods
    {
        /// <summary>
        /// Negation in call form, as the detail filters chain it.
        /// </summary>
        public static bool Not(this bool value) => !value;
    }
}
