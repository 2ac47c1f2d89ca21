using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class SeatCut : ICut, IEquatable<ICut>
    {
        public CutInfo CutData { get; set; }
        public CutType Type
        {
            get => this.CutData != null ? this.CutData.Type : _type;
            set { if (this.CutData != null) this.CutData.Type = value; _type = value; }
        }
        public CutPosition Position 
        { 
            get => this.CutData != null ? this.CutData.Position : _position;
            set
            {
                if (this.CutData != null)
                    this.CutData.Position = value;
                _position = value;
            }
        }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromStartOp { get; set; }
        public double DistanceFromStartByCenter { get; set; }
        public double DistanceFromReferenceSide { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double CutDepth { get; set; }
        public double CutDepthOp { get; set; }
        public double CutWidth { get; set; }
        public double CutLenght { get; set; }
        public double Angle { get; set; }
        public double Bevel { get; set; }
        public double RotationAngle { get; set; }
        public Plane CutPositionPlane { get; set; }
        public Plane LeftSidePlane { get; set; }
        public Plane RightSidePlane { get; set; }
        public Plane AnglePlane { get; set; }
        public FaceInfo CenterFace { get; set; }
        public FaceInfo LeftFace { get; set; }
        public FaceInfo RightFace { get; set; }
        public XYZ InsertionPoint { get; set; }
        public XYZ InsertionPointOp { get; set; }
        public XYZ DepthPoint { get; set; }
        public XYZ DepthPointOp { get; set; }
        public Curve LeftSideCenterFaceCurve { get; set; }
        public Curve RightSideCenterFaceCurve { get; set; }
        public Curve LeftSideCenterFaceCurveOnCutPosition { get; set; }
        public Curve RightSideCenterFaceCurveOnCutPosition { get; set; }
        public Line TopSideCenterFaceCurve { get; set; }
        public Line BottomSideCenterFaceCurve { get; set; }
        public XYZ AngleDir { get; set; }
        public XYZ CenterFaceNormal { get; set; }
        public Curve CenterFaceCenterWidthCurve { get; set; }
        public List<ICut> JoinedCuts { get; set; } = new List<ICut>();

        public ICut AlternativeCut { get; set; }

        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public VectorDirection Orientation { get; set; } = VectorDirection.Depth;
        private CutType _type = CutType.Undifiend;
        private CutPosition _position = CutPosition.None;

        public SeatCut(CutInfo cutInfo)
        {
            CutData = cutInfo;
        }

        public bool Recalculated { get; set; }

        public override string ToString() => this.CutData.Type.ToString();

        public virtual bool AreEqual(ICut other)
        {
            if (other is SeatCut)
            {
                SeatCut oth = other as SeatCut;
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
                    (this.RotationAngle.IsDoublesEqual(oth.RotationAngle)); 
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
