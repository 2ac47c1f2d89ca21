/*
 * Describes one framing element as a place for nails: copies of its location curve, curves clipped
 * to the part and to the element, inflated beam and part solids, and left and right side planes.
 * The side planes yield a cached curve across the element's width, which IsInLeftRightBoundaries
 * uses to test points. The clipping methods stretch a curve, keep the pieces inside
 * InfatedBeamSolid, and then clip those pieces again by a second solid, returning the piece that
 * lies on a reference curve. InfatedBeamSolid must be set before any clipping call; otherwise the
 * exception is caught and the method falls back to its default result.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry.DataClasses;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;
using BelveTra.GlobalConstants;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.PartAndFrame
{
    /// <summary>
    /// source means where nails must be placed, also contains the nailing vector
    /// </summary>
    public class PartNailingSource
    {
        /// <summary>
        /// Cache behind CurveBetweenLeftAndRightPlanes; it is also set directly through the
        /// property setter.
        /// </summary>
        Curve _curveBetweenLeftAndRightPlanes;
        public Element Element { get; set; }
        public Curve ElementLcCurve { get; set; }
        public Curve ElementCurve { get; set; }
        public Curve ElementCurveMoved { get; set; }
        public List<Curve> ElementCurvesClipedToPart { get; set; }
        public List<Curve> ElementCurvesClipedToPartAndElementSolid { get; set; } = new List<Curve>();
        public List<Curve> NailingCurves { get; set; }
        public List<Curve> NailingCurvesOriginal { get; set; }
        public double Width { get; set; } = 0.32808398950131235;
        
        public ProfileCurveModel ElementFaceCurveModel { get; set; }
        public Solid InfatedBeamSolid { get; set; }
        public Solid InfatedPartSolid { get; set; }

        public Plane LeftSidePlane { get; set; }

        public Plane RightSidePlane { get; set; }
        /// <summary>
        /// curve which is between left and right sides by a width of part
        /// </summary>
        public Curve CurveBetweenLeftAndRightPlanes
        {
            get
            {
                // Computed once when both planes are present; until then null is returned and the
                // next read tries again. Planes changed after caching don't update the curve
                // unless it is reset through the setter.
                if (_curveBetweenLeftAndRightPlanes == null)
                {
                    if (this.LeftSidePlane != null && this.RightSidePlane != null)
                        _curveBetweenLeftAndRightPlanes = this.LeftSidePlane.Origin.NewLine(this.LeftSidePlane.Origin.GetOnPlane(this.RightSidePlane), true);
                }
                
                return _curveBetweenLeftAndRightPlanes;
            }
            set { _curveBetweenLeftAndRightPlanes = value; }
        }
        
        public PartEdgeInfo EdgeInfo { get; set; }
        public PartNailingSource() { }

        public PartNailingSource(Element element)
        {
            this.Element = element;
            this.ElementCurve = element.GetLocationCurveCurve();
            // ElementCurveMoved and ElementLcCurve are separate clones, so moving them leaves
            // ElementCurve unchanged.
            this.ElementCurveMoved = ElementCurve.Clone();
            this.ElementLcCurve = ElementCurve.Clone();
        }

        /// <summary>
        /// The left plane is checked first, so it wins when both normals match; there is no null
        /// check, so both planes must be set.
        /// </summary>
        public Plane GetSidePlaneByVector(XYZ dir)
        {
            if (this.LeftSidePlane.Normal.AreEqual(dir)) return this.LeftSidePlane;
            else if (this.RightSidePlane.Normal.AreEqual(dir)) return this.RightSidePlane;

            return null;
        }
        /// <summary>
        /// Check if the end is in a part, otherwise end is outside a part, and must be clipped to fit in a part
        /// </summary>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        public bool IsElementEndInPart(int endIndex)
        {
            try
            {
                if (endIndex == 0)
                {
                    return ElementCurvesClipedToPart.Any(x => x.IsPointOnCurve(this.ElementCurve.GetEndPoint(0)));
                }
                else
                {
                    return ElementCurvesClipedToPart.Any(x => x.IsPointOnCurve(this.ElementCurve.GetEndPoint(1)));
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Segments are appended on each call, with no clearing or de-duplication, so repeated
        /// calls build up the list.
        /// </summary>
        public void InitIntersectWithBeamSolid(Curve curve)
        {
            try
            {
                SolidCurveIntersectionOptions iso = new SolidCurveIntersectionOptions();
                iso.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;

                var intersection1 = InfatedBeamSolid.IntersectWithCurve(curve, iso);

                var curves = intersection1.ToList();
                if (!CollectionUtils.IsNullOrEmptyIList(curves))
                {
                    this.ElementCurvesClipedToPartAndElementSolid.AddRange(curves);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the first piece that lies inside both inflated solids and on originalCurve
        /// within 0.001, else a beam-solid piece on originalCurve, else the input curve unchanged,
        /// which is also the result on any exception.
        /// </summary>
        public Curve ClipToSolids(Curve curve, Curve originalCurve, PartAnalysisInfo partInfo)
        {
            try
            {
                // The curve is extended by 3 at each end so the intersection isn't cut short at
                // the curve's own endpoints.
                Curve lengthenedCurve = CurveUtils.LenthenCurve(curve, 3, 3);

                SolidCurveIntersectionOptions iso = new SolidCurveIntersectionOptions();
                iso.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;

                var intersection1 = InfatedBeamSolid.IntersectWithCurve(lengthenedCurve, iso);

                foreach (var item1 in intersection1)
                {
                    var intersection2 = InfatedPartSolid.IntersectWithCurve(item1, iso);
                    foreach (Curve item2 in intersection2)
                    {
                        if (item2.IsOnCurve(originalCurve, 0.001)) return item2;
                    }

                    // The beam-only piece is tried only after none of its part-clipped pieces
                    // matched, so clipping by both solids takes priority.
                    if (item1.IsOnCurve(originalCurve, 0.001)) return item1;
                }
            }
            catch { }
            return curve;
        }

        /// <summary>
        /// Like ClipToSolids, but it clips ElementCurve by the given solid and has no beam-only
        /// fallback; it returns null when no piece lies on ElementCurve or when an exception is
        /// thrown.
        /// </summary>
        public Curve ClipElementCurveToSolids(Solid solid)
        {
            try
            {
                Curve lengthenedCurve = CurveUtils.LenthenCurve(ElementCurve, 3, 3);

                SolidCurveIntersectionOptions iso = new SolidCurveIntersectionOptions();
                iso.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;

                var intersection1 = InfatedBeamSolid.IntersectWithCurve(lengthenedCurve, iso);
                
                foreach (var item1 in intersection1)
                {
                    var intersection2 = solid.IntersectWithCurve(item1, iso);
                    foreach (Curve item2 in intersection2)
                    {
                        if (item2.IsOnCurve(ElementCurve, 0.001)) return item2;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// A point counts as inside when a plane through it, parallel to the left side, crosses
        /// CurveBetweenLeftAndRightPlanes; without a left plane, or on any exception, the result is
        /// false.
        /// </summary>
        public bool IsInLeftRightBoundaries(XYZ p)
        {
            bool result = false;
            try
            {
                if (this.LeftSidePlane != null)
                {
                    var pToLeftSide = p.NewPlane(this.LeftSidePlane.Normal);
                    var itLine = pToLeftSide.Intersect(CurveBetweenLeftAndRightPlanes, false);
                    result = itLine != null;
                }
            }
            catch { }

            return result;
        }
    }
}
