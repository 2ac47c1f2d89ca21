/*
 * Wraps a free contour cut given as a ProfileByVectors contour with a depth, position and side
 * planes, and the usual distances and position. Parameter equality compares the contour loops,
 * while identity goes by GUID.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using System;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes {
    /// <summary>
    /// free cut as a range of profiles by FreeFormCut or Extrustions
    /// </summary>
    public class FreeContourCut : ICut {
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public CutInfo CutData { get; set; }
        /// <summary>
        /// Type is a standalone property and is neither copied to nor read from CutData.
        /// </summary>
        public CutType Type { get; set; }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }

        public CutPosition Position { get; set; }

        public ProfileByVectors ProfileContour { get; set; }
        public Plane CutPositionPlane { get; set; }
        public Plane RightSidePlane { get; set; }
        public Plane LeftSidePlane { get; set; }
        public double CutDepth { get; set; }
        public FreeContourCut(CutInfo cutInfo) {
            CutData = cutInfo;
        }
        /// <summary>
        /// ProfileContour is dereferenced on both sides, so a cut without a contour throws
        /// NullReferenceException instead of returning false. Type and the planes are not compared.
        /// </summary>
        public bool AreEqual(ICut other) {
            if(other is FreeContourCut freeContour) {
                return (Position == freeContour.Position) &&
                    DistanceFromStart1.IsDoublesEqual(freeContour.DistanceFromStart1) &&
                    DistanceFromEnd1.IsDoublesEqual(freeContour.DistanceFromEnd1) &&
                    CutDepth.IsDoublesEqual(freeContour.CutDepth) &&
                    ProfileContour.ContourLoop.AreEqual(freeContour.ProfileContour.ContourLoop);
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
