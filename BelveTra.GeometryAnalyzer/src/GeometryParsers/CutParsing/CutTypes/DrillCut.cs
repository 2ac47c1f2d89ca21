/*
 * Describes a drilling: insertion and depth points, diameter, countersink settings, depth, cross
 * measures, angle and bevel, plus optional planes, direction and axis set by other code. Type and
 * Position live in CutData when one is attached and fall back to private fields otherwise. Equals
 * and GetHashCode go by GUID, while AreEqual goes by Position and the numeric parameters.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using System;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes {
    public class DrillCut : ICut {
        private CutType _type = CutType.Undifiend;
        private CutPosition _position = CutPosition.None;

        public Autodesk.Revit.DB.XYZ InsertionPoint { get; set; }
        public Autodesk.Revit.DB.XYZ DepthPoint { get; set; }
        public string GUID { get; set; } = Guid.NewGuid().ToString();

        public CutInfo CutData { get; set; }

        /// <summary>
        /// The setter writes to CutData, if present, and to the field, but the getter prefers
        /// CutData. So if Type is set while CutData is null and a CutData is attached later, the
        /// getter returns that CutInfo's type instead. Position follows the same rule.
        /// </summary>
        public CutType Type { get => CutData is null ? _type : CutData.Type; set { if (CutData != null) CutData.Type = value; _type = value; } }

        public Plane CutPositionPlane { get; set; }
        public Plane crossMeasPlane1 { get; set; }
        public Plane crossMeasPlane2 { get; set; }
        public CutPosition Position { get => CutData is null ? _position : CutData.Position; set { if (CutData != null) CutData.Position = value; _position = value; } }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double Diameter { get; set; }
        public double Radius { get; set; }
        /// <summary>
        /// The defaults are the strings "Without countersink" and "no", and neither string is
        /// compared in AreEqual.
        /// </summary>
        public string CountersinkDepthType { get; set; } = "Without countersink";
        public double CountersinkDepth { get; set; }
        public double CountersinkDiam { get; set; }
        public double Depth { get; set; }
        public double CrossMeas1 { get; set; }
        public double CrossMeas2 { get; set; }
        public string SplinterFree { get; set; } = "no";
        public double Angle { get; set; }
        public double Bevel { get; set; }
        public XYZ DepthDirection { get; set; }
        public Curve Axis { get; set; }
        public override string ToString() {
            return Type.ToString();
        }

        /// <summary>
        /// Only Position and the numeric values enter the comparison; Type, Radius, the points,
        /// planes, direction and axis are ignored. Drills at different insertion points with
        /// matching distances and sizes therefore count as equal.
        /// </summary>
        public bool AreEqual(ICut other) {
            if(other is DrillCut drillCut) {
                return Position == drillCut.Position &&
                    DistanceFromStart1.IsDoublesEqual(drillCut.DistanceFromStart1) &&
                    DistanceFromEnd1.IsDoublesEqual(drillCut.DistanceFromEnd1) &&
                       CrossMeas1.IsDoublesEqual(drillCut.CrossMeas1) &&
                       Angle.IsDoublesEqual(drillCut.Angle) &&
                       Bevel.IsDoublesEqual(drillCut.Bevel) &&
                       Diameter.IsDoublesEqual(drillCut.Diameter) &&
                       CountersinkDepth.IsDoublesEqual(drillCut.CountersinkDepth) &&
                       CountersinkDiam.IsDoublesEqual(drillCut.CountersinkDiam) &&
                       Depth.IsDoublesEqual(drillCut.Depth) &&
                       CrossMeas1.IsDoublesEqual(drillCut.CrossMeas1) &&
                       CrossMeas2.IsDoublesEqual(drillCut.CrossMeas2);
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
