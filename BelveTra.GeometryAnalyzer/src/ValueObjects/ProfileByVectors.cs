/*
 * ProfileByVectors holds a planar face profile: contour curves split into left, right, bottom and
 * top sides inside a ProfileCurveModel, plus inner loops, the plane P, the position vectors PV and
 * the bounding planes BP. The side and contour properties read through to Profile and give null
 * while it is unset. The inner-loop properties filter the stored loops by closure and curve type
 * on each read. ClosedLoopsOfFace and the two axis lines are cached on first read, and neither
 * ApplyTransform nor ConnectCurvesIfPossible refreshes them. Face and solid creation projects the
 * curves onto P and builds Revit CurveLoops, swallowing failures into null or empty results.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.Enums;
using System.Collections.Generic;
using BelveTra.Utilities;
using BelveTra.Geometry.Extensions;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.ValueObjects
{
    public class ProfileByVectors
    {
        public string ParentGuid { get; set; }
        /// <summary>
        /// Field initializer, so each instance gets a fresh random identifier at construction; as a
        /// public field it can still be overwritten.
        /// </summary>
        public string GUID = System.Guid.NewGuid().ToString();
        /// <summary>
        /// Set only by ApplyTransform and replaced, not combined, on each call, so it holds the
        /// last transform passed in.
        /// </summary>
        public Transform AppliedTransform { get; set; }

        public Plane P { get; set; }
        /// <summary>
        /// Supplies PV.N as the face normal and default extrusion direction, and PV.Right and
        /// PV.Top for the polygons in ClosedLoopsOfFace; those members dereference PV without a
        /// null check.
        /// </summary>
        public PositionVectors PV { get; set; }
        public BoundingPlanes BP { get; set; }
        #region Profile Curves

        public ProfileCurveModel Profile { get; set; }

        /// <summary>
        /// The four side properties share this shape: the getter returns null when Profile is null,
        /// and the setter silently does nothing in that case, so Profile must be assigned before
        /// any side is set.
        /// </summary>
        public List<Curve> LeftSide
        {
            get
            {
                if (Profile != null)
                    return Profile.LeftSideCurves;
                else
                    return null;
            }
            set
            {
                if (Profile != null)
                    Profile.LeftSideCurves = value;
            }
        }
        public List<Curve> RightSide
        {
            get
            {
                if (Profile != null)
                    return Profile.RightSideCurves;
                else
                    return null;
            }
            set
            {
                if (Profile != null)
                    Profile.RightSideCurves = value;
            }
        }
        public List<Curve> BottomSide
        {
            get
            {
                if (Profile != null)
                    return Profile.BottomCurves;
                else
                    return null;
            }
            set
            {
                if (Profile != null)
                    Profile.BottomCurves = value;
            }
        }
        public List<Curve> TopSide
        {
            get
            {
                if (Profile != null)
                    return Profile.TopCurves;
                else
                    return null;
            }
            set
            {
                if (Profile != null)
                    Profile.TopCurves = value;
            }
        }
        /// <summary>
        /// Read-only view of the model's AllCurves, returned without reordering or a contiguity
        /// pass.
        /// </summary>
        public List<Curve> ContourLoop
        {
            get
            {
                if (Profile != null)
                    return Profile.AllCurves;
                else
                    return null;
            }
        }

        /// <summary>
        /// Unlike ContourLoop, the model's left-first sequence is passed through
        /// GetContiguosCurves(true) before it is returned; ConvertToLoops applies that call once
        /// more to this result.
        /// </summary>
        public List<Curve> ContourLoopStartingFromLeftSide
        {
            get
            {
                if (Profile != null)
                    return Profile.AllCurvesStartingFromLeftSide.GetContiguosCurves(true);
                else
                    return null;
            }
        }

        public List<Curve> ContourLoopStartingFromLeftSideCounterclockwise
        {
            get
            {
                if (Profile != null)
                    return Profile.AllCurvesStartingFromLeftSideCounterclockwise.GetContiguosCurves(true);
                else
                    return null;
            }
        }
        #endregion Profile Curves

        #region Inner Loops

        /// <summary>
        /// Starts empty, but the InnerLoops setter accepts null; the filter properties read this
        /// field directly and guard with IsNullOrEmptyIList instead of the getter's lazy reset.
        /// </summary>
        private List<List<Curve>> _innerLoops = new List<List<Curve>>();

        /// <summary>
        /// Loop of separated curves without any contiguity check
        /// </summary>
        public List<List<Curve>> InnerLoops
        {
            // Replaces a null field with an empty list, so callers of InnerLoops never receive
            // null.
            get
            {
                if (_innerLoops == null)
                    _innerLoops = new List<List<Curve>>();    
                
                return _innerLoops;
            }
            set
            {
                _innerLoops = value;
            }
        }

        /// <summary>
        /// FindAll returns a new outer list whose inner lists are the same objects held in
        /// _innerLoops, so editing a returned loop edits the stored one.
        /// </summary>
        public List<List<Curve>> InnerClosedLoops
        {
            get
            {
                if (!_innerLoops.IsNullOrEmptyIList())
                    return _innerLoops.FindAll(loop => loop.CheckIfLoopIsClosed());
                else
                    return new List<List<Curve>>();
            }
        }

        /// <summary>
        /// A loop qualifies only if every curve is an Arc and the loop closes, e.g. a circle stored
        /// as two half arcs; a loop mixing arcs and lines is excluded.
        /// </summary>
        public List<List<Curve>> RoundLoops
        {
            get
            {
                if (!_innerLoops.IsNullOrEmptyIList())
                    return _innerLoops.FindAll(loop => loop.All(c => c is Arc) && loop.CheckIfLoopIsClosed());
                else
                    return new List<List<Curve>>();
            }
        }

        public List<List<Curve>> HermiteSplineLoops
        {
            get
            {
                if (!_innerLoops.IsNullOrEmptyIList())
                    return _innerLoops.FindAll(loop => loop.All(c => c is HermiteSpline) && loop.CheckIfLoopIsClosed());
                else
                    return new List<List<Curve>>();
            }
        }

        /// <summary>
        /// The open fragments, the complement of InnerClosedLoops; ContourLoopWithoutInnerCurves
        /// uses them to strip shared curves from the contour.
        /// </summary>
        public List<List<Curve>> InnerContourCurves
        {
            get
            {
                if (!_innerLoops.IsNullOrEmptyIList())
                    return _innerLoops.FindAll(loop => loop.CheckIfLoopIsClosed() == false);
                else
                    return new List<List<Curve>>();
            }
        }

        /// <summary>
        /// Drops each contour curve that equals, in either direction, any curve of an open inner
        /// fragment: a four-edge contour with a fragment sharing one edge yields three curves. An
        /// empty or missing contour gives null, and with no open fragments the contour is returned
        /// as is.
        /// </summary>
        public List<Curve> ContourLoopWithoutInnerCurves
        {
            get
            {
                if (!ContourLoop.IsNullOrEmptyIList() && !InnerContourCurves.IsNullOrEmptyIList())
                {
                    return ContourLoop.FindAll(c => !InnerContourCurves.Any(innerLoop => innerLoop.Any(inner => c.IsCurvesEqualAnyDirection(inner))));

                }
                else if (!ContourLoop.IsNullOrEmptyIList())
                {
                    return ContourLoop;
                }

                return null;
            }
        }

        /// <summary>
        /// Closed loops supplied from outside; they are neither checked for closure nor moved by
        /// ApplyTransform, and ConvertToLoops and ClosedLoopsOfFace ignore them, as only
        /// AllInnerClosedLoops merges them in.
        /// </summary>
        public List<List<Curve>> AdditionalInnerClosedLoops { get; set; } = new List<List<Curve>>();

        public List<List<Curve>> AllInnerClosedLoops
        {
            get
            {

                // Built fresh on each read: the filtered closed inner loops first, then the
                // additional ones, with no removal of duplicates.
                var all = new List<List<Curve>>();

                if (!InnerClosedLoops.IsNullOrEmptyIList())
                {
                    all.AddRange(InnerClosedLoops);

                }

                if (!AdditionalInnerClosedLoops.IsNullOrEmptyIList())
                {
                    all.AddRange(AdditionalInnerClosedLoops);
                }

                return all;
            }
        }

        /// <summary>
        /// Stays null while there are no closed inner loops, so the build is retried on every read
        /// until loops exist; once built, it is kept even if the loops or the transform change
        /// later.
        /// </summary>
        private List<System.Tuple<SimpleProfileModel, AcPolygon>> _closedLoopsOfFace = null;
        public List<System.Tuple<SimpleProfileModel, AcPolygon>> ClosedLoopsOfFace
        {
            get
            {
                if (_closedLoopsOfFace == null)
                {
                    if (!InnerClosedLoops.IsNullOrEmptyIList())
                    {
                        _closedLoopsOfFace = new List<System.Tuple<SimpleProfileModel, AcPolygon>>();
                        // Each closed loop is paired with a SimpleProfileModel and an AcPolygon
                        // laid out along PV.Right and PV.Top, so PV must be set before the first
                        // read.
                        InnerClosedLoops.ForEach(x => _closedLoopsOfFace.Add(
                            new System.Tuple<SimpleProfileModel, AcPolygon>(
                                new SimpleProfileModel(x),
                                new AcPolygon(x, this.PV.Right, this.PV.Top)))
                            );
                    }
                }

                return _closedLoopsOfFace;
            }
        }

        #endregion Inner Loops

        #region Lines
        /// <summary>
        /// Computed once from ContourLoop and PV on first read; assigning null through the setter
        /// forces a recompute, for example after ApplyTransform or ConnectCurvesIfPossible has
        /// changed the curves.
        /// </summary>
        private Line _leftToRightLine = null;
        public Line LeftToRightLine
        {
            get
            {
                if (_leftToRightLine == null)
                {
                    _leftToRightLine = ProfileCurveUtils.CalculateLeftToRightLineByFaceOriginAndCurves(this.ContourLoop, this.PV);
                }
                return _leftToRightLine;
            }
            set
            {
                _leftToRightLine = value;
            }
        }

        /// <summary>
        /// Same lazy caching as LeftToRightLine, using the bottom-to-top calculation from the same
        /// contour and vectors.
        /// </summary>
        private Line _bottomToTopLine = null;
        public Line BottomToTopLine
        {
            get
            {
                if (_bottomToTopLine == null)
                {
                    _bottomToTopLine = ProfileCurveUtils.CalculateBottomToTopLineByFaceOriginAndCurves(this.ContourLoop, this.PV);
                }
                return _bottomToTopLine;
            }
            set
            {
                _bottomToTopLine = value;
            }
        }
        #endregion Lines

        #region All curves
        /// <summary>
        /// New list on each read: contour curves first, then every inner loop in stored order; null
        /// entries from any source are removed at the end.
        /// </summary>
        public List<Curve> AllProfileCurves
        {
            get
            {
                var allCurves = new List<Curve>();

                if (!ContourLoop.IsNullOrEmptyIList())
                {
                    allCurves.AddRange(ContourLoop);
                }

                if (!InnerLoops.IsNullOrEmptyIList())
                {
                    InnerLoops.ForEach(l => allCurves.AddRange(l));
                }

                allCurves.RemoveAll(x => x == null);
                return allCurves;
            }
        }

        /// <summary>
        /// Contour in counterclockwise left-first order, but the inner loops are appended exactly
        /// as stored, without reordering.
        /// </summary>
        public List<Curve> AllProfileCurvesWithContourStartingFromLeftSideCounterclockwise
        {
            get
            {
                var allCurves = new List<Curve>();

                if (!ContourLoopStartingFromLeftSideCounterclockwise.IsNullOrEmptyIList())
                {
                    allCurves.AddRange(ContourLoopStartingFromLeftSideCounterclockwise);
                }

                if (!InnerLoops.IsNullOrEmptyIList())
                {
                    InnerLoops.ForEach(l => allCurves.AddRange(l));
                }

                allCurves.RemoveAll(x => x == null);
                return allCurves;
            }
        }

        /// <summary>
        /// Unlike the property above, each inner loop is analysed again and appended in its own
        /// counterclockwise left-first order; a loop whose analysis throws or returns null is
        /// skipped, so the result can hold fewer curves.
        /// </summary>
        public List<Curve> AllProfileCurvesStartingFromLeftSideCounterclockwise
        {
            get
            {
                var allCurves = new List<Curve>();

                if (!ContourLoopStartingFromLeftSideCounterclockwise.IsNullOrEmptyIList())
                {
                    allCurves.AddRange(ContourLoopStartingFromLeftSideCounterclockwise);
                }

                if (!InnerLoops.IsNullOrEmptyIList())
                {
                    foreach(var loop in InnerLoops)
                    {
                        try
                        {
                            // This profile's plane and vectors are passed so that each inner loop
                            // is oriented in the same frame as the outer contour.
                            var pbv = ProfileByVectorsAnalyzer.GetProfileByVectors(loop, P, PV);
                            if (pbv != null)
                            {
                                var starts = pbv.ContourLoopStartingFromLeftSideCounterclockwise;
                                if (starts != null)
                                {
                                    allCurves.AddRange(starts);
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }

                allCurves.RemoveAll(x => x == null);
                return allCurves;
            }
        }
        #endregion All curves

        /// <summary>
        /// Mutates the instance in place; _innerLoops and P are replaced with transformed copies,
        /// so calling twice applies the transform twice to them, while AppliedTransform keeps only
        /// the last one.
        /// </summary>
        public void ApplyTransform(Transform linkedTransfom)
        {
            AppliedTransform = linkedTransfom;

            if (PV != null)
                PV.GetTransformTo(linkedTransfom);

            if (Profile != null)
                Profile.ApplyTransform(linkedTransfom);

            if (!_innerLoops.IsNullOrEmptyIList())
            {
                var transformedLoops = new List<List<Curve>>();
                _innerLoops.ForEach(x => transformedLoops.Add(x.GetCurvesTransformed(linkedTransfom)));
                _innerLoops = transformedLoops;
            }            

            if (BP != null)
                BP.ApplyTransform(linkedTransfom);

            if (P != null)
                P = Geometry.PlaneUtils.NewPlane(linkedTransfom.OfVector(P.Normal), linkedTransfom.OfPoint(P.Origin));
        }

        /// <summary>
        /// Sides are tested in the order Left, Right, Bottom, Top and the first match wins, so a
        /// curve touching both the left and bottom sides reports Left. A match is equality in
        /// either direction, or either curve lying on the other. Profile is dereferenced directly
        /// and must be set.
        /// </summary>
        public PositionSide FindCurvePosition(Curve c)
        {
            if (!Profile.LeftSideCurves.IsNullOrEmptyIList() && Profile.LeftSideCurves.Any(x =>
            (x.IsCurvesEqualAnyDirection(c) || x.IsOnCurve(c)) || c.IsOnCurve(x)))
                return PositionSide.Left;
            if (!Profile.RightSideCurves.IsNullOrEmptyIList() && Profile.RightSideCurves.Any(x =>
            (x.IsCurvesEqualAnyDirection(c) || x.IsOnCurve(c)) || c.IsOnCurve(x)))
                return PositionSide.Right;
            if (!Profile.BottomCurves.IsNullOrEmptyIList() && Profile.BottomCurves.Any(x =>
            (x.IsCurvesEqualAnyDirection(c) || x.IsOnCurve(c)) || c.IsOnCurve(x)))
                return PositionSide.Bottom;
            if (!Profile.TopCurves.IsNullOrEmptyIList() && Profile.TopCurves.Any(x =>
            (x.IsCurvesEqualAnyDirection(c) || x.IsOnCurve(c)) || c.IsOnCurve(x)))
                return PositionSide.Top;
            return PositionSide.None;
        }

        /// <summary>
        /// Sides are appended in the order left, top, right, bottom as they are stored; no
        /// reordering or contiguity check is done, so the array is only ordered as well as the side
        /// lists are.
        /// </summary>
        public CurveArray ConvertContourCurvesToArray()
        {
            var curveArray = new CurveArray();

            if (!LeftSide.IsNullOrEmptyIList())
            {
                LeftSide.ForEach(c => curveArray.Append(c));
            }

            if (!TopSide.IsNullOrEmptyIList())
            {
                TopSide.ForEach(c => curveArray.Append(c));
            }

            if (!RightSide.IsNullOrEmptyIList())
            {
                RightSide.ForEach(c => curveArray.Append(c));
            }

            if (!BottomSide.IsNullOrEmptyIList())
            {
                BottomSide.ForEach(c => curveArray.Append(c));
            }

            return curveArray;
        }

        /// <summary>
        /// Returns null when no loops can be built or face creation throws; the face is built with
        /// PV.N as its normal.
        /// </summary>
        public PlanarFace GetFaceForContour(bool includeInnerLoops = true)
        {
            PlanarFace face = null;            

            try
            {
                var contourLoops = ConvertToLoops(includeInnerLoops);
                if (!contourLoops.IsNullOrEmptyIList())
                {
                    face = contourLoops.GetPlanarFace(this.PV.N);
                }
            }
            catch(System.Exception)
            {

            }

            return face;
        }

        /// <summary>
        /// With no direction given, the loops are extruded along PV.N by extrudeDist, 1 by default;
        /// any failure yields null.
        /// </summary>
        public Solid GetSolidForContour(XYZ extrusionDir = null, double extrudeDist = 1, bool includeInnerLoops = true)
        {
            Solid solid = null;            

            try
            {
                var contourLoops = ConvertToLoops(includeInnerLoops);
                if (!contourLoops.IsNullOrEmptyIList())
                    solid = contourLoops.GetSolid(extrudeDist, extrusionDir ?? this.PV.N);
            }
            catch (System.Exception)
            {

            }

            return solid;
        }

        /// <summary>
        /// The outer loop comes first; if it cannot be built, the list stays empty and inner loops
        /// are not tried. Only closed inner loops are added, and each one that fails is skipped on
        /// its own.
        /// </summary>
        private List<CurveLoop> ConvertToLoops(bool includeInnerLoops = true)
        {
            List<CurveLoop> contourLoops = new List<CurveLoop>();

            try
            {
                var mainLoop = ConvertToLoop(ContourLoopStartingFromLeftSide.GetContiguosCurves(true));

                if (mainLoop != null)
                {
                    contourLoops.Add(mainLoop);

                    if (includeInnerLoops && !InnerLoops.IsNullOrEmptyIList())
                    {
                        foreach (var innerFragment in InnerClosedLoops)
                        {
                            var innerLoop = this.ConvertToLoop(innerFragment);
                            if (innerLoop != null)
                                contourLoops.Add(innerLoop);
                        }
                    }
                }
            }
            catch
            {

            }

            return contourLoops;
        }

        /// <summary>
        /// Curves are projected onto P first so that slight out-of-plane deviations do not break
        /// CurveLoop.Create, which throws on curves that are not contiguous; that exception, or a
        /// null input, yields null.
        /// </summary>
        private CurveLoop ConvertToLoop(List<Curve> contourLoop)
        {
            CurveLoop loop = null;
            List<Curve> projected;

            try
            {
                projected = contourLoop.Select(c => c.CurveProjectionOnPlane(this.P)).ToList();
                loop = CurveLoop.Create(projected);
            }
            catch (System.Exception)
            {

            }

            return loop;
        }

        /// <summary>
        /// Each side is rewritten through its setter, so nothing changes while Profile is null;
        /// inner loops are merged loop by loop and the whole list is replaced. The cached lines and
        /// ClosedLoopsOfFace are not recomputed.
        /// </summary>
        public void ConnectCurvesIfPossible()
        {
            if (!LeftSide.IsNullOrEmptyIList())
                LeftSide = LeftSide.ConnectConnectedParallelCurves();

            if (!TopSide.IsNullOrEmptyIList())
                TopSide = TopSide.ConnectConnectedParallelCurves();

            if (!RightSide.IsNullOrEmptyIList())
                RightSide = RightSide.ConnectConnectedParallelCurves();

            if (!BottomSide.IsNullOrEmptyIList())
                BottomSide = BottomSide.ConnectConnectedParallelCurves();

            if (!InnerLoops.IsNullOrEmptyIList())
            {
                var newInnerLoops = new List<List<Curve>>();

                foreach (var innerLoop in InnerLoops)
                    newInnerLoops.Add(innerLoop.ConnectConnectedParallelCurves());

                this.InnerLoops = newInnerLoops;
            }
        }

        /// <summary>
        /// Each inner loop without arcs is analysed again and replaced by the analysed contour's
        /// curve order; loops containing any Arc, and loops whose analysis throws or returns null,
        /// keep their original curves. If the analysed profile has no model, the slot is set to
        /// null.
        /// </summary>
        public void MakeInnerLoopsGoFromBottomIfPosible()
        {
            if (!this.InnerLoops.IsNullOrEmptyIList())
            {
                for (int i = 0; i < this.InnerLoops.Count; i++)
                {
                    try
                    {
                        if (this.InnerLoops[i].All(c => !(c is Arc)))
                        {
                            var pbv = ProfileByVectorsAnalyzer.GetProfileByVectors(this.InnerLoops[i], this.P, this.PV);
                            if (pbv != null)
                            {
                                this.InnerLoops[i] = pbv.ContourLoop;
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Select(x =&gt; x).ToList() makes a new list of the same curve objects, so adding or
        /// removing items does not alter the profile; Front, Back, None or a missing side return
        /// null.
        /// </summary>
        public List<Curve> GetSideCurvesByBoundingPosition(BoundingPlanePosition position)
        {
            List<Curve> lst = null;

            try
            {
                switch (position)
                {
                    case BoundingPlanePosition.Left:
                        lst = this.LeftSide?.Select(x => x).ToList();
                        break;
                    case BoundingPlanePosition.Right:
                        lst = this.RightSide?.Select(x => x).ToList();
                        break;
                    case BoundingPlanePosition.Top:
                        lst = this.TopSide?.Select(x => x).ToList();
                        break;
                    case BoundingPlanePosition.Bottom:
                        lst = this.BottomSide?.Select(x => x).ToList();
                        break;
                }
            }
            catch
            {

            }

            return lst;
        }

        /// <summary>
        /// The pairs match standing outside the given side and facing inward, with Right as +x and
        /// Top as +y: for Bottom, facing +y, the left hand points to Left. Other positions leave
        /// both ref values unchanged.
        /// </summary>
        public void GetBoundingSidesForBoundingPosition(BoundingPlanePosition position, ref BoundingPlanePosition onLeft, ref BoundingPlanePosition onRight)
        {
            try
            {
                switch (position)
                {
                    case BoundingPlanePosition.Left:
                        onLeft = BoundingPlanePosition.Top;
                        onRight = BoundingPlanePosition.Bottom;
                        break;
                    case BoundingPlanePosition.Right:
                        onLeft = BoundingPlanePosition.Bottom;
                        onRight = BoundingPlanePosition.Top;
                        break;
                    case BoundingPlanePosition.Top:
                        onLeft = BoundingPlanePosition.Right;
                        onRight = BoundingPlanePosition.Left;
                        break;
                    case BoundingPlanePosition.Bottom:
                        onLeft = BoundingPlanePosition.Left;
                        onRight = BoundingPlanePosition.Right;
                        break;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Each of the six faces maps to its opposite; None and any other value give None.
        /// </summary>
        public BoundingPlanePosition GetOpositeBoundingPosition(BoundingPlanePosition position)
        {
            BoundingPlanePosition opositePosition = BoundingPlanePosition.None;

            try
            {
                switch (position)
                {
                    case BoundingPlanePosition.Left:
                        opositePosition = BoundingPlanePosition.Right;
                        break;
                    case BoundingPlanePosition.Right:
                        opositePosition = BoundingPlanePosition.Left;
                        break;
                    case BoundingPlanePosition.Bottom:
                        opositePosition = BoundingPlanePosition.Top;
                        break;
                    case BoundingPlanePosition.Top:
                        opositePosition = BoundingPlanePosition.Bottom;
                        break;
                    case BoundingPlanePosition.Back:
                        opositePosition = BoundingPlanePosition.Front;
                        break;
                    case BoundingPlanePosition.Front:
                        opositePosition = BoundingPlanePosition.Back;
                        break;
                }
            }
            catch
            {

            }

            return opositePosition;
        }                

        /// <summary>
        /// Empties the model's list in place rather than replacing it, so references obtained
        /// earlier through the side getters see the cleared list; Profile must be non-null, and
        /// positions other than the four sides do nothing.
        /// </summary>
        public void ClearSide(BoundingPlanePosition side)
        {
            switch (side)
            {
                case BoundingPlanePosition.Left:
                    Profile.LeftSideCurves?.Clear();
                    break;
                case BoundingPlanePosition.Right:
                    Profile.RightSideCurves?.Clear();
                    break;
                case BoundingPlanePosition.Bottom:
                    Profile.BottomCurves?.Clear();
                    break;
                case BoundingPlanePosition.Top:
                    Profile.TopCurves?.Clear();
                    break;
            }
        }
    }
}
