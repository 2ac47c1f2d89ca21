/*
 * Computes offset vectors that move tags away from other tags or from the element they tag, and
 * applies those moves. Occupied space is kept as a caller-owned list of Outline boxes. Each
 * overlap test first slides one box along the view direction to the other box's depth, so only
 * overlap as seen on the view plane counts. AvoidOverlapForTags detects a clash and hands off to
 * SearchForEmptyNoElmentPst, which returns either a one-tag-size step or the first clear offset
 * from a probe on alternating sides. ApplyMoveAfterOverlap then moves the tag and its outline
 * together, so later checks see the new place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.TagOverlap
{
    public static class TagOverlapFixer
    {
        /// <summary>
        /// Runs only when the preferred position asks to avoid overlap. The result is XYZ.Zero when
        /// that is off, when nothing clashes, or when no free spot is found.
        /// </summary>
        public static XYZ AvoidOverlapForTags(Document doc, View view, List<Outline> elementOutlines,
            Element elementToTag, TaggingDetails td, ITagElement tag, Outline tagOutline)
        {
            if (td.PreferredPosition.AvoidTagOverlap)
            {
                // An empty list is filled in place from the tags stored under SmartViewTags for
                // this view, after missing tags are dropped, so later calls with the same list
                // skip this step. Tags without a view bounding box are skipped.
                if (elementOutlines.Count == 0)
                {
                    var filter = ViewTags.GetViewTags(view, "SmartViewTags");
                    filter.DeleteMissingTags(doc);
                    var tags = filter.GetTagElements(doc);
                    foreach (var member in tags)
                    {
                        var boundingBox = member.get_BoundingBox(view);
                        if (boundingBox == null) continue;
                        var tagOutline2 = BoundingBoxUtils.GetOutline(boundingBox);
                        if (tagOutline2 == null) continue;
                        elementOutlines.Add(tagOutline2);
                    }
                }

                var outlinesIntersect =
                    CheckIfThereAreIntersectingTags(elementOutlines, tagOutline, view, elementToTag);
                if (outlinesIntersect)
                {
                    var direction = view.RightDirection;
                    var preferredPositionCorrection = new PositionCorrection
                    {
                        TagginPositionCorrectionDirection = TagginRulePositionCorrection.Horizontal,
                        PositionCorrectionSearchDistance = 50,
                    };
                    // Tags with horizontal orientation are shifted along the view's up direction;
                    // all others move along its right direction.
                    if (tag.TagOrientation == (int)TagOrientation.Horizontal)
                    {
                        preferredPositionCorrection.TagginPositionCorrectionDirection =
                            TagginRulePositionCorrection.Vertical;
                        direction = view.UpDirection;
                    }

                    // Passing false makes the search test each spot against the other tag
                    // outlines, starting from the given tagOutline rather than the tag's bounding
                    // box.
                    var distance = SearchForEmptyNoElmentPst(tag.GetElement(), view, direction,
                        elementToTag, false, elementOutlines, myTagOutline:tagOutline);
                    return distance;
                }
            }
            return XYZ.Zero;
        }
        
        /// <summary>
        /// Follows the same flow as the overload above, but without the AvoidTagOverlap check or
        /// outline loading. The search starts from the tag's view bounding box, and any exception
        /// gives XYZ.Zero.
        /// </summary>
        public static XYZ AvoidOverlapForTags(View view, List<Outline> elementOutlines,
            Element elementToTag, IndependentTag tag, Outline tagOutline)
        {
            try
            {
                var outlinesIntersect =
                    CheckIfThereAreIntersectingTags(elementOutlines, tagOutline, view, elementToTag);
                if (outlinesIntersect)
                {
                    var direction = view.RightDirection;
                    var preferredPositionCorrection = new PositionCorrection
                    {
                        TagginPositionCorrectionDirection = TagginRulePositionCorrection.Horizontal,
                        PositionCorrectionSearchDistance = 50,
                    };
                    if (tag.TagOrientation == (int)TagOrientation.Horizontal)
                    {
                        preferredPositionCorrection.TagginPositionCorrectionDirection =
                            TagginRulePositionCorrection.Vertical;
                        direction = view.UpDirection;
                    }

                    var distance = SearchForEmptyNoElmentPst(tag, view, direction,
                        elementToTag, false, elementOutlines);
                    return distance;
                }
            }
            catch
            {
                // ignored
            }

            return XYZ.Zero;
        }

        /// <summary>
        /// Room tags move through their Location and other tags through TagHeadPosition. The
        /// outline then gets the same shift so it keeps matching the tag. Failures are swallowed,
        /// and a failed move leaves the outline where it was.
        /// </summary>
        public static void ApplyMoveAfterOverlap(Element elementToTag, Element tag, XYZ dPst, Outline tagOutline)
        {
            try
            {
                if (elementToTag is Room)
                {
                    (tag as RoomTag).Location.Move(dPst);
                }
                else
                {
                    (tag as IndependentTag).TagHeadPosition += dPst;
                }
                tagOutline.MinimumPoint += dPst;
                tagOutline.MaximumPoint += dPst;
            }
            catch
            {
                // ignored
            }
        }
        /// <summary>
        /// Each stored outline is shifted along the view direction by the signed centre distance,
        /// which moves the stored outline itself to the tested outline's depth. The test uses a
        /// 0.01 ft tolerance and stops at the first hit.
        /// </summary>
        public static bool CheckIfThereAreIntersectingTags(List<Outline> elementPoints, Outline outline, View view, Element elToTag)
        {
            var checkingOutlinePoint1 = (outline.MinimumPoint + outline.MaximumPoint) / 2;
            foreach (var item in elementPoints)
            {
                var elementPointCenter1 = (item.MinimumPoint + item.MaximumPoint) / 2;
                var distance =
                    PointUtils.GetDistanceInVerctorWithSign(elementPointCenter1, checkingOutlinePoint1, view.ViewDirection);
                
                item.MaximumPoint += view.ViewDirection * distance;
                item.MinimumPoint += view.ViewDirection * distance;
                if (outline.Intersects(item, 0.01))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Estimates a tag's on-screen height and width from its bounding box. The box is split
        /// into its extent along the box X axis (minToProjected) and the remaining span
        /// (projectedToMax). The legs of each side are then solved from the X and Y components of
        /// the view's right direction. Returns (height, width), or (0,0) on any failure.
        /// </summary>
        public static Tuple<double,double> GetTagDimensionsOnPlaneZ(Document doc, BoundingBoxXYZ bb, View view)
        {
            try
            {
                Plane minPlane = PlaneUtils.NewPlane(bb.Transform.BasisX, bb.Min);
                Plane maxPlane = PlaneUtils.NewPlane(bb.Transform.BasisX.Negate(), bb.Max);

                XYZ projectedMin = ProjectionUtils.PointProjectionOnPlane(maxPlane, bb.Min);

                XYZ projectedMax = ProjectionUtils.PointProjectionOnPlane(minPlane, bb.Max);

                double minToProjected = bb.Min.DistanceTo(projectedMin);
                double projectedToMax = projectedMin.DistanceTo(bb.Max);
                double rightX = Math.Abs(view.RightDirection.X);
                double rightY = Math.Abs(view.RightDirection.Y);


                // Degenerate directions give (0,0). With right (1,0,0), heightLegY is 0 and
                // heightLegX is 0/0, which is NaN. With equal X and Y components, the denominator
                // is zero.
                double heightLegY = (minToProjected * rightX * rightY - rightY * rightY * projectedToMax) / (rightX * rightX - rightY * rightY);
                double heightLegX = rightX * heightLegY / rightY;


                double widthLegX = minToProjected - heightLegX;
                double widthLegY = projectedToMax - heightLegY;

                var width = Math.Sqrt(widthLegX * widthLegX + widthLegY * widthLegY);
                var height = Math.Sqrt(heightLegY * heightLegY + heightLegX * heightLegX);

                if (double.IsNaN(height) || double.IsInfinity(height) || double.IsNaN(width) || double.IsInfinity(width))
                    return Tuple.Create(0.0, 0.0);
                return Tuple.Create(height, width);
            }
            catch
            {
            }
            return Tuple.Create(0.0, 0.0);
        }
        
        /// <summary>
        /// Returns one tag-size step along direction. A world-axis direction uses the box extent on
        /// that axis. In views whose up is not ±Z, the estimate above is used: height for right or
        /// left moves, width otherwise. In all other cases the box's horizontal diagonal is used.
        /// </summary>
        public static XYZ MoveToDesiredDirectioByTagBoxSize(Element tag, View view, XYZ direction)
        {
            var bb = tag.get_BoundingBox(view);

            if (direction.IsAlmostEqualTo(XYZ.BasisZ) || direction.Negate().IsAlmostEqualTo(XYZ.BasisZ))
            {
                return direction * (bb.Max.Z - bb.Min.Z);
            }

            if (direction.IsAlmostEqualTo(XYZ.BasisX) || direction.Negate().IsAlmostEqualTo(XYZ.BasisX))
            {
                return direction * (bb.Max.X - bb.Min.X);
            }

            if (direction.IsAlmostEqualTo(XYZ.BasisY) || direction.Negate().IsAlmostEqualTo(XYZ.BasisY))
            {
                return direction * (bb.Max.Y - bb.Min.Y);
            }

            if (!view.UpDirection.IsAlmostEqualTo(XYZ.BasisZ, 0.0001) && !view.UpDirection.IsAlmostEqualTo(-XYZ.BasisZ, 0.0001))
            {
                var boxSize = GetTagDimensionsOnPlaneZ(view.Document, bb, view);
                if (direction.IsAlmostEqualTo(view.RightDirection) || direction.IsAlmostEqualTo(-view.RightDirection))
                {
                    return direction * boxSize.Item1;
                }
                return direction * boxSize.Item2;
            }

            // The distance from Min to a vertical line through Max is the box's diagonal in XY;
            // for example, Min (0,0,0) and Max (3,4,1) give 5.
            var l = LineUtils.NewLineUnbound(bb.Max, XYZ.BasisZ);
            var p = ProjectionUtils.GetPointProjected(l, bb.Min);
            var distance = p.DistanceTo(bb.Min);
            return direction * distance;
        }
        
        /// <summary>
        /// With avoidOverlapElementToTag set and no forced search, no clash is tested and the
        /// result is the same one-tag-size step as MoveToDesiredDirectioByTagBoxSize.
        /// </summary>
        public static XYZ SearchForEmptyNoElmentPst(Element tag, View view, XYZ direction, Element elementToTag,
            bool avoidOverlapElementToTag = true,
            List<Outline> elementOutlines=null, XYZ tagOutlineDelta = null,
            bool forceSearchLoop = false, Outline myTagOutline = null)
        {
            var directionMultiplication = 1;
            var counter = 1;

            var minDistance = 0.01;
            var maxDistance = 10d;

            var bb = tag.get_BoundingBox(view);
            
            if (avoidOverlapElementToTag && !forceSearchLoop)
            {
                if (direction.IsAlmostEqualTo(XYZ.BasisZ) || direction.Negate().IsAlmostEqualTo(XYZ.BasisZ))
                {
                    return direction * (bb.Max.Z - bb.Min.Z);
                }
                if (direction.IsAlmostEqualTo(XYZ.BasisX) || direction.Negate().IsAlmostEqualTo(XYZ.BasisX))
                {
                    return direction * (bb.Max.X - bb.Min.X);
                }
                if (direction.IsAlmostEqualTo(XYZ.BasisY) || direction.Negate().IsAlmostEqualTo(XYZ.BasisY))
                {
                    return direction * (bb.Max.Y - bb.Min.Y);
                }
                if (!view.UpDirection.IsAlmostEqualTo(XYZ.BasisZ, 0.0001) && !view.UpDirection.IsAlmostEqualTo(-XYZ.BasisZ, 0.0001))
                {
                    var boxSize = GetTagDimensionsOnPlaneZ(view.Document, bb, view);
                    if (direction.IsAlmostEqualTo(view.RightDirection) || direction.IsAlmostEqualTo(-view.RightDirection))
                    {
                        return direction * boxSize.Item1;
                    }
                    return direction * boxSize.Item2;
                }
                var l = LineUtils.NewLineUnbound(bb.Max, XYZ.BasisZ);
                var p = ProjectionUtils.GetPointProjected(l, bb.Min);
                var distance = p.DistanceTo(bb.Min);
                return direction * distance;
            }

            // An assembly with a single main element is tested as that element.
            if (elementToTag is AssemblyInstance assInst)
            {
                var mainElements = AssemblyUtils.GetMainElementsOfAssembly(assInst);
                if (mainElements.Count == 1) elementToTag = mainElements[0];
            }


            var i = minDistance;

            // The loop is only reached when the sign flips on every pass, so offsets alternate
            // sides and grow by 0.01: +0.01, -0.02, +0.03, and so on. Negative values always meet
            // the bound, so the loop ends after 1000 tries, when the next positive offset would be
            // 10.01.
            for (; i <= maxDistance; i = (directionMultiplication * minDistance) * (++counter))
            {
                if (!avoidOverlapElementToTag | forceSearchLoop)
                    directionMultiplication *= -1;
                Outline tagOutlineP3;
                // The outline is rebuilt from its source on every pass, so offsets do not
                // accumulate.
                if (myTagOutline != null)
                    tagOutlineP3 = new Outline(myTagOutline);
                else
                    tagOutlineP3 = BoundingBoxUtils.GetOutline(bb);

                tagOutlineP3.MinimumPoint = tagOutlineP3.MinimumPoint + direction * i;
                tagOutlineP3.MaximumPoint = tagOutlineP3.MaximumPoint + direction * i;

                bool check;
                // The test is against either the tagged element or the stored tag outlines; the
                // second path needs elementOutlines to be non-null.
                if (avoidOverlapElementToTag)
                {
                    check = CheckIfTagAndElementIntersects(tagOutlineP3, elementToTag, view);
                }
                else
                {
                    check = CheckIfThereAreIntersectingTags(elementOutlines, tagOutlineP3, view,
                        elementToTag);
                }

                if (!check) return direction * i;
            }

            // XYZ.Zero means no free spot was found within 10 ft on either side.
            return XYZ.Zero;
        }

        /// <summary>
        /// For structural framing with a positioner supplied, the view-aligned corners bottomLeft
        /// and topRight replace the element's view bounding box. The element box is then moved to
        /// the tag's depth along the view direction and tested with a near-zero tolerance.
        /// </summary>
        public static bool CheckIfTagAndElementIntersects(Outline tagOutline, Element elToTag, View view, PlacePointInPrefferedElementEdgePosition positioner = null)
        {
            var outlineOfElement = elToTag.get_BoundingBox(view);
            var outlineOfElementP = BoundingBoxUtils.GetOutline(outlineOfElement);
            if (positioner != null && elToTag.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming)
            {
                outlineOfElementP.MinimumPoint = positioner.bottomLeft;
                outlineOfElementP.MaximumPoint = positioner.topRight;
            }

            var elementCenterPoint = (outlineOfElementP.MinimumPoint + outlineOfElementP.MaximumPoint) / 2;
            var tagPoint = (tagOutline.MinimumPoint + tagOutline.MaximumPoint) / 2;
            var distance = PointUtils.GetDistanceInVerctorWithSign(elementCenterPoint, tagPoint , view.ViewDirection);

            outlineOfElementP.MaximumPoint += view.ViewDirection * distance;
            outlineOfElementP.MinimumPoint += view.ViewDirection * distance;

            if (tagOutline.Intersects(outlineOfElementP, 0.0000001))
            {
                return true;
            }
            return false;
        }
    }
}
