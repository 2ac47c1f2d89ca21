using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class Tenon : ICut, IEquatable<ICut>, IDovetailTenonBaseCut 
    {
        public CutInfo CutData { get; set; }
        public CutType Type { get => CutType.RoundedTenon; set => CutData.Type = value; }
        public XYZ Point { get; set; }
        public XYZ PointOposite { get; set; }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromReferenceSide { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double CrossMeas { get; set; }
        public double Angle { get; set; }
        public double Bevel { get; set; }
        public double Rotation { get; set; }
        public double Offset { get; set; }
        public double Length { get; set; }
        public double Width { get; set; }
        public double Radius { get; set; }
        public double Depth { get; set; }
        public double StartDepth { get; set; }
        public double EndDepth { get; set; }
        public TenonShape Shape { get; set; } = TenonShape.Round;
        public Plane CutPositionPlane { get; set; }
        public Plane LeftSidePlane { get; set; }
        public Plane RightSidePlane { get; set; }

        public override string ToString() => this.Type.ToString();

        public bool AreEqual(ICut other)
        {
            if (other is Tenon)
            {
                Tenon oth = other as Tenon;
                bool result =
                    this.Position == oth.Position &&
                    this.Type == oth.Type &&
                    this.Orientation == oth.Orientation &&
                    this.Shape == oth.Shape &&
                    this.Point.IsTwoPointsEqualByDoubleComparison(oth.Point, 0.0001) &&
                    this.DistanceFromStart1.IsDoublesEqual(oth.DistanceFromStart1) &&
                    this.DistanceFromEnd1.IsDoublesEqual(oth.DistanceFromEnd1) &&
                    this.CrossMeas.IsDoublesEqual(oth.CrossMeas) &&
                    this.Angle.IsDoublesEqual(oth.Angle) &&
                    this.Bevel.IsDoublesEqual(oth.Bevel) &&
#if !REVIT2017
                    this.Rotation.IsDoublesEqual(oth.Rotation) &&
#endif
                    this.Offset.IsDoublesEqual(oth.Offset) &&
                    this.Length.IsDoublesEqual(oth.Length) &&
                    this.Width.IsDoublesEqual(oth.Width) &&
                    this.Radius.IsDoublesEqual(oth.Radius) &&
                    this.Depth.IsDoublesEqual(oth.Depth);

                return result;
            }
            return false;
        }

        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public CutPosition Position { get; set; } = CutPosition.None;
        public VectorDirection Orientation { get; set; } = VectorDirection.Width;
        public bool Equals(ICut other) => this.GUID == other?.GUID;
        public override int GetHashCode() => this.GUID.GetHashCode();
        public override bool Equals(object obj) => this.Equals(obj as ICut);
    }
}
