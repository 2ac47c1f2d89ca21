/*
 * Holds a simple scarf joint's point, distances, length, angle, two depths, orientation and two
 * drilling diameters. Type always reads as SimpleScarf, identity goes by GUID, and AreEqual
 * compares the parameters.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using System;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes {
    public class SimpleScarf : ICut {
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public CutInfo CutData { get; set; }
        /// <summary>
        /// Whatever is assigned, the getter returns SimpleScarf. The setter only reaches
        /// CutData.Type and throws NullReferenceException while CutData is null, as it is unless
        /// other code sets it.
        /// </summary>
        public CutType Type { get { return CutType.SimpleScarf; } set { CutData.Type = value; } }
        public CutPosition Position { get; set; } = CutPosition.None;
        public XYZ Point { get; set; }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double DistanceFromReferenceSide { get; set; }
        public double Length { get; set; }
        public double Angle { get; set; }
        public double DepthAtReferenceEdge { get; set; }
        public double DepthAtOpositeReferenceSide { get; set; }
        /// <summary>
        /// A public field defaulting to reverse, compared directly in AreEqual.
        /// </summary>
        public VectorDirection Orientation = VectorDirection.reverse;
        public double DrillingDiameter1 { get; set; }
        public double DrillingDiameter2 { get; set; }

        public override string ToString() {
            return Type.ToString();
        }

        /// <summary>
        /// Points match within 0.0001, and Length and DistanceFromReferenceSide are left out, so
        /// two scarves differing only in length count as equal.
        /// </summary>
        public bool AreEqual(ICut other) {
            if(other is SimpleScarf s) {
                return (Position == s.Position) &&
                    Type == s.Type &&
                    Orientation == s.Orientation &&
                    Point.IsTwoPointsEqualByDoubleComparison(s.Point, 0.0001) &&
                    DistanceFromStart1.IsDoublesEqual(s.DistanceFromStart1) &&
                    DistanceFromEnd1.IsDoublesEqual(s.DistanceFromEnd1) &&
                    Angle.IsDoublesEqual(s.Angle) &&
                    DepthAtReferenceEdge.IsDoublesEqual(s.DepthAtReferenceEdge) &&
                    DepthAtOpositeReferenceSide.IsDoublesEqual(s.DepthAtOpositeReferenceSide) &&
                    DrillingDiameter1.IsDoublesEqual(s.DrillingDiameter1) &&
                    DrillingDiameter2.IsDoublesEqual(s.DrillingDiameter2);
            } else return false;
        }

        #region [Equals]
        public bool Equals(ICut other) {
            return (GUID == other?.GUID);
        }

        public override int GetHashCode() {
            return GUID.GetHashCode();
        }

        public override bool Equals(object obj) {
            return Equals(obj as ICut);
        }
        #endregion
    }
}
