/*
 * Adds two split-line queries to the base profile intersector, working on the base class's part
 * profile projected onto the part plane. One returns a replacement splitting curve when a curve
 * lies along a side of the profile. The other builds a splitting line across the middle of the
 * part in a given direction. Both return null when their conditions are not met.
 */
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections
{
    public class PartProfileIntersectorOnlyOnSides : PartPofileIntersector
    {
        public PartProfileIntersectorOnlyOnSides(Part part, GeometryAnalyzer.ValueObjects.FrameVectorBase fv) : base(part, fv)
        {
        }

        public SplittingCurve IsCurveIntersectingPartSideTotally(SplittingCurve c, bool getBigger = false)
        {
            Curve cOnPartPlane = ProjectOnPartPlane(c.SplitCurve);
            bool isOnPartProfile = _partProfile.FindAll(x => x.IsOnCurve(cOnPartPlane, 0.001)).Any();
            List<XYZ> interscPoints = new List<XYZ> { };

            foreach(Curve curve in _partProfile)
            {
                XYZ intsc = curve.GetCurvesIntersectionPoint(cOnPartPlane);

                if(intsc!=null)
                {
                    interscPoints.Add(intsc);
                }
            }

            // A curve qualifies only if it lies on a profile curve within 0.001 and meets the
            // profile at exactly two points; unless getBigger is set, the profile must also
            // consist of exactly four curves.
            if(isOnPartProfile && interscPoints.Count == 2)
            {
                if( (!getBigger && _partProfile.Count == 4) | getBigger )
                {
                    SplittingCurve nc = GetSplitingCurve(c.SplitCurve, c.Tag, -1.0, c.SplitCurveGeneratingElement);

                    if(nc!=null)
                    {
                        // A new SplittingCurve is built from the input, and only its SplitCurve is
                        // replaced with the curve from GetSplitingCurve.
                        var sc = new SplittingCurve(c);
                        sc.SplitCurve = nc.SplitCurve;

                        return sc;
                    }
                }
            }

            return null;
        }

        public Line GetSplitLineOnCenterOfPart(XYZ centerLineDirection)
        {
            // Any exception returns null, as do fewer than two crossings or a GetSplitingCurve
            // result that is null or not a Line.
            try
            {
                XYZ middlePoint = _partProfile.GetEndPoints(true).GetMiddlePoint();
                Line midLine = LineUtils.NewLineUnbound(middlePoint, centerLineDirection);

                midLine = ProjectOnPartPlane(midLine) as Line;

                // From the points where the unbounded middle line meets the profile, only the two
                // farthest apart are kept, so the line spans the whole part in that direction.
                List<XYZ> intersectionPoints = _partProfile.Select(x => x.GetCurvesIntersectionPoint(midLine)).Where(x => x != null).ToList().GetMostDistantTwoPoints();

                if(intersectionPoints.Count == 2)
                {
                    return GetSplitingCurve(LineUtils.NewLineBound(intersectionPoints.First(), intersectionPoints.Last()), "TempPartCenter", -1.0, null)?.SplitCurve as Line;
                }
            }
            catch { }

            return null;
        }
    }
}
