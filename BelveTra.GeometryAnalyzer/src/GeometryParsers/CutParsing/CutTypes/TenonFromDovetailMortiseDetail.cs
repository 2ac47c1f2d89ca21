/*
 * Holds the tenon side of a dovetail joint. It carries the base-cut values declared by
 * IDovetailTenonBaseCut, plus a position and an orientation that defaults to ZAxis. Type always
 * reports DovetailMortiseTenon whatever is assigned, and assignments only reach CutData. AreEqual
 * compares the tenon's values with tolerance, while Equals and GetHashCode compare the GUID.
 */
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.ElementExtentions;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using FT = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>, System.Collections.Generic.List<Autodesk.Revit.DB.Edge>>;
using FEL = System.Tuple<Autodesk.Revit.DB.Face, System.Collections.Generic.List<Autodesk.Revit.DB.Element>, System.Collections.Generic.List<Autodesk.Revit.DB.Element>>;
using static BelveTra.Utilities.DoubleUtilities;

using FI = BelveTra.GeometryAnalyzer.Models.FaceInfo;
using FIL = System.Collections.Generic.List<BelveTra.GeometryAnalyzer.Models.FaceInfo>;
using BelveTra.Repository;
 

using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class TenonFromDovetailMortiseDetail : ICut, IDovetailTenonBaseCut
    {
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public CutInfo CutData { get; set; }
        public CutType Type
        {
            // The getter returns a constant and ignores CutData, so Type is readable even without
            // CutData. In AreEqual the Type test therefore passes for any two instances.
            get => CutType.DovetailMortiseTenon ;
            // Writing needs CutData to be set. The written value is visible only through
            // CutData.Type, never through Type.
            set { CutData.Type = value; }
        }

        #region specific cut data

        #region IDovetailTenonBaseCut Implementation
        /// <summary>
        /// Point is compared in AreEqual with a 0.0001 tolerance; PointOposite is not compared.
        /// </summary>
        public XYZ Point { get; set; }
        public XYZ PointOposite { get; set; }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double CrossMeas { get; set; }
        public double Angle { get; set; }
        public double Bevel { get; set; }
        public double Rotation { get; set; }
        public double Offset { get; set; }
        public double CutLength { get; set; }
        public double Width { get; set; }
        public double Cone { get; set; }
        public double Depth { get; set; }
        public double MiddlePlane { get; set; }
        #endregion IDovetailTenonBaseCut Implementation

        public CutPosition Position { get; set; } = CutPosition.None;
        public VectorDirection Orientation { get; set; } = VectorDirection.ZAxis;


        #endregion
        public override string ToString()
        {
            return Type.ToString();
        }
        /// <summary>
        /// Returns false for null or a different cut type. Otherwise it compares position,
        /// orientation, Point and all twelve doubles of the interface region within DoubleUtilities
        /// tolerance.
        /// </summary>
        public bool AreEqual(ICut other)
        {
            if (other is TenonFromDovetailMortiseDetail d)
                return
                    Position == d.Position &&
                    Type == d.Type &&
                    Orientation == d.Orientation &&
                    PointUtils.IsTwoPointsEqualByDoubleComparison(Point, d.Point, 0.0001) &&
                    DoubleUtilities.IsDoublesEqual(DistanceFromStart1, d.DistanceFromStart1) &&
                    DoubleUtilities.IsDoublesEqual(DistanceFromEnd1, d.DistanceFromEnd1) &&
                    DoubleUtilities.IsDoublesEqual(CrossMeas, d.CrossMeas) &&
                    DoubleUtilities.IsDoublesEqual(Angle, d.Angle) &&
                    DoubleUtilities.IsDoublesEqual(Bevel, d.Bevel) &&
                    DoubleUtilities.IsDoublesEqual(Rotation, d.Rotation) &&
                    DoubleUtilities.IsDoublesEqual(Offset, d.Offset) &&
                    DoubleUtilities.IsDoublesEqual(CutLength, d.CutLength) &&
                    DoubleUtilities.IsDoublesEqual(Width, d.Width) &&
                    DoubleUtilities.IsDoublesEqual(Cone, d.Cone) &&
                    DoubleUtilities.IsDoublesEqual(Depth, d.Depth) &&
                    DoubleUtilities.IsDoublesEqual(MiddlePlane, d.MiddlePlane);
            return false;
        }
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
