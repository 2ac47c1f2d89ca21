/*
 * Shared geometry and join queries used to place top and bottom plate insert lines. The
 * LengthenToPlanes overloads stretch or trim a straight insert curve so its ends land on the
 * segment's left and right lengthen planes, optionally with those planes moved to given origins.
 * The GetToLastConnectableMidPoint family builds a CustomJoinDimensionAnalyzer for a custom join
 * and reads the pass-through distance, the flange of the element that stops it and that element's
 * index. GetConnectedElement uses that index to pick the matching framing beam bound to the join.
 * Failures are swallowed and turned into 0, null or the unchanged curve.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Properties;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate
{
    /// <summary>
    /// ProfileInsertLineCalculator
    /// </summary>
    public static class ProfileInsertLineCalculator
    {
        #region "lengthen"
        public static Curve LengthenToPlanes(Curve insertCurve, ProfileSegment segment)
        {
            // A null segment passes null lengthens, so the curve comes back unchanged.
            return LengthenToPlanes(insertCurve, segment?.LeftLengthen, segment?.RightLengthen);
        }

        public static Curve LengthenToPlanes(Curve insertCurve, HorizontalFrameSegment segment)
        {
            return LengthenToPlanes(insertCurve, segment?.LeftLengthen, segment?.RightLengthen);
        }

        public static Curve LengthenToPlanes(Curve insertCurve, HorizontalFrameSegment segment, XYZ startOrigin, XYZ endOrigin)
        {
            return LengthenToPlanes(insertCurve, segment?.LeftLengthen, segment?.RightLengthen, startOrigin, endOrigin);
        }

        public static Curve LengthenToPlanes(Curve insertCurve, EndLengthen leftLengthen, EndLengthen rightLengthen)
        {
            try
            {
                // Only straight curves with at least one lengthen are changed; arcs and segments
                // without lengthens return as they came.
                if (!(insertCurve is Arc) && (leftLengthen != null || rightLengthen != null))
                {
                    // Both ends intersect this unbound copy of the original curve, so an end plane
                    // can lie beyond the current end and still be reached.
                    var unboundInsertCurve = CurveUtils.MakeUnbound(insertCurve);
                    if (rightLengthen?.Plane != null)
                    {
                        var rightPoint = unboundInsertCurve.CurvePlaneIntersection(rightLengthen.Plane);
                        if (rightPoint != null)
                        {
                            // The right end is replaced first, and the start is kept.
                            insertCurve = insertCurve.GetEndPoint(0).NewLineBound(rightPoint);
                        }
                    }
                    if (leftLengthen?.Plane != null)
                    {
                        var leftPoint = unboundInsertCurve.CurvePlaneIntersection(leftLengthen.Plane);
                        if (leftPoint != null)
                        {
                            // The left step keeps the current end, which may already be the new
                            // right point, so both ends can change in one call.
                            insertCurve = leftPoint.NewLineBound(insertCurve.GetEndPoint(1));
                        }
                    }
                }
            }
            catch
            {
                // ignore
            }

            // If an intersection throws, the catch keeps whatever was assigned before it, so the
            // curve may have only its right end moved.
            return insertCurve;
        }

        public static Curve LengthenToPlanes(Curve insertCurve, EndLengthen leftLengthen, EndLengthen rightLengthen, XYZ startOrigin, XYZ endOrigin)
        {
            try
            {
                if (!(insertCurve is Arc) && (leftLengthen != null || rightLengthen != null))
                {
                    var unboundInsertCurve = CurveUtils.MakeUnbound(insertCurve);
                    if (rightLengthen?.Plane != null)
                    {
                        // This overload keeps each lengthen plane's normal but moves the plane to
                        // endOrigin or startOrigin before intersecting, so the cut angle stays the
                        // same at a new position.
                        var rightPoint = unboundInsertCurve.CurvePlaneIntersection(Plane.CreateByNormalAndOrigin(rightLengthen.Plane.Normal, endOrigin));
                        if (rightPoint != null)
                        {
                            insertCurve = insertCurve.GetEndPoint(0).NewLineBound(rightPoint);
                        }
                    }
                    if (leftLengthen?.Plane != null)
                    {
                        var leftPoint = unboundInsertCurve.CurvePlaneIntersection(Plane.CreateByNormalAndOrigin(leftLengthen.Plane.Normal, startOrigin));
                        if (leftPoint != null)
                        {
                            insertCurve = leftPoint.NewLineBound(insertCurve.GetEndPoint(1));
                        }
                    }
                }
            }
            catch
            {
                // ignore
            }

            return insertCurve;
        }
        #endregion

        #region "GetConnectedElement"
        public static double GetToLastConnectableMidPoint(TotalFrame frame, Document doc
            , CustomConnectionBase block)
        {
            var flange = 0d;
            // The flange is not used; only the pass-through distance is returned.
            return GetToLastConnectableMidPoint(frame, doc, block, out flange);
        }

        /// <summary>
        /// Called as an extension on TotalFrame; it runs the same analysis but returns the flange
        /// and drops the distance.
        /// </summary>
        public static double GetLastConnectableElementFlange(this TotalFrame frame, Document doc, CustomConnectionBase block)
        {
            var flange = 0d;
            GetToLastConnectableMidPoint(frame, doc, block, out flange);
            return flange;
        }

        public static PointAndElement GetConnectedElement(TotalFrame frame, Document doc, ProfileSegment segment, StudType segmentStudType)
        {
            try
            {
                var blockSegment = PlateSegmentSeparateBlock.GetSegmentPlateSetting(segment, frame, segmentStudType);
                var customJoint = blockSegment?.Block;
                int lastConnectableElementIndex;
                double lastConnectableElementFlange;
                GetToLastConnectableMidPoint(frame, doc, customJoint, out lastConnectableElementFlange, out lastConnectableElementIndex);
                // An index of -1 means no connectable element was found, either from the analyzer
                // or because the analysis threw.
                if (lastConnectableElementIndex != -1)
                {
                    // The segment's framing beams are paired with the join's items, and the flange
                    // index is used as a position in that pairing.
                    var beamsBinding = CustomJoinToBeamsBinder.BindBeamsToCustomJoinItems(segment?.ProfileCurve?.GetAllFramingBeams(), customJoint, doc);
                    // If the pairing is shorter than the index, no element is returned rather than
                    // reading past the end.
                    if (beamsBinding.Count > lastConnectableElementIndex)
                    {
                        // The point is left null; only the beam from the pair is passed back.
                        return new PointAndElement(null, beamsBinding[lastConnectableElementIndex].Item1);
                    }
                }
            }
            catch
            {
                // ignore
            }

            // Reached when there is no index, the index is out of range, or any step threw.
            return null;
        }
        #endregion

        #region "private metods"
        private static double GetToLastConnectableMidPoint(TotalFrame frame, Document doc
            , CustomConnectionBase block, out double flangeOfElementThatStopsPassThrough)
        {
            int flangeElementIndex;
            return GetToLastConnectableMidPoint(frame, doc, block, out flangeOfElementThatStopsPassThrough, out flangeElementIndex);
        }

        private static double GetToLastConnectableMidPoint(TotalFrame frame, Document doc, CustomConnectionBase block
            , out double flangeOfElementThatStopsPassThrough, out int flangeElementIndex)
        {
            // Both out values are set before the try, so callers still get 0 and -1 when the
            // analyzer throws.
            flangeOfElementThatStopsPassThrough = 0;
            flangeElementIndex = -1;

            try
            {
                // The analyzer is sized by the frame's current layer width, and the pass-through
                // is measured from the join end along BasisX and BasisY.
                var customJointData = new CustomJoinDimensionAnalyzer(block, frame.GetCurrentLayerWidth(), doc);
                return customJointData.GetPassThroughFromJoinEnd(XYZ.BasisX, XYZ.BasisY, out flangeOfElementThatStopsPassThrough, out flangeElementIndex);
            }
            catch
            {
                // A failed analysis gives a pass-through of 0, so callers shift the insert line by
                // nothing.
                return 0;
            }
        }
        #endregion
    }
}
