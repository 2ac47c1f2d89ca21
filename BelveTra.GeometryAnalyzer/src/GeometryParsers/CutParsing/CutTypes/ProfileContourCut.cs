/*
 * Describes a profile or contour cut by its profile curves, its planes for the X, Y and Z
 * distances, a depth, a through flag and a tool-side orientation, plus distances from start, end
 * and reference side. Type forwards to a CutInfo that no constructor sets, so CutData must be
 * assigned before Type is read or written. AreEqual is a light check of a few values, and Equals
 * is GUID identity.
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

using BelveTra.Repository;

using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.ValueObjects;
using static BelveTra.Utilities.Extensions.DoubleExtensionMethods;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class ProfileContourCut : ICut
    {
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public CutInfo CutData { get; set; }
        public BoundingPlanes BP;

        /// <summary>
        /// Forwards to CutData, so access throws while CutData is null.
        /// </summary>
        public CutType Type
        {
            get => CutData.Type;
            set => CutData.Type = value;
        }

        #region specific cut data
        public double DistanceFromStart1 { get; set; }
        public double DistanceFromEnd1 { get; set; }
        public double DistanceFromReferenceSide { get; set; }

        public List<Curve> ProfileCurves { get; set; }
        public Plane XDistancePlane { get; set; }
        public Plane YDistancePlane { get; set; }
        public Plane ZDistancePlane { get; set; }

        public double CutDepth { get; set; }
        public bool GoesThrough { get; set; }
        public VectorDirection ToolSideOrientation { get; set; }

        public CutPosition Position { get; set; } = CutPosition.None;
        #endregion
        public override string ToString()
        {
            return Type.ToString();
        }
        /// <summary>
        /// Matches position, type, the number of profile curves and the three distances through
        /// DoubleExtensionMethods.IsDoubleEqual. The curves themselves are not compared, so two
        /// contours with the same curve count and distances count as equal.
        /// </summary>
        public bool AreEqual(ICut other)
        {
            // Any exception inside is swallowed and the method falls through to return false. A
            // null ProfileCurves on either side is one such case.
            try
            {
                if (other is ProfileContourCut other3d)
                    return
                        Position == other3d.Position &&
                        Type == other3d.Type &&
  
                        ProfileCurves.Count == other3d.ProfileCurves.Count &&
                        DoubleExtensionMethods.IsDoubleEqual(DistanceFromStart1, other3d.DistanceFromStart1) &&
                        DoubleExtensionMethods.IsDoubleEqual(DistanceFromEnd1, other3d.DistanceFromEnd1) &&
                        DoubleExtensionMethods.IsDoubleEqual(DistanceFromReferenceSide, other3d.DistanceFromReferenceSide);
  
            }
            catch
            {
            }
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
