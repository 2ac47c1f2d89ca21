/*
 * Classifies how two CNC members meet as a CncConnectionType. GetConnectionType handles stud and
 * plate pairs, and GetConnectionTypeForLogs handles log members. GetConnectionType first decides
 * which element takes the stud role and which the plate role, using member types, the private
 * GetIntersectionInfo endpoint test and the angle to a stud basis vector. It then tests each
 * role's endpoints against the other's curve to choose an end-to-end, end-to-middle or
 * middle-to-middle code, and FacingOrientation tests pick the notched variants. IsFirstStud
 * repeats the plate-and-plate role choice for callers. Both classifiers swallow exceptions.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Utilities;

namespace BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses.Connections
{
	public static class CncConnectionUtils
	{
		/// <summary>
		/// Returns INVALID when no stud and plate roles can be formed or when anything throws.
		/// vecFromConnection is null for the same-line, PE_PE, middle-to-middle and INVALID
		/// results. isIntersectingEndWithOther is true when the stud role is second for stud-end
		/// codes, or when the plate role is second for plate-end codes.
		/// </summary>
		public static CncConnectionType GetConnectionType(
		  CNCElement first,
		  CNCElement second,
		  out XYZ vecFromConnection,
		  out bool isIntersectingEndWithOther,
		  CncType cncExportType,
		  XYZ studBasis,
		  bool includeEndToEndOnSameLine = false)
		{
			var collectLengthening = true;
			var connectionType = CncConnectionType.INVALID;
			vecFromConnection = null;
			isIntersectingEndWithOther = false;
			try
			{
				// Roles start from member types, and a second member of the same kind overwrites
				// the first. So two studs leave stud as second and plate null until the two-studs
				// step below.
				CNCElement stud = null;
				CNCElement plate = null;
				if (CNCElementTypeUtils.IsStud(first.MemberType))
					stud = first;
				else if (CNCElementTypeUtils.IsPlate(first.MemberType))
					plate = first;
				if (CNCElementTypeUtils.IsStud(second.MemberType))
					stud = second;
				else if (CNCElementTypeUtils.IsPlate(second.MemberType))
					plate = second;
				if (first != null && second != null)
				{
					bool isStudEndOnPlate, isIntersectingEndWithMiddle, isIntersectingEndToEnd;
					CncConnectionUtils.GetIntersectionInfo(first, second, out isIntersectingEndToEnd, out isIntersectingEndWithMiddle, out isStudEndOnPlate);
					// For end-to-end pairs whose curves are parallel either way, EESS or EEPP is
					// returned only when includeEndToEndOnSameLine is set. EEPP is returned
					// whenever first is not a stud. Other plate pairs become PE_PE, and every
					// remaining end-to-end pair falls through.
					if (isIntersectingEndToEnd)
					{
						if (VectorUtils.IsVectorsEqualAnySide(VectorUtils.GetVectorOfCurve(first.CurveOfInstance), VectorUtils.GetVectorOfCurve(second.CurveOfInstance)) & includeEndToEndOnSameLine)
						{
							if (CNCElementTypeUtils.IsStud(first.MemberType))
								return CncConnectionType.EESS;
							return CncConnectionType.EEPP;
						}
						if (CNCElementTypeUtils.IsPlate(first.MemberType) && CNCElementTypeUtils.IsPlate(second.MemberType))
							return CncConnectionType.PE_PE;
					}
					// For two plates, the member whose end touches the other's middle takes the
					// stud role. Without such a contact, the member whose location line makes the
					// smaller angle with studBasis takes it, and a tie gives it to second.
					if (CNCElementTypeUtils.IsPlate(first.MemberType) && CNCElementTypeUtils.IsPlate(second.MemberType))
					{
						if (isIntersectingEndWithMiddle)
						{
							if (isStudEndOnPlate)
							{
								stud = first;
								plate = second;
							}
							else
							{
								stud = second;
								plate = first;
							}
						}
						else if (AngleUtils.GetAngle(LocationUtils.GetVectorOfElementLocationLine(first.InstanceElement), studBasis, 0.0) < AngleUtils.GetAngle(LocationUtils.GetVectorOfElementLocationLine(second.InstanceElement), studBasis, 0.0))
						{
							stud = first;
							plate = second;
						}
						else
						{
							stud = second;
							plate = first;
						}
					}
				}
				if (CNCElementTypeUtils.IsStud(first.MemberType) && CNCElementTypeUtils.IsStud(second.MemberType))
					CncConnectionUtils.BothMembersAreStudsPickStudAndPlate(first, second, studBasis, ref stud, ref plate);
				if (stud != null && plate != null)
				{
					var isSecondStud = ReferenceEquals(stud, second);
					var vectorOfCurve = VectorUtils.GetVectorOfCurve(plate.CurveOfInstance);
					plate.CollectLengheningData(collectLengthening, false);
					var studStart = CurveUtils.GetEndPoint(stud.CurveOfInstance, 0);
					var studEnd = CurveUtils.GetEndPoint(stud.CurveOfInstance, 1);
					var plateStart = CurveUtils.GetEndPoint(plate.CurveOfInstance, 0);
					var plateEnd = CurveUtils.GetEndPoint(plate.CurveOfInstance, 1);
					// For Howick exports without a log and for AMS XL206 exports, plateStart moves
					// by minus startLenght times vectorOfCurve and plateEnd moves by plus
					// endLenght times it. Only the plate-on-stud tests and the plate direction use
					// these moved points; the stud-on-plate tests use the unmoved plate curve.
					if (cncExportType.IsHowickNoLog() || cncExportType.IsAMS_XL206())
					{
						plateStart -= vectorOfCurve * plate.startLenght;
						plateEnd -= vectorOfCurve.Negate() * plate.endLenght;
					}
					// Stud ends must lie within 0.001 of the plate curve. Plate ends only need to
					// lie within 0.6 times the stud's beamB, with beamB clamped to at least 0.001.
					// For example, a beamB of 0.15 gives a tolerance of 0.09, and a beamB of 0
					// gives 0.0006.
					var isStudStartOnPlate = CurveUtils.IsOnCurve(plate.CurveOfInstance, studStart, 0.001);
					var isStudEndOnPlate = CurveUtils.IsOnCurve(plate.CurveOfInstance, studEnd, 0.001);
					var beamB = BeamUtils.GetBeamB(stud.InstanceElement);
					if (beamB < 0.001)
						beamB = 0.001;
					var isPlateStartOnStud = CurveUtils.IsOnCurve(stud.CurveOfInstance, plateStart, 0.6 * beamB);
					var isPlateEndOnStud = CurveUtils.IsOnCurve(stud.CurveOfInstance, plateEnd, 0.6 * beamB);
					// The three cases exclude one another and cover every input. Ends touching on
					// both sides means end-to-end, on neither side means middle-to-middle, and on
					// exactly one side means end-to-middle.
					var isStudEndStart = isStudStartOnPlate | isStudEndOnPlate;
					var isPlateEndStart = isPlateStartOnStud | isPlateEndOnStud;
					var isIntersectingEndToEnd = isStudEndStart & isPlateEndStart;
					var isIntersectingMiddleWithMiddle = !isIntersectingEndToEnd && !isPlateEndStart && !isStudEndStart;
					var isIntersectingEndWithOtherMiddle = !isIntersectingEndToEnd && !isIntersectingMiddleWithMiddle;
					// A touching stud start gives an SBE code and otherwise an STE code.
					// vecFromConnection runs along the stud from the touching end to the other
					// end. IsNotching picks the N code over the L code.
					if (isIntersectingEndToEnd)
					{
						if (isStudStartOnPlate)
						{
							vecFromConnection = VectorUtils.GetVector(studStart, studEnd);
							if (isSecondStud)
								isIntersectingEndWithOther = true;
							if (IsNotching(plate, vecFromConnection))
								return CncConnectionType.SBE_PEN;
							return CncConnectionType.SBE_PEL;
						}
						vecFromConnection = VectorUtils.GetVector(studEnd, studStart);
						if (isSecondStud)
							isIntersectingEndWithOther = true;
						if (IsNotching(plate, vecFromConnection))
							return CncConnectionType.STE_PEN;
						return CncConnectionType.STE_PEL;
					}
					// A stud end on the plate's middle gives the PM codes, using the same stud
					// direction rule. Otherwise a plate-role end is touching the stud's middle.
					if (isIntersectingEndWithOtherMiddle)
					{
						if (isStudEndStart)
						{
							if (isStudStartOnPlate)
							{
								vecFromConnection = VectorUtils.GetVector(studStart, studEnd);
								if (isSecondStud)
									isIntersectingEndWithOther = true;
								if (IsNotching(plate, vecFromConnection))
									return CncConnectionType.SBE_PMN;
								return CncConnectionType.SBE_PML;
							}
							vecFromConnection = VectorUtils.GetVector(studEnd, studStart);
							if (isSecondStud)
								isIntersectingEndWithOther = true;
							if (IsNotching(plate, vecFromConnection))
								return CncConnectionType.STE_PMN;
							return CncConnectionType.STE_PML;
						}
						// The direction runs along the plate away from the end that touches the
						// stud, using the possibly moved endpoints. If both plate ends touch, the
						// start wins.
						var vectorFromConnection = VectorUtils.GetVector(plateStart, plateEnd);
						if (!isPlateStartOnStud)
							vectorFromConnection = vectorFromConnection.Negate();
						// A touching plate start gives the SSE or PSE codes, and a touching plate
						// end gives the SEE or PEE codes. The S forms apply when the plate-role
						// member is really a stud, which happens in the two-studs case. Notching
						// here tests the stud's FacingOrientation.
						if (isPlateStartOnStud)
						{
							if (!isSecondStud)
								isIntersectingEndWithOther = true;
							vecFromConnection = vectorFromConnection;
							if (IsNotchingStudMiddleWithPlateEnd(plate, stud, vectorFromConnection))
							{
								if (CNCElementTypeUtils.IsStud(plate.MemberType))
									return CncConnectionType.SM_SSEN;
								return CncConnectionType.SM_PSEN;
							}
							if (CNCElementTypeUtils.IsStud(plate.MemberType))
								return CncConnectionType.SM_SSEL;
							return CncConnectionType.SM_PSEL;
						}
						vecFromConnection = vectorFromConnection;
						if (!isSecondStud)
							isIntersectingEndWithOther = true;
						if (IsNotchingStudMiddleWithPlateEnd(plate, stud, vectorFromConnection))
						{
							if (CNCElementTypeUtils.IsStud(plate.MemberType))
								return CncConnectionType.SM_SEEN;
							return CncConnectionType.SM_PEEN;
						}
						if (CNCElementTypeUtils.IsStud(plate.MemberType))
							return CncConnectionType.SM_SEEL;
						return CncConnectionType.SM_PEEL;
					}
					// Middle-to-middle has only notched codes and leaves vecFromConnection null.
					if (isIntersectingMiddleWithMiddle)
					{
						if (CNCElementTypeUtils.IsStud(plate.MemberType))
							return CncConnectionType.SM_SMN;
						return CncConnectionType.SM_PMN;
					}
				}
			}
			catch
			{
			}
			// connectionType is never reassigned, so falling through or catching an exception
			// returns INVALID.
			return connectionType;
		}

		/// <summary>
		/// If neither location line is parallel to studBasis in either direction, the refs keep
		/// their values. Called from GetConnectionType, that leaves plate null and the result
		/// INVALID.
		/// </summary>
		public static void BothMembersAreStudsPickStudAndPlate(
		  CNCElement first,
		  CNCElement second,
		  XYZ studBasis,
		  ref CNCElement stud,
		  ref CNCElement plate)
		{
			if (VectorUtils.IsVectorsEqualAnySide(LocationUtils.GetVectorOfElementLocationLine(first.InstanceElement), studBasis))
			{
				stud = first;
				plate = second;
			}
			else
			{
				if (!VectorUtils.IsVectorsEqualAnySide(LocationUtils.GetVectorOfElementLocationLine(second.InstanceElement), studBasis))
					return;
				stud = second;
				plate = first;
			}
		}

		/// <summary>
		/// Gives true only for two plates with an end-to-middle contact where first's end is the
		/// touching one, which is the same test GetConnectionType uses to give first the stud role.
		/// Every other pair gives false.
		/// </summary>
		public static bool IsFirstStud(CNCElement first, CNCElement second)
		{
			if (CNCElementTypeUtils.IsPlate(first.MemberType) && CNCElementTypeUtils.IsPlate(second.MemberType))
			{
				bool isStudEndOnPlate, isIntersectingEndWithMiddle, isIntersectingEndToEnd;
				CncConnectionUtils.GetIntersectionInfo(first, second, out isIntersectingEndToEnd, out isIntersectingEndWithMiddle, out isStudEndOnPlate);
				if (isIntersectingEndWithMiddle)
					return isStudEndOnPlate;
			}
			return false;
		}

		/// <summary>
		/// Despite its name, isStudEndOnPlate means that either end of first lies within 0.001 of
		/// second's curve, whatever the member types are. For example, if first's end sits on
		/// second's middle and neither of second's ends touches first, the result is end-to-middle
		/// with isStudEndOnPlate true.
		/// </summary>
		private static void GetIntersectionInfo(
		  CNCElement first,
		  CNCElement second,
		  out bool isIntersectingEndToEnd,
		  out bool isIntersectingEndWithMiddle,
		  out bool isStudEndOnPlate)
		{
			var firstStart = CurveUtils.GetEndPoint(first.CurveOfInstance, 0);
			var firstEnd = CurveUtils.GetEndPoint(first.CurveOfInstance, 1);
			var secondStart = CurveUtils.GetEndPoint(second.CurveOfInstance, 0);
			var secondEnd = CurveUtils.GetEndPoint(second.CurveOfInstance, 1);
			var isSecondStartOnFirst = CurveUtils.IsOnCurve(first.CurveOfInstance, secondStart, 0.001);
			var isSecondEndOnFirst = CurveUtils.IsOnCurve(first.CurveOfInstance, secondEnd, 0.001);
			var isFirstStartOnSecond = CurveUtils.IsOnCurve(second.CurveOfInstance, firstStart, 0.001);
			var isFirstEndOnSecond = CurveUtils.IsOnCurve(second.CurveOfInstance, firstEnd, 0.001);
			isStudEndOnPlate = isFirstStartOnSecond | isFirstEndOnSecond;
			var isSecondEndOnFirstAny = isSecondStartOnFirst | isSecondEndOnFirst;
			isIntersectingEndToEnd = isStudEndOnPlate & isSecondEndOnFirstAny;
			var isIntersectingMiddleWithMiddle = !isIntersectingEndToEnd && !isSecondEndOnFirstAny && !isStudEndOnPlate;
			isIntersectingEndWithMiddle = !isIntersectingEndToEnd && !isIntersectingMiddleWithMiddle;
		}

		/// <summary>
		/// A plate is notched when its FacingOrientation has a positive dot product with the stud's
		/// direction away from the joint. A zero product or an exception means not notched.
		/// </summary>
		private static bool IsNotching(CNCElement plate, XYZ studVectorCommingFromConnection)
		{
			try
			{
				if (plate.InstanceElement.FacingOrientation.DotProduct(studVectorCommingFromConnection) > 0.0)
					return true;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Any exception while reading the stud's FacingOrientation gives not notched.
		/// </summary>
		private static bool IsNotchingStudMiddleWithPlateEnd(
		  CNCElement plate,
		  CNCElement stud,
		  XYZ plateVectorFromConnection)
		{
			try
			{
				if (VectorUtils.IsVectorPointingToSide(stud.InstanceElement.FacingOrientation, plateVectorFromConnection, 0.0))
					return true;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Only pairs with Line curves on both sides are classified. Other input gives INVALID, and
		/// an exception returns whatever type was set before it. intersectingPoint is overwritten
		/// only when a contact point is found, so otherwise the caller's value stays.
		/// </summary>
		public static CncConnectionType GetConnectionTypeForLogs(
		  CNCElement main,
		  CNCElement connected,
		  ref XYZ intersectingPoint,
		  bool fullIntersectionOnly = false)
		{
			var cncConnectionType = CncConnectionType.INVALID;
			if (main != null && main.CurveOfInstance != null && connected != null && connected.CurveOfInstance != null)
			{
				try
				{
					if (main.CurveOfInstance is Line && connected.CurveOfInstance is Line)
					{
						// Endpoints come from LenghtenedLine, and the contact tests run on the
						// GetHorizontalLineZ0 lines. Top and bottom choices compare the Z of the
						// lengthened start points.
						var mainStart = CurveUtils.GetEndPoint(main.LenghtenedLine, 0);
						var mainEnd = CurveUtils.GetEndPoint(main.LenghtenedLine, 1);
						var mainHorizontal = CurveUtils.GetHorizontalLineZ0(main.LenghtenedLine);
						var horizontalStart = CurveUtils.GetEndPoint(mainHorizontal, 0);
						var horizontalEnd = CurveUtils.GetEndPoint(mainHorizontal, 1);
						var connectedHorizontal = CurveUtils.GetHorizontalLineZ0(connected.LenghtenedLine);
						var connectedStart = CurveUtils.GetEndPoint(connected.LenghtenedLine, 0);
						// For lines parallel within 0.01, overlapping horizontal lines get no
						// code. Otherwise any end connection other than default(LineConection)
						// gives LOG_CTS with mainStart for START, or LOG_CTE with mainEnd for any
						// other value.
						if (CurveUtils.AreParallel(main.CurveOfInstance, connected.CurveOfInstance, 0.01))
						{
							if (!CurveUtils.IsOnCurve(mainHorizontal, connectedHorizontal, 0.001) && !CurveUtils.IsOnCurve(connectedHorizontal, mainHorizontal, 0.001))
							{
								var conectionOnEnd = LineUtils.IsConectedOnEnd(mainHorizontal, connectedHorizontal);
								if (conectionOnEnd != default(LineConection))
								{
									cncConnectionType = conectionOnEnd == LineConection.START ? CncConnectionType.LOG_CTS : CncConnectionType.LOG_CTE;
									intersectingPoint = conectionOnEnd == LineConection.START ? mainStart : mainEnd;
								}
							}
						}
						else
						{
							// When the bounded lines do not intersect, a main horizontal endpoint
							// within 0.003329 of the connected line counts as the contact, and the
							// start endpoint is preferred.
							var intersectPointFirst = IntersectionUtils.GetIntersectPointFirst(mainHorizontal, connectedHorizontal);
							if (intersectPointFirst == null && (CurveUtils.IsOnCurve(connectedHorizontal, horizontalStart, 0.003329) || CurveUtils.IsOnCurve(connectedHorizontal, horizontalEnd, 0.003329)))
								intersectPointFirst = CurveUtils.IsOnCurve(connectedHorizontal, horizontalStart, 0.003329) ? horizontalStart : horizontalEnd;
							if (intersectPointFirst != null)
							{
								// The HC codes apply when a main end lies within 0.001 of the
								// connected line, or when the contact is within half of main.b of
								// either main end, ties included. For example, with b at 0.4, a
								// contact 0.15 from the start gives HC, while one 0.5 from both
								// ends gives FC. The B code is used when main start Z is higher
								// than connected start Z, and the T code otherwise.
								if (CurveUtils.IsOnCurve(connectedHorizontal, horizontalStart, 0.001) || CurveUtils.IsOnCurve(connectedHorizontal, horizontalEnd, 0.001) || intersectPointFirst.DistanceTo(horizontalStart) < main.b / 2.0 || DoubleUtilities.IsDoublesEqual(intersectPointFirst.DistanceTo(horizontalStart), main.b / 2.0) || intersectPointFirst.DistanceTo(horizontalEnd) < main.b / 2.0 || DoubleUtilities.IsDoublesEqual(intersectPointFirst.DistanceTo(horizontalEnd), main.b / 2.0))
								{
									cncConnectionType = mainStart.Z > connectedStart.Z ? CncConnectionType.LOG_HCB : CncConnectionType.LOG_HCT;
								}
								else
								{
									cncConnectionType = mainStart.Z > connectedStart.Z ? CncConnectionType.LOG_FCB : CncConnectionType.LOG_FCT;
								}
							}
							else if (!fullIntersectionOnly)
							{
								// With no contact and fullIntersectionOnly false, both lines are
								// made unbound so their extensions can meet, and any meeting point
								// gives an HC code. With fullIntersectionOnly true, the result
								// stays INVALID.
								mainHorizontal.MakeUnbound();
								connectedHorizontal.MakeUnbound();
								intersectPointFirst = IntersectionUtils.GetIntersectPointFirst(mainHorizontal, connectedHorizontal);
								if (intersectPointFirst != null)
									cncConnectionType = mainStart.Z > connectedStart.Z ? CncConnectionType.LOG_HCB : CncConnectionType.LOG_HCT;
							}
							// The reported point is the contact projected perpendicular onto
							// main's lengthened line.
							if (intersectPointFirst != null)
								intersectingPoint = ProjectionUtils.GetPointProjectedPerpendicular(main.LenghtenedLine, intersectPointFirst);
						}
					}
				}
				catch
				{
				}
			}
			return cncConnectionType;
		}
	}
}
