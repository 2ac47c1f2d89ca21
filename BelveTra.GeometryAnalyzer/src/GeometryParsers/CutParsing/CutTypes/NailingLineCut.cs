/*
 * Describes a nailing line between a start point and an end point, with its curve, plane and
 * distances. Type defaults to NailingLine and, like Position, is kept in private fields; CutData
 * is stored but never read here.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using System;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes {
    public class NailingLineCut : ICut {
        private CutType _type = CutType.NailingLine;
        private CutPosition _position = CutPosition.None;
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public Models.CutInfo CutData { get; set; }
        public CutType Type { get => _type; set => _type = value; }
        public CutPosition Position { get => _position; set => _position = value; }
        public XYZ StartP { get; set; }
        public XYZ EndP { get; set; }
        public Plane CutPositionPlane { get; set; }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public Curve NailingCurve { get; set; }
        public override string ToString() {
            return Type.ToString();
        }

        /// <summary>
        /// Because of the null-conditional calls, a null StartP or EndP on this cut makes the
        /// result false. For example, a null StartP gives null == true, which is false, so two cuts
        /// that both lack endpoints are never AreEqual. Planes and the nailing curve are not
        /// compared.
        /// </summary>
        public bool AreEqual(ICut other) {
            if(other is NailingLineCut nailingLineCut) {
                return Position == nailingLineCut.Position &&
                       Type == nailingLineCut.Type &&
                       Position == nailingLineCut.Position &&
                       DistanceFromStart1.IsDoublesEqual(nailingLineCut.DistanceFromStart1) &&
                       DistanceFromEnd1.IsDoublesEqual(nailingLineCut.DistanceFromEnd1) &&
                       (StartP?.AreEqual(nailingLineCut.StartP) == true) &&
                       (EndP?.AreEqual(nailingLineCut.EndP) == true);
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
