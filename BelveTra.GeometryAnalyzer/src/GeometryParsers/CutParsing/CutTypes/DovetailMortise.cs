/*
 * Holds the parameters of one dovetail mortise cut as plain settable properties. There is no
 * constructor, so callers fill it through an object initializer or setters, including CutData.
 * Type keeps its own backing field and only mirrors writes into CutData. AreEqual compares
 * position, type, the SplinterFree and ReferenceEdge fields, and most numeric parameters within
 * DoubleUtilities tolerance. Equals and GetHashCode use only the GUID.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using FT = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>>;
using FEL = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Element>, System.Collections.Generic.List<Autodesk.Revit.DB.Element>>;
using static BelveTra.Utilities.DoubleUtilities;
using FI = BelveTra.GeometryAnalyzer.Models.FaceInfo;
using FIL = System.Collections.Generic.List<BelveTra.GeometryAnalyzer.Models.FaceInfo>;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities.Extensions;
using static BelveTra.Utilities.Extensions.DoubleExtensionMethods;

using BelveTra.Repository;

using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.ValueObjects;


namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class DovetailMortise : ICut
    {
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public CutInfo CutData { get; set; }

        /// <summary>
        /// Backing field that keeps Type readable even while CutData is null. It starts as
        /// DovetailMortise.
        /// </summary>
        CutType _type = CutType.DovetailMortise;
        public CutType Type
        {
            get => _type;
            // The setter writes both the field and CutData.Type. CutData must be assigned before
            // Type is set, or the assignment throws a NullReferenceException.
            set { _type = value; CutData.Type = value; }
        }

        #region specific cut data
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double DistanceFromReferenceSide { get; set; }

        public double CrossMeas { get; set; }
        public double CrossMeas2 { get; set; }

        public double Angle { get; set; }
        public double Bevel { get; set; }
        public double Rotation { get; set; }
        public double Offset { get; set; }
        public double OffsetEnd { get; set; }

        public double CutLength { get; set; }
        public double CutWidth { get; set; }
        public double Cone { get; set; }
        public double FlankAngle { get; set; }

        public double AddDepth { get; set; }
        public double CutDepth { get; set; }
        public double MiddlePlane { get; set; }

        public VectorDirection Orientation { get; set; } = VectorDirection.Undefined;
        public CutPosition Position { get; set; } = CutPosition.None;
        public TenonShape Shape { get; set; } = TenonShape.Round;
        /// <summary>
        /// A string flag compared with == in AreEqual, which is ordinal and case-sensitive, so "No"
        /// and "no" differ.
        /// </summary>
        public string SplinterFree = "No";
        public ReferenceEnumerationType ReferenceEdge = ReferenceEnumerationType.Qmin;

        #endregion
        public override string ToString()
        {
            return Type.ToString();
        }
        /// <summary>
        /// Returns false for null or another cut type. Orientation, Shape,
        /// DistanceFromReferenceSide, OffsetEnd and FlankAngle are not compared, so cuts that
        /// differ only in those count as equal.
        /// </summary>
        public bool AreEqual(ICut other)
        {
            if (other is DovetailMortise d)
                return
                    Position == d.Position &&
                    Type == d.Type &&
                    SplinterFree == d.SplinterFree &&
                    ReferenceEdge == d.ReferenceEdge &&
    
                    DoubleUtilities.IsDoublesEqual(DistanceFromStart1, d.DistanceFromStart1) &&
                    DoubleUtilities.IsDoublesEqual(DistanceFromEnd1, d.DistanceFromEnd1) &&
    
                    DoubleUtilities.IsDoublesEqual(CrossMeas, d.CrossMeas) &&
                    DoubleUtilities.IsDoublesEqual(CrossMeas2, d.CrossMeas2) &&
    
                    DoubleUtilities.IsDoublesEqual(Angle, d.Angle) &&
                    DoubleUtilities.IsDoublesEqual(Bevel, d.Bevel) &&
                    DoubleUtilities.IsDoublesEqual(Rotation, d.Rotation) &&
                    DoubleUtilities.IsDoublesEqual(Offset, d.Offset) &&
    
                    DoubleUtilities.IsDoublesEqual(CutLength, d.CutLength) &&
                    DoubleUtilities.IsDoublesEqual(CutWidth, d.CutWidth) &&
                    DoubleUtilities.IsDoublesEqual(Cone, d.Cone) &&
                    DoubleUtilities.IsDoublesEqual(AddDepth, d.AddDepth) &&
                    DoubleUtilities.IsDoublesEqual(CutDepth, d.CutDepth) &&
                    DoubleUtilities.IsDoublesEqual(MiddlePlane, d.MiddlePlane);
            return false;
        }
        /// <summary>
        /// Identity by GUID only; AreEqual is the value comparison.
        /// </summary>
        public bool Equals(ICut other)
        {
            return GUID == other?.GUID;
        }

        public override int GetHashCode()
        {
            return GUID.GetHashCode();
        }

        public override bool Equals(object obj) => Equals(obj as ICut);
    }
}
