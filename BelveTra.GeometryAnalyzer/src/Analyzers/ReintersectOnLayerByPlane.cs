/*
 * Cuts a host element's smallest solid with a layer plane and takes the smallest planar face
 * pointing along the plane normal from what remains. It then matches that face's edges against the
 * layer's profile curves. For each matched curve it records the slope and normal of the face on
 * the other side of the edge, stored as keyed settings on a CurveAndParameters entry. FindByCurve
 * later looks entries up, first by exact curve match and then by the nearest parallel curve.
 * Exceptions along the way are swallowed and yield null or a partly filled result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Extensions;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.Analyzers
{
    /// <summary>
    /// Copies the three coordinates into public fields, and GetXYZ builds a new XYZ from them, so
    /// the normal is kept in the settings dictionary as a plain object.
    /// </summary>
    public class SerializableXYZ
    {
        public double X;
        public double Y;
        public double Z;

        public SerializableXYZ()
        {
        }

        public SerializableXYZ(XYZ xyz)
        {
            X = xyz.X;
            Y = xyz.Y;
            Z = xyz.Z;
        }

        public XYZ GetXYZ()
        {
            return new XYZ(X, Y, Z);
        }
    }

    public class ReintersectOnLayerByPlane
    {
        public Face CutWithPlaneGetTopFace(Element hostObject, Plane currentLayerPlane)
        {
            try
            {
                // Only the solid with the smallest volume is used; if there are no solids,
                // FirstOrDefault gives null and the method returns null.
                var solid = SolidUtilities.GetSolids(hostObject).OrderBy(x => x.Volume)
                    .FirstOrDefault();
                if (solid != null)
                {
                    // Negating the normal keeps the part of the solid on the side opposite the
                    // layer normal, so the cut face lies in the layer plane and points along the
                    // original normal.
                    var cutSolid =
                        BooleanOperationsUtils.CutWithHalfSpace(solid,
                            Plane.CreateByNormalAndOrigin(currentLayerPlane.Normal.Negate(),
                                currentLayerPlane.Origin));
                    // Among planar faces facing along the layer normal, the smallest by area is
                    // returned; any exception thrown here ends in the catch and a null result.
                    if (cutSolid != null)
                        return FaceUtils
                            .FindPlannarFacesByDirection(currentLayerPlane.Normal, Transform.Identity,
                                FaceUtils.GetFacesAll(cutSolid)).OrderBy(face => face.Area).FirstOrDefault();
                }
            }
            catch
            {
            }

            return null;
        }


        public ProfileEdgeCurvesWithSlopedFaceInfo SetProfileModelEdgeSlopes(Element directHost,
            Plane currentLayerFrame,
            ProfileCurveModel profileInCurrentLayer)
        {
            var result = new ProfileEdgeCurvesWithSlopedFaceInfo();
            try
            {
                var faceInCurrentLayer = CutWithPlaneGetTopFace(directHost, currentLayerFrame);
                if (faceInCurrentLayer != null)
                {
                    // Each edge's curve is computed once here and reused by all four Add calls
                    // below.
                    var edges = faceInCurrentLayer.GetEdges().Select(x => new EdgeAndCurve(x, x.AsCurve())).ToList();
                    // A curve present in more than one of these lists gets one entry per list, in
                    // this order.
                    Add(edges, faceInCurrentLayer, result, profileInCurrentLayer.BottomCurves);
                    Add(edges, faceInCurrentLayer, result, profileInCurrentLayer.TopCurves);
                    Add(edges, faceInCurrentLayer, result, profileInCurrentLayer.TopCurvesUnCut);
                    Add(edges, faceInCurrentLayer, result, profileInCurrentLayer.BottomCurvesUnCut);
                }
            }
            catch
            {
            }

            return result;
        }

        private static void Add(List<EdgeAndCurve> edges, Face faceInCurrentLayer,
            ProfileEdgeCurvesWithSlopedFaceInfo result, List<Curve> profileCurves)
        {
            foreach (var profileCurve in profileCurves)
            {
                // A match within 0.0001 in either direction counts, and the first matching edge
                // wins; profile curves with no matching edge get no entry.
                var edgeAndCurve =
                    edges.Find(x => x.Curve.IsCurvesEqualAnyDirection(profileCurve, 0.0001));
                if (edgeAndCurve != null)
                {
                    var face1 = edgeAndCurve.Edge.GetFace(0);
                    var face2 = edgeAndCurve.Edge.GetFace(1);
                    var faceInCurrentLayerNormal = faceInCurrentLayer.GetNormal();
                    // Starts with the edge's first face and switches to the second when the first
                    // shares the top face's normal, so the face across the edge from the top face
                    // is used.
                    var faceHasSameNormal = face1;
                    if (faceInCurrentLayerNormal.IsVectorsEqual(faceHasSameNormal.GetNormal()))
                        faceHasSameNormal = face2;
                    if (faceHasSameNormal != null)
                    {
                        var normal = faceHasSameNormal.GetNormal();
                        var sideWallNormal = faceInCurrentLayerNormal.CrossProduct(normal).Normalize();
                        try
                        {
                            // A failure while computing the slope skips only this curve, and the
                            // loop goes on with the rest.
                            var angle = faceInCurrentLayerNormal.GetMinSlopeWithSign(normal);
                            result.Add(profileCurve, angle, normal);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        public class ProfileEdgeCurvesWithSlopedFaceInfo
        {
            /// <summary>
            /// Entries are appended in match order and duplicates are not removed.
            /// </summary>
            private readonly List<CurveAndParameters> _profileWithSopedFaceInfo = new List<CurveAndParameters>();

            public void Add(Curve curve, double slopedFaceAngle, XYZ slopedFaceNormal)
            {
                var curveItem = new CurveAndParameters(curve);
                // Readers get these values back with GetSetting using the same keys, as double for
                // the angle and SerializableXYZ for the normal.
                curveItem.SetSetting("ThisProfileCurveJoinsToSlopedFaceAtAngle", slopedFaceAngle);
                curveItem.SetSetting("ThisProfileCurveJoinsToSlopedFaceWithNormal",
                    new SerializableXYZ(slopedFaceNormal));
                _profileWithSopedFaceInfo.Add(curveItem);
            }

            public CurveAndParameters FindByCurve(Curve curve)
            {
                CurveAndParameters result = null;
                try
                {
                    result = _profileWithSopedFaceInfo?.Find(x => x.Curve.IsCurvesEqual(curve, 0.0001));
                    if (result == null && (_profileWithSopedFaceInfo?.Any() ?? false))
                    {
                        // Fallback: among stored curves parallel within 0.01, the one whose
                        // midpoint is nearest the query curve's midpoint is returned, or null if
                        // none are parallel.
                        var parallel = _profileWithSopedFaceInfo.FindAll(x => x.Curve.AreParallel(curve, 0.01));
                        var testMidP = curve.GetMiddlePointOfCurve();
                        result = parallel.OrderBy(x => x.Curve.GetMiddlePointOfCurve().DistanceTo(testMidP))
                            .FirstOrDefault();
                    }
                }
                catch
                {
                }

                return result;
            }
        }

        public class CurveAndParameters
        {
            public Curve Curve;

            private Dictionary<string, object> _parameters = new Dictionary<string, object>();

            public CurveAndParameters(Curve curve)
            {
                Curve = curve;
            }

            /// <summary>
            /// Returns false with value left at default when the key is missing or the stored
            /// object is not a T, for example when the stored double angle is requested as int.
            /// </summary>
            public bool GetSetting<T>(string key, out T value)
            {
                value = default;

                if (HasSetting(key))
                    if (_parameters[key] is T variable)
                    {
                        value = variable;
                        return true;
                    }

                return false;
            }

            /// <summary>
            /// An existing key is overwritten, so each key holds only the last value set.
            /// </summary>
            public void SetSetting<T>(string key, T value)
            {
                if (HasSetting(key))
                    _parameters[key] = value;
                else
                    _parameters.Add(key, value);
            }

            /// <summary>
            /// Besides checking the key, this recreates the dictionary when it is null, so later
            /// indexing and Add calls have a dictionary to work on.
            /// </summary>
            public bool HasSetting(string key)
            {
                if (_parameters != null)
                {
                    if (_parameters.ContainsKey(key))
                        return true;
                }
                else
                {
                    _parameters = new Dictionary<string, object>();
                }

                return false;
            }
        }
    }
}
