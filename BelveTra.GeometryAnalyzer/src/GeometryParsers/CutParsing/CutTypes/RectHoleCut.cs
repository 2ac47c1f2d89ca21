using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class RectHoleCut : ICut, IEquatable<ICut>
    {
        public CutInfo CutData { get; set; }
        public CutType Type { get; set; }
        public CutPosition Position { get => CutData.Position; set => CutData.Position = value; }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromReferenceSide { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double CutDepth { get; set; }
        public double CutWidth { get; set; }
        public double CutLenght { get; set; }
        public double Angle { get; set; }
        public double Bevel { get; set; }
        public double Rotation { get; set; }
        public Plane CutPositionPlane { get; set; }
        public Plane LeftSidePlane { get; set; }
        public Plane RightSidePlane { get; set; }
        public Curve LengthCurve { get; set; }
        public Curve WidthCurve { get; set; }
        public List<Curve> OpeningLoopOnPositionPlane { get; set; }
        public XYZ InsertionPoint { get; set; }
        public XYZ DepthPoint { get; internal set; }
        public CutPosition EndCutPosition { get; set; }
        public Line CenterFaceCenterLineFromCutPosToOposit { get; internal set; }
        public XYZ AngleDir { get; set; }

        public string GUID { get; set; } = Guid.NewGuid().ToString();

        public RectHoleCut(CutInfo cutInfo)
        {
            CutData = cutInfo;
        }

        public override string ToString() => this.Type.ToString();

        public bool AreEqual(ICut other)
        {
            if (other is RectHoleCut)
            {
                RectHoleCut oth = other as RectHoleCut;
                bool result =
                    (this.Position == oth.Position) &&
                    (this.Type == oth.Type) &&
                    (this.InsertionPoint.IsTwoPointsEqualByDoubleComparison(oth.InsertionPoint, 0.0001)) &&
                    (this.DepthPoint.IsTwoPointsEqualByDoubleComparison(oth.DepthPoint, 0.0001)) &&
                    (this.DistanceFromStart1.IsDoublesEqual(oth.DistanceFromStart1)) &&
                    (this.DistanceFromEnd1.IsDoublesEqual(oth.DistanceFromEnd1)) &&
                    (this.DistanceFromReferenceSide.IsDoublesEqual(oth.DistanceFromReferenceSide)) &&
                    (this.CutDepth.IsDoublesEqual(oth.CutDepth)) &&
                    (this.CutWidth.IsDoublesEqual(oth.CutWidth)) &&
                    (this.CutLenght.IsDoublesEqual(oth.CutLenght)) &&
                    (this.Angle.IsDoublesEqual(oth.Angle)) &&
                    (this.Bevel.IsDoublesEqual(oth.Bevel)) &&
#if !REVIT2017
                    (this.Rotation.IsDoublesEqual(oth.Rotation)); 
#else
                    true;
#endif

                return result;
            }
            return false;
        }
        public bool Equals(ICut other) => this.GUID == other?.GUID;
        public override int GetHashCode() => this.GUID.GetHashCode();
        public override bool Equals(object obj) => this.Equals(obj as ICut);
    }
}
