/*
 * Finds the points where a line meets the curves of a profile model, with the line and each curve
 * first pushed onto a frame datum plane. The single-line overload places the line on the plane,
 * then passes the model's full curve list to the list overload. For a ridge intersector, it also
 * passes the uncut bottom and top curves. The list overload appends each curve's intersection
 * points to one shared result list. Exceptions are swallowed, so callers get whatever points were
 * gathered up to that moment, possibly none.
 */
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Intersect
{
    public class ProfileCurveModelIntersectManager
    {
        /// <summary>
        /// When true, intersections also include the model's uncut bottom and top curves.
        /// </summary>
        private bool _includeUncutLines = false;

        public ProfileCurveModel ProfileCurveModel { get; set; }

        public FrameDatumPlane DatumnPlane { get; set; }

        public ProfileCurveModelIntersectManager(ProfileCurveModel curveModel, FrameDatumPlane frameDatumnPlane, bool includeUncutLines = false)
        {
            _includeUncutLines = includeUncutLines;
            ProfileCurveModel = curveModel;
            DatumnPlane = frameDatumnPlane;
        }

        /// <summary>
        /// Ridge intersectors are the only ones created here with uncut curves included.
        /// </summary>
        public static ProfileCurveModelIntersectManager GetIntersectorForRidge(ProfileCurveModel curveModel, FrameDatumPlane frameDatumnPlane)
        {
            return new ProfileCurveModelIntersectManager(curveModel, frameDatumnPlane, true);
        }

        public List<XYZ> Intersect(Line line, double lengthenDist = 0)
        {
            var result = new List<XYZ>();

            try
            {
                // If the pushed curve is not a Line, the cast yields null and an empty list is
                // returned.
                line = DatumnPlane.PushCurveOnPlane(line) as Line;
                if (ProfileCurveModel != null && line != null)
                {
                    Intersect(ProfileCurveModel.AllCurves, line, ref result, lengthenDist);

                    if (_includeUncutLines)
                    {
                        Intersect(ProfileCurveModel.BottomCurvesUnCut, line, ref result, lengthenDist);
                        Intersect(ProfileCurveModel.TopCurvesUnCut, line, ref result, lengthenDist);
                    }
                }
            }
            catch { }

            return result;
        }

        public void Intersect(List<Curve> curves, Line line, ref List<XYZ> result, double lengthenDist = 0)
        {
            try
            {
                if (curves != null && line != null)
                {
                    foreach (var crv in curves)
                    {
                        List<XYZ> intersectedPointsTemp;

                        // A positive distance extends the curve at both ends before projection, so
                        // crossings just beyond a curve's end are still found.
                        if (lengthenDist > 0)
                        {
                            var lengthenedCrv = crv.LenthenCurve(lengthenDist, lengthenDist);

                            intersectedPointsTemp = DatumnPlane.PushCurveOnPlane(lengthenedCrv).GetIntersectPointsReal(line);
                        }
                        else
                        {
                            intersectedPointsTemp = DatumnPlane.PushCurveOnPlane(crv).GetIntersectPointsReal(line);
                        }

                        if (intersectedPointsTemp != null)
                        {
                            // Points are appended as found, so a point shared by two curves can
                            // appear twice.
                            result.AddRange(intersectedPointsTemp);
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
