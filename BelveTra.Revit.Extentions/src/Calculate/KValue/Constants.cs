/*
 * Meter thresholds and parameter names for the K-value calculation. Calculator searches 0.1 m from
 * each face of walls wider than 0.2 m, reads specific heat from Csph, and appends its trace to
 * Type Comments.
 */
namespace BelveTra.Revit.Extentions.Calculate.KValue
{
    /// <summary>
    /// Constants.
    /// </summary>
    public class Constants
    {
        public const double element_width_for_both_side_counting = 0.2;
        public const double element_max_width_to_search = 0.1;
        public const string SpecificHeat_ParameterName = "Csph";
        public const string KValue_Internal_ParameterName = "ki";
        public const string KValue_External_ParameterName = "ke";
        public const string Type_Comments_ParameterName = "Type Comments";
        public const string Rsi_ParameterName = "Rsi";
        public const string Rse_ParameterName = "Rse";
        public const string UCorected_ParameterName = "Uc-Value";
    }
}
