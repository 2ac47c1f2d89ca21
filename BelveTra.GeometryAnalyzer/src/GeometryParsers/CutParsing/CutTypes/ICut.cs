/*
 * Declares a parsed cut, with its guid, cut data, type, distances from start and end, and
 * position, and with equality through both IEquatable and an AreEqual method. Also declares a
 * tenon shape enum and a dovetail-tenon contract that holds a point, its opposite point and an
 * orientation.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.Enums;
using System;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public enum TenonShape
    {
        Undifiend,
        Round,
        Rounded,
        CornerRadius,
        Square
    }
    public interface ICut: IEquatable<ICut>
    {
        string GUID { get; set; }
        CutInfo CutData { get; set; }
        CutType Type { get; set; }
        double DistanceFromStart1 { get; set; }
        double DistanceFromEnd1 { get; set; }
        CutPosition Position { get; set; }
        bool AreEqual(ICut other);
    }

    public interface IDovetailTenonBaseCut
    {
        XYZ Point { get; set; }
        XYZ PointOposite { get; set; }
        /// <summary>
        /// Orientation of point on edge.
        /// </summary>
        VectorDirection Orientation { get; set; }

    }
}
