/*
 * Records one measured machining operation on a beam. It holds insertion points on the cut side
 * and the opposite side, distances, angles, depths, widths, planes and the curves of the cut on
 * its position face, around a CutInfo that supplies type, faces, main face and position. Two
 * static helpers bucket a list of operations by Angle or by Bevel, matching values with
 * DoubleUtilities tolerance rather than as exact keys. AreEqual compares the measured values,
 * recursively compares any CombinedCut, and checks points through PointUtils with a 0.0001
 * tolerance. Equals and GetHashCode use only the GUID.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using FT = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>>;
using FEL = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Element>, System.Collections.Generic.List<Autodesk.Revit.DB.Element>>;
using static BelveTra.Utilities.DoubleUtilities;

using FI = BelveTra.GeometryAnalyzer.Models.FaceInfo;
using FIL = System.Collections.Generic.List<BelveTra.GeometryAnalyzer.Models.FaceInfo>;

using BelveTra.Geometry.Extensions;
using BelveTra.Utilities.Extensions;
using static BelveTra.Utilities.Extensions.DoubleExtensionMethods;

using BelveTra.Repository;

using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.ValueObjects;


namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class MachineOperation : ICut
    {
        /// <summary>
        /// Per-instance identity key, and the only input to Equals and GetHashCode.
        /// </summary>
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// this cut data
        /// </summary>
        public CutInfo CutData { get; set; }
        /// <summary>
        /// reference to merged cut - not select them for selection set
        /// </summary>
        public MachineOperation CombinedCut { get; set; }
        /// <summary>
        /// WorkingPosition - for revit purpose
        /// </summary>
        public CutPosition ActualPosition { get; set; } = CutPosition.None;
        /// <summary>
        /// Public field that stays NotCalculated until a caller assigns it. AreEqual compares it,
        /// so an operation still at NotCalculated is unequal to one whose side has been set to
        /// another value.
        /// </summary>
        public PositionSide CutFaceSide = PositionSide.NotCalculated;
        public XYZ InsertionPoint { get; set; }
        public XYZ InsertionPointTopSide { get; set; }
        public XYZ InsertionPointOnOpositeSide { get; set; }
        public XYZ InsertionPointOnOpositeSideTopSide { get; set; }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromStartOnOposideSide { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double Angle { get; set; }
        public double CutAngleInRespectToRightSide { get; set; }
        public double Bevel { get; set; }
        public double SlopeAngle { get; set; }
        public double RotationAngle { get; set; }
        public double CutDepth { get; set; }

        public double DepthByOppositeSide { get; set; }
        public double DepthV { get; set; }

        public double CutLenght { get; set; }
        /// <summary>
        /// cut radius (from 3 points)
        /// </summary>
        public double Radius { get; set; }
        /// <summary>
        /// cut diameter (from 3 points)
        /// </summary>
        public double Diameter { get; set; }
        public double CrossMeas1 { get; set; }
        public double CrossMeas2 { get; set; }
        public double CutWidth { get; set; }
        public double CutWidthByOppositeSide { get; set; }
        public XYZ DepthPoint { get; set; }
        public Plane CutPositionPlane { get; set; }
        public Plane OpositePositionPlane { get; set; }
        public Plane crossMeasPlane1 { get; set; }
        public Plane crossMeasPlane2 { get; set; }

        public List<Curve> CutEdgesOnCutPositionFace { get; set; }
        public FI DepthFace { get; set; }

        /// <summary>
        /// Reads the P plane of the main face held by CutData, so both CutData and its MainFace
        /// must be set first.
        /// </summary>
        public Plane MainFacePlane => MainFace.P;

        #region specific attributes 
        /// <summary>
        /// Cut/Save to
        /// </summary>
        public CutType Type
        {
            get => CutData.Type;
            set => CutData.Type = value;
        }
        /// <summary>
        /// CutFaces, MainFace and Position, like Type above, keep no storage here and forward to
        /// the CutInfo given to the constructor.
        /// </summary>
        public List<FI> CutFaces
        {
            get => CutData.CutFaces;
            set => CutData.CutFaces = value;
        }
        public FI MainFace
        {
            get => CutData.MainFace;
        }
        public CutPosition Position
        {
            get => CutData.Position;
            set => CutData.Position = value;
        }

        public ICut AlternativeCut { get; set; }

        /// <summary>
        /// Public field defaulting to 1. It takes no part in AreEqual.
        /// </summary>
        public int Order = 1;

        #endregion
        /// <summary>
        /// Stores the CutInfo that the forwarding properties use. Every other member keeps its
        /// default (zero, null, None or NotCalculated) until set.
        /// </summary>
        public MachineOperation(CutInfo cutInfo)
        {
            CutData = cutInfo;
        }
        public override string ToString()
        {
            return CutData.Type.ToString();
        }
        /// <summary>
        /// Buckets end cuts whose Angle values match within DoubleUtilities tolerance. Each key is
        /// the exact Angle of the first cut placed in its bucket, and order inside a bucket follows
        /// the input. For example, angles 45, 30, 45 give {45: [first, third], 30: [second]}. A
        /// null or empty list returns an empty dictionary.
        /// </summary>
        public static Dictionary<double, List<MachineOperation>> GroupEndCutsByAngle(List<MachineOperation> endCuts)
        {
            Dictionary<double, List<MachineOperation>> groupedEndCuts = new Dictionary<double, List<MachineOperation>>();
            if (!CollectionUtils.IsNullOrEmptyIList(endCuts))
                foreach (MachineOperation mo in endCuts)
                {
                    // An exact dictionary lookup would split nearly equal angles, so each cut
                    // instead scans every existing key with IsDoublesEqual. The work grows with
                    // the number of cuts times the number of groups.
                    KeyValuePair<double, List<MachineOperation>> group = groupedEndCuts.FirstOrDefault((x) => DoubleUtilities.IsDoublesEqual(mo.Angle, x.Key));
                    // When no key matches, FirstOrDefault returns a default KeyValuePair whose
                    // Value is null. That null is the signal to open a new group keyed by this
                    // cut's own Angle.
                    if (group.Value == null) groupedEndCuts.Add(mo.Angle, new List<MachineOperation>() { mo });
                    else group.Value.Add(mo);
                }
            return groupedEndCuts;
        }
        /// <summary>
        /// Same bucketing as GroupEndCutsByAngle, but keyed and matched by Bevel instead of Angle.
        /// </summary>
        public static Dictionary<double, List<MachineOperation>> GroupEndCutsByBevel(List<MachineOperation> endCuts)
        {
            Dictionary<double, List<MachineOperation>> groupedEndCuts = new Dictionary<double, List<MachineOperation>>();
            if (!CollectionUtils.IsNullOrEmptyIList(endCuts))
                foreach (MachineOperation mo in endCuts)
                {
                    KeyValuePair<double, List<MachineOperation>> group = groupedEndCuts.FirstOrDefault((x) => DoubleUtilities.IsDoublesEqual(mo.Bevel, x.Key));
                    if (group.Value == null) groupedEndCuts.Add(mo.Bevel, new List<MachineOperation>() { mo });
                    else group.Value.Add(mo);
                }
            return groupedEndCuts;
        }
        /// <summary>
        /// Returns false for null or another cut type. CombinedCut must be null on both sides, or
        /// non-null on both and equal by a recursive AreEqual; a null on one side only gives false.
        /// InsertionPoint, InsertionPointOnOpositeSide and DepthPoint use a 0.0001 tolerance. The
        /// top-side insertion points, planes, curves, DepthFace, ActualPosition, AlternativeCut and
        /// Order are not compared.
        /// </summary>
        public bool AreEqual(ICut other)
        {
            if (other is MachineOperation machineOperation)
                return (
                    ((this.CombinedCut == null && machineOperation.CombinedCut == null) ||
                     (this.CombinedCut != null && machineOperation.CombinedCut != null && this.CombinedCut.AreEqual(machineOperation.CombinedCut))) &&
                    this.CutData.Position == machineOperation.CutData.Position &&
                    this.Type == machineOperation.Type &&
                    this.CutFaceSide == machineOperation.CutFaceSide &&
                    PointUtils.IsTwoPointsEqualByDoubleComparison(this.InsertionPoint, machineOperation.InsertionPoint, 0.0001) &&
                    PointUtils.IsTwoPointsEqualByDoubleComparison(this.InsertionPointOnOpositeSide, machineOperation.InsertionPointOnOpositeSide, 0.0001) &&
                    PointUtils.IsTwoPointsEqualByDoubleComparison(this.DepthPoint, machineOperation.DepthPoint, 0.0001) &&
                    DoubleUtilities.IsDoublesEqual(this.DistanceFromStart1, machineOperation.DistanceFromStart1) &&
                    DoubleUtilities.IsDoublesEqual(this.DistanceFromStartOnOposideSide, machineOperation.DistanceFromStartOnOposideSide) &&
                    DoubleUtilities.IsDoublesEqual(this.DistanceFromEnd1, machineOperation.DistanceFromEnd1) &&
                    DoubleUtilities.IsDoublesEqual(this.Angle, machineOperation.Angle) &&
                    DoubleUtilities.IsDoublesEqual(this.CutAngleInRespectToRightSide, machineOperation.CutAngleInRespectToRightSide) &&
                    DoubleUtilities.IsDoublesEqual(this.Bevel, machineOperation.Bevel) &&
                    DoubleUtilities.IsDoublesEqual(this.SlopeAngle, machineOperation.SlopeAngle) &&
                    DoubleUtilities.IsDoublesEqual(this.RotationAngle, machineOperation.RotationAngle) &&
                    DoubleUtilities.IsDoublesEqual(this.CutDepth, machineOperation.CutDepth) &&
                    DoubleUtilities.IsDoublesEqual(this.DepthByOppositeSide, machineOperation.DepthByOppositeSide) &&
                    DoubleUtilities.IsDoublesEqual(this.DepthV, machineOperation.DepthV) &&
                    DoubleUtilities.IsDoublesEqual(this.CutLenght, machineOperation.CutLenght) &&
                    DoubleUtilities.IsDoublesEqual(this.Radius, machineOperation.Radius) &&
                    DoubleUtilities.IsDoublesEqual(this.Diameter, machineOperation.Diameter) &&
                    DoubleUtilities.IsDoublesEqual(this.CrossMeas1, machineOperation.CrossMeas1) &&
                    DoubleUtilities.IsDoublesEqual(this.CrossMeas2, machineOperation.CrossMeas2) &&
                    DoubleUtilities.IsDoublesEqual(this.CutWidth, machineOperation.CutWidth) &&
                    DoubleUtilities.IsDoublesEqual(this.CutWidthByOppositeSide, machineOperation.CutWidthByOppositeSide));
            return false;
        }
        /// <summary>
        /// Identity by GUID. Two operations with identical measurements stay distinct in sets and
        /// dictionaries, and AreEqual is the comparison of their values.
        /// </summary>
        public bool Equals(ICut other)
        {
            return GUID == other?.GUID;
        }
        public override int GetHashCode()
        {
            return GUID.GetHashCode();
        }
        public override bool Equals(object obj) => Equals(obj as ICut);
    }
}
