/*
 * Holds a profile as four side lists of curves (bottom, right side, top, left side) plus uncut
 * copies of bottom and top, and flattens them into single lists in several orders. The flattening
 * members differ only in side order and in whether top and left curves are reversed. Comparison,
 * drawing, CurveArray export and measurement all build on AllCurves. The side lists are plain
 * settable properties that may be set to null; the flattening members guard against that, but
 * GetTotalCurveCount does not.
 */
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Geometry.DataClasses
{


    public class ProfileCurveModel
    {
        public string Tag;

        public Transform AppliedTransform { get; set; }
        /// <summary>
        /// Concatenates the sides as bottom, right, top, left, each in stored order and direction.
        /// Null or empty lists are skipped and null entries are removed. A new list is built on
        /// every get, so adding or removing items in the result does not change the model.
        /// </summary>
        public List<Curve> AllCurves
        {
            get
            {
                List<Curve> allCurves = new List<Curve>();
                if (!BottomCurves.IsNullOrEmptyIList()) { allCurves.AddRange(BottomCurves); }
                if (!RightSideCurves.IsNullOrEmptyIList()) { allCurves.AddRange(RightSideCurves); }
                if (!TopCurves.IsNullOrEmptyIList()) { allCurves.AddRange(TopCurves); }
                if (!LeftSideCurves.IsNullOrEmptyIList()) { allCurves.AddRange(LeftSideCurves); }
                allCurves.RemoveAll(x => x == null);
                return allCurves;
            }
        }

        /// <summary>
        /// Same as AllCurves but in the order left, top, right, bottom, with no curve reversed.
        /// </summary>
        public List<Curve> AllCurvesStartingFromLeftSide
        {
            get
            {
                List<Curve> allCurves = new List<Curve>();
                if (!LeftSideCurves.IsNullOrEmptyIList()) { allCurves.AddRange(LeftSideCurves); }
                if (!TopCurves.IsNullOrEmptyIList()) { allCurves.AddRange(TopCurves); }
                if (!RightSideCurves.IsNullOrEmptyIList()) { allCurves.AddRange(RightSideCurves); }
                if (!BottomCurves.IsNullOrEmptyIList()) { allCurves.AddRange(BottomCurves); }
                allCurves.RemoveAll(x => x == null);
                return allCurves;
            }
        }

        /// <summary>
        /// Takes bottom then right as stored, then top and left, each passed through
        /// RevereseCurves(false) and appended in reversed list order; for example, top [T1, T2]
        /// contributes the processed T2 and then T1.
        /// </summary>
        public List<Curve> AllCurvesStartingFromLeftSideCounterclockwise
        {
            get
            {
                List<Curve> allCurves = new List<Curve>();
                if (!BottomCurves.IsNullOrEmptyIList()) { allCurves.AddRange(BottomCurves); }
                if (!RightSideCurves.IsNullOrEmptyIList()) { allCurves.AddRange(RightSideCurves); }
                if (!TopCurves.IsNullOrEmptyIList()) { List<Curve> topCurves = TopCurves.RevereseCurves(false); topCurves.Reverse(); allCurves.AddRange(topCurves); }
                if (!LeftSideCurves.IsNullOrEmptyIList()) { List<Curve> leftCurves = LeftSideCurves.RevereseCurves(false); leftCurves.Reverse(); allCurves.AddRange(leftCurves); }
                allCurves.RemoveAll(x => x == null);
                return allCurves;
            }
        }

        public List<Curve> BottomCurves { get; set; } = new List<Curve>();
        public List<Curve> BottomCurvesUnCut { get; set; } = new List<Curve>();
        public List<Curve> TopCurvesUnCut { get; set; } = new List<Curve>();
        public List<Curve> LeftSideCurves { get; set; } = new List<Curve>();
        public List<Curve> RightSideCurves { get; set; } = new List<Curve>();
        public List<Curve> TopCurves { get; set; } = new List<Curve>();
        public Curve LeftToRightLine { get; set; } = null;

        public ProfileCurveModel() { }

        /// <summary>
        /// Clones every curve of the six curve lists only; Tag, AppliedTransform and
        /// LeftToRightLine keep their defaults. A null source list becomes null here rather than
        /// empty, and if a clone throws, the lists already assigned stay copied while the rest keep
        /// their empty defaults.
        /// </summary>
        public ProfileCurveModel(ProfileCurveModel other)
        {
            try
            {
                BottomCurves = other.BottomCurves?.Select(x => x.Clone()).ToList();
                TopCurves = other.TopCurves?.Select(x => x.Clone()).ToList();
                LeftSideCurves = other.LeftSideCurves?.Select(x => x.Clone()).ToList();
                RightSideCurves = other.RightSideCurves?.Select(x => x.Clone()).ToList();
                TopCurvesUnCut = other.TopCurvesUnCut?.Select(x => x.Clone()).ToList();
                BottomCurvesUnCut = other.BottomCurvesUnCut?.Select(x => x.Clone()).ToList();
            }
            catch { }
        }

        /// <summary>
        /// Stores the given lists without copying, so later changes to them show up in the model,
        /// and a null argument leaves that side null.
        /// </summary>
        public ProfileCurveModel(List<Curve> bottomCurves, List<Curve> leftSideCurves, List<Curve> rightSideCurves, List<Curve> topCurves)
        {
            BottomCurves = bottomCurves;
            LeftSideCurves = leftSideCurves;
            RightSideCurves = rightSideCurves;
            TopCurves = topCurves;
        }

        /// <summary>
        /// Пересекает середину микроблока с верхними кривыми профиля
        /// </summary>
        /// <param name="mid">середина микроблока</param>
        /// <param name="topDir">направление микроблока</param>
        /// <param name="modifyPointIfNotFoundDirectIntersecttion">если точка не найдена, мы ищем ближайшую верхнюю кривую и берем ее середину</param>
        public XYZ IntersectWithTop(XYZ mid, XYZ topDir, bool modifyPointIfNotFoundDirectIntersecttion)
        {
            // The input point is returned unchanged when nothing is found or anything throws.
            XYZ midTopInters = mid;
            try
            {
                Line searchLine = LineUtils.NewLineUnbound(mid, topDir);
                // The first top curve in stored order that meets the unbound search line wins,
                // even if a later curve lies nearer to mid.
                foreach (Curve topSideCurve in TopCurves)
                {
                    var intersecttion = IntersectionUtils.GetCurvesIntersectionPoint(topSideCurve, searchLine, null);
                    if (intersecttion != null)
                    {
                        midTopInters = intersecttion;
                        return midTopInters;
                    }
                }
                if (modifyPointIfNotFoundDirectIntersecttion)
                {
                    // Picks the top curve whose nearer end point is closest to mid and returns
                    // that curve's midpoint. For mid at the origin, curve A from (5,0,0) to
                    // (10,0,0) scores 5 and curve B from (3,0,0) to (20,0,0) scores 3, so B's
                    // midpoint (11.5,0,0) is returned. With no top curves, First throws and mid is
                    // returned.
                    midTopInters = (from curve in TopCurves
                                    let p0 = CurveUtils.GetEndPoint(curve, 0)
                                    let p1 = CurveUtils.GetEndPoint(curve, 1)
                                    let distance1 = mid.DistanceTo(p0)
                                    let distance2 = mid.DistanceTo(p1)
                                    let minDistance = Math.Min(distance1, distance2)
                                    orderby minDistance
                                    select curve)
                        .First()
                        .GetMiddlePointOfCurve();
                    return midTopInters;
                }

            }
            catch { }

            return midTopInters;
        }

        public int GetTotalCurveCount()
        {
            // Counts top, left and right curves only, leaving bottom curves out; a null list here
            // throws.
            return TopCurves.Count + LeftSideCurves.Count + RightSideCurves.Count;
        }

        /// <summary>
        /// Replaces LeftToRightLine and each non-empty list with transformed curves. Calling it
        /// again transforms the already transformed curves, while AppliedTransform keeps only the
        /// latest transform.
        /// </summary>
        public void ApplyTransform(Transform linkedTransfom)
        {

            AppliedTransform = linkedTransfom;

            if (LeftToRightLine != null)
            {
                LeftToRightLine = LeftToRightLine.CreateTransformed(linkedTransfom);
            }
            if (!BottomCurves.IsNullOrEmptyIList())
            {
                BottomCurves = TransformUtils.GetCurvesTransformed(BottomCurves, linkedTransfom);
            }

            if (!BottomCurvesUnCut.IsNullOrEmptyIList())
            {
                BottomCurvesUnCut = TransformUtils.GetCurvesTransformed(BottomCurvesUnCut, linkedTransfom);
            }

            if (!TopCurvesUnCut.IsNullOrEmptyIList())
            {
                TopCurvesUnCut = TransformUtils.GetCurvesTransformed(TopCurvesUnCut, linkedTransfom);
            }

            if (!TopCurves.IsNullOrEmptyIList())
            {
                TopCurves = TransformUtils.GetCurvesTransformed(TopCurves, linkedTransfom);
            }

            if (!LeftSideCurves.IsNullOrEmptyIList())
            {
                LeftSideCurves = TransformUtils.GetCurvesTransformed(LeftSideCurves, linkedTransfom);
            }

            if (!RightSideCurves.IsNullOrEmptyIList())
            {
                RightSideCurves = TransformUtils.GetCurvesTransformed(RightSideCurves, linkedTransfom);
            }
        }

        /// <summary>
        /// Draws each curve of AllCurves, with its direction when drawDirs is set, then regenerates
        /// the document and refreshes the active view. Exceptions are swallowed, so a failure
        /// partway leaves the curves drawn so far.
        /// </summary>
        public void DrawProfile(Document doc, bool drawDirs = false)
        {
            try
            {
                if (drawDirs)
                {
                    AllCurves.ForEach(c =>
                    {
                        c.DrawCurveAndDir(doc);
                    });
                }
                else
                {
                    AllCurves.ForEach(c => DrawUtils.DrawCurve(doc, c));
                }

                doc.Regenerate();
                new UIDocument(doc).RefreshActiveView();
            }
            catch { }
        }

        /// <summary>
        /// Appends curves in AllCurves order, with top and left not reversed;
        /// GetAllCurvesInContiniousManerLikeInCurveArray returns top and left reversed instead.
        /// </summary>
        public CurveArray ToCurveArray()
        {
            CurveArray ca = new CurveArray();
            AllCurves.ForEach(c => ca.Append(c));
            return ca;
        }

        /// <summary>
        /// Equal only when both profiles have the same curve count and each pair at the same
        /// AllCurves position matches within 0.0001. A null argument gives false, and two profiles
        /// without curves compare equal because All on an empty sequence is true.
        /// </summary>
        public bool IsEqualTo(ProfileCurveModel compareTo)
        {
            if (compareTo != null)
            {
                var curves = this.AllCurves;
                var compareToCurves = compareTo.AllCurves;
                if (curves.Count == compareToCurves.Count)
                {
                    return curves.Select((c, i) => new { Curve = c, Index = i }).All(x => CurveUtils.IsCurvesEqual(x.Curve, compareToCurves[x.Index], 0.0001));
                }
            }
            return false;
        }

        /// <summary>
        /// Adds bottom and right as stored, then top and left in reverse list order with each curve
        /// reversed through ReverseCurve, so top [T1, T2] yields reversed T2 and then reversed T1;
        /// null entries are dropped at the end.
        /// </summary>
        public List<Curve> GetAllCurvesInContiniousManerLikeInCurveArray()
        {
            List<Curve> allCurves = new List<Curve>();
            if (!BottomCurves.IsNullOrEmptyIList()) { allCurves.AddRange(BottomCurves); }
            if (!RightSideCurves.IsNullOrEmptyIList()) { allCurves.AddRange(RightSideCurves); }
            if (!TopCurves.IsNullOrEmptyIList())
            {
                for (int i = TopCurves.Count - 1; i >= 0; i--)
                {
                    allCurves.Add(TopCurves[i].ReverseCurve());
                }
            }
            if (!LeftSideCurves.IsNullOrEmptyIList())
            {
                for (int i = LeftSideCurves.Count - 1; i >= 0; i--)
                {
                    allCurves.Add(LeftSideCurves[i].ReverseCurve());
                }
            }
            allCurves.RemoveAll(x => x == null);
            return allCurves;
        }



        /// <summary>
        /// True when there are no left or right curves but at least one bottom or top curve
        /// remains.
        /// </summary>
        public bool IsTriangle()
        {
            return (LeftSideCurves == null || LeftSideCurves.Count == 0)
                && (RightSideCurves == null || RightSideCurves.Count == 0)
                && (AllCurves?.Any() ?? false);
        }

        /// <summary>
        /// Measures the profile's extent along vector from the end points of all its curves.
        /// </summary>
        public double GetDimensionInVector(XYZ vector) => PointUtils.GetDimensionInVector(GetAllEndPoints(), vector);

        public List<XYZ> GetAllEndPoints() => CurveUtils.GetPointsOfCurves(AllCurves, true, false, false, false);


    }


    public class ProfileCurveModelEqualityComparer : IEqualityComparer<ProfileCurveModel>
    {
        /// <summary>
        /// x must not be null, since IsEqualTo is called on it.
        /// </summary>
        public bool Equals(ProfileCurveModel x, ProfileCurveModel y)
        {
            return x.IsEqualTo(y);
        }

        /// <summary>
        /// Every profile gets the same hash, so hashed collections always fall through to Equals.
        /// </summary>
        public int GetHashCode(ProfileCurveModel obj)
        {
            return 1;
        }
    }


    /// <summary>
    /// Pairs a curve list with an optional tag; the constructor and setter keep the given list
    /// reference without copying it.
    /// </summary>
    public class SimpleProfileModel
    {
        private List<Curve> _profile;
        public string Tag;

        public SimpleProfileModel(List<Curve> profile, string tag = null)
        {
            _profile = profile;

            Tag = tag;
        }

        public List<Curve> Profile
        {
            get { return _profile; }
            set { _profile = value; }
        }
    }
}
