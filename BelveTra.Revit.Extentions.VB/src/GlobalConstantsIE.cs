/*
 * Holds the shared names, file names and switches used by the rule configuration code: the two
 * rule configuration XML file names and a version string, Revit parameter names looked up on
 * rooms, element types and connections, the rule parameter keys, and a few flags. Most members are
 * compile-time constants, but the two static bools and the ordering list are ordinary static
 * fields, so they act as process-wide state that any caller in the assembly can change.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.VB
{
    public class GlobalConstantsIE
    {

        // Rules_Configuration: RuleConfiguration + RuleConfigurationChanges
        internal const string RulesConfigurationChangesVersion = "1.1";
        /// <summary>
        /// The file names begin with an underscore and carry no folder, so whatever code uses them
        /// decides where the files live.
        /// </summary>
        internal const string RulesConfigurationFileName = "_RulesConfiguration.xml";
        internal const string RulesConfigurationChangesFileName = "_RulesConfigurationChanges.xml";

        internal const string ElementGroupingRoomNumber = "RoomNumber";

        internal const string RoomPowerParameterName = "Design Heating Load";
        internal const string ElementTypePowerParameterName = "Power";

        internal const string HostID = "HostID";

        internal const string BeamDetailType = "Beam Detail Type";
        internal const string H3 = "H3";
        internal const string ColumnDetailType = "Column Detail Type";

        internal const string DistanceTo_ParameterName = "Distance To";
        internal const string ConnectionRotation_ParameterName = "Connection Rotation";

        /// <summary>
        /// This is the only public string member, so it is the only rule key that code outside this
        /// assembly can read.
        /// </summary>
        public const string ConnectionType_RuleParameterName = "ConnectionType";
        internal const string ConnectionType_V_RuleParameterName = "V";
        internal const string ConnectionType_H_RuleParameterName = "H";
        internal const string ConnectionDirection_RuleParameterName = "ConnectionDirection";
        internal const string Connect2Category_RuleParameterName = "Connect2Category";
        internal const string IntersectionCategory_RuleParameterName = "IntersectionCategory";
        internal const string IntersectionFamilyType_RuleParameterName = "IntersectionFamilyType";
        internal const string IntersectionMaxDistance_RuleParameterName = "IntersectionMaxDistance";

        /// <summary>
        /// Because these are const, the compiler copies the value into each place that uses it, so
        /// changing one needs a rebuild of every caller.
        /// </summary>
        internal const bool AllowVerticalElementsInHorizontalFaceInsert = true;
        internal const bool AllowVerticalElementsInSplit = true;
        internal const string Rule_FieldName = "Rule";

        /// <summary>
        /// This is static rather than const, so it can be switched at run time and the new value is
        /// seen everywhere in the process.
        /// </summary>
        internal static bool ShowAdditionalParameters = true;

        internal static bool IsSmartHangers = false;
        /// <summary>
        /// Lists rule parameter names in a fixed order; its last five entries are the same strings
        /// as the ConnectionType to IntersectionFamilyType constants above, and
        /// IntersectionMaxDistance is left out.
        /// </summary>
        internal static List<string> SmartHangersRulesOrder = new List<string> { "LayoutRule", "LayoutRuleValue", "Justification", "SEExtension", "SEExtensionOption", "Offset", "ConnectionType", "ConnectionDirection", "Connect2Category", "IntersectionCategory", "IntersectionFamilyType" };
    }
}
