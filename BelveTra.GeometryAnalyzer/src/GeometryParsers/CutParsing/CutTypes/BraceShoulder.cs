/*
 * Holds the parameters of a brace shoulder cut (a point, distances, an angle and two depths) as
 * settable properties, with no computation beyond comparison. Identity goes by GUID through Equals
 * and GetHashCode, while AreEqual compares position, orientation, point and dimensions.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using System;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes {
    public class BraceShoulder : ICut {
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public CutInfo CutData { get; set; }
        /// <summary>
        /// The getter always returns BraceShoulder, whatever is assigned. The setter only writes
        /// CutData.Type and throws NullReferenceException when CutData is unset, which is its
        /// default because no constructor sets it.
        /// </summary>
        public CutType Type { get { return CutType.BraceShoulder; } set { CutData.Type = value; } }
        public CutPosition Position { get; set; } = CutPosition.None;
        public XYZ Point { get; set; }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double DistanceFromReferenceSide { get; set; }
        public double Angle { get; set; }
        /// <summary>
        /// Orientation is a public field, not a property, and defaults to reverse.
        /// </summary>
        public VectorDirection Orientation = VectorDirection.reverse;
        public double Depth1 { get; set; }
        public double Depth2 { get; set; }
        public bool SplinterFree { get; set; }

        public override string ToString() {
            return Type.ToString();
        }

        /// <summary>
        /// Points match within 0.0001 through the extension call, and DistanceFromReferenceSide is
        /// not part of the comparison.
        /// </summary>
        public bool AreEqual(ICut other) {
            if(other is BraceShoulder brShld) {
                return (Position == brShld.Position) &&
                    Type == brShld.Type &&
                    Orientation == brShld.Orientation &&
                    Point.IsTwoPointsEqualByDoubleComparison(brShld.Point, 0.0001) &&
                    DistanceFromStart1.IsDoublesEqual(brShld.DistanceFromStart1) &&
                    DistanceFromEnd1.IsDoublesEqual(brShld.DistanceFromEnd1) &&
                    Angle.IsDoublesEqual(brShld.Angle) &&
                    Depth1.IsDoublesEqual(brShld.Depth1) &&
                    Depth2.IsDoublesEqual(brShld.Depth2) &&
                    SplinterFree == brShld.SplinterFree;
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
