/*
 * Builds geometry records for beams meeting at a hub point, with each record holding a direction
 * vector pointing away from the hub and angles measured against a main beam. Location curves are
 * cached in a dictionary keyed by element integer id, which AddMissingLocationLine fills on
 * demand. A neighbour with an endpoint within 0.001 of the hub gets one record. Any other
 * neighbour is treated as passing through the hub and gets two records with opposite vectors. The
 * main beam's VectorFromHubNormalized must be set before CollectDirectionAndAngleInformation runs.
 * GetDepth derives a half-height offset, adjusted for truss chords from family type parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.Revit.UnitUtilities;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.SortAndCope.Classes
{
    /// <summary>
    /// Information about intersection between two lines
    /// </summary>
    public class IntersectionInfoContainer
    {
        public IntersectionInfoContainer(IntersectionInfo beam)
        {
            MainBeam = beam;
        }

        public IntersectionInfo MainBeam;
        /// <summary>
        /// The lists start empty, so callers can append to them without null checks.
        /// </summary>
        public List<IntersectionInfo> neighbourBeams = new List<IntersectionInfo>();
        public List<IntersectionInfo> neighbourChords = new List<IntersectionInfo>();
        public List<IntersectionInfo> neighbourWithOtherBeams = new List<IntersectionInfo>();
    }

    /// <summary>
    /// Per-beam record relative to a hub point. Flags and angles start at false or zero, and
    /// vectors start as null, until one of the static methods fills them.
    /// </summary>
    public class IntersectionInfo
    {
        /// <summary>
        /// Usual beams if intersect = true
        /// </summary>
        ///
        public bool Intersects = false;

        public bool Perpendicular = false;
        public bool Connects = false;
        public bool StartPoint = false;
        public bool EndPoint = false;
        public double AngleWithBasisZ = 0;

        public FamilyInstance Beam;

        public XYZ VectorFromHub = null;
        public XYZ VectorFromHubNormalized = null;

        public bool isMainBeam = false;
        public bool isChord = false;
        public bool IsVertical = false;
        public double IntersectionAngle = 0;
        public double RealAngle = 0;
        public double VerticalCutAngle = 0;

        public Curve LocationCurve = null;
        public AngleGroup AngleGroup = AngleGroup.NONE;

        /// <summary>
        /// Detect connection. E.g. start, end or any point of the web beam
        /// </summary>
        /// <param name="hubPoint"></param>
        /// <param name="webLC"></param>
        /// <param name="zeroTolerance"></param>
        /// <returns></returns>
        public static LineConection GetPointConnectionTypeFromPoint(XYZ hubPoint, Curve webLC, bool zeroTolerance = false)
        {
            // Any exception from the curve calls, such as one caused by a null webLC, falls
            // through to ANY.
            try
            {
                var startPoint = webLC.GetEndPoint(0);
                var endPoint = webLC.GetEndPoint(1);

                var sD = startPoint.DistanceTo(hubPoint);
                var eD = endPoint.DistanceTo(hubPoint);

                // The nearer endpoint decides the result, and equal distances go to END. With
                // zeroTolerance the nearer end must also coincide with the hub per IsDoublesEqual,
                // or ANY is returned. For example, sD=0 and eD=5 give START, while sD=0.2 and eD=5
                // with zeroTolerance give ANY.
                if (sD < eD)
                {
                    if (zeroTolerance && !sD.IsDoublesEqual(0)) return LineConection.ANY;
                    return LineConection.START;
                }else
                {
                    if (zeroTolerance && !eD.IsDoublesEqual(0)) return LineConection.ANY;
                    return LineConection.END;
                }
            }
            catch
            {
            }

            return LineConection.ANY;
        }

        /// <summary>
        /// FromHub vactor of provided LLine calc
        /// </summary>
        /// <param name="hubPoint"></param>
        /// <param name="webLC">Web LLine</param>
        /// <param name="iI"></param>
        public static void GetVectorByHubPoint(XYZ hubPoint, Curve webLC, ref IntersectionInfo iI, XYZ planeNormal, bool checkForStartsFromHub)
        {
            // A null iI is replaced by a new instance, which the caller receives through ref.
            if(iI == null) iI = new IntersectionInfo();

            // Both vectors are cleared first, so a rejected curve leaves them null rather than
            // holding earlier values.
            iI.VectorFromHub = null;
            iI.VectorFromHubNormalized = null;

            var sP = webLC.GetEndPoint(0);
            var eP = webLC.GetEndPoint(1);

            var sD = sP.DistanceTo(hubPoint);
            var eD = eP.DistanceTo(hubPoint);

            // The vector runs from the endpoint nearer the hub to the far one. For example, a
            // start at (0,0,0) next to the hub and an end at (2,0,0) give (2,0,0) with StartPoint
            // set.
            if (sD < eD)
            {
                iI.VectorFromHub = eP - sP;
                iI.StartPoint = true;
            }
            else
            {
                iI.VectorFromHub = sP - eP;
                iI.EndPoint = true;
            }
            iI.LocationCurve = webLC;
            // When checkForStartsFromHub is set and neither end is within 0.001 of the hub, both
            // vectors stay null. StartPoint or EndPoint and LocationCurve are still set.
            if (checkForStartsFromHub && sD > 0.001 && eD > 0.001)
            {
                iI.VectorFromHub = null;
                return;
            }
            iI.VectorFromHubNormalized = iI.VectorFromHub.Normalize();

        }
        /// <summary>
        /// Every record built here is appended to both output lists, and every angle is measured
        /// from mainBeamInfo.VectorFromHubNormalized, which must already be set. Neighbours with no
        /// location curve are skipped, and so is the main beam itself, matched by id.
        /// </summary>
        public static void CollectDirectionAndAngleInformation(XYZ planeNormal, XYZ hubPoint, IntersectionInfo mainBeamInfo, List<FamilyInstance> otherBeams, bool otherBeamsAreChords,
            ref Dictionary<int, Curve> memeberIdCurveDic, bool verticalWebConnection, ref List<IntersectionInfo> neighbourBeams, ref List<IntersectionInfo> neighbourBeamsByCategory)
        {
            foreach (FamilyInstance neighbourBeam in otherBeams)
            {
                // This caches the neighbour's curve, so the dictionary lookups below always find
                // an entry.
                if (!AddMissingLocationLine(neighbourBeam, ref memeberIdCurveDic)) continue;

                if (mainBeamInfo.Beam.Id.IntegerValue == neighbourBeam.Id.IntegerValue) continue;

                IntersectionInfo neighbourBeamInfo = new IntersectionInfo();
                neighbourBeamInfo.Beam = neighbourBeam;
                neighbourBeamInfo.isChord = otherBeamsAreChords;

                // The result is inverted: false means the neighbour ends at the hub and its vector
                // is set, and true means it does not.
                var passesThroughHub = GetVectorFromHub(ref neighbourBeamInfo, hubPoint, memeberIdCurveDic[neighbourBeam.Id.IntegerValue]);

                if (!passesThroughHub)
                {
                    neighbourBeamInfo.Perpendicular = VectorUtils.IsVectorsPerpendicular(mainBeamInfo.VectorFromHubNormalized,
                        neighbourBeamInfo.VectorFromHubNormalized);
                    // The angle comes from XYZ.AngleOnPlaneTo, so it is measured around
                    // planeNormal from the main beam's direction.
                    neighbourBeamInfo.IntersectionAngle = mainBeamInfo.VectorFromHubNormalized.AngleOnPlaneTo(neighbourBeamInfo.VectorFromHubNormalized, planeNormal);
                    neighbourBeamInfo.RealAngle = AngleUtils.RecalculateAngle(neighbourBeamInfo.IntersectionAngle);

                    // Only non-chord neighbours at a vertical web connection get a cut angle. It
                    // is measured from the main beam's direction to global Z on the plane. Values
                    // above π/2 are mirrored as π minus the value, so 2π/3 becomes π/3.
                    if (!otherBeamsAreChords & verticalWebConnection)
                    {
                        var verticalCutAngle = mainBeamInfo.VectorFromHubNormalized.AngleOnPlaneTo(XYZ.BasisZ, planeNormal) ;
                        neighbourBeamInfo.VerticalCutAngle = AngleUtils.RecalculateAngle(verticalCutAngle);
                        if (neighbourBeamInfo.VerticalCutAngle > Math.PI / 2)
                        {
                            neighbourBeamInfo.VerticalCutAngle = Math.PI - neighbourBeamInfo.VerticalCutAngle;
                        }
                    }

                    neighbourBeams.Add(neighbourBeamInfo);
                    neighbourBeamsByCategory.Add(neighbourBeamInfo);
                }
                else
                {
                    // A neighbour that does not end at the hub gets a second record with the
                    // opposite direction, so both arms are measured against the main beam. No
                    // vertical cut angle is set in this branch.
                    IntersectionInfo neighbourBeamInfo1 = new IntersectionInfo();
                    neighbourBeamInfo1.Beam = neighbourBeam;
                    neighbourBeamInfo1.isChord = otherBeamsAreChords;

                    GetVectorsByBeamCurve(ref neighbourBeamInfo, ref neighbourBeamInfo1, memeberIdCurveDic[neighbourBeam.Id.IntegerValue]);

                    neighbourBeamInfo.Perpendicular = VectorUtils.IsVectorsPerpendicular(mainBeamInfo.VectorFromHubNormalized,
                        neighbourBeamInfo.VectorFromHubNormalized);
                    neighbourBeamInfo.IntersectionAngle = mainBeamInfo.VectorFromHubNormalized.AngleOnPlaneTo(neighbourBeamInfo.VectorFromHubNormalized, planeNormal);
                    neighbourBeamInfo.RealAngle = AngleUtils.RecalculateAngle(neighbourBeamInfo.IntersectionAngle);
                    neighbourBeams.Add(neighbourBeamInfo);
                    neighbourBeamsByCategory.Add(neighbourBeamInfo);

                    neighbourBeamInfo1.Perpendicular = VectorUtils.IsVectorsPerpendicular(mainBeamInfo.VectorFromHubNormalized,
                        neighbourBeamInfo1.VectorFromHubNormalized);
                    neighbourBeamInfo1.IntersectionAngle = mainBeamInfo.VectorFromHubNormalized.AngleOnPlaneTo(neighbourBeamInfo1.VectorFromHubNormalized, planeNormal);
                    neighbourBeamInfo1.RealAngle = AngleUtils.RecalculateAngle(neighbourBeamInfo1.IntersectionAngle);
                    var angleD = MyUnit.RadiansToDegrees(neighbourBeamInfo1.IntersectionAngle);
                    neighbourBeams.Add(neighbourBeamInfo1);
                    neighbourBeamsByCategory.Add(neighbourBeamInfo1);
                }
            }
        }
        /// <summary>
        /// Main beam hub point planar distances to other beams using their vectors
        /// </summary>
        /// <param name="chordInfo"></param>
        /// <param name="hubPoint"></param>
        /// <param name="curve"></param>
        /// <returns></returns>
        internal static bool GetVectorFromHub(ref IntersectionInfo chordInfo, XYZ hubPoint, Curve curve)
        {
            // The default of true stays when the curve has no endpoint at the hub, and the
            // record's vectors are then left untouched.
            var result = true;
            var vectorOfBeam = GetVectorFromHubIfConnects(hubPoint, curve);
            if (vectorOfBeam != null)
            {
                chordInfo.VectorFromHub = vectorOfBeam;
                chordInfo.VectorFromHubNormalized = chordInfo.VectorFromHub.Normalize();
                result = false;
            }

            return result;
        }

        /// <summary>
        ///  Gets vector from chrod intersection point if chord really starts or ends there
        /// </summary>
        /// <param name="hubP"></param>
        /// <param name="lC"></param>
        /// <returns></returns>
        public static XYZ GetVectorFromHubIfConnects(XYZ hubP, Curve lC)
        {
            XYZ vector = null;

            var start = lC.GetEndPoint(0);
            var end = lC.GetEndPoint(1);
            // The start point is tested first, so a curve with both ends within 0.001 of the hub
            // is oriented from start to end. The vector is not normalized, its length is the
            // endpoint distance, and the result is null when neither end is that close.
            if (start.DistanceTo(hubP) < 0.001)
            {
                vector = end - start;
            }
            else if (end.DistanceTo(hubP) < 0.001)
            {
                vector = start - end;
            }

            return vector;
        }

        /// <summary>
        /// Fills two records with opposite directions along the curve. The first takes the vector
        /// from GetVectorOfCurve, and the second takes its negation.
        /// </summary>
        internal static void GetVectorsByBeamCurve(ref IntersectionInfo chordInfo, ref IntersectionInfo chordInfo1, Curve curve)
        {
            var vector = curve.GetVectorOfCurve();
            chordInfo.VectorFromHub = vector;
            chordInfo.VectorFromHubNormalized = chordInfo.VectorFromHub.Normalize();
            chordInfo1.VectorFromHub = -vector;
            chordInfo1.VectorFromHubNormalized = chordInfo1.VectorFromHub.Normalize();
        }

        /// <summary>
        /// Returns true when the dictionary already holds, or now holds, a curve for the element
        /// id. It returns false only when GetLocationCurveCurve gives null, leaving the dictionary
        /// unchanged. Existing entries are never replaced.
        /// </summary>
        public static bool AddMissingLocationLine(FamilyInstance web, ref Dictionary<int, Curve> memeberIdCurveDic)
        {
            bool result = true;
            if (!memeberIdCurveDic.ContainsKey(web.Id.IntegerValue))
            {
                Curve lineW = web.GetLocationCurveCurve();
                if (lineW != null)
                {
                    memeberIdCurveDic[web.Id.IntegerValue] = lineW;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// A member counts as a chord when it is in the given list of chords.
        /// </summary>
        public static bool IsItAChord(List<FamilyInstance> beamsToProceed, FamilyInstance element)
        {
            // A null or empty list gives false. Otherwise Contains uses the list's default
            // equality for FamilyInstance.
            if (beamsToProceed != null && beamsToProceed.Count > 0)
            {
                if (beamsToProceed.Contains(element))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Starts from half the section height. For chord members, that half height is shifted by
        /// the chord type's TCH Ax or BCH Ax value times the half height. With h=0.8, TCH Ax=0.5
        /// and no flange the result is 0.4+0.2=0.6. With a flange offset of 0.1 it is
        /// -0.4+0.2+0.1=-0.1. GetBeamH runs outside the try, so its failures reach the caller,
        /// while failures inside the try return the plain half height.
        /// </summary>
        internal static double GetDepth(Autodesk.Revit.DB.Structure.Truss truss, IntersectionInfo mainInfo, IntersectionInfo info)
        {
            double h = info.Beam.Symbol.GetBeamH();
            double depth = h / 2;
            //tmp solution to handle truss types
            try
            {
                if (info.isChord)
                {
                    // The flange parameter name is read from the main beam's type, but its value
                    // is read from this chord's type. An empty name or a missing parameter means
                    // no flange offset.
                    var chordFlangeParameter = ExtractChordFlangeParameterName(mainInfo.Beam.Symbol);
                    Parameter equalization = null;

                    double offset = 0;
                    if (!string.IsNullOrWhiteSpace(chordFlangeParameter))
                    {
                        equalization = info.Beam.Symbol.GetParameter(chordFlangeParameter);
                        if (equalization != null)
                        {
                            offset = equalization.AsDouble();
                        }
                    }

                    var trussMemberInfo = truss.GetTrussMemberInfo(info.Beam.Id);
                    // Only top chords use TCH Ax. Every other truss member type takes the BCH Ax
                    // branch, where the axis value is subtracted instead of added.
                    if (trussMemberInfo.memberTypeKey == Autodesk.Revit.DB.Structure.TrussMemberType.TopChord)
                    {
                        var p = info.Beam.Symbol.GetParameter("TCH Ax");
                        if (p != null)
                        {
                            if (equalization != null)
                            {
                                depth = -depth + p.AsDouble()*depth + offset;
                            }
                            else
                            {
                                depth = depth + p.AsDouble()*depth;
                            }
                        }
                    }
                    else
                    {
                        var p = info.Beam.Symbol.GetParameter("BCH Ax");
                        if (p != null)
                        {
                            if (equalization != null)
                            {
                                depth = -depth - p.AsDouble()*depth + offset;
                            }
                            else
                            {
                                depth = depth - p.AsDouble()*depth;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return depth;
        }

        /// <summary>
        /// Returns the text of "Chord Flange Parameter" only when "Connect to Chord Flange" is 1.
        /// In every other case, including any exception, it returns an empty string.
        /// </summary>
        private static string ExtractChordFlangeParameterName(FamilySymbol familySymbol)
        {
            string parameterName = string.Empty;
            try
            {
                var connectToFlag = familySymbol.GetParameter("Connect to Chord Flange");
                if (connectToFlag != null)
                {
                    if (connectToFlag.AsInteger() == 1)
                    {
                        var chordFlangeParameter = familySymbol.GetParameter("Chord Flange Parameter");
                        if (chordFlangeParameter != null)
                        {
                            parameterName =chordFlangeParameter.AsString();
                        }
                    }
                }
            }
            catch{}

            return parameterName;
        }
    }
}
