/*
 * Helpers for Revit dimensions: they shift a dimension line to a snap offset from another
 * dimension, read snap distances from dimension types, pick out linear dimension types, resolve
 * the elements a dimension references, rebuild a dimension in reverse and compute one point per
 * reference along its segments. ChangeDimensionOffsetFromAnotherDimension relies on GetRealOffset,
 * which combines GetDimensionSnapDistance, GetDimensionStartPoint and GetDimensionDirectionVec;
 * GetDimensionEndpoints relies on GetReferencesAndPoints, which consults IsDimensionOrdinate. Most
 * methods catch every exception and return a neutral value such as XYZ.Zero, 0, false, an empty
 * list, null or the input dimension. Methods that move, create or delete elements need an open
 * Revit transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.CollectionExtensions;

namespace BelveTra.ElementUtils
{
    public static class DimensionUtils
    {
        /// <summary>
        /// Computes the shift with GetRealOffset and moves the dimension by it; when count is above
        /// 1 it moves by the same vector exactly once more, so any count of 2 or more doubles the
        /// displacement while the returned vector stays the single step. Returns XYZ.Zero if
        /// anything throws.
        /// </summary>
        public static XYZ ChangeDimensionOffsetFromAnotherDimension(Dimension dimensionToShift, Dimension dimensionToShiftTo,
            XYZ defaultPush, int count, int viewScale, XYZ viewDirection)
        {
            try
            {
                ShiftDimensionLineItem sh = DimensionUtils.GetRealOffset(dimensionToShift, dimensionToShiftTo, defaultPush, viewDirection, viewScale);
                ElementTransformUtils.MoveElement(dimensionToShift.Document, dimensionToShift.Id, sh._shiftVec);
                if (count > 1)
                {
                    ElementTransformUtils.MoveElement(dimensionToShift.Document, dimensionToShift.Id, sh._shiftVec);
                }
                // Regenerates so that later reads of the moved dimension's geometry see its new
                // position.
                DocumentRefreshUtils.RegenerateDocument(dimensionToShift.Document);
                return sh._shiftVec;
            }
            catch
            {
            }

            return XYZ.Zero;
        }

        /// <summary>
        /// Builds a plane through the start of the shifted dimension's curve, with normal equal to
        /// the dimension direction crossed with the view direction, and projects the target
        /// dimension's start point onto it. The projection distance is the real offset and the
        /// required gap is snap distance times view scale. Example: real offset 2.0, snap 0.03,
        /// scale 20 gives a gap of 0.6; along defaultPush the shift is 1.4 back toward the target,
        /// otherwise 2.6, which lands the dimension 0.6 beyond the target on its other side.
        /// </summary>
        private static ShiftDimensionLineItem GetRealOffset(Dimension dimensionToShift, Dimension dimensionToShiftTo,
            XYZ defaultPush, XYZ viewDirection, int viewScale = 20)
        {
            if (dimensionToShift.Location != null)
            {
                double dimensionToShiftTo_Snap = DimensionUtils.GetDimensionSnapDistance(dimensionToShiftTo);
                XYZ dimensionToShiftTo_StartPoint = DimensionUtils.GetDimensionStartPoint(dimensionToShiftTo);

                List<double> distances = new List<double>();

                XYZ vc = XYZ.BasisZ;
                // The initial BasisZ value of vc is replaced by the caller's view direction on the
                // next line, so only viewDirection shapes the plane.
                XYZ vce = DimensionUtils.GetDimensionDirectionVec(dimensionToShift);
                vc = viewDirection;

                // find the dimension plane first
                Plane plane = PlaneUtils.NewPlane(vce.CrossProduct(vc), dimensionToShift.Curve.Evaluate(0, false));

                XYZ dimensionToShiftPoint = ProjectionUtils.PointProjectionOnPlane(plane.Normal, plane.Origin, dimensionToShiftTo_StartPoint);
                // Unit vector from the target start point to its projection; it is zero when the
                // target start already lies in the plane.
                XYZ elementToDim_VectorNormalized = dimensionToShiftPoint.Subtract(dimensionToShiftTo_StartPoint).Normalize();
                
                distances.Add(dimensionToShiftTo_StartPoint.DistanceTo(dimensionToShiftPoint));

                ShiftDimensionLineItem shiftStruct = new ShiftDimensionLineItem();
                shiftStruct._dimPlane = plane;
                // The list holds a single distance, so Min returns that distance.
                shiftStruct._realOffset = distances.Min();
                shiftStruct._neededOffset = dimensionToShiftTo_Snap;
                shiftStruct._elementToDimVec = elementToDim_VectorNormalized;

                shiftStruct._distanceToShift = shiftStruct._realOffset - shiftStruct._neededOffset * viewScale;
                // With no usable direction, defaultPush is taken, so a zero offset gives a
                // distance of 0 minus 0.6 in the example, that is a shift of 0.6 along
                // defaultPush.
                if (shiftStruct._elementToDimVec.IsAlmostEqualTo(XYZ.Zero))
                {
                    shiftStruct._elementToDimVec = defaultPush;
                }

                // When the offset direction differs from defaultPush, the gap is added instead of
                // subtracted, moving the dimension past the target.
                if(!shiftStruct._elementToDimVec.IsAlmostEqualTo(defaultPush))
                {
                    shiftStruct._distanceToShift = (shiftStruct._realOffset + shiftStruct._neededOffset * viewScale);
                }

                // A positive distance moves against the offset direction, toward the target; a
                // negative one moves along it by its absolute value.
                if (shiftStruct._distanceToShift > 0)
                {
                    shiftStruct._shiftVec = shiftStruct._elementToDimVec.Negate() * shiftStruct._distanceToShift;
                }
                else
                {
                    shiftStruct._shiftVec = shiftStruct._elementToDimVec * Math.Abs(shiftStruct._distanceToShift);
                }

                return shiftStruct;
            }

            // A dimension without Location yields an item whose fields keep their default values.
            return new ShiftDimensionLineItem();
        }

        /// <summary>
        /// Points from the curve point at raw parameter 0.5 toward the point at parameter 0, so it
        /// runs opposite to the curve's own direction.
        /// </summary>
        public static XYZ GetDimensionDirectionVec(Dimension dimension)
        {
            // returns normalized vector
            return dimension.Curve.Evaluate(0, false).Subtract(dimension.Curve.Evaluate(0.5, false)).Normalize();
        }

        /// <summary>
        /// Gets parameter SNAP_DISTANCE
        /// </summary>
        /// <param name="dimensionToShiftTo"></param>
        /// <returns></returns>
        public static double GetDimensionSnapDistance(Dimension dimensionToShiftTo)
        {
            // Returns 0 for a null dimension or when reading the type fails.
            try
            {
                if (dimensionToShiftTo != null)
                {
                    return GetDimensionSnapDistance(dimensionToShiftTo.DimensionType);
                }
            }
            catch
            {
            }

            return 0;
        }

        public static double GetDimensionSnapDistance(DimensionType dt)
        {
            try
            {
                // Reads DIM_SNAP_DISTANCE in Revit internal units; a missing parameter throws and
                // the method returns 0.
                Parameter snapDistance = ParameterUtilsAc.GetParameter(dt, BuiltInParameter.DIM_SNAP_DISTANCE);
                return snapDistance.AsDouble();
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Bound curves give their first endpoint; unbound curves give the point at raw parameter
        /// 0.
        /// </summary>
        public static XYZ GetDimensionStartPoint(Dimension dimension)
        {
            // first shall be start point, last end
            if (dimension.Curve.IsBound)
            {
                return CurveUtils.GetEndPoint(dimension.Curve, 0);
            }
            else
            {
                return dimension.Curve.Evaluate(0, false);
            }
        }

        /// <summary>
        /// Keeps types whose style is Linear or LinearFixed and that are not spot dimension types,
        /// then only those exposing the DIM_LINEAR_DIM_TYPE parameter. If a step throws, the list
        /// stays as the last completed step left it, empty if the cast failed.
        /// </summary>
        public static List<DimensionType> GetLinearDimensionTypesInProject(this Document doc)
        {
            List<Element> e = CollectorUtils.GetElementTypesOfClass(doc, typeof(DimensionType));
            List<DimensionType> dts = new List<DimensionType>();

            if (e != null && e.Count > 0)
            {
                try
                {
                    dts = e.Cast<DimensionType>().ToList();
                    dts = dts.FindAll(x => x != null &&
                                           (((x.StyleType == DimensionStyleType.Linear) || (x.StyleType == DimensionStyleType.LinearFixed)) &&
                                            !(x is SpotDimensionType))).ToList();
                    dts = dts.FindAll(x => HasLinearParameterVisible(ParameterUtilsAc.ParametersSet(x))).ToList();
                }
                catch
                {
                }
            }

            return dts;
        }

        /// <summary>
        /// Returns true on the first parameter whose built-in id is DIM_LINEAR_DIM_TYPE, and false
        /// when none matches or any exception occurs during the scan.
        /// </summary>
        public static bool HasLinearParameterVisible(ParameterSet ps)
        {
            try
            {
                foreach (Parameter p in ps)
                {
                    if (((p.Definition as InternalDefinition).BuiltInParameter) == BuiltInParameter.DIM_LINEAR_DIM_TYPE)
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

        public static DimensionType GetDefaultLinearDimensionType(this Document doc)
        {
            if (doc != null)
            {
                // Returns null when the document is null or has no default linear dimension type.
                ElementId defaultDimensionTypeId = doc.GetDefaultElementTypeId(ElementTypeGroup.LinearDimensionType);
                if (defaultDimensionTypeId != ElementId.InvalidElementId)
                {
                    return CollectorUtils.GetElement(doc, defaultDimensionTypeId) as DimensionType;
                }
            }
            return null;
        }

        /// <summary>
        /// Falls back to the document's default linear type when none is given, then scales the
        /// type's snap distance by the view scale; for example a snap of 0.03 in a 1:50 view gives
        /// 1.5. Returns 0 on a null view, no type or failure.
        /// </summary>
        public static double GetSnapDistanceInView(View v, DimensionType dt = null)
        {
            try
            {
                if (v != null)
                {
                    if (dt == null)
                    {
                        dt = GetDefaultLinearDimensionType(v.Document);
                    }

                    if (dt != null)
                    {
                        return GetDimensionSnapDistance(dt) * v.Scale;
                    }
                }
            }
            catch
            {
            }

            return 0;
        }

        /// <summary>
        /// Resolves each reference to its element; when the element is a link instance and the
        /// reference carries a linked id, the element is taken from the linked document instead. A
        /// failing reference is skipped, while a failure outside the loop, such as a null
        /// dimension, returns null.
        /// </summary>
        public static List<Element> GetElements(Dimension dimension)
        {
            try
            {
                Document doc = dimension.Document;
                List<Element> elements = new List<Element>();
                foreach (Reference r in dimension.References)
                {
                    try
                    {
                        Element element = CollectorUtils.GetElement(doc, r.ElementId);
                        RevitLinkInstance rli = element as RevitLinkInstance;
                        if (rli != null && r.LinkedElementId != ElementId.InvalidElementId)
                        {
                            element = CollectorUtils.GetElement(rli.GetLinkDocument(), r.LinkedElementId);
                        }

                        elements.Add(element);
                    }
                    catch
                    {
                    }
                }

                return elements;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// True when any segment value is negative. A segment without a value throws and the method
        /// returns false without checking the rest.
        /// </summary>
        public static bool HasMinusSegments(this Dimension dimension)
        {
            try
            {
                if (dimension != null && dimension.Segments != null)
                {
                    foreach (DimensionSegment s in dimension.Segments)
                    {
                        if (DoubleUtilities.IsNegative(s.Value.Value))
                        {
                            return true;
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        public static Line GetBoundDimensionLine(Dimension dim)
        {
            Line result = LocationUtils.GetLocationCurveLine(dim);
            if (result != null)
            {
                if (!result.IsBound) // this operation can be made only if dimension is unbound, otherwise it would make bound dimension unbound
                {
                    XYZ dimensionWillStartAt = result.Origin;
                    XYZ dimensionEndsAt = result.Origin;

                    if (dim.Segments != null && !dim.Value.HasValue)
                    {
                        foreach (DimensionSegment seg in dim.Segments)
                        {
                            if (seg.Value.HasValue)
                            {
                                dimensionEndsAt += result.Direction * seg.Value.Value;
                            }
                        }
                    }
                    else
                    {
                        dimensionEndsAt += result.Direction * dim.Value.Value;
                    }
                    result = LineUtils.NewLineBound(dimensionWillStartAt, dimensionEndsAt);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a dimension in the same view with the same type, a reversed line and references
        /// in reverse order, then deletes the old one and returns the new one. On failure, or when
        /// dim is null, the input is returned.
        /// </summary>
        public static Dimension FlipDimension(Dimension dim)
        {
            try
            {
                Dimension newDimension = dim?.Document.Create.NewDimension(dim.View, LineUtils.ReverseLine(dim.Curve as Line), Reverse(dim.References), dim.DimensionType);
                if (newDimension != null)
                {
                    DocumentUtils.DeleteElement(dim);
                    return newDimension;
                }
            }
            catch
            {
            }
            return dim;
        }

        public static ReferenceArray ToReferenceArray(List<Reference> referenceList)
        {
            // A null or empty list gives an empty array.
            if (referenceList != null && referenceList.Any())
            {
                ReferenceArray ra = new ReferenceArray();
                for (int i = 0; i < referenceList.Count; i++)
                {
                    ra.Append(referenceList[i]);
                }
                return ra;
            }
            return new ReferenceArray();
        }

        public static List<Reference> ReferenceArrayToList(ReferenceArray ra)
        {
            List<Reference> referenceList = new List<Reference>();

            if (ra != null && ra.Size > 0)
            {
                foreach (Reference r in ra)
                {
                    referenceList.Add(r);
                }
            }

            return referenceList;
        }

        /// <summary>
        /// Copies into a new array from last to first, leaving the input array untouched.
        /// </summary>
        public static ReferenceArray Reverse(ReferenceArray ra)
        {
            ReferenceArray ret = new ReferenceArray();

            if (ra != null && ra.Size > 0)
            {
                for (int i = ra.Size - 1; i >= 0; i--)
                {
                    ret.Append(ra[i]);
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets all endpoints of dimension
        /// </summary>
        /// <param name="dimensions"></param>
        /// <returns>Empty list if none found</returns>
        public static List<XYZ> GetDimensionEndpoints(IEnumerable<Dimension> dimensions)
        {
            List<XYZ> points = new List<XYZ>();

            if (dimensions != null)
            {
                foreach (Dimension d in dimensions)
                {
                    List<ReferenceAndPointInDimension> dimensionPoints = GetReferencesAndPoints(d);
                    if (dimensionPoints.Count >= 2)
                    {
                        points.Add(dimensionPoints.FirstOrDefault().Point);
                        points.Add(dimensionPoints.LastOrDefault().Point);
                    }
                }
            }

            return points;
        }

        /// <summary>
        /// Returns list of ReferenceAndPointInDimension, point is 1 foot from the element start/end point
        /// </summary>
        /// <param name="dimension"></param>
        /// <returns></returns>
        public static List<ReferenceAndPointInDimension> GetReferencesAndPoints(Dimension dimension, bool includeStartEndPointsWhenNoSegments = false)
        {
            List<ReferenceAndPointInDimension> elements = new List<ReferenceAndPointInDimension>();

            try
            {
                if (dimension?.Segments != null)
                {
                    if (dimension.NumberOfSegments > 0)
                    {
                        TransformationUtils.MoveElementToRefresh(dimension);

                        // Non-line curves yield an empty list.
                        Line l = dimension.Curve as Line;
                        if (l != null)
                        {
                            bool ordinate = IsDimensionOrdinate(dimension); // if dimension is ordinate, no arrows, points are on ends of dimension segments

                            XYZ dimensionDirection = l.Direction;
                            for (int i = 0; i < dimension.Segments.Size; i++)
                            {
                                DimensionSegment segment = dimension.Segments.get_Item(i);
                                try
                                {
                                    if (segment.Value.HasValue)
                                    {
                                        // pointOfElement is point where dimension arrow is pointing, somewhere in the middle of element if dimension is not linear arrow dimension
                                        XYZ pointOfElement = segment.Origin;  // closer than segment.ArrowPosition

                                        // for some reason it is sometimes needed to add instead of subtract and the other way around ...
                                        XYZ ptFor = pointOfElement + dimensionDirection.Negate() * segment.Value.Value / 2;
                                        XYZ ptBack = pointOfElement + dimensionDirection * segment.Value.Value / 2;

                                        // but for ordinate are points opposite
                                        if (ordinate)
                                        {
                                            ptBack = segment.Origin;
                                            ptFor = ptBack + dimensionDirection.Negate() * segment.Value.Value;
                                        }

                                        ReferenceAndPointInDimension rapi1 = new ReferenceAndPointInDimension(dimension.References.get_Item(i), ptFor);
                                        ReferenceAndPointInDimension rapi2 = new ReferenceAndPointInDimension(dimension.References.get_Item(i + 1), ptBack);

                                        elements.Add(rapi1);
                                        elements.Add(rapi2);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without segments, and only when requested, the first two references get
                        // points one unit of the curve vector before and after the dimension
                        // origin.
                        if (includeStartEndPointsWhenNoSegments && dimension.References.Size >= 2)
                        {
                            ReferenceAndPointInDimension rapi1 = new ReferenceAndPointInDimension(dimension.References.get_Item(0), dimension.Origin + VectorUtils.GetVectorOfCurve(dimension.Curve).Negate() * 1); // ordinate is always starting at right side and ending at left
                            ReferenceAndPointInDimension rapi2 = new ReferenceAndPointInDimension(dimension.References.get_Item(1), dimension.Origin + VectorUtils.GetVectorOfCurve(dimension.Curve) * 1);

                            elements.Add(rapi1);
                            elements.Add(rapi2);
                        }
                    }
                }
            }
            catch
            {
            }

            return elements;
        }

        /// <summary>
        /// Compares the type's DIM_LINEAR_DIM_TYPE integer, read with default -1, to the ordinate
        /// value; null or failure gives false.
        /// </summary>
        public static bool IsDimensionOrdinate(this Dimension dim)
        {
            bool ret = false;

            try
            {
                if (dim != null)
                {
                    ret = ParameterUtilsAc.GetParameterValueAsInteger(dim.DimensionType, BuiltInParameter.DIM_LINEAR_DIM_TYPE, -1) == (int)(DimLinearDimensionType.DLDT_ORDINATE);
                }
            }
            catch
            {
            }

            return ret;
        }
    }

    /// <summary>
    /// Reference and Point item for Dimension. If point needs to be found for the rest of the reference, than reference.ElementId and point returned from DimensionUtils.GetReferenceAndPoints shall be null
    /// </summary>
    public class ReferenceAndPointInDimension
    {
        /// <summary>
        /// Dimension reference which represents some element
        /// </summary>
        public Reference Reference { get; set; }

        /// <summary>
        /// Point where the element is dimensioned, somewhere in the middle of element if dimension is not linear arrow dimension
        /// </summary>
        public XYZ Point { get; set; }

        public ReferenceAndPointInDimension(Reference reference, XYZ point)
        {
            this.Reference = reference;
            this.Point = point;
        }
    }
}
