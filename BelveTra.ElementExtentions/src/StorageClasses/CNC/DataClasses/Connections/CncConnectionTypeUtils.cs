/*
 * Works out which CNC tool commands (Dimple, Swage, Lip_Cut, Notch, End_Truss) a framing member
 * gets at one connection, and sorts connection types into groups by which member ends take part.
 * For most types, GetCncCommandsFromConnection uses a fixed table keyed on the connection type and
 * the isStud flag. Only PE_PE uses the two members' curves and the left/up directions to choose
 * between a lip cut and a swage. GetCncCommandsFromConnectionInversed has its own table for some
 * stud/plate types and otherwise calls the main method with isStud flipped. The predicates are
 * plain membership tests over the enum, and several build on each other, such as
 * IsEndToEndConnection on IsEndToEndOnSameLineConnection and
 * IsPlateEndPointParticipatingInConnection on IsPlateEndToMiddleConnection and
 * IsPlateOneOfEndPoints.
 */
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses.Connections
{
    /// <summary>
    /// The class has no fields and every member reads only its arguments, so calls share no state
    /// and may come in any order.
    /// </summary>
    public static class CncConnectionTypeUtils
    {
        /// <summary>
        /// Builds the command list for one member at one connection. isStud selects which of the
        /// two command sets a type gets. member, connectedMember, leftDirection and upDirection are
        /// read only in the PE_PE branch. Every non-empty result starts with Dimple. INVALID and
        /// any type without a case here give an empty list, never null.
        /// </summary>
        public static List<CncCommand> GetCncCommandsFromConnection(this CncConnectionType connection, bool isStud, CNCElement member, CNCElement connectedMember, XYZ leftDirection, XYZ upDirection)
        {
            List<CncCommand> list = new List<CncCommand>();
            // Any exception, such as a member with no curve in the PE_PE branch, is swallowed, and
            // the list built so far is returned. A failure before the first Add gives an empty
            // list.
            try
            {
                switch (connection)
                {
                    case CncConnectionType.PE_PE:
                        {
                            // Compares all four pairings of the two curves' endpoints, where
                            // GetEndPoint(0) is a curve's start and GetEndPoint(1) its end.
                            List<Tuple<double, int>> memberEndDistances = new List<Tuple<double, int>>();
                            memberEndDistances.Add(new Tuple<double, int>(member.CurveOfInstance.GetEndPoint(0).DistanceTo(connectedMember.CurveOfInstance.GetEndPoint(0)), 0));
                            memberEndDistances.Add(new Tuple<double, int>(member.CurveOfInstance.GetEndPoint(0).DistanceTo(connectedMember.CurveOfInstance.GetEndPoint(1)), 0));
                            memberEndDistances.Add(new Tuple<double, int>(member.CurveOfInstance.GetEndPoint(1).DistanceTo(connectedMember.CurveOfInstance.GetEndPoint(0)), 1));
                            memberEndDistances.Add(new Tuple<double, int>(member.CurveOfInstance.GetEndPoint(1).DistanceTo(connectedMember.CurveOfInstance.GetEndPoint(1)), 1));
                            // Index of the member's end that lies nearest to either end of the
                            // connected member. Each distance is tagged with the member's own end
                            // index. For example, with distances 3, 5, 0.1 and 4, the third entry
                            // wins and jointEnd becomes 1. Ties go to the first entry in the list.
                            int jointEnd = memberEndDistances.OrderBy((Tuple<double, int> x) => x.Item1).First().Item2;
                            XYZ vectorOfCurve = member.CurveOfInstance.GetVectorOfCurve();
                            // Points from the joint end of the member toward its far end. isJointAtStart
                            // is set when this matches the curve direction, which means the joint
                            // sits at end 0.
                            XYZ vector = member.CurveOfInstance.GetEndPoint(jointEnd).GetVector(member.CurveOfInstance.GetEndPoint((jointEnd + 1) % 2));
                            bool isJointAtStart = false;
                            if (vectorOfCurve.IsVectorsEqual(vector))
                            {
                                isJointAtStart = true;
                            }

                            // The plane passes through the origin with normal leftDirection ×
                            // upDirection. Only plane.Normal is used later, as the axis about
                            // which the joint angle is measured.
                            Plane plane = PlaneUtils.NewPlane(leftDirection.CrossProduct(upDirection), XYZ.Zero);
                            // Same four distances as before, but each is now tagged with the
                            // connected member's end index. For example, distances 3, 0.1, 5 and 4
                            // pick the second entry, so jointEnd becomes 1. jointEnd is reused
                            // here, so isJointAtStart and vector have to be settled before this
                            // point.
                            List<Tuple<double, int>> connectedEndDistances = new List<Tuple<double, int>>();
                            connectedEndDistances.Add(new Tuple<double, int>(member.CurveOfInstance.GetEndPoint(0).DistanceTo(connectedMember.CurveOfInstance.GetEndPoint(0)), 0));
                            connectedEndDistances.Add(new Tuple<double, int>(member.CurveOfInstance.GetEndPoint(0).DistanceTo(connectedMember.CurveOfInstance.GetEndPoint(1)), 1));
                            connectedEndDistances.Add(new Tuple<double, int>(member.CurveOfInstance.GetEndPoint(1).DistanceTo(connectedMember.CurveOfInstance.GetEndPoint(0)), 0));
                            connectedEndDistances.Add(new Tuple<double, int>(member.CurveOfInstance.GetEndPoint(1).DistanceTo(connectedMember.CurveOfInstance.GetEndPoint(1)), 1));
                            jointEnd = connectedEndDistances.OrderBy((Tuple<double, int> x) => x.Item1).First().Item2;
                            XYZ connectedVectorOfCurve = connectedMember.CurveOfInstance.GetVectorOfCurve();
                            // Runs from the connected member's joint end toward its far end, so
                            // vector and connectedVector both point away from the joint.
                            XYZ connectedVector = connectedMember.CurveOfInstance.GetEndPoint(jointEnd).GetVector(connectedMember.CurveOfInstance.GetEndPoint((jointEnd + 1) % 2));
                            // After this, connectedVectorOfCurve points toward the joint whichever end of the
                            // connected member touches it.
                            if (connectedVectorOfCurve.IsVectorsEqual(connectedVector))
                            {
                                connectedVectorOfCurve = connectedVectorOfCurve.Negate();
                            }

                            // Measures the member's curve direction against leftDirection. It is
                            // compared with connectedMinAngle, taken the same way for the
                            // connected member, to choose Lip_Cut or Swage.
                            double minAngle = AngleUtils.GetMinAngle(vectorOfCurve, leftDirection);
                            XYZ normalized = vectorOfCurve.CrossProduct(connectedVectorOfCurve).Normalize();
                            normalized = vector.CrossProduct(connectedVector).Negate().Normalize();
                            double jointAngle = 0.0;
                            jointAngle = ((!isJointAtStart) ? connectedVector.AngleOnPlaneTo(vector, normalized) : vector.AngleOnPlaneTo(connectedVector, normalized));
                            // The final joint angle comes from AngleOnPlaneTo about the plane
                            // normal, in the range 0 to 2π. The order of the two vectors is
                            // swapped when the member points away from leftDirection, so the same
                            // corner is read from a consistent side. A right-angle corner gives
                            // π/2 or 3π/2, depending on which way it turns about the normal.
                            if (leftDirection.DotProduct(vector) > 0.0)
                            {
                                jointAngle = vector.AngleOnPlaneTo(connectedVector, plane.Normal);
                            }
                            else
                            {
                                jointAngle = connectedVector.AngleOnPlaneTo(vector, plane.Normal);
                            }

                            double connectedMinAngle = AngleUtils.GetMinAngle(connectedVectorOfCurve, leftDirection);
                            bool isAngleBelowPi = jointAngle < Math.PI;
                            // Set when another stud sits at the same spot as the connected member
                            // and meets it end to end. In that case the member is always lip-cut
                            // rather than swaged.
                            bool hasNearbyEndToEndStud = false;
                            // The stud search runs only when the member has more than one
                            // connected element. Otherwise hasNearbyEndToEndStud stays false.
                            if (member.ConnectedElements.Count > 1)
                            {
                                List<CNCElement> connectedStuds = member.ConnectedElements.FindAll((CNCElement x) => CNCElementTypeUtils.IsStud(x.MemberType));
                                if (connectedStuds.Count > 0)
                                {
                                    // Keeps studs whose PointOfInstance lies within 0.06 of the
                                    // connected member's PointOfInstance, in model coordinate
                                    // units.
                                    connectedStuds = (from x in connectedStuds
                                             where x.PointOfInstance.DistanceTo(connectedMember.PointOfInstance) < 0.06
                                             select x).ToList();
                                    // A stud counts if its TypeOfConnection is one of the
                                    // end-to-end types listed in IsEndToEndConnection.
                                    hasNearbyEndToEndStud = (from x in connectedStuds
                                             where IsEndToEndConnection(x.TypeOfConnection)
                                             select x).Any();
                                }
                            }

                            list.Add(CncCommand.Dimple);
                            // On both sides of π the choice works the same way. A nearby
                            // end-to-end stud forces Lip_Cut. Otherwise the member gets Lip_Cut
                            // when its minAngle is strictly smaller than the connected member's,
                            // and Swage when it is not. For example, 0.2 against 1.3 gives
                            // Lip_Cut, while equal angles give Swage.
                            if (isAngleBelowPi)
                            {
                                if (!hasNearbyEndToEndStud)
                                {
                                    if (minAngle < connectedMinAngle)
                                    {
                                        list.Add(CncCommand.Lip_Cut);
                                    }
                                    else
                                    {
                                        list.Add(CncCommand.Swage);
                                    }
                                }
                                else
                                {
                                    list.Add(CncCommand.Lip_Cut);
                                }
                            }
                            else if (!hasNearbyEndToEndStud)
                            {
                                if (minAngle < connectedMinAngle)
                                {
                                    list.Add(CncCommand.Lip_Cut);
                                }
                                else
                                {
                                    list.Add(CncCommand.Swage);
                                }
                            }
                            else
                            {
                                list.Add(CncCommand.Lip_Cut);
                            }

                            // End_Truss is appended unless AngleUtils.Is0Or180 accepts the joint
                            // angle. A joint at π/2, for example, gets Dimple, then the lip cut or
                            // swage, then End_Truss.
                            if (!AngleUtils.Is0Or180(jointAngle))
                            {
                                list.Add(CncCommand.End_Truss);
                            }
                            break;
                        }
                    // INVALID produces no commands.
                    case CncConnectionType.INVALID:
                        break;
                    // Same-line end-to-end joins get only a Dimple, whatever isStud is.
                    case CncConnectionType.EESS:
                    case CncConnectionType.EEPP:
                        list.Add(CncCommand.Dimple);
                        break;
                    // A stud end meeting a plate. The stud side is swaged and end-trussed, and the
                    // other side is lip-cut.
                    case CncConnectionType.SBE_PEL:
                    case CncConnectionType.STE_PEL:
                    case CncConnectionType.SBE_PML:
                    case CncConnectionType.STE_PML:
                        if (isStud)
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Swage);
                            list.Add(CncCommand.End_Truss);
                        }
                        else
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Lip_Cut);
                            // End_Truss on the non-stud side depends on
                            // IsPlateEndPointParticipatingInConnection, which tests the connection
                            // type alone.
                            if (connection.IsPlateEndPointParticipatingInConnection())
                            {
                                list.Add(CncCommand.End_Truss);
                            }
                        }

                        break;
                    // For the PEN variants, the non-stud side is notched instead of lip-cut.
                    case CncConnectionType.SBE_PEN:
                    case CncConnectionType.STE_PEN:
                        if (isStud)
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Swage);
                            list.Add(CncCommand.End_Truss);
                        }
                        else
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Notch);
                        }

                        break;
                    // The stud side gets the longest list here, four commands, while the other
                    // side only gets Dimple and Swage.
                    case CncConnectionType.SBE_PMN:
                    case CncConnectionType.STE_PMN:
                        if (isStud)
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Lip_Cut);
                            list.Add(CncCommand.Notch);
                            list.Add(CncCommand.End_Truss);
                        }
                        else
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Swage);
                        }

                        break;
                    // Stud-to-stud end joins of the L kind. Here the stud side is lip-cut, and the
                    // other side is swaged and end-trussed.
                    case CncConnectionType.SM_SSEL:
                    case CncConnectionType.SM_SEEL:
                        if (isStud)
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Lip_Cut);
                        }
                        else
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Swage);
                            list.Add(CncCommand.End_Truss);
                        }

                        break;
                    // Plate end joins of both kinds, plus the N stud-to-stud end joins. The stud
                    // side is swaged, and the other side gets lip cut, notch and end truss.
                    case CncConnectionType.SM_PSEL:
                    case CncConnectionType.SM_PSEN:
                    case CncConnectionType.SM_PEEL:
                    case CncConnectionType.SM_PEEN:
                    case CncConnectionType.SM_SSEN:
                    case CncConnectionType.SM_SEEN:
                        if (isStud)
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Swage);
                        }
                        else
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Lip_Cut);
                            list.Add(CncCommand.Notch);
                            list.Add(CncCommand.End_Truss);
                        }

                        break;
                    // Middle-to-middle joins, as grouped by IsMiddleToMiddleConnection. These are
                    // the same as the group above, but without End_Truss on the non-stud side.
                    case CncConnectionType.SM_PML:
                    case CncConnectionType.SM_PMN:
                    case CncConnectionType.SM_SML:
                    case CncConnectionType.SM_SMN:
                        if (isStud)
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Swage);
                        }
                        else
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Lip_Cut);
                            list.Add(CncCommand.Notch);
                        }

                        break;
                }
            }
            catch
            {
            }

            return list;
        }

        /// <summary>
        /// Command list for the inversed side of a connection. For SBE/STE PEL and PML and the SM_P
        /// and SM_S end types listed below it uses its own table. Every other type, including PE_PE
        /// and INVALID, goes to GetCncCommandsFromConnection with isStud negated.
        /// </summary>
        public static List<CncCommand> GetCncCommandsFromConnectionInversed(this CncConnectionType connection, bool isStud, CNCElement member, CNCElement connectedMember, XYZ leftDirection, XYZ upDirection)
        {
            List<CncCommand> list = new List<CncCommand>();
            try
            {
                // Swapping isStud in the default case trades the two command sets. For example,
                // SM_PML with isStud true returns the main method's non-stud list: Dimple,
                // Lip_Cut, Notch.
                switch (connection)
                {
                    case CncConnectionType.SBE_PEL:
                    case CncConnectionType.STE_PEL:
                        if (isStud)
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Lip_Cut);
                            list.Add(CncCommand.End_Truss);
                        }
                        else
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Swage);
                            // The same IsPlateEndPointParticipatingInConnection test as in the
                            // main table decides End_Truss on the non-stud side.
                            if (connection.IsPlateEndPointParticipatingInConnection())
                            {
                                list.Add(CncCommand.End_Truss);
                            }
                        }

                        break;
                    case CncConnectionType.SBE_PML:
                    case CncConnectionType.STE_PML:
                        if (isStud)
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Lip_Cut);
                            list.Add(CncCommand.Notch);
                            list.Add(CncCommand.End_Truss);
                        }
                        else
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Swage);
                            if (connection.IsPlateEndPointParticipatingInConnection())
                            {
                                list.Add(CncCommand.End_Truss);
                            }
                        }

                        break;
                    // This is the main table's SM_SSEL/SM_SEEL layout, applied here to the plate
                    // end types.
                    case CncConnectionType.SM_PSEL:
                    case CncConnectionType.SM_PEEL:
                        if (isStud)
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Lip_Cut);
                        }
                        else
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Swage);
                            list.Add(CncCommand.End_Truss);
                        }

                        break;
                    case CncConnectionType.SM_PSEN:
                    case CncConnectionType.SM_PEEN:
                    case CncConnectionType.SM_SSEN:
                    case CncConnectionType.SM_SEEN:
                        if (isStud)
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Notch);
                        }
                        else
                        {
                            list.Add(CncCommand.Dimple);
                            list.Add(CncCommand.Swage);
                            list.Add(CncCommand.End_Truss);
                        }

                        break;
                    default:
                        // Returns the delegated list directly. Exceptions inside that call are
                        // already caught there, so this method's own catch does not see them.
                        return GetCncCommandsFromConnection(connection, !isStud, member, connectedMember, leftDirection, upDirection);
                }
            }
            catch
            {
            }

            return list;
        }

        /// <summary>
        /// Tells whether a command, on the inversed side, is placed at the member's start or end.
        /// Every call with isInverse false returns false, and so does any Dimple or End_Truss
        /// command. Only Lip_Cut, Notch and Swage with the types checked below can return true.
        /// </summary>
        public static bool CommandIsAtElementStartOrEnd(bool isInverse, CncCommand cncCommand, CncConnectionType cncConnectionType, bool isStud)
        {
            if (!isInverse)
            {
                return false;
            }

            switch (cncCommand)
            {
                case CncCommand.Lip_Cut:
                    // For example, Lip_Cut with SM_PSEL returns true for a non-stud. For a stud it
                    // falls through to the next test, which does not list SM_PSEL, so it ends as
                    // false.
                    if (cncConnectionType == CncConnectionType.SM_PSEL || cncConnectionType == CncConnectionType.SM_PEEL)
                    {
                        if (!isStud)
                        {
                            return true;
                        }
                    }

                    if (cncConnectionType == CncConnectionType.SBE_PEL || cncConnectionType == CncConnectionType.STE_PEL || cncConnectionType == CncConnectionType.SBE_PML || cncConnectionType == CncConnectionType.STE_PML)
                    {
                        return true;
                    }

                    break;
                // Notch is at an end only for the four SBE/STE plate-end and plate-middle L types,
                // whatever isStud is.
                case CncCommand.Notch:
                    if (cncConnectionType == CncConnectionType.SBE_PEL || cncConnectionType == CncConnectionType.STE_PEL || cncConnectionType == CncConnectionType.SBE_PML || cncConnectionType == CncConnectionType.STE_PML)
                    {
                        return true;
                    }

                    break;
                // Swage for SBE_PEL or STE_PEL is always at an end. For SBE_PML or STE_PML it
                // counts only when isStud is true, so a non-stud gives false.
                case CncCommand.Swage:
                    if (cncConnectionType == CncConnectionType.SBE_PEL || cncConnectionType == CncConnectionType.STE_PEL)
                    {
                        return true;
                    }

                    if (cncConnectionType == CncConnectionType.SBE_PML || cncConnectionType == CncConnectionType.STE_PML)
                    {
                        if (isStud)
                        {
                            return true;
                        }
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// True for the four SBE/STE PEL/PEN types, for EEPP and EESS through
        /// IsEndToEndOnSameLineConnection, and for PE_PE. The PE_PE branch above uses it on nearby
        /// studs' connection types.
        /// </summary>
        public static bool IsEndToEndConnection(this CncConnectionType connection)
        {
            try
            {
                if (connection == CncConnectionType.SBE_PEL || connection == CncConnectionType.SBE_PEN || connection == CncConnectionType.STE_PEL || connection == CncConnectionType.STE_PEN || IsEndToEndOnSameLineConnection(connection) || connection == CncConnectionType.PE_PE)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// True only for the six SM_S types, where two studs meet, at an end or in the middle.
        /// </summary>
        public static bool IsStudWithStudConnection(this CncConnectionType connection)
        {
            try
            {
                if (connection == CncConnectionType.SM_SSEL || connection == CncConnectionType.SM_SSEN || connection == CncConnectionType.SM_SEEL || connection == CncConnectionType.SM_SEEN || connection == CncConnectionType.SM_SML || connection == CncConnectionType.SM_SMN)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// True only for EEPP and EESS. In the main table these get just a Dimple.
        /// </summary>
        public static bool IsEndToEndOnSameLineConnection(this CncConnectionType connection)
        {
            try
            {
                if (connection == CncConnectionType.EEPP || connection == CncConnectionType.EESS)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// True for the four SBE/STE PML/PMN types and for the eight SM plate and stud end types
        /// that IsPlateEndToMiddleConnection accepts.
        /// </summary>
        public static bool IsEndPointToMiddleConnection(this CncConnectionType cncConnectionType)
        {
            try
            {
                if (cncConnectionType == CncConnectionType.SBE_PML || cncConnectionType == CncConnectionType.SBE_PMN || cncConnectionType == CncConnectionType.STE_PML || cncConnectionType == CncConnectionType.STE_PMN || cncConnectionType.IsPlateEndToMiddleConnection())
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// True only for the L variants of the four SM plate and stud end types.
        /// </summary>
        internal static bool IsPlateSwageConnection(this CncConnectionType cncConnectionType)
        {
            try
            {
                if (cncConnectionType == CncConnectionType.SM_PEEL || cncConnectionType == CncConnectionType.SM_PSEL || cncConnectionType == CncConnectionType.SM_SEEL || cncConnectionType == CncConnectionType.SM_SSEL)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Covers the SBE/STE middle types and the four SM_SSE/SM_SEE stud end types, but no plate
        /// end types.
        /// </summary>
        internal static bool IsStudStartEndSwageConnection(this CncConnectionType cncConnectionType)
        {
            try
            {
                if (cncConnectionType == CncConnectionType.SBE_PML || cncConnectionType == CncConnectionType.SBE_PMN || cncConnectionType == CncConnectionType.STE_PML || cncConnectionType == CncConnectionType.STE_PMN || cncConnectionType == CncConnectionType.SM_SSEL || cncConnectionType == CncConnectionType.SM_SSEN || cncConnectionType == CncConnectionType.SM_SEEL || cncConnectionType == CncConnectionType.SM_SEEN)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Accepts the same eight SM end types as IsPlateLipCutStartendConnection and
        /// IsPlateEndToMiddleConnection.
        /// </summary>
        internal static bool IsPlateStartNotchConnection(this CncConnectionType cncConnectionType)
        {
            try
            {
                if (cncConnectionType == CncConnectionType.SM_PSEL || cncConnectionType == CncConnectionType.SM_PSEN || cncConnectionType == CncConnectionType.SM_PEEL || cncConnectionType == CncConnectionType.SM_PEEN || cncConnectionType == CncConnectionType.SM_SSEL || cncConnectionType == CncConnectionType.SM_SSEN || cncConnectionType == CncConnectionType.SM_SEEL || cncConnectionType == CncConnectionType.SM_SEEN)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        public static bool IsPlateLipCutStartendConnection(this CncConnectionType cncConnectionType)
        {
            try
            {
                if (cncConnectionType == CncConnectionType.SM_PSEL || cncConnectionType == CncConnectionType.SM_PSEN || cncConnectionType == CncConnectionType.SM_PEEL || cncConnectionType == CncConnectionType.SM_PEEN || cncConnectionType == CncConnectionType.SM_SSEL || cncConnectionType == CncConnectionType.SM_SSEN || cncConnectionType == CncConnectionType.SM_SEEL || cncConnectionType == CncConnectionType.SM_SEEN)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// It is declared without this, so it is called as
        /// CncConnectionTypeUtils.IsMiddleToMiddleConnection(type), not as an extension method. It
        /// is true for the four SM middle types.
        /// </summary>
        public static bool IsMiddleToMiddleConnection(CncConnectionType connection)
        {
            try
            {
                if (connection == CncConnectionType.SM_PML || connection == CncConnectionType.SM_PMN || connection == CncConnectionType.SM_SML || connection == CncConnectionType.SM_SMN)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// The eight SM types where a plate end or stud end meets another member. It is used by
        /// IsEndPointToMiddleConnection and IsPlateEndPointParticipatingInConnection.
        /// </summary>
        internal static bool IsPlateEndToMiddleConnection(this CncConnectionType cncConnectionType)
        {
            try
            {
                if (cncConnectionType == CncConnectionType.SM_PSEL || cncConnectionType == CncConnectionType.SM_PSEN || cncConnectionType == CncConnectionType.SM_PEEL || cncConnectionType == CncConnectionType.SM_PEEN || cncConnectionType == CncConnectionType.SM_SSEL || cncConnectionType == CncConnectionType.SM_SSEN || cncConnectionType == CncConnectionType.SM_SEEL || cncConnectionType == CncConnectionType.SM_SEEN)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// True for the eight SM end types plus PE_PE and EEPP. It is false for every SBE/STE type,
        /// and both command tables check it before adding End_Truss on the non-stud side.
        /// </summary>
        public static bool IsPlateEndPointParticipatingInConnection(this CncConnectionType cncConnectionType)
        {
            return IsPlateEndToMiddleConnection(cncConnectionType) || cncConnectionType.IsPlateOneOfEndPoints();
        }

        // Which member end a connection is at, read from the type names: SBE/STE a stud's bottom
        // (start) or top (end) on a plate, SM_PSE/SM_PEE a plate's start or end on a stud, SM_SSE/SM_SEE
        // a stud's start or end on a stud; PE_PE and EEPP join two plates at their ends.
        public static bool IsStudStartPoint(this CncConnectionType c) => c == CncConnectionType.SBE_PEL || c == CncConnectionType.SBE_PEN || c == CncConnectionType.SBE_PML || c == CncConnectionType.SBE_PMN;
        public static bool IsStudEndPoint(this CncConnectionType c) => c == CncConnectionType.STE_PEL || c == CncConnectionType.STE_PEN || c == CncConnectionType.STE_PML || c == CncConnectionType.STE_PMN;
        /// <summary>
        /// Covers only the plate types. The stud-to-stud start types are tested separately by
        /// IsStudWithStudStartPoint.
        /// </summary>
        public static bool IsPlateStartPoint(this CncConnectionType c) => c == CncConnectionType.SM_PSEL || c == CncConnectionType.SM_PSEN;
        public static bool IsPlateEndPoint(this CncConnectionType c) => c == CncConnectionType.SM_PEEL || c == CncConnectionType.SM_PEEN;
        public static bool IsStudWithStudStartPoint(this CncConnectionType c) => c == CncConnectionType.SM_SSEL || c == CncConnectionType.SM_SSEN;
        public static bool IsStudWithStudEndPoint(this CncConnectionType c) => c == CncConnectionType.SM_SEEL || c == CncConnectionType.SM_SEEN;
        /// <summary>
        /// Unlike IsEndToEndOnSameLineConnection, this leaves out EESS, so only the two
        /// plate-with-plate end joins count.
        /// </summary>
        public static bool IsPlateOneOfEndPoints(this CncConnectionType c) => c == CncConnectionType.PE_PE || c == CncConnectionType.EEPP;
    }
}
