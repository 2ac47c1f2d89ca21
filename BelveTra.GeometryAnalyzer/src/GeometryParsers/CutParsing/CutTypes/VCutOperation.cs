/*
 * Describes a cut whose parameters come in two numbered sets, each with a reference side, start
 * and end distances, a bevel, an angle and a cross measure. It also records the distances of the
 * cut centre from the left and right sides. Type, CutFaces, CutPositionFace and Position forward
 * to the CutInfo stored by the constructor. AreEqual compares a subset of the values with
 * tolerance, while Equals and GetHashCode compare the GUID.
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
using FT = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>>;
using FEL = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Element>, System.Collections.Generic.List<Autodesk.Revit.DB.Element>>;
using static BelveTra.Utilities.DoubleUtilities;

using FI = BelveTra.GeometryAnalyzer.Models.FaceInfo;
using FIL = System.Collections.Generic.List<BelveTra.GeometryAnalyzer.Models.FaceInfo>;
using BelveTra.Repository;
 

using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class VCutOperation :  ICut
    {
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// this cut data
        /// </summary>
        public CutInfo CutData { get; set; }

        /// <summary>
        /// Forwards to CutData, as do the face and position properties below, so a null CutInfo
        /// passed to the constructor makes each access throw.
        /// </summary>
        public CutType Type
        {
            get => CutData.Type;
            set => CutData.Type = value;
        }

        public List<FI> CutFaces
        {
            get => CutData.CutFaces;
            set { CutData.CutFaces = value; }
        }
        public FI CutPositionFace
        {
            get => CutData.MainFace;
        }

        #region specific cut data
        public CutPosition Position
        {
            get => CutData.Position;
            set => CutData.Position = value;
        }


        /// <summary>
        /// Public fields starting at None. Only ReferenceSide1 is compared in AreEqual.
        /// </summary>
        public CutPosition ReferenceSide1 = CutPosition.None;
        public CutPosition ReferenceSide2 = CutPosition.None;
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }

        public double DistanceFromStart2 { get; set; }
        public double DistanceFromEnd2 { get; set; }

        public double Bevel1 { get; set; }
        public double Bevel2 { get; set; }
        public double Angle1 { get; set; }
        public double Angle2 { get; set; }

        /// <summary>
        /// Public field defaulting to ZAxis. It is part of the AreEqual comparison.
        /// </summary>
        public VectorDirection Orientation = VectorDirection.ZAxis;
        public double CrossMeas1 { get; set; }
        public double CrossMeas2 { get; set; }
        public double CutCenterDistanceFromLeftSide { get; set; }
        public double CutCenterDistanceFromRightSide { get; set; }

        #endregion
        public VCutOperation(CutInfo cutInfo)
        {
            CutData = cutInfo;
        }
        public override string ToString()
        {
            return CutData.Type.ToString();
        }

        /// <summary>
        /// Returns false for null or another cut type. Besides position, type and orientation, it
        /// checks the first set's distances, both bevels, both angles, CrossMeas1 and the
        /// right-side centre distance. ReferenceSide2, DistanceFromStart2, DistanceFromEnd2,
        /// CrossMeas2 and the left-side centre distance do not affect the result.
        /// </summary>
        public bool AreEqual(ICut other)
        {
            if (other is VCutOperation vcutOperation)
                return
                    Position == vcutOperation.Position &&
                    Type == vcutOperation.Type &&
                    ReferenceSide1 == vcutOperation.ReferenceSide1 &&
                    Orientation == vcutOperation.Orientation &&
                    DoubleUtilities.IsDoublesEqual(DistanceFromStart1, vcutOperation.DistanceFromStart1) &&
                    DoubleUtilities.IsDoublesEqual(DistanceFromEnd1, vcutOperation.DistanceFromEnd1) &&
                    DoubleUtilities.IsDoublesEqual(Bevel1, vcutOperation.Bevel1) &&
                    DoubleUtilities.IsDoublesEqual(Bevel2, vcutOperation.Bevel2) &&
                    DoubleUtilities.IsDoublesEqual(Angle1, vcutOperation.Angle1) &&
                    DoubleUtilities.IsDoublesEqual(Angle2, vcutOperation.Angle2) &&
                    DoubleUtilities.IsDoublesEqual(CrossMeas1, vcutOperation.CrossMeas1) &&
                    DoubleUtilities.IsDoublesEqual(CutCenterDistanceFromRightSide, vcutOperation.CutCenterDistanceFromRightSide);

            return false;
        }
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
