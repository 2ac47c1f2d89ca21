/*
 * Computes anchor points for placing a tag on an element, in the view's own right/up frame. The
 * constructor measures the element once and fills four corner fields. GetPoint then maps a
 * horizontal and a vertical preference to a corner, an edge midpoint or a centre. A one-member
 * assembly is measured as that member; other assemblies are measured from their frame hosts or, if
 * there are none, from their remaining members. TagOverlapFixer.CheckIfTagAndElementIntersects
 * reads the public corners as the outline for structural framing.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.GravityPoint;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.TagOverlap
{
    public class PlacePointInPrefferedElementEdgePosition
    {
        public XYZ bottomLeft;
        public XYZ bottomRight;
        private Element _elForGeometryMeasure;
        /// <summary>
        /// Read from the element passed in before an assembly is swapped for its only member, so
        /// such an assembly still counts as OST_Assemblies in GetPoint. The element's Category must
        /// be non-null.
        /// </summary>
        private BuiltInCategory ElementCategory;

        public XYZ topLeft;
        public XYZ topRight;

        public PlacePointInPrefferedElementEdgePosition(Element elToTag, View view)
        {
            List<XYZ> assemblyInstancePoints = null;
            ElementCategory = (BuiltInCategory)elToTag.Category.Id.IntegerValue;
            if (elToTag is AssemblyInstance ai)
            {
                var members = ai.GetMemberIds().ToList();
                var stack = new List<Element>();
                foreach (var member in members)
                {
                    try
                    {
                        var el = ai.Document.GetElement(member);
                        if (el != null) stack.Add(el);
                    }
                    catch
                    {
                    }
                }

                // With exactly one member, the assembly is measured as that element and no point
                // list is passed. With zero or several members, the points come from
                // GetPointsOfAssemblyInstance.
                if (stack.Count == 1)
                    elToTag = stack[0];
                else
                    assemblyInstancePoints = GetPointsOfAssemblyInstance(ai, stack);
            }

            _elForGeometryMeasure = elToTag;
            // Corners are found along the view's right, view and up directions, so "left" and
            // "top" are as seen in this view.
            ElementGeometryBoundaryUtils.GetMostDistantPointsOfElement(elToTag,
                view.RightDirection, view.ViewDirection, view.UpDirection,
                out bottomLeft,
                out bottomRight, out topLeft, out topRight,
                true, assemblyInstancePoints);
        }

        public Element GetElementForGeometryMeasure() => _elForGeometryMeasure;

        public XYZ GetPoint(TaggingDetails td)
        {
            return GetPoint(td.PreferredPosition.TagginRulePositionHorizontal,
                td.PreferredPosition.TagginRulePositionVertical);
        }

        public XYZ GetPoint(TagginRulePositionHorizontal tHor, TagginRulePositionVertical tVer)
        {
            // If any corner is missing, every position falls back to the model bounding-box centre
            // of the measured element.
            if (!((topLeft != null) && (topRight != null) && (bottomLeft != null) && (bottomRight != null)))
            {
                var bb = _elForGeometryMeasure.get_BoundingBox(null);
                return (bb.Min + bb.Max) / 2;
            }

            // Edge midpoints average two corners. For example, with bottomLeft (0,0,0),
            // bottomRight (2,0,0), topLeft (0,1,0) and topRight (2,1,0), Center/Top gives (1,1,0).
            if (tHor == TagginRulePositionHorizontal.Center && tVer == TagginRulePositionVertical.Top)
                return (topLeft + topRight) / 2;
            if (tHor == TagginRulePositionHorizontal.Center && tVer == TagginRulePositionVertical.Bottom)
                return (bottomLeft + bottomRight) / 2;
            if (tHor == TagginRulePositionHorizontal.Left && tVer == TagginRulePositionVertical.Center)
                return (bottomLeft + topLeft) / 2;
            if (tHor == TagginRulePositionHorizontal.Right && tVer == TagginRulePositionVertical.Center)
                return (bottomRight + topRight) / 2;

            if (tHor == TagginRulePositionHorizontal.Left && tVer == TagginRulePositionVertical.Bottom)
                return bottomLeft;
            if (tHor == TagginRulePositionHorizontal.Left && tVer == TagginRulePositionVertical.Top)
                return topLeft;
            if (tHor == TagginRulePositionHorizontal.Right && tVer == TagginRulePositionVertical.Top)
                return topRight;
            if (tHor == TagginRulePositionHorizontal.Right && tVer == TagginRulePositionVertical.Bottom)
                return bottomRight;
            // Any other combination, such as Center/Center, reaches here. Connections and
            // assemblies use the bounding-box centre; every other element uses the mean of the
            // corners, which is (1,0.5,0) in the example above.
            if (ElementCategory == BuiltInCategory.OST_StructConnections ||
                ElementCategory == BuiltInCategory.OST_Assemblies)
            {
                var bb = _elForGeometryMeasure.get_BoundingBox(null);
                return (bb.Min + bb.Max) / 2;
            }
            return (bottomLeft + topLeft + bottomRight + topRight) / 4;
        }

        private List<XYZ> GetPointsOfAssemblyInstance(AssemblyInstance assemblyInstance,
            List<Element> members)
        {
            var pts = new List<XYZ>();
            // Frame hosts are found before pruning. Gravity-point elements and the hosts are then
            // removed from members, so the fallback point set excludes both.
            var frameHosts = FrameAssemblyUtils.GetFrameHostFromMembers(members).Cast<Element>().ToList();
            members.RemoveAll(GravityPointManager.IsElementPelreLiaGravityPoint);
            if (frameHosts.Any())
                members.RemoveAll(x => frameHosts.Any(y => y.Id == x.Id));

            var pointsOfAssemblyInstance = frameHosts.Count > 0 ? ElementGeometryBoundaryUtils.GetAllPointsInGeometry(frameHosts) : ElementGeometryBoundaryUtils.GetAllPointsInGeometry(members);

            return pointsOfAssemblyInstance;
        }
    }
}
