/*
 * Holds the parameters of an arched profile contour cut, such as the arch count, depths, radii,
 * heels and pitch. There is no explicit constructor, so CutData stays null until it is assigned.
 * Position and Orientation are stored on the object itself rather than in CutData. AreEqual
 * compares the geometry within tolerance, while Equals and GetHashCode compare GUIDs.
 */
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class ProfileArchCotour : ICut, IEquatable<ICut>
    {
        public CutInfo CutData { get; set; }
        /// <summary>
        /// The getter always returns ProfileArchCotour whatever was assigned. The setter writes to
        /// CutData and throws if CutData is null.
        /// </summary>
        public CutType Type { get => CutType.ProfileArchCotour; set => CutData.Type = value; }
        public XYZ Point { get; set; }
        public string StartArch { get; set; }
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double DistanceFromReferenceSide { get; set; }
        public int NumberArches { get; set; }
        public double Depth { get; set; }
        public double StartingDepth { get; set; }
        public double EndDepth { get; set; }
        public double Radius1 { get; set; }
        public double Radius2 { get; set; }
        public double BeginHeel { get; set; }
        public double EndHeel { get; set; }
        public double OffsetDepth { get; set; }
        public double ContourLegth { get; set; }
        public double MiddleStep { get; set; }
        public double Pitch { get; set; }

        /// <summary>
        /// Because this goes through Type rather than CutData, it works even when CutData is null.
        /// </summary>
        public override string ToString() => this.Type.ToString();

        public bool AreEqual(ICut other)
        {
            if (other is ProfileArchCotour)
            {
                ProfileArchCotour oth = other as ProfileArchCotour;
                // StartArch uses string equality and NumberArches uses exact integer equality,
                // while the point uses a 0.0001 tolerance. Depth, Radius1, Radius2 and
                // DistanceFromReferenceSide do not take part in the comparison.
                bool result =
                    this.Position == oth.Position &&
                    this.Type == oth.Type &&
                    this.Orientation == oth.Orientation &&
                    this.StartArch == oth.StartArch &&
                    this.NumberArches == oth.NumberArches &&
                    this.Point.IsTwoPointsEqualByDoubleComparison(oth.Point, 0.0001) &&
                    this.DistanceFromStart1.IsDoublesEqual(oth.DistanceFromStart1) &&
                    this.DistanceFromEnd1.IsDoublesEqual(oth.DistanceFromEnd1) &&
                    this.StartingDepth.IsDoublesEqual(oth.StartingDepth) &&
                    this.EndDepth.IsDoublesEqual(oth.EndDepth) &&
                    this.BeginHeel.IsDoublesEqual(oth.BeginHeel) &&
                    this.EndHeel.IsDoublesEqual(oth.EndHeel) &&
                    this.OffsetDepth.IsDoublesEqual(oth.OffsetDepth) &&
                    this.ContourLegth.IsDoublesEqual(oth.ContourLegth) &&
                    this.MiddleStep.IsDoublesEqual(oth.MiddleStep) &&
                    this.Pitch.IsDoublesEqual(oth.Pitch);


                return result;
            }
            return false;
        }
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        /// <summary>
        /// Position is stored locally and starts as None, so it is not linked to CutData.Position.
        /// </summary>
        public CutPosition Position { get; set; } = CutPosition.None;
        public bool Equals(ICut other) => this.GUID == other?.GUID;
        public override int GetHashCode() => this.GUID.GetHashCode();
        public override bool Equals(object obj) => this.Equals(obj as ICut);
        /// <summary>
        /// Orientation is a public field rather than a property, starts as Width, and is part of
        /// the AreEqual comparison.
        /// </summary>
        public VectorDirection Orientation = VectorDirection.Width;
    }
}
