/*
 * Decides whether a connection between two CNC members must be inverted. The decision uses boolean
 * Inverse Start and Inverse End Connection parameters on both members, together with the connected
 * member's connection type.
 */
using BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses.Connections;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.ElementExtentions.StorageClasses.CNC
{
    public class CncConnectionInverse
    {
        /// <summary>
        /// These strings are the parameter names looked up on each member's InstanceElement. As
        /// public, non-readonly statics, reassigning them changes every later lookup.
        /// </summary>
        public static string InverseStartConnection = "Inverse Start Connection";
        public static string InverseEndConnection = "Inverse End Connection";

        /// <summary>
        /// Rules are tried in order, and the first one that holds returns true; otherwise the
        /// result is false. Stud rules read only the flags of members marked as studs, and plate
        /// rules only those of non-studs. For example, with a stud start point type, a stud member
        /// with Inverse Start Connection set gives true. The same flag on a non-stud member does
        /// not meet that rule and falls through to the later checks.
        /// </summary>
        public static bool NeedInverse(CNCElement member, CNCElement connectedMember, bool memberIsStud, bool connectedMemberIsStud, XYZ studBasis)
        {
            bool memberInverseStartConnection = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(member.InstanceElement, InverseStartConnection);
            bool memberInverseEndConnection = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(member.InstanceElement, InverseEndConnection);
            bool connectedMemberInverseStartConnection = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(connectedMember.InstanceElement, InverseStartConnection);
            bool connectedMemberInverseEndConnection = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(connectedMember.InstanceElement, InverseEndConnection);


            CncConnectionType cncConnectionType = connectedMember.TypeOfConnection;
            if (cncConnectionType.IsStudStartPoint())
            {
                if (memberIsStud && memberInverseStartConnection ||
                    connectedMemberIsStud && connectedMemberInverseStartConnection)
                {
                    return true;
                }
            }
            if (cncConnectionType.IsStudEndPoint())
            {
                if (memberIsStud && memberInverseEndConnection ||
                    connectedMemberIsStud && connectedMemberInverseEndConnection)
                {
                    return true;
                }
            }
            if (cncConnectionType.IsPlateStartPoint())
            {
                if (!memberIsStud && memberInverseStartConnection ||
                    !connectedMemberIsStud && connectedMemberInverseStartConnection)
                {
                    return true;
                }
            }
            if (cncConnectionType.IsPlateEndPoint())
            {
                if (!memberIsStud && memberInverseEndConnection ||
                    !connectedMemberIsStud && connectedMemberInverseEndConnection)
                {
                    return true;
                }
            }
            if (cncConnectionType.IsStudWithStudStartPoint())
            {
                CNCElement studMember = member;
                CNCElement studConnectedMember = connectedMember;
                // When both members are studs, the helper uses studBasis to reassign studMember
                // and studConnectedMember through ref. Only the flag on whichever member it places
                // in studConnectedMember decides the result.
                CncConnectionUtils
                    .BothMembersAreStudsPickStudAndPlate(member, connectedMember, studBasis, ref studMember, ref studConnectedMember);
                bool memberInverse = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(studConnectedMember.InstanceElement, InverseStartConnection);
                if (memberInverse)
                {
                    return true;
                }
            }
            if (cncConnectionType.IsStudWithStudEndPoint())
            {
                CNCElement studMember = member;
                CNCElement studConnectedMember = connectedMember;
                CncConnectionUtils
                    .BothMembersAreStudsPickStudAndPlate(member, connectedMember, studBasis, ref studMember, ref studConnectedMember);
                bool memberInverse = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(studConnectedMember.InstanceElement, InverseEndConnection);
                if (memberInverse)
                {
                    return true;
                }
            }
            if (cncConnectionType.IsPlateOneOfEndPoints())
            {
                // Here a single non-stud member must have both its start and end inverse flags
                // set; one flag alone does not count.
                if (!memberIsStud && memberInverseEndConnection && memberInverseStartConnection ||
                    !connectedMemberIsStud && connectedMemberInverseEndConnection && connectedMemberInverseStartConnection)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
