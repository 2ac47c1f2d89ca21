/*
 * Builds the fixed set of sort-mark parameters that every configuration carries, each made through
 * P from a kind, the element it is read from, a storage type and an internal name. Only the mark
 * and the host mark are of a kind read from a Revit parameter; the rest are Calculated and are
 * worked out from the element by SMParameterReader. The reader and the direction comparer choose a
 * calculation by comparing a parameter with == against these fields on
 * config.PredefinedParameters, so the fields act as the keys those branches test.
 */
using System;
using Autodesk.Revit.DB;
using static BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config.SMParameter;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config
{
    /// <summary>
    /// The parameters every configuration knows: the mark it writes, the numbers it calculates, and the
    /// values read from levels, positions, hosts, spaces and rooms rather than from one parameter.
    /// </summary>
    [Serializable]
    public class SMPredefinedParameters
    {
        /// <summary>
        /// The one entry of kind Parameter: the instance's string parameter named Mark, read
        /// through the parameter indexer rather than calculated.
        /// </summary>
        public SMParameter ParameterSortMark = P(ParameterType.Parameter, ParameterSource.Instance, ParameterStorageType.String, "Mark");
        public SMParameter ParameterSortMarkNumber = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Integer, "SortMarkNumber");
        public SMParameter ParameterSortMarkSubNumber = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Integer, "SortMarkSubNumber");
        public SMParameter ParameterLevelName = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.String, "LevelName");
        /// <summary>
        /// The reader returns the 1-based place of the element's level among the document's levels
        /// ordered by elevation; with levels at -3, 0 and 4, an element on the level at 0 gets 2.
        /// </summary>
        public SMParameter ParameterLevelNumber = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Integer, "LevelNumber");
        /// <summary>
        /// Returned as Level.Elevation gives it, a double in Revit's internal length units.
        /// </summary>
        public SMParameter ParameterLevelElevation = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Double, "LevelElevation");
        /// <summary>
        /// Host entries are read from the FamilyInstance host; for any other element, or one with
        /// no host, the reader returns null, which becomes DBNull.
        /// </summary>
        public SMParameter ParameterHostLevel = P(ParameterType.Calculated, ParameterSource.Host, ParameterStorageType.String, "HostLevel");
        public SMParameter ParameterPositionX = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Double, "PositionX");
        /// <summary>
        /// The Minus entries return the negated coordinate, so ascending order on them runs from
        /// high to low: points at X 5 and X 3 give -5 and -3, which puts the X 5 element first.
        /// </summary>
        public SMParameter ParameterPositionMinusX = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Double, "PositionMinusX");
        public SMParameter ParameterPositionY = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Double, "PositionY");
        public SMParameter ParameterPositionMinusY = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Double, "PositionMinusY");
        public SMParameter ParameterPositionZ = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Double, "PositionZ");
        public SMParameter ParameterPositionMinusZ = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Double, "PositionMinusZ");
        /// <summary>
        /// Worked out by the configuration from its sort curves through GetPickSortCurvesDataMark,
        /// and null when the configuration has no sort curves.
        /// </summary>
        public SMParameter ParameterByModelLines = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.String, "ByModelLines");
        public SMParameter ParameterFamilyName = P(ParameterType.Calculated, ParameterSource.Family, ParameterStorageType.String, "FamilyName");
        public SMParameter ParameterTypeName = P(ParameterType.Calculated, ParameterSource.Type, ParameterStorageType.String, "TypeName");
        public SMParameter ParameterElementId = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Integer, "ElementId");
        public SMParameter ParameterElementUniqueId = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.String, "ElementUniqueId");
        public SMParameter ParameterHostFamilyName = P(ParameterType.Calculated, ParameterSource.Host, ParameterStorageType.String, "HostFamilyName");
        public SMParameter ParameterHostTypeName = P(ParameterType.Calculated, ParameterSource.Host, ParameterStorageType.String, "HostTypeName");
        /// <summary>
        /// The only built-in entry: its internal name is the enum member's name taken with nameof,
        /// and being of kind BuildInParameter it is read as a parameter, not calculated.
        /// </summary>
        public SMParameter ParameterHostMark = P(ParameterType.BuildInParameter, ParameterSource.Host, ParameterStorageType.String, nameof(BuiltInParameter.ALL_MODEL_MARK));
        public SMParameter ParameterHostOffset = P(ParameterType.Calculated, ParameterSource.Host, ParameterStorageType.Double, "HostOffset");
        public SMParameter ParameterHostElementId = P(ParameterType.Calculated, ParameterSource.Host, ParameterStorageType.Integer, "HostElementId");
        /// <summary>
        /// Space entries, the room ones included, resolve in GetParameterElementSource to whatever
        /// BelveTra.ElementUtils.CalculatedParams.GetSpace returns for the element.
        /// </summary>
        public SMParameter ParameterSpaceName = P(ParameterType.Calculated, ParameterSource.Space, ParameterStorageType.String, "SpaceName");
        public SMParameter ParameterSpaceNumber = P(ParameterType.Calculated, ParameterSource.Space, ParameterStorageType.String, "SpaceNumber");
        public SMParameter ParameterSpaceZoneName = P(ParameterType.Calculated, ParameterSource.Space, ParameterStorageType.String, "SpaceZoneName");
        public SMParameter ParameterRoomNumber = P(ParameterType.Calculated, ParameterSource.Space, ParameterStorageType.String, "BID_Room:Number");
        public SMParameter ParameterRoomName = P(ParameterType.Calculated, ParameterSource.Space, ParameterStorageType.String, "BID_Room:Name");
        public SMParameter ParameterRoomId = P(ParameterType.Calculated, ParameterSource.Space, ParameterStorageType.Integer, "BID_Room:Id");
        public SMParameter ParameterFromRoomNumber = P(ParameterType.Calculated, ParameterSource.Space, ParameterStorageType.String, "BID_FromRoom:Number");
        public SMParameter ParameterFromRoomName = P(ParameterType.Calculated, ParameterSource.Space, ParameterStorageType.String, "BID_FromRoom:Name");
        public SMParameter ParameterToRoomNumber = P(ParameterType.Calculated, ParameterSource.Space, ParameterStorageType.String, "BID_ToRoom:Number");
        public SMParameter ParameterToRoomName = P(ParameterType.Calculated, ParameterSource.Space, ParameterStorageType.String, "BID_ToRoom:Name");
        public SMParameter ParameterStructuralMaterialType = P(ParameterType.Calculated, ParameterSource.Family, ParameterStorageType.String, "STRUCTURAL_MATERIAL_TYPE");
        public SMParameter ParameterStructuralUsage = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.String, "STRUCTURAL_USAGE");
        /// <summary>
        /// Named through nameof like the host mark, but of kind Calculated and taken from the
        /// element's type.
        /// </summary>
        public SMParameter ParameterFunction = P(ParameterType.Calculated, ParameterSource.Type, ParameterStorageType.String, nameof(BuiltInParameter.FUNCTION_PARAM));
        public SMParameter ParameterInstanceLenght = P(ParameterType.Calculated, ParameterSource.Instance, ParameterStorageType.Double, "InstanceLength");

        /// <summary>
        /// Field initializers call this for every new SMPredefinedParameters, so each object holds
        /// its own SMParameter instances rather than shared static ones; all of them get an empty
        /// ForgeTypeId, the same storage type for both type arguments and a trailing true.
        /// </summary>
        private static SMParameter P(ParameterType type, ParameterSource source, ParameterStorageType storageType, string internalName)
        {
            // The display text is looked up through Ac.Mui.Localization under SortMark_Parameter_
            // followed by the internal name, for example SortMark_Parameter_LevelName, with the
            // internal name passed as the second argument.
            return new SMParameter(new ForgeTypeId(), type, source, storageType, storageType, internalName,
                Ac.Mui.Localization.GetString("SortMark_Parameter_" + internalName, internalName), true);
        }
    }
}
