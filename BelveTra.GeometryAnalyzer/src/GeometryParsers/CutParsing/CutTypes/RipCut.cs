/*
 * Holds a rip cut's distances, reference-side distance, angle, depth and three planes, plus an
 * optional AlternativeCut pointing to another ICut. The constructor stores the given CutInfo,
 * while Type starts as Undifiend and is independent of it.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using System;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes {
    public class RipCut : ICut {
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public CutInfo CutData { get; set; }
        public CutType Type { get; set; } = CutType.Undifiend;
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public CutPosition Position { get; set; }
        public double DistanceFromReferenceSide { get; set; }
        public double Angle { get; set; }
        public double Depth { get; set; }
        public Plane CutPositionPlane { get; set; }
        public Plane ReferenceSidePlane { get; set; }
        public Plane CutDatumPlane { get; set; }
        /// <summary>
        /// AlternativeCut plays no part in AreEqual or Equals, so two rip cuts with different
        /// alternatives still compare equal when their other parameters match.
        /// </summary>
        public ICut AlternativeCut { get; set; }

        public override string ToString() {
            return Type.ToString();
        }

        public RipCut(CutInfo cutInfo) {
            CutData = cutInfo;
        }

        /// <summary>
        /// Compares position, type and the five numeric parameters; the planes play no part.
        /// </summary>
        public bool AreEqual(ICut other) {
            if(other is RipCut s) {
                return (Position == s.Position) &&
                    Type == s.Type &&
                    DistanceFromStart1.IsDoublesEqual(s.DistanceFromStart1) &&
                    DistanceFromEnd1.IsDoublesEqual(s.DistanceFromEnd1) &&
                    DistanceFromReferenceSide.IsDoublesEqual(s.DistanceFromReferenceSide) &&
                    Depth.IsDoublesEqual(s.Depth) &&
                    Angle.IsDoublesEqual(s.Angle);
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
