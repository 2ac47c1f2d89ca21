/*
 * Holds a fixed set of name strings as public static fields, shared by all code in the process.
 * Because the fields are neither const nor readonly, any caller can reassign one at runtime, and
 * every later reader then sees the new value.
 */
namespace BelveTra.Revit.Extentions.Common.Controls.RoomData.Forms.ChartParser
{
    /// <summary>
    /// Static class, so the field initializers run once, before the fields are first used.
    /// </summary>
    public static class GlobalParameters
    {
        public static string ALParameterName = "Al";
        public static string BLParameterName = "Bl";
        public static string AParameterName = "a";
        public static string BParameterName = "b";
        public static string BFormulaParameterName = "b_formula";
        public static string ductWidthParameterName = "Duct Width";
        public static string PressureHelpParameterName = "Pressure Help";
        public static string LengthHelpParameterName = "Length Help";
        public static string FlowHelpParameterName = "Flow Help";
        public static string AirFlowParameterName = "Air Flow";
        /// <summary>
        /// Unlike its siblings, this name lacks the ParameterName suffix, but it holds a name
        /// string in the same way.
        /// </summary>
        public static string AirPreassureDrop = "Air Pressure Drop";
        public static string chartInformationFamilyDocParametrName = "ChartReader_XML";
        public static string chartInformationFileName = "xmlFileName";
    }
}
