/*
 * Describes a mortise cut by its distances, sizes, angle, planes, curves and points. Type and
 * position are kept in an attached CutInfo, or in private fallback fields when none is attached.
 * AreEqual judges whether two mortises match geometrically within tolerance, while Equals and
 * GetHashCode follow instance identity through a GUID.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class MortiseCut : ICut, IEquatable<ICut>
    {
        public CutInfo CutData { get; set; }
        public CutType Type 
        {
            // When CutData is present it is the source of the value, and otherwise _type is
            // returned. The setter writes to both, but _type only reflects values set through this
            // property, not values written straight into CutData.
            get => this.CutData != null ? this.CutData.Type : _type;
            set { if (this.CutData != null) this.CutData.Type = value; _type = value; }
        }
        public CutPosition Position 
        {
            // Position works the same way as Type, with _position as the fallback.
            get => this.CutData != null ? this.CutData.Position : _position;
            set { if (this.CutData != null) this.CutData.Position = value; _position = value; }
        }

        public double DistanceFromStart1 { get; set; }
        public double DistanceFromReferenceSide { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double CornerRadius { get; set; }
        public double CutDepth { get; set; }
        public double CutWidth { get; set; }
        public double CutLenght { get; set; }
        public double Angle { get; set; }
        public Plane CutPositionPlane { get; set; }
        public Plane LeftSidePlane { get; set; }
        public Plane RightSidePlane { get; set; }
        public Curve LengthCurve { get; set; }
        public Curve WidthCurve { get; set; }
        public XYZ InsertionPoint { get; set; }
        /// <summary>
        /// Only code in the same assembly can assign DepthPoint.
        /// </summary>
        public XYZ DepthPoint { get; internal set; }
        public XYZ AngleDir { get; set; }
        public TenonShape Shape { get; set; } = TenonShape.Undifiend;
        public string GUID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// These fields are read only while CutData is null. Until a value is set they yield
        /// Undifiend and None.
        /// </summary>
        private CutType _type = CutType.Undifiend;
        private CutPosition _position = CutPosition.None;

        public MortiseCut(CutInfo cutInfo)
        {
            CutData = cutInfo;
        }

        public override string ToString() => this.CutData.Type.ToString();

        public bool AreEqual(ICut other)
        {
            if (other is MortiseCut)
            {
                MortiseCut oth = other as MortiseCut;
                // Both points are matched with a 0.0001 tolerance, and the doubles are matched
                // through IsDoublesEqual. Shape, the planes, the curves and AngleDir are not
                // compared.
                bool result =
                    (this.Position == oth.Position) &&
                    (this.Type == oth.Type) &&
                    (this.InsertionPoint.IsTwoPointsEqualByDoubleComparison(oth.InsertionPoint, 0.0001)) &&
                    (this.DepthPoint.IsTwoPointsEqualByDoubleComparison(oth.DepthPoint, 0.0001)) &&
                    (this.DistanceFromStart1.IsDoublesEqual(oth.DistanceFromStart1)) &&
                    (this.DistanceFromEnd1.IsDoublesEqual(oth.DistanceFromEnd1)) &&
                    (this.DistanceFromReferenceSide.IsDoublesEqual(oth.DistanceFromReferenceSide)) &&
                    (this.CornerRadius.IsDoublesEqual(oth.CornerRadius)) &&
                    (this.CutDepth.IsDoublesEqual(oth.CutDepth)) &&
                    (this.CutWidth.IsDoublesEqual(oth.CutWidth)) &&
                    (this.CutLenght.IsDoublesEqual(oth.CutLenght)) &&
                    (this.Angle.IsDoublesEqual(oth.Angle));

                return result;
            }
            return false;
        }
        /// <summary>
        /// Identity equality uses only the GUID, so a cut that AreEqual reports as matching is
        /// still a distinct object here.
        /// </summary>
        public bool Equals(ICut other) => this.GUID == other?.GUID;
        public override int GetHashCode() => this.GUID.GetHashCode();
        public override bool Equals(object obj) => this.Equals(obj as ICut);
    }
}
