/*
 * Holds the measured values of an arc-shaped cut on a Revit element. It offers two separate
 * comparisons: Equals and GetHashCode track the instance's identity through a generated GUID,
 * while AreEqual checks whether two cuts have the same geometry.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class ArcCut : ICut, IEquatable<ICut>
    {
        public CutInfo CutData { get; set; }
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public CutType Type { get; set; } = CutType.ArcCut;
        /// <summary>
        /// Position lives in the shared CutData object, so reading or writing it throws while
        /// CutData is null.
        /// </summary>
        public CutPosition Position { get => CutData.Position; set => CutData.Position = value; }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double CutDepth { get; set; }
        public double CutLenght { get; set; }
        public Plane CutPositionPlane { get; set; }
        public XYZ InsertionPoint { get; set; }
        public XYZ DepthPoint { get; set; }

        public ArcCut(CutInfo cutInfo)
        {
            CutData = cutInfo;
        }

        public override string ToString() => this.CutData.Type.ToString();

        public bool AreEqual(ICut other)
        {
            if (other is ArcCut)
            {
                ArcCut oth = other as ArcCut;
                // Only position, type, both end distances and depth are compared, with each double
                // going through IsDoublesEqual. Length, plane and points are ignored, so two cuts
                // that differ only there still count as equal.
                bool result =
                    (this.Position == oth.Position) &&
                    (this.Type == oth.Type) &&
                    (this.DistanceFromStart1.IsDoublesEqual(oth.DistanceFromStart1)) &&
                    (this.DistanceFromEnd1.IsDoublesEqual(oth.DistanceFromEnd1)) &&
                    (this.CutDepth.IsDoublesEqual(oth.CutDepth));

                return result;
            }
            return false;
        }
        /// <summary>
        /// Every instance gets a fresh GUID, so two separately built cuts are never Equal unless
        /// the GUID is copied across. A null argument gives false.
        /// </summary>
        public bool Equals(ICut other) => this.GUID == other?.GUID;
        public override int GetHashCode() => this.GUID.GetHashCode();
        public override bool Equals(object obj) => this.Equals(obj as ICut);
    }
}
