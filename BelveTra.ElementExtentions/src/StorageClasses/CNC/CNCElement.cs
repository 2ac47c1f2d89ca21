/*
 * Wraps one Revit family instance and its location line as a framing member for CNC export. It
 * reads the instance's CNC parameters on demand and computes an extended line from the member's
 * extension parameters. Given one connected member, it produces a position-sorted list of
 * (distance along the member, command code) pairs. Other code must first set the connected
 * member's fields, such as TypeOfConnection, PointOfInstance, Slope, VectorFromConnection and
 * IsIntersectingEndWithOther, because GetCncCommandCodes and its private helpers read them. Tag
 * carries a rotation marker: while it is set, face and cut offsets become half the member height,
 * tf becomes zero, and several command kinds are skipped.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using static BelveTra.ElementUtils.ParameterUtilsAc;
using static BelveTra.ElementUtils.BeamUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using static BelveTra.Geometry.CurveUtils;
using static BelveTra.ElementUtils.StorageClasses.CNCElementTypeUtils;
using BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses;
using static BelveTra.Utilities.DoubleUtilities;
using BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses.Connections;
using static BelveTra.ElementUtils.ElementInfoUtils;

namespace BelveTra.ElementExtentions.StorageClasses.CNC
{
    /// <summary>
    /// Represents an element for Computer Numerical Control (CNC) operations.
    /// </summary>
    /// <remarks>
    /// The <see cref="CNCElement"/> class encapsulates the geometric and parameter information for an element in a CNC context.
    /// It includes properties for the element's rotation and connection details used in metalwork manufacturing. It also supports serialization.
    /// </remarks>
    public class CNCElement : FamilyInstanceCurve
    {
        #region Properties
        /// <summary>
        /// Free-form tag set by the constructors. SetIsRotatatedAndNotInFrameCenter overwrites it
        /// with a marker string, so assigning any other value afterwards also clears the rotated
        /// state read by IsRotatatedAndNotInFrameCenter.
        /// </summary>
        public string Tag;
        /// <summary>
        /// External CNC command code used for special exports.
        /// </summary>
        public string ExternalCommandCode;
        /// <summary>
        /// Assigned only by the constructor that takes a parent element. Nothing in this class
        /// reads it back.
        /// </summary>
        public Element ParentElement;
        /// <summary>
        /// Gets the FM SortMark parameter.
        /// </summary>
        public string FM_SortMark => ElementUtils.ParameterUtilsAc.GetParameterValueString(InstanceElement, "FM SortMark");
        /// <summary>
        /// Gets the Specification parameter.
        /// </summary>
        public string Type_Specification
        {
            // Reads the type-level "Specification" value. A missing type or any exception thrown
            // while reading falls through to the empty string, so callers cannot tell "no type"
            // from "blank value".
            get
            {
                try
                {
                    if (!(InstanceElement.Symbol is null))
                    {
                        return ElementUtils.ParameterUtilsAc.GetParameterValueString(InstanceElement.Symbol, "Specification");
                    }
                    else { }
                }
                catch { }
                return "";
            }
        }
        /// <summary>
        /// Gets the Add Cut Ends parameter.
        /// </summary>
        public bool Type_Add_Cut_Ends
        {
            // Reads "Add Cut Ends" from the type, not the instance. A missing type or any
            // exception gives false.
            get
            {
                try
                {
                    if (!(InstanceElement.Symbol is null))
                    {
                        return ElementUtils.ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(InstanceElement.Symbol, "Add Cut Ends");
                    }
                    else { }
                }
                catch { }
                return false;
            }
        }
        /// <summary>
        /// Gets the Cut Start End parameter.
        /// </summary>
        public bool Cut_Start_End
        {
            // Needs a type to exist, but reads "Cut Start End" from the instance itself. With no
            // type, or on any exception, the result is false.
            get
            {
                try
                {
                    if (!(InstanceElement.Symbol is null))
                    {
                        return ElementUtils.ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(InstanceElement, "Cut Start End");
                    }
                    else { }
                }
                catch { }
                return false;
            }
        }
        /// <summary>
        /// Gets the Cut End End parameter.
        /// </summary>
        public bool Cut_End_End
        {
            // Same pattern as Cut_Start_End: the type must exist, and the "Cut End End" value
            // comes from the instance. Failures give false.
            get
            {
                try
                {
                    if (!(InstanceElement.Symbol is null))
                    {
                        return ElementUtils.ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(InstanceElement, "Cut End End");
                    }
                    else { }
                }
                catch { }
                return false;
            }
        }
        /// <summary>
        /// Gets the Framing Member Type parameter.
        /// </summary>
        public string FramingMemberType => ElementUtils.ParameterUtilsAc.GetParameterValueString(InstanceElement, "Framing Member Type");
        /// <summary>
        /// Gets the FM HostMemberSortMark or FM HostSortMark parameter.
        /// </summary>
        public string FM_HostMemberSortMark
        {
            // Returns "FM HostMemberSortMark" unless it is null, empty or whitespace, in which
            // case it returns "FM HostSortMark" as read, which may itself be blank.
            get
            {
                string fmHostMemberSortMark = ElementUtils.ParameterUtilsAc.GetParameterValueString(InstanceElement, "FM HostMemberSortMark");
                if (string.IsNullOrWhiteSpace(fmHostMemberSortMark))
                {
                    fmHostMemberSortMark = ElementUtils.ParameterUtilsAc.GetParameterValueString(InstanceElement, "FM HostSortMark");
                }
                return fmHostMemberSortMark;
            }
        }
        /// <summary>
        /// Gets the Priority parameter.
        /// </summary>
        public string Priority => ElementUtils.ParameterUtilsAc.GetParameterValueString(InstanceElement, "Priority");
        /// <summary>
        /// Gets the Pack parameter.
        /// </summary>
        public string Pack => ElementUtils.ParameterUtilsAc.GetParameterValueString(InstanceElement, "Pack");
        /// <summary>
        /// Gets the Crown Name parameter.
        /// </summary>
        public string CrownName => ElementUtils.ParameterUtilsAc.GetParameterValueString(InstanceElement, "Crown Name");
        /// <summary>
        /// Gets the Crown parameter.
        /// </summary>
        public string Crown => ElementUtils.ParameterUtilsAc.GetParameterValueString(InstanceElement, "Crown");
        /// <summary>
        /// Gets the Number in Crown parameter.
        /// </summary>
        public string NumberInCrown => ElementUtils.ParameterUtilsAc.GetParameterValueString(InstanceElement, "Number in Crown");
        /// <summary>
        /// Gets the Cutting Length.
        /// </summary>
        public double CuttingLenght => ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(InstanceElement, BuiltInParameter.STRUCTURAL_FRAME_CUT_LENGTH);
        /// <summary>
        /// Gets the beam width.
        /// </summary>
        public double b => GetBeamB(InstanceElement);
        /// <summary>
        /// Gets the beam height.
        /// </summary>
        public double h => ElementUtils.BeamUtils.GetBeamH(InstanceElement);
        /// <summary>
        /// Gets the Cut Depth.
        /// </summary>
        public double Cut_Depth
        {
            // Lookup order is instance "CNC Cross-Meas 2", then instance "Cut Depth", then type
            // "Cut Depth". The first parameter that exists wins even if its value is zero, and the
            // result is 0.0 only when none exists.
            get
            {
                var parameter = ElementUtils.ParameterUtilsAc.GetParameter(InstanceElement, "CNC Cross-Meas 2");
                if(parameter is null)
                {
                    parameter = ElementUtils.ParameterUtilsAc.GetParameter(InstanceElement, "Cut Depth");
                    if (parameter is null && InstanceElement.Symbol is not null)
                    {
                        parameter = ElementUtils.ParameterUtilsAc.GetParameter(InstanceElement.Symbol, "Cut Depth");
                    }
                }
                if (!(parameter is null))
                {
                    return parameter.AsDouble();
                }
                else { }
                return 0.0;
            }
        }
        /// <summary>
        /// Gets the Hole Diameter.
        /// </summary>
        public double Hole_Diameter
        {
            // Tries "Hole Diameter" on the instance, then on the type. If neither exists, it falls
            // back to "Hole Radius" (instance, then type) and doubles it. For example, a radius of
            // 0.25 returns 0.5, and no parameter at all returns 0.0.
            get
            {
                Parameter parameter = ElementUtils.ParameterUtilsAc.GetParameter(InstanceElement, "Hole Diameter");
                if (parameter is null && InstanceElement.Symbol is not null)
                {
                    parameter = ElementUtils.ParameterUtilsAc.GetParameter(InstanceElement.Symbol, "Hole Diameter");
                }
                if (!(parameter is null))
                {
                    return parameter.AsDouble();
                }
                else {
                    if (parameter is null)
                    {
                        parameter = ElementUtils.ParameterUtilsAc.GetParameter(InstanceElement, "Hole Radius");
                        if (parameter is null && InstanceElement.Symbol is not null)
                        {
                            parameter = ElementUtils.ParameterUtilsAc.GetParameter(InstanceElement.Symbol, "Hole Radius");
                        }
                        if (!(parameter is null))
                        {
                            return parameter.AsDouble() * 2;
                        }
                    }
                }
                return 0.0;
            }
        }
        /// <summary>
        /// Gets the Family and Type name.
        /// </summary>
        public string FamilyAndType => ElementUtils.ElementInfoUtils.GetFamilyAndTypeName(InstanceElement, false);
        #endregion

        #region Fields
        /// <summary>
        /// Flag indicating if the element intersects in its middle with another element's middle.
        /// </summary>
        public bool IsItersectingMidleWithMiddle = false;
        /// <summary>
        /// Stores the specific CNC command assigned to the element.
        /// </summary>
        public CncCommand CncCommandForCode = CncCommand.NONE;
        /// <summary>
        /// Stores the element's type.
        /// </summary>
        public CNCElementType MemberType = CNCElementType.BEAM;
        /// <summary>
        /// Aggregated CNC commands.
        /// </summary>
        public string CommandsString = string.Empty;
        /// <summary>
        /// Type of connection to another element.
        /// </summary>
        public CncConnectionType TypeOfConnection = CncConnectionType.INVALID;
        /// <summary>
        /// Vector from the connection point.
        /// </summary>
        public XYZ VectorFromConnection = null;
        /// <summary>
        /// Indicates if the element is intersecting with another element's end point.
        /// </summary>
        public bool IsIntersectingEndWithOther = false;
        /// <summary>
        /// Slope relative to the connection point.
        /// </summary>
        public double Slope = 0.0;
        /// <summary>
        /// Slope from the element's bottom edge.
        /// </summary>
        public double BottomSlope = 0.0;
        /// <summary>
        /// Commands used for grouping.
        /// </summary>
        public List<string> CommandsForGrouping = new List<string>();
        /// <summary>
        /// Commands applied during export.
        /// </summary>
        public List<string> Commands = new List<string>();
        /// <summary>
        /// Raw list of CNC commands paired with their distances.
        /// </summary>
        public List<Tuple<double, string>> RawCommandsAndDistances = new List<Tuple<double, string>>();
        /// <summary>
        /// List of CNC elements connected to this element.
        /// </summary>
        public List<CNCElement> ConnectedElements = new List<CNCElement>();
        /// <summary>
        /// List of other Revit elements connected to this element.
        /// </summary>
        public List<Element> ConnectedOtherElements = new List<Element>();
        /// <summary>
        /// B_Start parameter.
        /// </summary>
        public double bStart = 0.0;
        /// <summary>
        /// B_End parameter.
        /// </summary>
        public double bEnd = 0.0;
        /// <summary>
        /// Lengthen_Start parameter.
        /// </summary>
        public double lengthenStart = 0.0;
        /// <summary>
        /// Lengthen_End parameter.
        /// </summary>
        public double lengthenEnd = 0.0;
        /// <summary>
        /// Start Flange parameter.
        /// </summary>
        public double flangeStart = 0.0;
        /// <summary>
        /// End Flange parameter.
        /// </summary>
        public double flangeEnd = 0.0;
        /// <summary>
        /// Sh_Start parameter.
        /// </summary>
        public double shStart = 0.0;
        /// <summary>
        /// Sh_End parameter.
        /// </summary>
        public double shEnd = 0.0;
        /// <summary>
        /// Calculated length at the start.
        /// </summary>
        public double startLenght = 0.0;
        /// <summary>
        /// Calculated length at the end.
        /// </summary>
        public double endLenght = 0.0;
        /// <summary>
        /// Lengthened curve.
        /// </summary>
        public Line LenghtenedLine = null;
        /// <summary>
        /// Start point of the lengthened curve.
        /// </summary>
        public XYZ LenghtenedStartPoint = null;
        /// <summary>
        /// End point of the lengthened curve.
        /// </summary>
        public XYZ LenghtenedEndPoint = null;
        /// <summary>
        /// Length of the lengthened curve.
        /// </summary>
        public double LenghtenedLenght = 0.0;
        /// <summary>
        /// Calculated CNC member length.
        /// </summary>
        public double memberLenght = 0.0;
        /// <summary>
        /// Flag indicating if an additional cut is needed.
        /// </summary>
        public bool AdditionalCutNeeded = false;
        /// <summary>
        /// Sorted index.
        /// </summary>
        public int SortedIndex = 0;
        /// <summary>
        /// Serializable dummy string.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string dummyString = "0";
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves every field at its initializer value. XmlSerializer needs a public parameterless
        /// constructor to rebuild instances.
        /// </summary>
        public CNCElement() { }
        /// <summary>
        /// Builds a plain member from an instance and the line used for CNC positions.
        /// PointOfInstance, ParentElement and the command fields stay at their defaults.
        /// </summary>
        public CNCElement(FamilyInstance instance, Curve curve, CNCElementType cncElementType, string tag = "")
        {
            InstanceElement = instance;
            CurveOfInstance = curve;
            MemberType = cncElementType;
            Tag = tag;
        }
        /// <summary>
        /// Builds a member that stands for a connection. PointOfInstance is the connection point,
        /// which GetCncCommandCodes compares against the lengthened ends to decide which end a
        /// command belongs to. CncCommandForCode and ExternalCommandCode supply the code used when
        /// no connection type is classified.
        /// </summary>
        public CNCElement(Element parent, FamilyInstance instance, CNCElementType memberType, Curve curve, XYZ point, CncCommand cncCommand, string externalCncCommandCode = "", string tag = "")
        {
            ParentElement = parent;
            MemberType = memberType;
            InstanceElement = instance;
            CurveOfInstance = curve;
            PointOfInstance = point;
            CncCommandForCode = cncCommand;
            ExternalCommandCode = externalCncCommandCode;
            Tag = tag;
        }
        #endregion

        #region Methods - Public
        /// <summary>
        /// Creates a new <see cref="CNCElement"/> instance based on a Revit <see cref="FamilyInstance"/>.
        /// </summary>
        /// <param name="instance">The Revit family instance providing location and parameter data.</param>
        /// <returns>A new <see cref="CNCElement"/> representing the instance.</returns>
        public static CNCElement Create(FamilyInstance instance)
        {
            // Returns null when the instance has no location curve, so callers must check the
            // result before using it.
            CNCElement cNCElement = null;
            Curve curveCurve = instance.GetLocationCurveCurve();
            if (!(curveCurve is null))
            {
                double b = ElementUtils.BeamUtils.GetB(instance);
                if (b < 0.032808399)
                {
                    double faceOffsetValueDouble = ElementUtils.ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(instance, "Face Offset");
                    double moveLenght = 0;
                    XYZ moveVector = XYZ.Zero;
                    if (faceOffsetValueDouble != 0)
                    {
                        moveLenght = faceOffsetValueDouble - (b / 2);
                        moveVector = instance.FacingOrientation.Negate() * moveLenght;
                        // The shift is applied through a Line cast, so the location curve is
                        // expected to be straight here.
                        curveCurve = (curveCurve as Line).MoveLine(moveVector);
                    }
                    else { }
                }
                else { }
                // Every member built here is typed as BEAM. Callers that need another
                // CNCElementType must change MemberType afterwards.
                cNCElement = new CNCElement(instance, curveCurve, CNCElementType.BEAM);
            }
            else { }
            return cNCElement;
        }
        /// <summary>
        /// Collects and calculates lengthening parameters based on beam properties.
        /// </summary>
        /// <param name="isWallFloorExport">Indicates if export is for wall/floor.</param>
        /// <param name="isLogExport">Indicates if export is for a log.</param>
        public void CollectLengheningData(bool isWallFloorExport = false, bool isLogExport = false)
        {
            // Any exception leaves the fields assigned so far in place and the rest at their
            // previous values, so a partial failure gives mixed data rather than an error.
            try
            {
                bStart = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(InstanceElement, "B_Start");
                bEnd = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(InstanceElement, "B_End");
                bool hasLengthenStartTrue = false;
                // A "Lengthen_Start_True" parameter, when present, replaces "Lengthen_Start". In
                // wall/floor export of BEAM_L members it is then used as the final start extension
                // without subtracting Sh, B or flange.
                if (ElementUtils.ParameterUtilsAc.GetParameter(InstanceElement, "Lengthen_Start_True") is not null)
                {
                    hasLengthenStartTrue = true;
                    lengthenStart = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(InstanceElement, "Lengthen_Start_True");
                }
                else
                {
                    lengthenStart = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(InstanceElement, "Lengthen_Start");
                }
                bool hasLengthenEndTrue = false;
                // The end side mirrors the start: "Lengthen_End_True" wins over "Lengthen_End" and
                // marks the value as final for wall/floor BEAM_L export.
                if (ElementUtils.ParameterUtilsAc.GetParameter(InstanceElement, "Lengthen_End_True") is not null)
                {
                    hasLengthenEndTrue = true;
                    lengthenEnd = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(InstanceElement, "Lengthen_End_True");
                }
                else
                {
                    lengthenEnd = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(InstanceElement, "Lengthen_End");
                }
                flangeStart = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(InstanceElement, "Start Flange");
                // Flange values are stored halved, so the later formulas subtract half a flange. A
                // zero flange stays zero.
                if (!Utilities.DoubleUtilities.IsDoublesEqual(flangeStart, 0))
                    flangeStart /= 2;
                flangeEnd = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(InstanceElement, "End Flange");
                if (!Utilities.DoubleUtilities.IsDoublesEqual(flangeEnd, 0))
                    flangeEnd /= 2;
                shStart = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(InstanceElement, "Sh_Start");
                shEnd = ElementUtils.ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(InstanceElement, "Sh_End");
                // Three cases set the extensions: wall/floor BEAM_L (with the _True override), log
                // export, and the default. Only log export actually subtracts the halved flange.
                // For example, lengthen 0.5, Sh 0.1, B 0.05 and a halved flange of 0.02 give 0.33
                // for log export and 0.35 otherwise.
                if (isWallFloorExport && MemberType == CNCElementType.BEAM_L)
                {
                    if (hasLengthenStartTrue)
                    {
                        startLenght = lengthenStart;
                    }
                    else
                    {
                        startLenght = lengthenStart - shStart - bStart - (flangeStart * 0);
                    }
                    if (hasLengthenEndTrue)
                    {
                        endLenght = lengthenEnd;
                    }
                    else
                    {
                        endLenght = lengthenEnd - shEnd - bEnd - (flangeEnd * 0);
                    }
                }
                else
                {
                    if (isLogExport)
                    {
                        startLenght = lengthenStart - shStart - bStart - flangeStart;
                        endLenght = lengthenEnd - shEnd - bEnd - flangeEnd;
                    }
                    else
                    {
                        startLenght = lengthenStart - shStart - bStart - (flangeStart * 0);
                        endLenght = lengthenEnd - shEnd - bEnd - (flangeEnd * 0);
                    }
                }
                // A negative extension shortens that end. For example, a curve of 3.0 with
                // extensions 0.35 and -0.1 gives memberLenght 3.25. Without a curve, none of the
                // lengthened fields are set.
                if (!(CurveOfInstance is null))
                {
                    memberLenght = CurveOfInstance.Length + startLenght + endLenght;
                    // The location curve is cast to Line for LengthenLine. The lengthened start
                    // and end points taken from it are what callers later pass to
                    // GetCncCommandCodes as lengthenedSp and lengthenedEp.
                    LenghtenedLine = (CurveOfInstance as Line).LengthenLine(startLenght, endLenght);
                    LenghtenedStartPoint = CurveUtils.GetEndPoint(LenghtenedLine, 0);
                    LenghtenedEndPoint = CurveUtils.GetEndPoint(LenghtenedLine, 1);
                    // Measured between the lengthened endpoints rather than copied from
                    // memberLenght. This is the length against which far-end positions are
                    // mirrored.
                    LenghtenedLenght = LenghtenedStartPoint.DistanceTo(LenghtenedEndPoint);
                }
                else { }
            }
            catch { }
        }
        /// <summary>
        /// Gets CNC command codes based on connection conditions.
        /// </summary>
        /// <param name="GetCncCommandInfo">Function to retrieve command info.</param>
        /// <param name="connectedMember">Other connected CNC element.</param>
        /// <param name="distanceFromStartAPI">API start offset.</param>
        /// <param name="lenthenedLength">Length of the lengthened curve.</param>
        /// <param name="lengthenedSp">Start point of the lengthened curve.</param>
        /// <param name="lengthenedEp">End point of the lengthened curve.</param>
        /// <param name="notchOffset">Notch offset value.</param>
        /// <param name="lipCutOffset">Lip cut offset value.</param>
        /// <param name="LeftDirection">Left direction vector.</param>
        /// <param name="upDirection">Up direction vector.</param>
        /// <param name="cncExportType">CNC export type.</param>
        /// <returns>List of tuples performing command creation.</returns>
        public List<Tuple<double, string>> GetCncCommandCodes(Func<CncCommand, CncCommandInfo> GetCncCommandInfo, CNCElement connectedMember, double distanceFromStartAPI, double lenthenedLength, XYZ lengthenedSp, XYZ lengthenedEp, double notchOffset, double lipCutOffset, XYZ LeftDirection, XYZ upDirection, CncType cncExportType)
        {
            // Every entry is a position measured from the lengthened start, paired with a machine
            // command code. The list is sorted before return, and entries with a blank code are
            // removed.
            List<Tuple<double, string>> output = new List<Tuple<double, string>>();
            try
            {
                // A classified connection type drives the command list. An INVALID type instead
                // falls through to the connected member's own explicit or external command code.
                if (connectedMember.TypeOfConnection != CncConnectionType.INVALID)
                {
                    bool couldBeStudIfStud = false;
                    // isStud and isPlate come from this member's CNCElementType. The branches
                    // below can change isStud depending on the connection and geometry.
                    bool isStud = IsStud(MemberType);
                    bool isPlate = IsPlate(MemberType);
                    if (connectedMember.TypeOfConnection.IsStudWithStudConnection() && isStud)
                    {
                        // For a stud-to-stud connection, a stud whose line is not parallel to the
                        // up direction (in either sense) is handled as a non-stud.
                        // couldBeStudIfStud then switches on the plate-and-plate rules for it.
                        if (!(CurveOfInstance.GetVectorOfCurve()).IsVectorsEqualAnySide(upDirection))
                        {
                            isStud = false;
                            couldBeStudIfStud = true;
                        }
                        else { }
                    }
                    else if (!isStud && isPlate && IsPlate(connectedMember.MemberType))
                    {
                        // When both members are plates, CncConnectionUtils.IsFirstStud decides
                        // whether this one takes the stud role in the connection.
                        isStud = CncConnectionUtils.IsFirstStud(this, connectedMember);
                    }
                    else { }
                    // Plate-and-plate rules apply to real plates and to studs demoted above. They
                    // widen the end-placement conditions for Swage, Lip_Cut and Notch.
                    bool isPlateAndPlateLogic = isPlate || couldBeStudIfStud;
                    bool isInverseConnection = false;
                    List<CncCommand> commands;
                    // NeedInverse chooses between the inversed and the normal command list for the
                    // connection type. The flag is also passed to CommandIsAtElementStartOrEnd, so
                    // inverse connections can move a command between end and middle placement.
                    if (CncConnectionInverse.NeedInverse(this, connectedMember, isStud, IsStud(connectedMember.MemberType), upDirection))
                    {
                        commands = connectedMember.TypeOfConnection.GetCncCommandsFromConnectionInversed(isStud, this, connectedMember, LeftDirection, upDirection);
                        isInverseConnection = true;
                    }
                    else
                    {
                        commands = connectedMember.TypeOfConnection.GetCncCommandsFromConnection(isStud, this, connectedMember, LeftDirection, upDirection);
                        isInverseConnection = false;
                    }
                    // Each command is resolved through the supplied delegate into its code, stroke
                    // length, tolerance and DimensionFromStartEnd. Commands not listed in the
                    // switch add nothing.
                    foreach (CncCommand command in commands)
                    {
                        CncCommandInfo commandConfig = GetCncCommandInfo(command);
                        switch (command)
                        {
                            case CncCommand.Dimple:
                                {
                                    // Dimples are skipped entirely when either member carries the
                                    // rotated-off-centre marker.
                                    if (IsRotatatedAndNotInFrameCenter() || connectedMember.IsRotatatedAndNotInFrameCenter())
                                        break;
                                    // For end-to-end connections on one line, a single dimple goes
                                    // a fixed distance inside whichever lengthened end is nearer
                                    // the connection point. For example, with a lengthened length
                                    // of 3.0 and the connection near the end, it sits at 3.0 minus
                                    // that distance.
                                    if (connectedMember.TypeOfConnection.IsEndToEndOnSameLineConnection())
                                    {
                                        double dimplesToEndDimension = 0.164041995;
                                        if (lengthenedSp.DistanceTo(connectedMember.PointOfInstance) < lengthenedEp.DistanceTo(connectedMember.PointOfInstance))
                                        {
                                            output.Add(new Tuple<double, string>(dimplesToEndDimension, commandConfig.CommandCode));
                                            // A command code equal to "SCREW_COUNT" gets a second,
                                            // identical entry at the same position.
                                            if (commandConfig.CommandCode == "SCREW_COUNT")
                                            {
                                                output.Add(new Tuple<double, string>(dimplesToEndDimension, commandConfig.CommandCode));
                                            }
                                            else { }
                                        }
                                        else
                                        {
                                            output.Add(new Tuple<double, string>(lenthenedLength - dimplesToEndDimension, commandConfig.CommandCode));
                                            if (commandConfig.CommandCode == "SCREW_COUNT")
                                            {
                                                output.Add(new Tuple<double, string>(lenthenedLength - dimplesToEndDimension, commandConfig.CommandCode));
                                            }
                                            else { }
                                        }
                                    }
                                    else
                                    {
                                        // For other connections, a dimple goes at the connection
                                        // distance unless that distance equals 0 or the full
                                        // lengthened length within IsDoublesEqual's tolerance. A
                                        // connection exactly at either end therefore adds no
                                        // dimple.
                                        if (!Utilities.DoubleUtilities.IsDoublesEqual(distanceFromStartAPI, 0) && !Utilities.DoubleUtilities.IsDoublesEqual(distanceFromStartAPI, lenthenedLength))
                                        {
                                            output.Add(new Tuple<double, string>(distanceFromStartAPI, commandConfig.CommandCode));
                                        }
                                        else { }
                                    }
                                    break;
                                }
                            case CncCommand.Swage:
                                {
                                    if (IsRotatatedAndNotInFrameCenter() || connectedMember.IsRotatatedAndNotInFrameCenter())
                                        break;
                                    // A stud-decided notch case is an end-to-middle connection
                                    // where this member is a stud and the connection type is one
                                    // of the stud start/end swage types. It still has to pass the
                                    // distance test below.
                                    bool studDecidedPlateToStudNotchConnection = connectedMember.TypeOfConnection.IsEndPointToMiddleConnection() && isStud && connectedMember.TypeOfConnection.IsStudStartEndSwageConnection();
                                    if (studDecidedPlateToStudNotchConnection)
                                    {
                                        // The end treatment is kept only when the connection point
                                        // is closer to one of this member's lengthened ends than
                                        // to either end of the connected member's own line. For
                                        // example, 0.01 against 0.4 keeps it, and 0.4 against 0.01
                                        // clears it.
                                        var distanceConnected = new List<double>() { lengthenedSp.DistanceTo(connectedMember.PointOfInstance), lengthenedEp.DistanceTo(connectedMember.PointOfInstance) }.Min();
                                        var distanceConnectedOther = new List<double>() { CurveUtils.GetEndPoint(connectedMember.CurveOfInstance, 0).DistanceTo(connectedMember.PointOfInstance), CurveUtils.GetEndPoint(connectedMember.CurveOfInstance, 1).DistanceTo(connectedMember.PointOfInstance) }.Min();
                                        if (distanceConnected < distanceConnectedOther)
                                        {
                                            //Intersecting with end
                                        }
                                        else
                                        {
                                            studDecidedPlateToStudNotchConnection = false;
                                        }
                                    }
                                    else { }
                                    // End-type placement applies to end-to-end connections, the
                                    // stud case above, plate swage connections under
                                    // plate-and-plate rules, and commands the connection type
                                    // places at an element start or end. Everything else goes
                                    // through the mid-member swage helper.
                                    if ((connectedMember.TypeOfConnection.IsEndToEndConnection() || studDecidedPlateToStudNotchConnection) 
                                        || (connectedMember.TypeOfConnection.IsPlateSwageConnection() && isPlateAndPlateLogic) 
                                        || (CncConnectionTypeUtils.CommandIsAtElementStartOrEnd(isInverseConnection, command, 
                                        connectedMember.TypeOfConnection, isStud))
                                        )
                                    {
                                        // The nearer lengthened end decides the base position:
                                        // DimensionFromStartEnd from the start, or the lengthened
                                        // length minus it from the far end. For example, a length
                                        // of 3.0 with a dimension of 0.05 gives 0.05 or 2.95.
                                        if (lengthenedSp.DistanceTo(connectedMember.PointOfInstance) < lengthenedEp.DistanceTo(connectedMember.PointOfInstance))
                                        {
                                            AddAndIfNeededRecalulateAtEndSwage(commandConfig.DimensionFromStartEnd, distanceFromStartAPI, output, commandConfig, connectedMember, this, true, lenthenedLength);
                                        }
                                        else
                                        {
                                            AddAndIfNeededRecalulateAtEndSwage(lenthenedLength - commandConfig.DimensionFromStartEnd, distanceFromStartAPI, output, commandConfig, connectedMember, this, false, lenthenedLength);
                                        }
                                    }
                                    else
                                    {
                                        AddAndIfNeededRecalulateSwage(distanceFromStartAPI, output, commandConfig, connectedMember, this);
                                    }
                                    break;
                                }
                            case CncCommand.End_Truss:
                                {
                                    // End_Truss is emitted only when at least one of the two
                                    // slopes is not a multiple of π/2. Perpendicular connections
                                    // produce no End_Truss.
                                    if (!IsConnectionPerpendicullar(connectedMember))
                                    {
                                        // End-style placement covers end-to-end connections,
                                        // end-to-middle with this member as stud, and plate
                                        // end-to-middle with this member as non-stud. Any other
                                        // sloped connection places the command at the connection
                                        // distance.
                                        if (connectedMember.TypeOfConnection.IsEndToEndConnection() || (connectedMember.TypeOfConnection.IsEndPointToMiddleConnection() && isStud) || (connectedMember.TypeOfConnection.IsPlateEndToMiddleConnection() && !isStud))
                                        {
                                            if (lengthenedSp.DistanceTo(connectedMember.PointOfInstance) < lengthenedEp.DistanceTo(connectedMember.PointOfInstance))
                                            {
                                                output.Add(new Tuple<double, string>(commandConfig.DimensionFromStartEnd, commandConfig.CommandCode));
                                            }
                                            else
                                            {
                                                output.Add(new Tuple<double, string>(lenthenedLength - commandConfig.DimensionFromStartEnd, commandConfig.CommandCode));
                                            }
                                        }
                                        else
                                        {
                                            output.Add(new Tuple<double, string>(distanceFromStartAPI, commandConfig.CommandCode));
                                        }
                                    }
                                    else
                                    {
                                    }
                                    break;
                                }
                            case CncCommand.Lip_Cut:
                                {
                                    if (IsRotatatedAndNotInFrameCenter() || connectedMember.IsRotatatedAndNotInFrameCenter())
                                        break;
                                    // Lip cuts go mid-member, shifted by lipCutOffset, unless the
                                    // connection is end-to-end, a plate lip-cut start/end type
                                    // under plate-and-plate rules, or a command the type places at
                                    // an element start or end.
                                    if (!connectedMember.TypeOfConnection.IsEndToEndConnection() && !(connectedMember.TypeOfConnection.IsPlateLipCutStartendConnection() && isPlateAndPlateLogic) && !CncConnectionTypeUtils.CommandIsAtElementStartOrEnd(isInverseConnection, command, connectedMember.TypeOfConnection, isStud))
                                    {
                                        AddAndIfNeededRecalulate(distanceFromStartAPI, lipCutOffset, output, commandConfig, connectedMember, this, LeftDirection, upDirection);
                                    }
                                    else
                                    {
                                        if (lengthenedSp.DistanceTo(connectedMember.PointOfInstance) < lengthenedEp.DistanceTo(connectedMember.PointOfInstance))
                                        {
                                            AddAndIfNeededRecalulateAtEnd(commandConfig.DimensionFromStartEnd, distanceFromStartAPI, lipCutOffset, output, commandConfig, connectedMember, this, true, lenthenedLength, LeftDirection);
                                        }
                                        else
                                        {
                                            AddAndIfNeededRecalulateAtEnd(lenthenedLength - commandConfig.DimensionFromStartEnd, distanceFromStartAPI, lipCutOffset, output, commandConfig, connectedMember, this, false, lenthenedLength, LeftDirection);
                                        }
                                    }
                                    break;
                                }
                            case CncCommand.Notch:
                                {
                                    // End placement is used for end-to-end connections and for
                                    // end-to-middle connections. Under plate-and-plate rules or
                                    // inversion, end-to-middle also needs the plate start-notch
                                    // type without inversion. The start/end rule of the connection
                                    // type also selects end placement. All other notches use the
                                    // mid-member helper with notchOffset.
                                    if (connectedMember.TypeOfConnection.IsEndToEndConnection() 
                                        || (connectedMember.TypeOfConnection.IsEndPointToMiddleConnection() && !(isPlateAndPlateLogic || isInverseConnection))
                                        || (connectedMember.TypeOfConnection.IsEndPointToMiddleConnection() 
                                        && connectedMember.TypeOfConnection.IsPlateStartNotchConnection() && !isInverseConnection
                                        && isPlateAndPlateLogic
                                        )
                                        || CncConnectionTypeUtils.CommandIsAtElementStartOrEnd(isInverseConnection, command, connectedMember.TypeOfConnection, isStud)
                                        )
                                    {
                                        // The rotated-off-centre skip applies only to end-placed
                                        // notches. A mid-member notch is still emitted for rotated
                                        // members.
                                        if (IsRotatatedAndNotInFrameCenter() || connectedMember.IsRotatatedAndNotInFrameCenter())
                                        {
                                            break;
                                        }
                                        else { }

                                        double givenDistance = commandConfig.DimensionFromStartEnd;
                                        bool overridenDistance = false;

                                        // For this export type, a configured dimension equal to 1
                                        // is a marker that makes the notch use the connection
                                        // distance itself. That position is not mirrored from the
                                        // far end. For example, a connection at 2.9 on a 3.0
                                        // member stays at 2.9.
                                        if (cncExportType.IsAMS_XL206() && Utilities.DoubleUtilities.IsDoublesEqual(givenDistance, 1))
                                        {
                                            givenDistance = distanceFromStartAPI;
                                            overridenDistance = true;
                                        }
                                        else { }

                                        if (lengthenedSp.DistanceTo(connectedMember.PointOfInstance) < lengthenedEp.DistanceTo(connectedMember.PointOfInstance))
                                        {
                                            AddAndIfNeededRecalulateAtEnd(givenDistance, distanceFromStartAPI, notchOffset, output, commandConfig, connectedMember, this, true, lenthenedLength, LeftDirection);
                                        }
                                        else
                                        {
                                            if (overridenDistance)
                                            {
                                                AddAndIfNeededRecalulateAtEnd(givenDistance, distanceFromStartAPI, notchOffset, output, commandConfig, connectedMember, this, false, lenthenedLength, LeftDirection);
                                            }
                                            else
                                            {
                                                AddAndIfNeededRecalulateAtEnd(lenthenedLength - givenDistance, distanceFromStartAPI, notchOffset, output, commandConfig, connectedMember, this, false, lenthenedLength, LeftDirection);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The value passed as lipCutOffset to the helper is
                                        // notchOffset here, so the same shift logic serves both
                                        // notches and lip cuts.
                                        AddAndIfNeededRecalulate(distanceFromStartAPI, notchOffset, output, commandConfig, connectedMember, this, LeftDirection, upDirection);
                                    }
                                    break;
                                }
                        }
                    }
                }
                else
                {
                    // No classified connection: the connected member's own code is used, either
                    // its explicit command resolved through the delegate or its external code. A
                    // blank result adds nothing.
                    string other = connectedMember.GetCncCommandCode(GetCncCommandInfo);
                    if (!string.IsNullOrWhiteSpace(other))
                    {
                        if (connectedMember.CncCommandForCode != CncCommand.NONE)
                        {
                            // An explicit Dimple is dropped when the connection sits exactly at
                            // the start or at the lengthened length. Every other explicit command,
                            // and a Dimple anywhere else, is added at the connection distance.
                            bool preventDimple = true;
                            if (connectedMember.CncCommandForCode == CncCommand.Dimple)
                            {
                                if (Utilities.DoubleUtilities.IsDoublesEqual(distanceFromStartAPI, 0) || Utilities.DoubleUtilities.IsDoublesEqual(distanceFromStartAPI, lenthenedLength))
                                {
                                    preventDimple = false;
                                }
                            }
                            if (preventDimple)
                            {
                                output.Add(new Tuple<double, string>(distanceFromStartAPI, other));
                            }
                            else { }
                        }
                        else
                        {
                            // An external-code-only member is shifted by notchOffset, toward the
                            // far end or toward the start, depending on direction.
                            if (!(connectedMember.CurveOfInstance is null))
                            {
                                XYZ VectorOfFamilyInstance = InstanceElement.FacingOrientation;
                                XYZ VectorOfCurveInstance = CurveOfInstance.GetVectorOfCurve();
                                XYZ VectorOfConnectedCurveInstance = connectedMember.CurveOfInstance.GetVectorOfCurve();
                                // The connected line's direction is first flipped to agree with
                                // this instance's facing orientation. The sign of its dot product
                                // with this line's direction then picks +notchOffset or
                                // -notchOffset. For example, a distance of 1.2 with an offset of
                                // 0.02 gives 1.22 when they agree and 1.18 otherwise.
                                if (VectorOfFamilyInstance.DotProduct(VectorOfConnectedCurveInstance) < 0)
                                {
                                    VectorOfConnectedCurveInstance = VectorOfConnectedCurveInstance.Negate();
                                }
                                if (VectorOfCurveInstance.DotProduct(VectorOfConnectedCurveInstance) > 0)
                                {
                                    output.Add(new Tuple<double, string>(distanceFromStartAPI + (notchOffset), other));
                                }
                                else
                                {
                                    output.Add(new Tuple<double, string>(distanceFromStartAPI - (notchOffset), other));
                                }
                            }
                            else
                            {
                                // Without a connected line there is no direction to test, so the
                                // offset is always added.
                                output.Add(new Tuple<double, string>(distanceFromStartAPI + (notchOffset), other));
                            }
                        }
                    }
                    else { }
                }
                // Sorting by position means the helpers can add entries in any order.
                output = output.OrderBy(x => x.Item1).ToList();
            }
            catch { }
            // Runs outside the try, so it also cleans a list left partial by an exception. Entries
            // from command infos with a blank code are dropped here.
            output.RemoveAll(x => string.IsNullOrWhiteSpace(x.Item2));
            return output;
        }
        #endregion
        #region Methods - Private
        #region GetCncCommandCodes - Methods

        /// <summary>
        /// Adds commands at the end and recalculates command distances.
        /// </summary>
        /// <param name="distanceFromEndCalculated">Calculated distance from the end.</param>
        /// <param name="distanceFromStartAPI">API start offset.</param>
        /// <param name="lipCutOffset">Lip cut offset value.</param>
        /// <param name="result">List of tuples to append commands.</param>
        /// <param name="commandConfig">CNC command configuration.</param>
        /// <param name="connectedMember">Other connected CNC element.</param>
        /// <param name="member">Current CNC element.</param>
        /// <param name="connectionOnStartPoint">Indicates if connection is at the start point.</param>
        /// <param name="lenthenedLength">Length of the lengthened curve.</param>
        /// <param name="LeftDirection">Left direction vector.</param>
        private static void AddAndIfNeededRecalulateAtEnd(double distanceFromEndCalculated, double distanceFromStartAPI, double lipCutOffset, List<Tuple<double, string>> result, CncCommandInfo commandConfig, CNCElement connectedMember, CNCElement member, bool connectionOnStartPoint, double lenthenedLength, XYZ LeftDirection)
        {
            // For non-sloped connections, the only entry added is distanceFromEndCalculated. The
            // sloped branch can add a shifted first stroke and filler strokes before that same
            // entry.
            bool doubleCommand = false;
            if (connectedMember.IsThisConnectedElementsSloped())
            {
                // The angle between the two location lines is folded into the range 0 to π/2, so
                // mirrored orientations give the same trigonometric terms. For example, 2.0 rad
                // becomes π − 2.0, about 1.14.
                double value = Math.Abs(AngleUtils.GetMinAngle(member.InstanceElement.GetVectorOfElementLocationLine(), connectedMember.InstanceElement.GetVectorOfElementLocationLine()));
                if (value > Math.PI / 2)
                {
                    value = Math.PI - value;
                }
                else { }
                double ownOffsetTerm;
                // This member's contribution is its own offset divided by tan of the angle: the
                // face offset for notches and the cut offset for everything else. A rotated member
                // uses half its height for either.
                if (commandConfig.Command == CncCommand.Notch)
                {
                    ownOffsetTerm = (member.GetFaceOffset() / Utilities.DoubleUtilities.SafeTan(value));
                }
                else
                {
                    ownOffsetTerm = (member.GetCutOffset() / Utilities.DoubleUtilities.SafeTan(value));
                }
                double connectedOffsetTerm; 
                // The connected member contributes an offset divided by sin of the angle. The cut
                // offset is used when VectorFromConnection points against the connected member's
                // facing orientation, and the face offset otherwise.
                if (!(connectedMember.VectorFromConnection is null))
                {
                    if (connectedMember.IsIntersectingEndWithOther)
                    {
                        if (connectedMember.VectorFromConnection.DotProduct(connectedMember.InstanceElement.FacingOrientation) < 0)
                        {
                            connectedOffsetTerm = (connectedMember.GetCutOffset() / Utilities.DoubleUtilities.SafeSin(value));
                        }
                        else
                        {
                            connectedOffsetTerm = (connectedMember.GetFaceOffset() / Utilities.DoubleUtilities.SafeSin(value));
                        }
                    }
                    else
                    {
                        if (connectedMember.VectorFromConnection.DotProduct(connectedMember.InstanceElement.FacingOrientation) < 0)
                        {
                            connectedOffsetTerm = (connectedMember.GetCutOffset() / Utilities.DoubleUtilities.SafeSin(value));
                        }
                        else
                        {
                            connectedOffsetTerm = (connectedMember.GetFaceOffset() / Utilities.DoubleUtilities.SafeSin(value));
                        }
                    }
                }
                else
                {
                    // Without VectorFromConnection, this member's location direction is tested
                    // against the connected member's facing instead, to choose between cut and
                    // face offset.
                    if (member.InstanceElement.GetVectorOfElementLocationLine().DotProduct(connectedMember.InstanceElement.FacingOrientation) < 0)
                    {
                        connectedOffsetTerm = (connectedMember.GetCutOffset() / Utilities.DoubleUtilities.SafeSin(value));
                    }
                    else
                    {
                        connectedOffsetTerm = (connectedMember.GetFaceOffset() / Utilities.DoubleUtilities.SafeSin(value));
                    }
                }
                double added;
                // The facing test and the command kind pick the formula. Notch with a
                // facing-from-stud result, and non-notch without it, use the connected term minus
                // this member's term plus tf over tan. The other two combinations add the terms.
                // Notches and lip cuts therefore take opposite sides.
                bool isFacingVectorFromStud = IsFacingVectorFromStud(connectedMember, member, connectionOnStartPoint);
                if (isFacingVectorFromStud)
                {
                    if (commandConfig.Command == CncCommand.Notch)
                    {
                        added = connectedOffsetTerm - ownOffsetTerm + (member.GetTf() / Utilities.DoubleUtilities.SafeTan(value));
                    }
                    else
                    {
                        added = connectedOffsetTerm + ownOffsetTerm;
                    }
                }
                else
                {
                    if (commandConfig.Command == CncCommand.Notch)
                    {
                        added = connectedOffsetTerm + ownOffsetTerm;
                    }
                    else
                    {
                        added = connectedOffsetTerm - ownOffsetTerm + (member.GetTf() / Utilities.DoubleUtilities.SafeTan(value));
                    }
                }
                double calculated = 0;
                // At the start end the reach extends inward from the connection distance. If it
                // exceeds one stroke, the first stroke is pulled back half a stroke and then
                // pushed out by the tolerance. For example, 0.3 + 0.1 = 0.4 exceeds a 0.2 stroke,
                // giving 0.3 before the tolerance.
                if (connectionOnStartPoint)
                {
                    calculated = distanceFromStartAPI + added;
                    doubleCommand = calculated > commandConfig.CommandLength;
                    if (doubleCommand)
                        calculated -= commandConfig.CommandLength / 2;
                }
                else
                {
                    // At the far end the reach is subtracted. inverse is the room left to the
                    // lengthened end, and that room decides whether a separate stroke is needed.
                    calculated = distanceFromStartAPI - added;
                    double inverse = lenthenedLength - calculated;
                    doubleCommand = inverse > commandConfig.CommandLength;
                    if (doubleCommand)
                        calculated += commandConfig.CommandLength / 2;
                }
                if (doubleCommand)
                {
                    if (connectionOnStartPoint)
                        calculated += commandConfig.CommandTolerance;
                    else
                        calculated -= commandConfig.CommandTolerance;
                    result.Add(new Tuple<double, string>(calculated, commandConfig.CommandCode));
                    // Extra strokes fill a gap between the shifted stroke and the end position
                    // wider than one stroke. For example, 0.31 and 0.05 with a 0.2 stroke give a
                    // gap of 0.26. That yields ceil(0.06/0.2) = 1 filler, spaced 0.26/2 = 0.13
                    // from the lower position, so it lands at 0.18.
                    if (Math.Abs(calculated - distanceFromEndCalculated) > commandConfig.CommandLength)
                    {
                        double length = Math.Abs(calculated - distanceFromEndCalculated) - commandConfig.CommandLength;
                        int additionalCutsCount = (int)Math.Ceiling(length / commandConfig.CommandLength);
                        double availableSpace = Math.Abs(calculated - distanceFromEndCalculated);
                        double spacingsLenght = availableSpace / (additionalCutsCount + 1);
                        double cummulativeSpacing = calculated;
                        if (distanceFromEndCalculated < calculated)
                        {
                            cummulativeSpacing = distanceFromEndCalculated;
                        }
                        else { }
                        for (int i = 0; i < additionalCutsCount; i++)
                        {
                            cummulativeSpacing += spacingsLenght;
                            result.Add(new Tuple<double, string>(cummulativeSpacing, commandConfig.CommandCode));
                        }
                    }
                    else { }
                }
                else { }
            }
            else { }
            // In every case the entry at distanceFromEndCalculated is added last, so the end
            // command is present whether or not extra strokes were added.
            if (doubleCommand)
            {
                result.Add(new Tuple<double, string>(distanceFromEndCalculated, commandConfig.CommandCode));
            }
            else
            {
                if (connectionOnStartPoint)
                {
                    result.Add(new Tuple<double, string>(distanceFromEndCalculated, commandConfig.CommandCode));
                }
                else
                {
                    result.Add(new Tuple<double, string>(distanceFromEndCalculated, commandConfig.CommandCode));
                }

            }
        }
        /// <summary>
        /// Determines if the facing vector is directed from the stud.
        /// </summary>
        /// <param name="connectedMember">Other connected CNC element.</param>
        /// <param name="member">Current CNC element.</param>
        /// <param name="connectionOnStartPoint">Indicates if connection is at the start point.</param>
        /// <returns><c>true</c> if the vector is from the stud; otherwise, <c>false</c>.</returns>
        private static bool IsFacingVectorFromStud(CNCElement connectedMember, CNCElement member, bool connectionOnStartPoint)
        {
            // Fallback result: the dot product of the connected line's direction with this
            // member's facing, inverted for the far end. It is returned only if the geometric test
            // below throws.
            bool value = connectedMember.InstanceElement.GetVectorOfElementLocationLine().DotProduct(member.InstanceElement.FacingOrientation) < 0;
            if (!connectionOnStartPoint)
            {
                value = !value;
            }
            else { }  
            try
            {
                XYZ orientation = member.InstanceElement.GetVectorOfElementLocationLine();
                // The double cross product gives a vector in the plane of both lines,
                // perpendicular to the connected line.
                XYZ normCoplanarToMemberWithConnected = orientation.CrossProduct(connectedMember.InstanceElement.GetVectorOfElementLocationLine()).Normalize().CrossProduct(connectedMember.InstanceElement.GetVectorOfElementLocationLine()).Normalize();
                XYZ norm = normCoplanarToMemberWithConnected;
                XYZ CC_V_Connected = connectedMember.CurveOfInstance.GetMiddlePointOfCurve().GetVector(member.CurveOfInstance.GetMiddlePointOfCurve());
                // The normal is flipped so that it points to the side of the vector from the
                // connected member's midpoint to this member's midpoint.
                if (!VectorUtils.IsVectorPointingToSide(CC_V_Connected, norm, 0))
                {
                    norm = norm.Negate();
                }
                else { }
                XYZ angleNormal = norm.CrossProduct(orientation).Normalize();
                // Revit's AngleOnPlaneTo returns the angle from the facing orientation to norm,
                // measured about angleNormal, in the range 0 to 2π.
                double radsToLeft = member.InstanceElement.FacingOrientation.AngleOnPlaneTo(norm, angleNormal);
                bool isFacingVectorFromStud = false;
                // Facing angles between π/2 and 3π/2 set the flag, meaning the facing points away
                // from norm by more than a quarter turn. Angles within a quarter turn leave it
                // false. Exact behaviour at the boundaries depends on IsBetween.
                if (Utilities.DoubleUtilities.IsBetween(radsToLeft, 0, Math.PI / 2))
                {
                    isFacingVectorFromStud = false;
                }
                else if (Utilities.DoubleUtilities.IsBetween(radsToLeft, Math.PI / 2, Math.PI))
                {
                    isFacingVectorFromStud = true;
                }
                else if (Utilities.DoubleUtilities.IsBetween(radsToLeft, Math.PI, 3 * Math.PI / 2))
                {
                    isFacingVectorFromStud = true;
                }
                else if (Utilities.DoubleUtilities.IsBetween(radsToLeft, 3 * Math.PI / 2, 2 * Math.PI))
                {
                    isFacingVectorFromStud = false;
                }
                // The method returns the negation of the quadrant result. It is true when this
                // member's facing lies within a quarter turn of norm.
                value = !isFacingVectorFromStud;
            }
            catch { }
            return value;
        }
        /// <summary>
        /// Gets the face offset for the element.
        /// </summary>
        /// <returns>The face offset as a <see cref="double"/> value.</returns>
        public double GetFaceOffset()
        {
            // Rotated off-centre members use half their height as the face offset. Other members
            // read "Face Offset" from the instance or type.
            if (IsRotatatedAndNotInFrameCenter())
            {
                return ElementUtils.BeamUtils.GetH(InstanceElement) / 2;
            }
            else
            {
                return ElementUtils.ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(InstanceElement, "Face Offset");
            }
        }
        /// <summary>
        /// Gets the cut offset for the element.
        /// </summary>
        /// <returns>The cut offset as a <see cref="double"/> value.</returns>
        public double GetCutOffset()
        {
            // Same rule as GetFaceOffset: half the height when rotated off-centre, otherwise
            // BeamUtils.GetCutOffset.
            if (IsRotatatedAndNotInFrameCenter())
            {
                return ElementUtils.BeamUtils.GetH(InstanceElement) / 2;
            }
            else
            {
                return ElementUtils.BeamUtils.GetCutOffset(InstanceElement);
            }
        }
        /// <summary>
        /// Gets the TF value for the element.
        /// </summary>
        /// <returns>The TF as a <see cref="double"/> value.</returns>
        public double GetTf()
        {
            // The tf term drops to zero for rotated off-centre members, which removes every tf/tan
            // addition from the placement formulas. Otherwise "tf" is read from the type.
            if (IsRotatatedAndNotInFrameCenter())
            {
                return 0;
            }
            else
            {
                return ElementUtils.ParameterUtilsAc.GetParameterValueInstaceOrTypeDoubleNotNulable(InstanceElement.Symbol, "tf");
            }
        }
        /// <summary>
        /// Determines if the element connection is sloped.
        /// </summary>
        /// <returns><c>true</c> if sloped; otherwise, <c>false</c>.</returns>
        public bool IsThisConnectedElementsSloped()
        {
            // A connection counts as sloped when this member's Slope is not a multiple of π/2, or
            // when the member is marked rotated off-centre. Every placement helper skips its
            // geometric corrections when this is false.
            return !AngleUtils.IsAnglePerpendicular(this.Slope) || IsRotatatedAndNotInFrameCenter();
        }
        /// <summary>
        /// Adds commands at the end for swage operations and recalculates distances.
        /// </summary>
        /// <param name="distanceFromEndCalculated">Calculated distance from the end.</param>
        /// <param name="distanceFromStartAPI">API start offset.</param>
        /// <param name="result">List of tuples to append commands.</param>
        /// <param name="commandConfig">CNC command configuration.</param>
        /// <param name="connectedMember">Other connected CNC element.</param>
        /// <param name="member">Current CNC element.</param>
        /// <param name="connectionOnStartPoint">Indicates if connection is at the start point.</param>
        /// <param name="lenthenedLength">Length of the lengthened curve.</param>
        private static void AddAndIfNeededRecalulateAtEndSwage(double distanceFromEndCalculated, double distanceFromStartAPI, List<Tuple<double, string>> result, CncCommandInfo commandConfig, CNCElement connectedMember, CNCElement member, bool connectionOnStartPoint, double lenthenedLength)
        {
            // The whole body is guarded, so an exception before the final add leaves no entry at
            // all for this swage, not even the end position.
            try
            {
                bool doubleCommand = false;
                if (connectedMember.IsThisConnectedElementsSloped())
                {
                    Line memberCurveOfInstance = member.CurveOfInstance as Line;
                    Line connectedMemberCurveOfInstance = connectedMember.CurveOfInstance as Line;
                    // The reach comes from the two members' offsets and the angle between them.
                    double slopedReach = CalculateDistanceFromConnection(connectedMember, member, memberCurveOfInstance, connectedMemberCurveOfInstance);
                    try
                    {
                        // For end-to-end connections, each line direction is first turned to point
                        // away from its end nearest the connection point. If the helper finds the
                        // two do not point to the same side, the reach is zeroed and the swage
                        // stays at its end position.
                        if (connectedMember.TypeOfConnection.IsEndToEndConnection())
                        {
                            XYZ connectedMemberToMemberVector = connectedMember.CurveOfInstance.GetVectorOfCurve();
                            if (connectedMember.PointOfInstance.DistanceTo(CurveUtils.GetEndPoint(connectedMember.CurveOfInstance, 0)) > connectedMember.PointOfInstance.DistanceTo(CurveUtils.GetEndPoint(connectedMember.CurveOfInstance, 1)))
                            {
                                connectedMemberToMemberVector = connectedMemberToMemberVector.Negate();
                            }
                            else { }
                            XYZ memberMemberToConnectedMemberVector = member.CurveOfInstance.GetVectorOfCurve();
                            if (connectedMember.PointOfInstance.DistanceTo(CurveUtils.GetEndPoint(member.CurveOfInstance, 0)) > connectedMember.PointOfInstance.DistanceTo(CurveUtils.GetEndPoint(member.CurveOfInstance, 1)))
                            {
                                memberMemberToConnectedMemberVector = memberMemberToConnectedMemberVector.Negate();
                            }
                            else { }

                            bool isAligned = memberMemberToConnectedMemberVector.IsVectorPointingToSideOrZero(connectedMemberToMemberVector);
                            if (!isAligned)
                            {
                                slopedReach = 0;
                            }
                            else { }
                        }
                        else { }
                    }
                    catch { }

                    // Same stroke-splitting as the end helper for notches and lip cuts: start-side
                    // reaches add to the distance and far-side reaches subtract. Reaches beyond
                    // one stroke get a half-stroke pullback and the tolerance.
                    double calculated = 0;
                    if (connectionOnStartPoint)
                    {
                        calculated = distanceFromStartAPI + slopedReach;
                        doubleCommand = calculated > commandConfig.CommandLength;
                        if (doubleCommand)
                            calculated -= commandConfig.CommandLength / 2;
                    }
                    else
                    {
                        calculated = distanceFromStartAPI - slopedReach;
                        double inverse = lenthenedLength - calculated;
                        doubleCommand = inverse > commandConfig.CommandLength;
                        if (doubleCommand)
                            calculated += commandConfig.CommandLength / 2;
                    }
                    if (doubleCommand)
                    {
                        if (connectionOnStartPoint)
                            calculated += commandConfig.CommandTolerance;
                        else
                            calculated -= commandConfig.CommandTolerance;
                        result.Add(new Tuple<double, string>(calculated, commandConfig.CommandCode));
                        // The gap between the shifted stroke and the end position is filled with
                        // evenly spaced strokes when it is wider than one stroke, counted up from
                        // the lower of the two positions.
                        if (Math.Abs(calculated - distanceFromEndCalculated) > commandConfig.CommandLength)
                        {
                            double length = Math.Abs(calculated - distanceFromEndCalculated) - commandConfig.CommandLength;
                            int additionalCutsCount = (int)Math.Ceiling(length / commandConfig.CommandLength);
                            double availableSpace = Math.Abs(calculated - distanceFromEndCalculated);
                            double spacingsLenght = availableSpace / (additionalCutsCount + 1);
                            double cummulativeSpacing = calculated;
                            if (distanceFromEndCalculated < calculated)
                            {
                                cummulativeSpacing = distanceFromEndCalculated;
                            }
                            else { }
                            for (int i = 0; i < additionalCutsCount; i++)
                            {
                                cummulativeSpacing += spacingsLenght;
                                result.Add(new Tuple<double, string>(cummulativeSpacing, commandConfig.CommandCode));
                            }
                        }
                        else { } 
                    }
                    else { }
                }
                else { }                

                // The end position entry is always added once the guarded calculation succeeds,
                // with or without the extra strokes.
                if (doubleCommand)
                {
                    result.Add(new Tuple<double, string>(distanceFromEndCalculated, commandConfig.CommandCode));
                }
                else
                {
                    if (connectionOnStartPoint)
                    {
                        result.Add(new Tuple<double, string>(distanceFromEndCalculated, commandConfig.CommandCode));
                    }
                    else
                    {
                        result.Add(new Tuple<double, string>(distanceFromEndCalculated, commandConfig.CommandCode));
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Calculates the distance from the connection point based on offset values.
        /// </summary>
        /// <param name="connectedMember">Other connected CNC element.</param>
        /// <param name="member">Current CNC element.</param>
        /// <param name="memberCurveOfInstance">Curve of the current element.</param>
        /// <param name="connectedMemberCurveOfInstance">Curve of the connected element.</param>
        /// <returns>Distance from the connection as a <see cref="double"/>.</returns>
        private static double CalculateDistanceFromConnection(CNCElement connectedMember, CNCElement member, Line memberCurveOfInstance, Line connectedMemberCurveOfInstance)
        {
            // Both lines are projected onto the plane through this member's midpoint whose normal
            // is the cross product of their directions, so the offset calculation works in 2D.
            double distanceFromConnection;
            try
            {
                double teta = Math.Abs(connectedMember.Slope);
                double memberOffsetPointingToMinSlopeAngle = teta;
                double memberOffsetPointingToMinSlope = 0;
                double memberOffsetOtherPointingToMinSlope = 0;
                double other = 0;
                XYZ midMember = memberCurveOfInstance.GetMiddlePointOfCurve();
                XYZ midConnectedMember = connectedMemberCurveOfInstance.GetMiddlePointOfCurve();
                XYZ vecMember = memberCurveOfInstance.GetVectorOfCurve();
                XYZ vecConnectedMember = connectedMemberCurveOfInstance.GetVectorOfCurve();
                memberOffsetPointingToMinSlopeAngle = AngleUtils.GetMinAngle(vecMember, vecConnectedMember);
                XYZ cross = vecMember.CrossProduct(vecConnectedMember).Normalize();
                Plane plane = PlaneUtils.NewPlane(cross, midMember);
                Line projectedMemberCurve = ProjectionUtils.LineProjectationOnPlane(plane, memberCurveOfInstance);
                Line projectedConnectedMemberCurveOfInstance = ProjectionUtils.LineProjectationOnPlane(plane, connectedMemberCurveOfInstance);
                projectedConnectedMemberCurveOfInstance = projectedConnectedMemberCurveOfInstance.MakeLineUnbound();
                Line unboundLine = projectedMemberCurve.MakeLineUnbound();
                // Each member's offset is its face offset if its facing ray crosses the other
                // line, and its cut offset otherwise. The connected member is tested at a point
                // stepped along its line, not at its midpoint.
                memberOffsetPointingToMinSlope = GetMemberOffsetPointingToMinSlope(member, midMember, plane, projectedConnectedMemberCurveOfInstance);
                midConnectedMember = GetMidPointOfConnectedMember(connectedMember, member, projectedConnectedMemberCurveOfInstance, connectedMember.PointOfInstance, memberCurveOfInstance, connectedMemberCurveOfInstance);
                memberOffsetOtherPointingToMinSlope = GetMemberOffsetPointingToMinSlope(connectedMember, midConnectedMember, plane, unboundLine);
                // With ordinary trigonometry, these two lines reduce to (b + a·cosθ) / sinθ. Here
                // a is this member's offset, b the connected one and θ the angle between lines.
                // For example, θ = π/4 and a = b = 0.05 give about 0.121, and θ = π/2 gives just
                // b.
                other = Math.Atan(memberOffsetPointingToMinSlope * Utilities.DoubleUtilities.SafeSin(memberOffsetPointingToMinSlopeAngle) / (memberOffsetOtherPointingToMinSlope + memberOffsetPointingToMinSlope * Utilities.DoubleUtilities.SafeCos(memberOffsetPointingToMinSlopeAngle)));
                distanceFromConnection = memberOffsetPointingToMinSlope / Utilities.DoubleUtilities.SafeTan(other);
            }
            catch
            {
                // Any geometric failure yields a reach of zero, which callers treat as no slope
                // correction.
                distanceFromConnection = 0;
            }
            return distanceFromConnection;
        }
        /// <summary>
        /// Adds commands when swage operations require recalculation.
        /// </summary>
        /// <param name="distanceFromStartAPI">API start offset.</param>
        /// <param name="result">List of tuples to append commands.</param>
        /// <param name="commandConfig">CNC command configuration.</param>
        /// <param name="connectedMember">Other connected CNC element.</param>
        /// <param name="member">Current CNC element.</param>
        private static void AddAndIfNeededRecalulateSwage(double distanceFromStartAPI, List<Tuple<double, string>> result, CncCommandInfo commandConfig, CNCElement connectedMember, CNCElement member)
        {
            // Mid-member swage: the reach is computed separately toward this member's start and
            // toward its end, using short lines from the connection point to each pair of
            // endpoints. Any exception adds nothing.
            try
            {
                
                if (connectedMember.IsThisConnectedElementsSloped())
                {
                    XYZ memberEnd = CurveUtils.GetEndPoint(member.CurveOfInstance, 0);
                    Line memberCurveOfInstance = LineUtils.NewLineBound(memberEnd, connectedMember.PointOfInstance);
                    XYZ connectedMemberEnd = CurveUtils.GetEndPoint(connectedMember.CurveOfInstance, 0);
                    Line connectedMemberCurveOfInstance = LineUtils.NewLineBound(connectedMember.PointOfInstance, connectedMemberEnd);
                    double reachTowardStart = CalculateDistanceFromConnection(connectedMember, member, memberCurveOfInstance, connectedMemberCurveOfInstance);
                    bool doubleCommand = false;
                    memberEnd = CurveUtils.GetEndPoint(member.CurveOfInstance, 1);
                    memberCurveOfInstance = LineUtils.NewLineBound(memberEnd, connectedMember.PointOfInstance);
                    connectedMemberEnd = CurveUtils.GetEndPoint(connectedMember.CurveOfInstance, 1);
                    connectedMemberCurveOfInstance = LineUtils.NewLineBound(connectedMember.PointOfInstance, connectedMemberEnd);
                    double reachTowardEnd;
                    if (!(connectedMemberCurveOfInstance is null))
                    {
                        reachTowardEnd = CalculateDistanceFromConnection(connectedMember, member, memberCurveOfInstance, connectedMemberCurveOfInstance);
                    }
                    else
                    {
                        // Without a usable line toward the end, that side's reach defaults to half
                        // a stroke.
                        reachTowardEnd = commandConfig.CommandLength/2;
                    }
                    // One stroke suffices when the two reaches together fit inside the stroke
                    // length. Otherwise two strokes are placed, each half a stroke inside its
                    // reach boundary and widened by the tolerance.
                    doubleCommand = (reachTowardStart + reachTowardEnd) > commandConfig.CommandLength;
                    if (doubleCommand)
                    {
                        // For example, a distance of 2.0, reaches of 0.15 each, a 0.2 stroke and a
                        // 0.01 tolerance give first 1.94 and second 2.06.
                        double first = distanceFromStartAPI - reachTowardStart - commandConfig.CommandTolerance + commandConfig.CommandLength / 2;
                        double second = distanceFromStartAPI + reachTowardEnd + commandConfig.CommandTolerance - commandConfig.CommandLength / 2;
                        result.Add(new Tuple<double, string>(first, commandConfig.CommandCode));
                        result.Add(new Tuple<double, string>(second, commandConfig.CommandCode));
                        // Fillers are counted from the gap between the two strokes. In the example
                        // above, 0.12 − 0.2 is negative, so ceil gives 0 and no filler is added
                        // even though the reaches exceed the stroke.
                        if (Math.Abs(reachTowardStart + reachTowardEnd) > commandConfig.CommandLength)
                        {
                            double length = Math.Abs(first - second) - commandConfig.CommandLength;
                            int additionalCutsCount = (int)Math.Ceiling(length / commandConfig.CommandLength);
                            double availableSpace = Math.Abs(first - second);
                            double spacingsLenght = availableSpace / (additionalCutsCount + 1);
                            double cummulativeSpacing = first;
                            for (int i = 0; i < additionalCutsCount; i++)
                            {
                                cummulativeSpacing += spacingsLenght;
                                result.Add(new Tuple<double, string>(cummulativeSpacing, commandConfig.CommandCode));
                            }
                        }
                        else { } 
                    }
                    else
                    {
                        result.Add(new Tuple<double, string>(distanceFromStartAPI, commandConfig.CommandCode));
                    }
                }
                else
                {
                    result.Add(new Tuple<double, string>(distanceFromStartAPI, commandConfig.CommandCode));
                }
            }
            catch { }
        }
        /// <summary>
        /// Gets the middle point of the connected member based on intersection.
        /// </summary>
        /// <param name="connectedMember">Other connected CNC element.</param>
        /// <param name="member">Current CNC element.</param>
        /// <param name="connectedMemberLine">Line of the connected element.</param>
        /// <param name="intersectionPoint">Intersection point used.</param>
        /// <param name="memberCurveOfInstance">Curve of the current element.</param>
        /// <param name="connectedMemberCurveOfInstance">Curve of the connected element.</param>
        /// <returns>Middle point as an <see cref="XYZ"/>.</returns>
        private static XYZ GetMidPointOfConnectedMember(CNCElement connectedMember, CNCElement member, Line connectedMemberLine, XYZ intersectionPoint, Line memberCurveOfInstance, Line connectedMemberCurveOfInstance)
        {
            // The step length is half the shorter distance from the intersection to the connected
            // line's ends. An intersection at an end gives zero, which is replaced by half the
            // whole length.
            double firstHalf = intersectionPoint.DistanceTo(CurveUtils.GetEndPoint(connectedMemberCurveOfInstance, 0));
            double secondHalf = intersectionPoint.DistanceTo(CurveUtils.GetEndPoint(connectedMemberCurveOfInstance, 1));
            double front = firstHalf / 2;
            if (secondHalf < firstHalf)
            {
                front = secondHalf / 2;
            }
            else { }
            if (Utilities.DoubleUtilities.IsDoublesEqual(front, 0))
            {
                front = connectedMemberCurveOfInstance.Length / 2;
            }
            else { }
            var orderedDistances = new List<Tuple<double, int>>();
            orderedDistances.Add(new Tuple<double, int>(CurveUtils.GetEndPoint(memberCurveOfInstance, 0).DistanceTo(intersectionPoint), 0));
            orderedDistances.Add(new Tuple<double, int>(CurveUtils.GetEndPoint(memberCurveOfInstance, 1).DistanceTo(intersectionPoint), 1));
            // This member's end nearest the intersection is found, and the step goes from there
            // toward the other end. The stepped point is projected back onto the connected line
            // and used as the test point.
            int index = (orderedDistances.OrderBy(x => x.Item1).First()).Item2;
            XYZ directionVector = CurveUtils.GetEndPoint(memberCurveOfInstance, index).GetVector(CurveUtils.GetEndPoint(memberCurveOfInstance, (index + 1) % 2));
            XYZ defineCentr = (intersectionPoint + directionVector * front);
            return ProjectionUtils.GetPointProjected(connectedMemberLine, defineCentr);
        }
        /// <summary>
        /// Gets the member offset value for pointing toward the minimum slope.
        /// </summary>
        /// <param name="member">Current CNC element.</param>
        /// <param name="midMember">Midpoint of the current element.</param>
        /// <param name="testPlane">Plane used for testing.</param>
        /// <param name="connectedMemberLine">Line of the connected element.</param>
        /// <returns>The offset as a <see cref="double"/>.</returns>
        private static double GetMemberOffsetPointingToMinSlope(CNCElement member, XYZ midMember, Plane testPlane, Line connectedMemberLine)
        {
            // Returns zero when anything throws, which removes this member's term from the reach
            // formula.
            double memberOffsetPointingToMinSlope = 0;
            try
            {
                Line mLine = LineUtils.NewLineBound(midMember, member.InstanceElement.FacingOrientation * 9999);
                mLine = ProjectionUtils.LineProjectationOnPlane(testPlane, mLine);
                Line unboundLine = connectedMemberLine.MakeLineUnbound();
                XYZ interPoint = IntersectionUtils.GetCurvesIntersectionPoint(unboundLine, mLine, null);
                // An intersection with the unbounded connected line means the facing side looks
                // toward that member, so the face offset applies. No intersection selects the cut
                // offset.
                if (!(interPoint is null))
                {
                    memberOffsetPointingToMinSlope = member.GetFaceOffset();
                }
                else
                {
                    memberOffsetPointingToMinSlope = member.GetCutOffset();
                }
            }
            catch { }
            return memberOffsetPointingToMinSlope;
        }
        /// <summary>
        /// Adds commands and recalculates distances.
        /// </summary>
        /// <param name="distanceFromStartAPI">API start offset.</param>
        /// <param name="lipCutOffset">Lip cut offset value.</param>
        /// <param name="result">List of tuples to append commands.</param>
        /// <param name="commandConfig">CNC command configuration.</param>
        /// <param name="connectedMember">Other connected CNC element.</param>
        /// <param name="member">Current CNC element.</param>
        /// <param name="leftDirection">Left direction vector.</param>
        /// <param name="upDirection">Up direction vector.</param>
        private static void AddAndIfNeededRecalulate(double distanceFromStartAPI, double lipCutOffset, List<Tuple<double, string>> result, CncCommandInfo commandConfig, CNCElement connectedMember, CNCElement member, XYZ leftDirection, XYZ upDirection)
        {
            if (connectedMember.IsThisConnectedElementsSloped())
            {
                // The angle from this member's facing to the connected line decides which of the
                // two strokes absorbs tf/tan of the slope. Above π the first stroke does,
                // otherwise the second. Lip cuts swap the two.
                var slopeFromTFAddition = GetSlopeFromTFAddition(connectedMember, member, leftDirection, upDirection);
                double value = Math.Abs(connectedMember.Slope);
                // tfAddition is computed from the unfolded slope and made positive. The slope is
                // only folded to π/2 or less after this.
                double tfAddition = member.GetTf() / Utilities.DoubleUtilities.SafeTan(value);
                tfAddition = Math.Abs(tfAddition);
                bool firstPlusCommand = false;
                bool secondPlusCommand = false;
                if (slopeFromTFAddition > Math.PI)
                {
                    firstPlusCommand = true;
                }
                else
                {
                    secondPlusCommand = true;
                }
                if (commandConfig.Command == CncCommand.Lip_Cut)
                {
                    firstPlusCommand = !firstPlusCommand;
                    secondPlusCommand = !secondPlusCommand;
                }
                else { }
                if (value > Math.PI / 2)
                {
                    value = Math.PI - value;
                }
                else { }
                double first;
                double second;
                // The dot product picks which connected offset lies on the low side. Face then cut
                // when this member runs against the connected facing, cut then face otherwise.
                // Each offset is divided by sin and reduced by half a stroke.
                if (member.InstanceElement.GetVectorOfElementLocationLine().DotProduct(connectedMember.InstanceElement.FacingOrientation) < 0)
                {
                    first = connectedMember.GetFaceOffset() / Utilities.DoubleUtilities.SafeSin(value) - commandConfig.CommandLength / 2;
                    second = connectedMember.GetCutOffset() / Utilities.DoubleUtilities.SafeSin(value) - commandConfig.CommandLength / 2;
                }
                else
                {
                    first = connectedMember.GetCutOffset() / Utilities.DoubleUtilities.SafeSin(value) - commandConfig.CommandLength / 2;
                    second = connectedMember.GetFaceOffset() / Utilities.DoubleUtilities.SafeSin(value) - commandConfig.CommandLength / 2;
                }
                if (firstPlusCommand)
                    first += tfAddition;
                if (secondPlusCommand)
                    second += tfAddition;
                // For example, a distance of 1.0, no offset, face 0.05, cut 0.03, slope π/2, a 0.2
                // stroke, a 0.01 tolerance and tf 0 give 1.04 and 0.94. Since 0.94 < 1.04, one
                // command goes at 0.99.
                double firstCommandDistance = distanceFromStartAPI + lipCutOffset - first - commandConfig.CommandTolerance;
                double secondCommandDistance = distanceFromStartAPI + lipCutOffset + second + commandConfig.CommandTolerance;
                // This simplifies to secondCommandDistance > firstCommandDistance, meaning the two
                // half-stroke positions have not crossed. Otherwise a single command at their midpoint
                // covers the crossing.
                if (secondCommandDistance + commandConfig.CommandLength / 2 - (firstCommandDistance - commandConfig.CommandLength / 2) > commandConfig.CommandLength)
                {
                    result.Add(new Tuple<double, string>(firstCommandDistance, commandConfig.CommandCode));
                    result.Add(new Tuple<double, string>(secondCommandDistance, commandConfig.CommandCode));
                    // Gaps wider than one tool stroke are filled with evenly spaced extra commands
                    // counted up from firstCommandDistance, using the same arithmetic as the end
                    // variants.
                    if (Math.Abs(firstCommandDistance - secondCommandDistance) > commandConfig.CommandLength)
                    {
                        double length = Math.Abs(firstCommandDistance - secondCommandDistance) - commandConfig.CommandLength;
                        int additionalCutsCount = (int)Math.Ceiling(length / commandConfig.CommandLength);
                        double availableSpace = Math.Abs(firstCommandDistance - secondCommandDistance);
                        double spacingsLenght = availableSpace / (additionalCutsCount + 1);
                        double cummulativeSpacing = firstCommandDistance;
                        for (int i = 0; i < additionalCutsCount; i++)
                        {
                            cummulativeSpacing += spacingsLenght;
                            result.Add(new Tuple<double, string>(cummulativeSpacing, commandConfig.CommandCode));
                        }
                    }
                    else { }
                }
                else
                {
                    result.Add(new Tuple<double, string>((firstCommandDistance + secondCommandDistance) / 2, commandConfig.CommandCode));
                }
            }
            else
            {
                // Non-sloped connections get one command at the connection distance shifted by the
                // offset passed in, which is lipCutOffset or notchOffset depending on the caller.
                result.Add(new Tuple<double, string>(distanceFromStartAPI + lipCutOffset, commandConfig.CommandCode));
            }
        }
        /// <summary>
        /// Calculates the slope from tool addition based on vectors.
        /// </summary>
        /// <param name="connectedMember">Other connected CNC element.</param>
        /// <param name="member">Current CNC element.</param>
        /// <param name="LeftDirection">Left direction vector.</param>
        /// <param name="upDirection">Up direction vector.</param>
        /// <returns>Slope value as a <see cref="double"/>.</returns>
        private static double GetSlopeFromTFAddition(CNCElement connectedMember, CNCElement member, XYZ LeftDirection, XYZ upDirection)
        {
            // norm is the frame normal from the left and up directions. The connected line's
            // direction is turned to run upward in Z, or toward LeftDirection when both ends are
            // level.
            XYZ norm = LeftDirection.CrossProduct(upDirection);
            XYZ vector = connectedMember.CurveOfInstance.GetVectorOfCurve();
            XYZ endPoint0 = CurveUtils.GetEndPoint(connectedMember.CurveOfInstance, 0);
            XYZ endPoint1 = CurveUtils.GetEndPoint(connectedMember.CurveOfInstance, 1);
            if (!Utilities.DoubleUtilities.IsDoublesEqual(endPoint0.Z, endPoint1.Z))
            {
                if (endPoint0.Z > endPoint1.Z)
                {
                    vector = vector.Negate();
                }
                else { }
            }
            else
            {
                if (LeftDirection.DotProduct(vector) < 0)
                {
                    vector = vector.Negate();
                }
                else { }
            }
            // Revit's AngleOnPlaneTo gives a value from 0 to 2π, which the caller compares with π
            // to pick a side.
            return member.InstanceElement.FacingOrientation.AngleOnPlaneTo(vector, norm);
        }
        #endregion
        /// <summary>
        /// Gets the CNC command code for this element.
        /// </summary>
        /// <param name="GetCncCommandInfo">Function to obtain command info.</param>
        /// <returns>The CNC command code as a <see cref="string"/>.</returns>
        public string GetCncCommandCode(Func<CncCommand, CncCommandInfo> GetCncCommandInfo)
        {
            // Priority is the explicit CncCommandForCode resolved through the delegate, then
            // ExternalCommandCode if not blank, then the empty string. A delegate that throws also
            // yields the empty string.
            try
            {
                if (CncCommandForCode != CncCommand.NONE)
                {
                    return GetCncCommandInfo(CncCommandForCode).CommandCode;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(ExternalCommandCode))
                    {
                        return ExternalCommandCode;
                    }
                    else { }
                }
            }
            catch { }
            return "";
        }
        /// <summary>
        /// Determines if the connection is perpendicular based on slopes.
        /// </summary>
        /// <param name="connectedMember">Other connected CNC element.</param>
        /// <returns><c>true</c> if connection is perpendicular; otherwise, <c>false</c>.</returns>
        private bool IsConnectionPerpendicullar(CNCElement connectedMember)
        {
            // Each slope counts as perpendicular when, rounded to 5 decimals, it is a multiple of
            // π/2 within 0.001 from either side. A slope of 0 also passes. Both members must pass.
            return AngleUtils.IsAnglePerpendicular(Math.Round(Slope, 5)) && AngleUtils.IsAnglePerpendicular(Math.Round(connectedMember.Slope, 5));
        }
        /// <summary>
        /// Sets the element as rotated and not centered on the frame plane (tag).
        /// </summary>
        public void SetIsRotatatedAndNotInFrameCenter()
        {
            // Replaces whatever Tag held, so an earlier tag is lost. From then on, offsets use
            // half the height, tf is zero, the connection counts as sloped, and dimple, swage,
            // lip-cut and end-placed notch commands involving this member are skipped.
            Tag = "RotatedAndNotCenteredElemensOnFramePlane";
        }
        /// <summary>
        /// Determines whether the element is marked as rotated and not in the frame center.
        /// </summary>
        /// <returns><c>true</c> if marked as rotated and not centered on the frame plane; otherwise, <c>false</c>.</returns>
        public bool IsRotatatedAndNotInFrameCenter()
        {
            // Exact, case-sensitive string comparison, so only the marker written by
            // SetIsRotatatedAndNotInFrameCenter matches.
            return Tag == "RotatedAndNotCenteredElemensOnFramePlane";
        }
        #endregion

    }
}
