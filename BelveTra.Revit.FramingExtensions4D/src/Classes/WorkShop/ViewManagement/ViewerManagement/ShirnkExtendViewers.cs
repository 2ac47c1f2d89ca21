/*
 * Grows or trims the crop box of each assembly view so its edges line up with the dimension
 * boundaries of the other visible views. ExtendCropViews turns each crop box corner into model
 * coordinates. For every other view's boundary it then calls ApplyBoundaries twice, once along the
 * view's up direction and once along its right direction. ApplyBoundaries pushes a corner out in
 * place when a boundary plane lies beyond it; otherwise it only reports how far that side may move
 * inward. The caller applies the inward moves after all boundaries are seen and maps the corners
 * back into the crop box.
 */
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.ViewerManagement
{
    public static class ShirnkExtendViewers
    {
        /// <summary>
        /// Does nothing unless ExtendViewers is set. Boundaries come only from views marked visible
        /// in their config item, yet every view in allViews is adjusted, against all boundaries
        /// except its own.
        /// </summary>
        public static void ExtendCropViews(Document doc, List<View> allViews, AssemblyViewConfig assemblyConfig)
        {
            bool allowToShorthen = true;
            if (assemblyConfig.ExtendViewers)
            {
                DocumentRefreshUtils.RegenerateDocument(doc);
                List<View> toBeVisibleViews = new List<View>();
                foreach (View view in allViews)
                {
                    AssemblyViewConfigItem config = assemblyConfig.GetViewParameters(view);
                    if (config != null && config.ViewsAreVisible)
                    {
                        toBeVisibleViews.Add(view);
                    }

                }

                List<ViewDimensionBoundary> viewDimensionBoundaries = ViewDimensionBoundaryUtils.GetDimensionBoundaries(doc, toBeVisibleViews);
                foreach (View view in allViews)
                {
                    // An exception for one view is swallowed so the remaining views are still
                    // processed.
                    try
                    {
                        // Changes go to a clone, so the view keeps its crop box unless the final
                        // comparison finds a change.
                        BoundingBoxXYZ cropBox = view.CropBox.Clone();
                        if (cropBox != null)
                        {
                            // Read before the crop box is replaced and written back after it, so
                            // the view keeps this angle.
                            double oldAngle = view.GetParameterValueAsDoubleNotNullable(BuiltInParameter.VIEWER_CROP_REGION_ANGLE_FROM_NORTH);
                            XYZ maxInViewPort = cropBox.Max;
                            XYZ minInViewPort = cropBox.Min;
                            // Min and Max are in the box's own coordinates; the transform turns
                            // them into model points to measure against the boundary planes.
                            XYZ maxInModel = cropBox.Transform.OfPoint(maxInViewPort);
                            XYZ minInModel = cropBox.Transform.OfPoint(minInViewPort);
                            // -999 means no shrink recorded. A shrink is kept only when it is
                            // negative and greater than the current value, so each side ends with
                            // the negative value closest to zero, the smallest inward move any
                            // boundary asks for. The double.MinValue that ApplyBoundaries reports
                            // for no shrink is never kept.
                            int lack = -999;
                            double maxMinusBot = lack; double minMinusTOp = lack;
                            double maxMinusRight = lack; double minMinusLeft = lack;
                            // A side that any view has extended is never shrunk afterwards.
                            bool topGrown = false; bool botGrown = false; bool rightGrown = false; bool leftGrown = false;
                            foreach (ViewDimensionBoundary dimView in viewDimensionBoundaries)
                            {
                                if (dimView.View.Id != view.Id)
                                {
                                    XYZ maxBefore = maxInModel; XYZ minBefore = minInModel;
                                    // The first out value is the inward distance for the max (top)
                                    // side and the second is for the min (bottom) side. The
                                    // right-direction call below starts from corners this call may
                                    // already have moved.
                                    ApplyBoundaries(dimView, ref maxInModel, ref minInModel, view.UpDirection, out double minMinus, out double maxMinus, allowToShorthen);
                                    // ApplyBoundaries assigns a new XYZ only when it extends a
                                    // corner, so a changed reference means that side grew.
                                    topGrown |= !ReferenceEquals(maxBefore, maxInModel);
                                    botGrown |= !ReferenceEquals(minBefore, minInModel);
                                    maxBefore = maxInModel; minBefore = minInModel;
                                    ApplyBoundaries(dimView, ref maxInModel, ref minInModel, view.RightDirection, out double maxMinusRightTmp, out double minMinusLeftTmp, allowToShorthen);
                                    rightGrown |= !ReferenceEquals(maxBefore, maxInModel);
                                    leftGrown |= !ReferenceEquals(minBefore, minInModel);
                                    if (allowToShorthen)
                                    {
                                        if (minMinus < 0 && minMinus > minMinusTOp)
                                        {
                                            minMinusTOp = minMinus;
                                        }
                                        if (maxMinus < 0 && maxMinus > maxMinusBot)
                                        {
                                            maxMinusBot = maxMinus;
                                        }
                                        if (maxMinusRightTmp < 0 && maxMinusRightTmp > maxMinusRight)
                                        {
                                            maxMinusRight = maxMinusRightTmp;
                                        }
                                        if (minMinusLeftTmp < 0 && minMinusLeftTmp > minMinusLeft)
                                        {
                                            minMinusLeft = minMinusLeftTmp;
                                        }
                                    }
                                }
                            }
                            if (allowToShorthen)
                            {

                                // Example: a minMinusTOp of -2 moves the max corner 2 units
                                // against UpDirection. A maxMinusBot of -2, times the negated
                                // direction, moves the min corner 2 units along it. Both pull an
                                // edge inward.
                                if (minMinusTOp != lack && !topGrown)
                                {
                                    maxInModel += (view.UpDirection * minMinusTOp);
                                }
                                if (maxMinusBot != lack && !botGrown)
                                {
                                    minInModel += (view.UpDirection.Negate() * maxMinusBot);
                                }
                                if (maxMinusRight != lack && !rightGrown)
                                {
                                    maxInModel += (view.RightDirection * maxMinusRight);
                                }
                                if (minMinusLeft != lack && !leftGrown)
                                {
                                    minInModel += (view.RightDirection.Negate() * minMinusLeft);
                                }
                            }
                            cropBox.Max = cropBox.Transform.Inverse.OfPoint(maxInModel);
                            cropBox.Min = cropBox.Transform.Inverse.OfPoint(minInModel);
                            // The crop box and angle are written only when a corner moved beyond
                            // the tolerance of IsTwoPointsEqual.
                            if (!PointUtils.IsTwoPointsEqual(view.CropBox.Max, cropBox.Max) || !PointUtils.IsTwoPointsEqual(view.CropBox.Min, cropBox.Min))
                            {
                                view.CropBox = cropBox;
                                view.SetParameterValue(BuiltInParameter.VIEWER_CROP_REGION_ANGLE_FROM_NORTH, oldAngle);
                            }
                        }
                    }
                    catch { }
                }
            }

        }
        /// <summary>
        /// Only planes whose normal is parallel to direction, with either sign, are used, so each
        /// call acts on one axis. With no such plane nothing moves and both outs stay
        /// double.MinValue, meaning no shrink.
        /// </summary>
        private static void ApplyBoundaries(ViewDimensionBoundary boundary, ref XYZ maxInModel, ref XYZ minInModel, XYZ direction, out double minMinus, out double maxMinus, bool allowToShorthen)
        {
            minMinus = double.MinValue;
            maxMinus = double.MinValue;
            List<Plane> planes = new List<Plane>();
            if (boundary.BottomPlane != null && direction.IsVectorsEqualAnySide(boundary.BottomPlane.Normal))
            {
                planes.Add(boundary.BottomPlane);
            }
            if (boundary.TopPlane != null && direction.IsVectorsEqualAnySide(boundary.TopPlane.Normal))
            {
                planes.Add(boundary.TopPlane);
            }
            if (boundary.LeftPlane != null && direction.IsVectorsEqualAnySide(boundary.LeftPlane.Normal))
            {
                planes.Add(boundary.LeftPlane);
            }
            if (boundary.RightPlane != null && direction.IsVectorsEqualAnySide(boundary.RightPlane.Normal))
            {
                planes.Add(boundary.RightPlane);
            }
            // The zeros collect the largest outward distance of each corner. The -9.9999999E+07
            // values collect the negative distance closest to zero, which belongs to the nearest
            // plane inside the box.
            double maxDist = 0;
            double minMinusDist = -9.9999999E+07;
            double maxMinusDist = 0;
            double minMinusMinusDist = -9.9999999E+07;

            foreach (Plane p in planes)
            {
                XYZ maxProj = p.PointProjectionOnPlane(maxInModel);
                XYZ minProj = p.PointProjectionOnPlane(minInModel);
                // As used below, a positive value is treated as the plane lying outside the
                // corner: beyond max along direction, or beyond min along the negated direction.
                double maxDistance = PointUtils.GetDistanceWithSign(maxInModel, maxProj, direction);
                double minDistance = PointUtils.GetDistanceWithSign(minInModel, minProj, direction.Negate());
                if (maxDistance > maxDist)
                {
                    maxDist = maxDistance;
                }
                if (maxDistance < 0)
                {
                    if (maxDistance > minMinusDist)
                    {
                        minMinusDist = maxDistance;
                    }
                }
                if (minDistance > maxMinusDist)
                {
                    maxMinusDist = minDistance;
                }
                if (minDistance < 0)
                {
                    if (minDistance > minMinusMinusDist)
                    {
                        minMinusMinusDist = minDistance;
                    }
                }
            }
            // Extension wins: a corner is pushed out by the largest outward distance. An inward
            // distance is reported only when no plane lies outside that side.
            if (maxDist > 0)
            {
                maxInModel = maxInModel + direction * maxDist;
            }
            else if (minMinusDist < 0)
            {
                // The inward move must be under half the min-to-max distance GetDistance gives
                // along direction. Example: a distance of 10 and a nearest inner plane 3 inside
                // gives -3, which is reported since 3 < 5; a plane 6 inside reports nothing.
                if (Math.Abs(minMinusDist) < PointUtils.GetDistance(minInModel, maxInModel, direction) / 2)
                {
                    minMinus = minMinusDist;
                }
            }
            if (maxMinusDist > 0)
            {
                minInModel = minInModel + direction.Negate() * maxMinusDist;
            }
            else if (minMinusMinusDist < 0)
            {
                if (Math.Abs(minMinusMinusDist) < PointUtils.GetDistance(minInModel, maxInModel, direction) / 2)
                {
                    maxMinus = minMinusMinusDist;

                }
            }
        }
    }
}
