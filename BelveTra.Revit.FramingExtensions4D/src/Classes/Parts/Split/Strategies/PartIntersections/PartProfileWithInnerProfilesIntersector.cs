/*
 * Decides whether a line cuts through a part whose outline may contain holes, and finds splitting
 * curves that meet the outline once but connect to a curve that does cut it. The constructor reads
 * the outer and inner profiles and makes a plane from the frame normal through the first outer
 * point. Every query projects its curve onto that plane before intersecting it. Hits that land
 * only on profile curve end points are discarded unless an offset test confirms that the line
 * passes through the outline.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections
{
    public class PartProfileWithInnerProfilesIntersector : IIntersectionCheck
    {
        private Part _part;
        private GeometryAnalyzer.ValueObjects.FrameVectorBase _fv;

        private readonly List<Curve> _partProfile;
        private readonly List<List<Curve>> _partInnerProfiles;
        private readonly Plane _partPlane;

        /// <summary>
        /// An exception here leaves the profile and plane unset instead of failing construction;
        /// Intersects then fails inside its own try block and returns false.
        /// </summary>
        public PartProfileWithInnerProfilesIntersector(Part part, GeometryAnalyzer.ValueObjects.FrameVectorBase fv)
        {
            try
            {
                _part = part;
                _fv = fv;

                _partProfile = PartAnalyzer.GetPartProfile(part, fv, out _partInnerProfiles);
                _partPlane = Plane.CreateByNormalAndOrigin(fv.Normal, _partProfile.First().GetEndPoint(0));
            }
            catch
            {
            }
        }

        public bool Intersects(Line line)
        {
            try
            {
                Curve projected = ProjectionUtils.CurveProjectionOnPlane(line, _partPlane);

                List<ProfileCurveIntersection<XYZ, Curve>> outContours = _partProfile.Select(x => new ProfileCurveIntersection<XYZ, Curve>(IntersectionUtils.GetCurvesIntersectionPoint(LengthenProfileCurve(x), projected), x)).Where(x => x.Intersection != null).ToList();

                // All is true on an empty list, so a line with no hits also lands here, and Clear
                // does nothing. When every hit is a profile end point, as with a line through
                // corners, the hits are kept only if the offset test confirms the line passes
                // through.
                if(outContours.All(x => x.IntersectedProfileCurve.IsPointEqualToAnyOfCurveEndPoints(x.Intersection)))
                {
                    if(!IsSpecialCalseOfIntersection(projected))
                    {
                        outContours.Clear();
                    }
                }

                if(outContours.Count >= 2)
                {
                    return true;
                }

                // Inner hits at hole curve end points are dropped without any offset test; two
                // inner hits, or one inner hit together with any outer hit, make the result true.
                if(_partInnerProfiles?.Any()==true)
                {
                    List<ProfileCurveIntersection<XYZ, Curve>> inContours = _partInnerProfiles.SelectMany(x => x).Select(x => new ProfileCurveIntersection<XYZ, Curve>(IntersectionUtils.GetCurvesIntersectionPoint(LengthenProfileCurve(x), projected), x)).Where(x => x.Intersection != null && !x.IntersectedProfileCurve.IsPointEqualToAnyOfCurveEndPoints(x.Intersection)).ToList();

                    if (inContours.Count >= 2 || (inContours.Count == 1 && outContours.Count > 0))
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Shifts the projected line by 0.16 to both sides, along LeftToRight when the line is
        /// parallel to BottomToTop in either direction and along BottomToTop otherwise. Returns
        /// true only if both shifted copies still meet the outer profile. A diagonal through two
        /// opposite corners passes, while a line touching a single corner fails because one copy
        /// misses the outline.
        /// </summary>
        private bool IsSpecialCalseOfIntersection(Curve projected)
        {
            XYZ vectorForOffset = null;

            XYZ lineDirection = VectorUtils.GetVectorOfCurve(projected);

            if(VectorUtils.IsVectorsEqualAnySide(_fv.BottomToTop, lineDirection))
            {
                vectorForOffset = _fv.LeftToRight;
            }
            else
            {
                vectorForOffset = _fv.BottomToTop;
            }

            if(vectorForOffset!=null)
            {
                Transform t1 = Transform.CreateTranslation(vectorForOffset * 0.16);
                Transform t2 = Transform.CreateTranslation(vectorForOffset.Negate() * 0.16);

                Curve oneSide = projected.CreateTransformed(t1);
                Curve otherSide = projected.CreateTransformed(t2);

                return _partProfile.Any(x => IntersectionUtils.GetCurvesIntersectionPoint(LengthenProfileCurve(x), oneSide) != null) && _partProfile.Any(x => IntersectionUtils.GetCurvesIntersectionPoint(LengthenProfileCurve(x), otherSide) != null);
            }

            return false;
        }

        public List<SplittingCurve> IntersectsInOnePoint(List<SplittingCurve> crossingCurves, List<SplittingCurve> allCurves)
        {
            List<SplittingCurve> innerSplittingCurves = new List<SplittingCurve>();
            // Except runs outside the try block, so a null list throws to the caller; it also
            // drops duplicates among the remaining curves.
            List<SplittingCurve> notCrossingAllCurves = allCurves.Except(crossingCurves).ToList();

            try
            {
                if(crossingCurves.Any())
                {
                   List<SplittingCurve> innerSplittingCandidates = new List<SplittingCurve>();

                    foreach (SplittingCurve curve in notCrossingAllCurves)
                    {
                        Curve baseCurve = curve.SplitCurve;
                        Curve projected = ProjectionUtils.CurveProjectionOnPlane(baseCurve, _partPlane);

                        List<ProfileCurveIntersection<XYZ, Curve>> outContours = _partProfile.Select(x => new ProfileCurveIntersection<XYZ, Curve>(IntersectionUtils.GetCurvesIntersectionPoint(LengthenProfileCurve(x), projected), x)).Where(x => x.Intersection != null).ToList();

                        // Unlike in Intersects, hits only at end points are cleared here without
                        // the offset test.
                        if (outContours.All(x => x.IntersectedProfileCurve.IsPointEqualToAnyOfCurveEndPoints(x.Intersection)))
                        {
                            outContours.Clear();
                        }

                        if (outContours.Count == 1)
                        {
                            innerSplittingCandidates.Add(curve);
                        }
                    }

                    foreach (SplittingCurve crossigCurve in crossingCurves)
                    {
                        // A candidate joins the result if it connects to a crossing curve within
                        // 0.031; a candidate connected to two crossing curves is added twice.
                        innerSplittingCurves.AddRange(innerSplittingCandidates.Where(x => x.SplitCurve.GetConnectionPoint(crossigCurve.SplitCurve, 0.031) != null));
                    }
                }
            }
            catch
            {
                // On failure, the curves gathered so far are returned without
                // IsInnerSplittingCurve being set.
                return innerSplittingCurves;
            }

            innerSplittingCurves.ForEach(x => x.IsInnerSplittingCurve = true);

            return innerSplittingCurves;
        }
        
        /// <summary>
        /// Compares each pair once and collects, without repeats, every curve that connects to at
        /// least one other curve within 0.031, in order of first match. For A, B, C where only A
        /// and C connect, the indexes become 0 then 2, and A, C is returned.
        /// </summary>
        private List<SplittingCurve> GetConnectedCurvesWithTolerance(List<SplittingCurve> inputList)
        {
            List<SplittingCurve> foundItems = new List<SplittingCurve>();
            List<int> indexes = new List<int>();

            for (int i = 0; i < inputList.Count; i++)
            {
                for (int j = i + 1; j < inputList.Count; j++)
                {
                    XYZ connPoint = inputList[i].SplitCurve.GetConnectionPoint(inputList[j].SplitCurve, 0.031);

                    if(connPoint!=null)
                    {
                        if(indexes.All(x => x!=i))
                        {
                            indexes.Add(i);
                        }

                        if(indexes.All(x => x!=j))
                        {
                            indexes.Add(j);
                        }
                    }
                }
            }

            foreach (int index in indexes)
            {
                foundItems.Add(inputList[index]);
            }

            return foundItems;
        }

        /// <summary>
        /// Returns the curve unchanged, so every intersection test that passes through it uses the
        /// profile curve at its actual length.
        /// </summary>
        private Curve LengthenProfileCurve(Curve curve)
        {
            return curve;
        }
    }
}
