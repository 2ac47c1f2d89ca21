/*
 * Carries the parameters of one cut of this type around a CutInfo that owns its type, faces, main
 * face and position, and the properties here read and write through that CutInfo. The constructor
 * stores the CutInfo. The remaining fields are filled in afterwards by whichever code measures the
 * cut. Two kinds of sameness are offered. AreEqual compares position, type, orientation and the
 * numeric parameters within the tolerance of DoubleUtilities.IsDoublesEqual. Equals and
 * GetHashCode look only at the GUID, so two cuts with identical values are still distinct in hash
 * sets and dictionaries.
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
    public class BirdMouthHipValley : ICut
    {
        /// <summary>
        /// A fresh GUID string for each instance. It is the sole input to Equals and GetHashCode,
        /// so copying it onto another instance makes the two equal for collections.
        /// </summary>
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public CutInfo CutData { get; set; } 
        /// <summary>
        /// Type, CutFaces, CutPositionFace and Position have no storage of their own and go
        /// straight to CutData. CutData must therefore be non-null before any of them is used;
        /// passing null to the constructor makes every such access throw.
        /// </summary>
        public CutType Type
        {
            get => CutData.Type;
            set => CutData.Type = value;
        }
        public List<FI> CutFaces
        {
            get => CutData.CutFaces;
            set => CutData.CutFaces = value;
        }
        public FI CutPositionFace
        {
            get => CutData.MainFace;
        }
        public CutPosition Position
        {
            get => CutData.Position;
            set => CutData.Position = value;
        }

        #region specific attributes BTW2

        public double DistanceFromStart1 { get; set; }              // BM
        public double DistanceFromEnd1 { get; set; }                // BM
        public double Bevel { get; set; }                            // BM
        public double AngleRight { get; set; }                          // BM
        public double AngleLeft { get; set; }                           // BM

        public double RidgeHeight { get; set; }                       // BH
        public double BMPlumbDepth { get; set; }                        // BH / BM
        public double PurlinLeft { get; set; }                          // BH
        public double PurlinRight { get; set; }                         // BH
        public bool ReliefCut { get; set; }                           // BM
        public bool OneSided { get; set; }                            // BM

        /// <summary>
        /// A public field defaulting to YAxis. AreEqual compares it, so two cuts that differ only
        /// in orientation are not equal.
        /// </summary>
        public VectorDirection Orientation = VectorDirection.YAxis;
        public double CutCenterDistanceFromRightSide { get; set; }


        #endregion
        public BirdMouthHipValley(CutInfo cutInfo)
        {
            CutData = cutInfo;
        }
        public override string ToString()
        {
            return CutData.Type.ToString();
        }
        /// <summary>
        /// Returns false for null or for any other ICut type, because the pattern match fails on
        /// both. ReliefCut, OneSided and GUID take no part. The doubles go through
        /// DoubleUtilities.IsDoublesEqual rather than ==, so values closer than its tolerance count
        /// as equal.
        /// </summary>
        public bool AreEqual(ICut other)
        {
            if (other is BirdMouthHipValley BirdMouthHipValley)
                return
                    Position == BirdMouthHipValley.Position &&
                    Type == BirdMouthHipValley.Type &&
                    Orientation == BirdMouthHipValley.Orientation &&
                    DoubleUtilities.IsDoublesEqual(DistanceFromStart1, BirdMouthHipValley.DistanceFromStart1) &&
                    DoubleUtilities.IsDoublesEqual(DistanceFromEnd1, BirdMouthHipValley.DistanceFromEnd1) &&
                    DoubleUtilities.IsDoublesEqual(Bevel, BirdMouthHipValley.Bevel) &&
                    DoubleUtilities.IsDoublesEqual(AngleRight, BirdMouthHipValley.AngleRight) &&
                    DoubleUtilities.IsDoublesEqual(AngleLeft, BirdMouthHipValley.AngleLeft) &&
                    DoubleUtilities.IsDoublesEqual(CutCenterDistanceFromRightSide, BirdMouthHipValley.CutCenterDistanceFromRightSide) &&
                    DoubleUtilities.IsDoublesEqual(RidgeHeight, BirdMouthHipValley.RidgeHeight) &&
                    DoubleUtilities.IsDoublesEqual(BMPlumbDepth, BirdMouthHipValley.BMPlumbDepth) &&
                    DoubleUtilities.IsDoublesEqual(PurlinLeft, BirdMouthHipValley.PurlinLeft) &&
                    DoubleUtilities.IsDoublesEqual(PurlinRight, BirdMouthHipValley.PurlinRight) ;
            return false;
        }
        /// <summary>
        /// Identity by GUID. With a null other, the null-conditional yields null on the right, so
        /// the result is false while this GUID is set.
        /// </summary>
        public bool Equals(ICut other)
        {
            return GUID == other?.GUID;
        }
        public override int GetHashCode()
        {
            return GUID.GetHashCode();
        }
        /// <summary>
        /// Routes object equality to the ICut overload. A non-ICut argument becomes null and so
        /// compares false while GUID is set.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as ICut);
    }
}
