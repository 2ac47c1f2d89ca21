/*
 * Describes a simple bird's mouth cut. Its type, faces and position live in a CutInfo, while the
 * planes, faces, vectors and measured dimensions are plain properties filled in by other code. Two
 * kinds of equality sit side by side: Equals and GetHashCode treat cuts as the same only when
 * their GUID strings match, and AreEqual compares the measured parameters within tolerance. The
 * constructor must receive a non-null CutInfo, because the forwarding properties dereference it on
 * every access.
 */
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Models;
using System;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using Autodesk.Revit.DB;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes {
    public class BirdMouthSimple : ICut {
        /// <summary>
        /// Each instance gets a fresh GUID, which is the identity used by Equals and GetHashCode;
        /// reassigning it while the object sits in a hash-based collection leaves it filed under
        /// the old hash.
        /// </summary>
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public CutInfo CutData { get; set; }
        #region [CutInfo properties]
        /// <summary>
        /// Type, CutFaces and Position read and write through CutData, so cut objects sharing one
        /// CutInfo see each other's changes, and a null CutData throws NullReferenceException here.
        /// </summary>
        public CutType Type {
            get {
                return CutData.Type;
            }
            set {
                CutData.Type = value;
            }
        }
        public List<FaceInfo> CutFaces {
            get {
                return CutData.CutFaces;
            }
            set {
                CutData.CutFaces = value;
            }
        }
        public CutPosition Position {
            get {
                return CutData.Position;
            }
            set {
                CutData.Position = value;
            }
        }
        #endregion
        public Plane CutPositionPlane { get; set; }
        public Plane LeftSidePlane { get; set; }
        public Plane RightSidePlane { get; set; }
        public FaceInfo StartFace { get; set; }
        public FaceInfo EndFace { get; set; }
        public Curve ConnectionCurve { get; set; }
        public XYZ StartFaceVectorFromConnection { get; set; }
        public XYZ EndFaceVectorFromConnection { get; set; }
        public XYZ StartFaceVectorFromCutPlane { get; set; }
        public XYZ EndFaceVectorFromCutPlane { get; set; }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double Bevel { get; set; }
        public double Inclination1 { get; set; }
        public double Inclination2 { get; set; }
        public double CutWidth { get; set; }
        public double CutLenght { get; set; }
        public double DepthOfConnectionEdgeToCutPositionSide { get; set; }
        public double CutCenterDistanceFromRightSide { get; set; }

        public BirdMouthSimple(CutInfo cutInfo) {
            CutData = cutInfo;
        }
        public override string ToString() {
            return CutData.Type.ToString();
        }
        /// <summary>
        /// Only Position, Type and the numeric dimensions are compared, while planes, faces,
        /// direction vectors and the connection curve are ignored. Two cuts at different locations
        /// with identical dimensions therefore count as equal, and any other ICut type gives false.
        /// </summary>
        public bool AreEqual(ICut other) {
            if(other is BirdMouthSimple b) {
                return b.Position == Position &&
                       b.Type == Type &&
                       b.DistanceFromStart1.IsDoublesEqual(DistanceFromStart1) &&
                       b.DistanceFromEnd1.IsDoublesEqual(DistanceFromEnd1) &&
                       b.Bevel.IsDoublesEqual(Bevel) &&
                       b.Inclination1.IsDoublesEqual(Inclination1) &&
                       b.Inclination2.IsDoublesEqual(Inclination2) &&
                       b.CutWidth.IsDoublesEqual(CutWidth) &&
                       b.CutLenght.IsDoublesEqual(CutLenght) &&
                       b.DepthOfConnectionEdgeToCutPositionSide.IsDoublesEqual(DepthOfConnectionEdgeToCutPositionSide) &&
                       b.CutCenterDistanceFromRightSide.IsDoublesEqual(CutCenterDistanceFromRightSide);
            } else return false;
        }

        #region [Equals]
        public bool Equals(ICut other) {
            return (GUID == other?.GUID);
        }

        public override int GetHashCode() {
            return GUID.GetHashCode();
        }

        /// <summary>
        /// A non-ICut argument becomes null through the as cast, and Equals(ICut) then compares
        /// GUID with null, giving false.
        /// </summary>
        public override bool Equals(object obj) {
            return Equals(obj as ICut);
        }
        #endregion
    }
}
