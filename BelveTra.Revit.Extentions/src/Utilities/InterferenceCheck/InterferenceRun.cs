/*
 * Finds the elements that clash with a given element by building a proximity solid around it and
 * testing that solid only against the elements listed for the element's space. Callers pass two
 * maps: element id to space id, and space id to the ids of the elements in that space. Each public
 * method picks a solid: an extruded circle sized from the bounding box, the element's own solids,
 * or a cylinder, half sphere, sphere or tube chosen by rule parameters. A FilteredElementCollector
 * with an ElementIntersectsSolidFilter then runs over that space list, leaving out the element and
 * its host. Hits are appended to the caller's ref list, which is created when null, and are
 * deduplicated by integer id within one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.MepUtils;
using BelveTra.MepUtils.MepExtensionMethods;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheck.Controllers;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheck.Enums;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun;

namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheck
{
    /// <summary>
    /// Each check method swallows its own exceptions, so a failing lookup or geometry call just
    /// leaves the caller's list as it was when the failure happened.
    /// </summary>
    public class InterferenceRun : IInterferenceRun
    {
        /// <summary>
        /// A 500 mm radius converted to Revit internal length units by the unit extension.
        /// </summary>
        public double DefaultRadius = 500d.DUT_MILLIMETERS_ToApi();

        public InterferenceRun()
        {
        }

        /// <summary>
        /// Builds a vertical cylinder around a point-based family instance and collects the
        /// elements of its space that the cylinder touches. Its radius is half of the bounding
        /// box's plan diagonal, raised to defaultRadius when smaller. Its height is the bounding
        /// box's Z extent.
        /// </summary>
        public void RunInterferenceCheckForSelectedSprinkler(
            Element element,
            ref List<Element> intersectingElements,
            double defaultRadius,
            Dictionary<int, int> elementSpaceDictionary,
            Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            // Local to this call, so duplicates are filtered only against hits found here, not
            // against items already in the caller's list.
            HashSet<int> intersectingElementsIds = new HashSet<int>();

            try
            {
                // Only point-placed family instances go on; anything else returns without touching
                // the list.
                if (element != null
                    && element is FamilyInstance
                    && element.Location != null
                    && element.Location is LocationPoint)
                {
                    // A null view asks for the model bounding box, which is what the radius and
                    // height are measured from.
                    BoundingBoxXYZ bb = element.get_BoundingBox(null);

                    if (bb != null)
                    {
                        FamilyInstance fi = element as FamilyInstance;

                        if (fi != null)
                        {
                            Transform fiTr = fi.GetTransform();

                            if (fiTr != null && fiTr.BasisZ != null)
                            {
                                // A missing key in either map throws here; the outer catch then
                                // ends the call with nothing added.
                                int spaceId = elementSpaceDictionary[element.Id.IntegerValue];
                                var spaceElements = spaceElementsDictionary[spaceId];

                                if (spaceElements != null && spaceElements.Count > 0)
                                {
                                    // The centre of the profile is the instance's location point,
                                    // not the bounding box centre.
                                    XYZ spLocPoint = (fi.Location as LocationPoint).Point;
                                    XYZ min = bb.Min;
                                    XYZ max = bb.Max;
                                    XYZ angleLookPoint2 = new XYZ(max.X, max.Y, min.Z);
                                    // Plan diagonal of the box: a 0.6 by 0.8 ft footprint gives a
                                    // diagonal of 1.0 ft, so the radius becomes 0.5 ft before the
                                    // minimum is applied.
                                    double radius = angleLookPoint2.DistanceTo(min);
                                    radius /= 2;

                                    // Small heads get at least the default clearance: with the 500
                                    // mm field value (about 1.64 ft), the 0.5 ft above becomes
                                    // 1.64 ft.
                                    if (radius < defaultRadius)
                                    {
                                        radius = defaultRadius;
                                    }

                                    XYZ angleLookPoint1 = new XYZ(min.X, min.Y, max.Z);
                                    // Distance between the box's lower and upper Z at the same XY,
                                    // so this is the box height.
                                    double height = angleLookPoint1.DistanceTo(min);
                                    // up circle
                                    var solidCurves = new CurveLoop();
                                    XYZ center = spLocPoint;
                                    Document document = fi.Document;
                                    var app = document.Application;
                                    // The circle is built as two half arcs in the world XY plane
                                    // that join end to end into one closed loop.
                                    var arc12 = CurveUtils.NewArc(center, radius, 0, Math.PI, XYZ.BasisX, XYZ.BasisY);
                                    var arc34 = CurveUtils.NewArc(center, radius, Math.PI, Math.PI * 2.0, XYZ.BasisX, XYZ.BasisY);
                                    solidCurves.Append(arc12);
                                    solidCurves.Append(arc34);
                                    var loops = new List<CurveLoop>();
                                    loops.Add(solidCurves);
                                    // The loop is extruded along the instance's own Z axis, so a
                                    // tilted instance gets a cylinder whose axis follows its tilt.
                                    var solid = GeometryCreationUtilities
                                        .CreateExtrusionGeometry(loops, fiTr.BasisZ, height);
                                    // Limiting the collector to the space's element ids keeps the
                                    // intersection test to candidates in the same space.
                                    var fec = new FilteredElementCollector(fi.Document, spaceElements);
                                    var elementIds = new List<ElementId>();

                                    // check host
                                    try
                                    {
                                        // The host is left out so that, for example, the ceiling
                                        // or wall that carries the element is not reported against
                                        // it. If host lookup throws, the host is simply not
                                        // excluded.
                                        ElementInfoCS data = ElementInfoCS.GetHostData(fi);

                                        if (data != null && data.HostElement != null
                                            && data.HostElement.Id != ElementId.InvalidElementId)
                                        {
                                            elementIds.Add(data.HostElement.Id);
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    elementIds.Add(fi.Id);
                                    // Excluding takes the whole list at once, so the host and the
                                    // element itself must both be in it before this call.
                                    fec.Excluding(elementIds);
                                    var filter = new ElementIntersectsSolidFilter(solid);
                                    var all = fec.WherePasses(filter).ToElements();

                                    if (all != null && all.Count > 0)
                                    {
                                        if (intersectingElements == null)
                                        {
                                            intersectingElements = new List<Element>();
                                        }

                                        foreach (var item in all)
                                        {
                                            try
                                            {
                                                // Items with invalid ids, the element itself and ids
                                                // already seen in this call are skipped.
                                                if (item != null
                                                    && item.Id != ElementId.InvalidElementId
                                                    && item.Id.IntegerValue != element.Id.IntegerValue
                                                    && !intersectingElementsIds.Contains(item.Id.IntegerValue))
                                                {
                                                    intersectingElements.Add(item);
                                                    intersectingElementsIds.Add(item.Id.IntegerValue);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }

                                        // Clears only the collector's result list; the references
                                        // already copied into the caller's list are kept.
                                        all.Clear();
                                    }

                                    fec.Dispose();
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Collects the elements of the element's space that intersect any of the element's own
        /// solids, with no extra clearance. The other check methods use it as their fallback when
        /// no rule or proximity solid applies.
        /// </summary>
        public void RunInterferenceCheckForElement(
            Element element,
            ref List<Element> intersectingElements,
            Dictionary<int, int> elementSpaceDictionary,
            Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            try
            {
                // The element must be mapped to a space; otherwise the method returns without
                // touching the list.
                if (elementSpaceDictionary != null
                    && elementSpaceDictionary.Count > 0
                    && elementSpaceDictionary.ContainsKey(element.Id.IntegerValue))
                {
                    HashSet<int> intersectingElementsIds = new HashSet<int>();
                    // The mapped id must resolve to a SpatialElement in the same document before
                    // any test is run.
                    var spatialElement = CollectorUtils.GetElement(element.Document, elementSpaceDictionary[element.Id.IntegerValue]) as SpatialElement;

                    if (spatialElement != null)
                    {
                        int spaceId = elementSpaceDictionary[element.Id.IntegerValue];
                        // This lookup is not guarded the way the first map is; a missing space key
                        // throws and the outer catch ends the call.
                        var spaceElements = spaceElementsDictionary[spaceId];

                        if (spaceElements != null && spaceElements.Count > 0)
                        {
                            var solids = element.GetSolids(false);

                            if (solids != null && solids.Count > 0)
                            {
                                // Stays null when host lookup fails, in which case only the
                                // element itself is excluded.
                                ElementInfoCS dataCS = null;

                                try
                                {
                                    dataCS = ElementInfoCS.GetHostData(element);
                                }
                                catch
                                {
                                }

                                var excludeIds = new List<ElementId>();

                                // check host
                                if (dataCS != null && dataCS.HostElement != null
                                    && dataCS.HostElement.Id != null)
                                {
                                    excludeIds.Add(dataCS.HostElement.Id);
                                }

                                excludeIds.Add(element.Id);

                                // Each solid gets a fresh collector, because filters applied to
                                // one collector narrow it cumulatively. Reusing it would return
                                // only elements hitting every solid instead of the union over all
                                // of them.
                                foreach (var proximitySolid in solids)
                                {
                                    if (proximitySolid != null)
                                    {
                                        var fec = new FilteredElementCollector(element.Document, spaceElements);
                                        fec.Excluding(excludeIds);
                                        var filter = new ElementIntersectsSolidFilter(proximitySolid);
                                        var all = fec.WherePasses(filter).ToElements();

                                        if (all != null && all.Count > 0)
                                        {
                                            if (intersectingElements == null)
                                            {
                                                intersectingElements = new List<Element>();
                                            }

                                            foreach (var item in all)
                                            {
                                                try
                                                {
                                                    // The shared id set makes an element that hits
                                                    // several solids appear only once.
                                                    if (item != null
                                                        && item.Id != null
                                                        && !intersectingElementsIds.Contains(item.Id.IntegerValue))
                                                    {
                                                        intersectingElements.Add(item);
                                                        intersectingElementsIds.Add(item.Id.IntegerValue);
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }

                                        // The filter and the collector are disposed for each solid
                                        // because both are recreated on the next pass.
                                        filter.Dispose();

                                        if (all != null)
                                        {
                                            all.Clear();
                                        }

                                        fec.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rule-driven variant that builds a cylinder for point-based family instances; only the
        /// Cilinder shape produces a solid here.
        /// </summary>
        public void RunInterferenceCheckForSelectedSprinkler1(Element element,
            ref List<Element> intersectingElements,
            SolidProfileShape shape,
            BelveTra.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet ruleParameterSet,
            Dictionary<int, int> elementSpaceDictionary,
            Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            HashSet<int> intersectingElementsIds = new HashSet<int>();

            try
            {
                if (element != null
                    && element is FamilyInstance
                    && element.Location != null
                    && element.Location is LocationPoint)
                {
                    BoundingBoxXYZ bb = element.get_BoundingBox(null);

                    if (bb != null)
                    {
                        FamilyInstance fi = element as FamilyInstance;

                        if (fi != null)
                        {
                            Transform fiTr = fi.GetTransform();

                            if (fiTr != null && fiTr.BasisZ != null)
                            {
                                var solid = default(Solid);
                                // As in the first method, a missing map key throws and the outer
                                // catch ends the call with nothing added.
                                int spaceId = elementSpaceDictionary[element.Id.IntegerValue];
                                var spaceElements = spaceElementsDictionary[spaceId];

                                if (spaceElements != null && spaceElements.Count > 0)
                                {
                                    if (shape == SolidProfileShape.Cilinder)
                                    {
                                        // Radius and height read from the rule set act as minimums
                                        // for the sizes derived from the bounding box.
                                        double radius = ruleParameterSet
                                            .GetValueDouble1(InterferenceCheckConstants.Radius_ParameterName);
                                        double height = ruleParameterSet
                                            .GetValueDouble1(InterferenceCheckConstants.Height_ParameterName);
                                        XYZ spLocPoint = (fi.Location as LocationPoint).Point;
                                        XYZ min = bb.Min;
                                        XYZ max = bb.Max;
                                        XYZ angleLookPoint2 = new XYZ(max.X, max.Y, min.Z);
                                        double radius1 = angleLookPoint2.DistanceTo(min);
                                        radius1 /= 2;

                                        // Example: a 0.5 ft half-diagonal with a rule radius of 2
                                        // ft gives a 2 ft radius; with a rule radius of 0.3 ft the
                                        // 0.5 ft is kept.
                                        if (radius1 < radius)
                                        {
                                            radius1 = radius;
                                        }

                                        XYZ angleLookPoint1 = new XYZ(min.X, min.Y, max.Z);
                                        double height1 = angleLookPoint1.DistanceTo(min);

                                        // Same minimum for height: a 1 ft tall box with a rule
                                        // height of 3 ft extrudes 3 ft.
                                        if (height1 < height)
                                        {
                                            height1 = height;
                                        }

                                        // Unlike the first method, the circle lies in the
                                        // instance's own X/Y plane rather than the world XY plane.
                                        var loops = CurveArrayUtils.GetCircle(fi.Document.Application, spLocPoint, radius1, fiTr.BasisX, fiTr.BasisY);
                                        solid = GeometryCreationUtilities.CreateExtrusionGeometry(loops, fiTr.BasisZ, height1);
                                    }

                                    // From here on the steps match the first method: restrict to
                                    // the space, exclude host and self, filter by the solid, and
                                    // append new hits.
                                    var fec = new FilteredElementCollector(fi.Document, spaceElements);
                                    var elementIds = new List<ElementId>();

                                    // check host
                                    try
                                    {
                                        ElementInfoCS data = ElementInfoCS.GetHostData(fi);

                                        if (data != null && data.HostElement != null
                                            && data.HostElement.Id != ElementId.InvalidElementId)
                                        {
                                            elementIds.Add(data.HostElement.Id);
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    elementIds.Add(fi.Id);
                                    fec.Excluding(elementIds);
                                    var filter = new ElementIntersectsSolidFilter(solid);
                                    var all = fec.WherePasses(filter).ToElements();

                                    if (all != null && all.Count > 0)
                                    {
                                        if (intersectingElements == null)
                                        {
                                            intersectingElements = new List<Element>();
                                        }

                                        foreach (var item in all)
                                        {
                                            try
                                            {
                                                if (item != null
                                                    && item.Id != ElementId.InvalidElementId
                                                    && item.Id.IntegerValue != element.Id.IntegerValue
                                                    && !intersectingElementsIds.Contains(item.Id.IntegerValue))
                                                {
                                                    intersectingElements.Add(item);
                                                    intersectingElementsIds.Add(item.Id.IntegerValue);
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        }

                                        all.Clear();
                                    }

                                    fec.Dispose();
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Controller-driven entry point. The element's category selects a rule key, the key gives
        /// the shape and parameters, and the matching proximity solid is built. When there is no
        /// key, the location check fails or no solid results, the element's own solids are used
        /// instead.
        /// </summary>
        public void RunInterferenceCheckForSelectedSprinkler1(Element element,
            ref List<Element> intersectingElements,
            InterferenceCheckController interferenceController,
            Dictionary<int, int> elementSpaceDictionary,
            Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            HashSet<int> intersectingElementsIds = new HashSet<int>();

            try
            {
                // A null key means no rule covers this category. An element without a category
                // throws here and the call ends with nothing added.
                string key = interferenceController.GetKeyByRelatedCategory4AllCategories(element.Category.Id.IntegerValue);

                if (key == null)
                {
                    RunInterferenceCheckForElement(element, ref intersectingElements, elementSpaceDictionary, spaceElementsDictionary);

                    return;
                }

                // The controller decides per key whether this element's location qualifies for the
                // shaped solid; if not, the plain solid check runs.
                if (!interferenceController.CheckLocation(key, element))
                {
                    RunInterferenceCheckForElement(element, ref intersectingElements, elementSpaceDictionary, spaceElementsDictionary);

                    return;
                }

                var shape = interferenceController.GetShape(key);
                var ruleParameterSet = interferenceController.GetRuleParameterSet(key);
                var proximitySolid = default(Solid);
                // Both map lookups happen before the type checks, so a missing key ends the call
                // through the catch even for elements that would fall back.
                int spaceId = elementSpaceDictionary[element.Id.IntegerValue];
                var spaceElements = spaceElementsDictionary[spaceId];

                // Point-placed family instances can get any of the three shapes; other shape
                // values leave the solid null.
                if (element != null && element is FamilyInstance
                    && element.Location != null && element.Location is LocationPoint)
                {
                    var fi = element as FamilyInstance;

                    if (fi != null)
                    {
                        if (spaceElements != null && spaceElements.Count > 0)
                        {
                            // Half sphere and sphere share one builder, which differs only in the
                            // sweep angle.
                            switch (shape)
                            {
                                case SolidProfileShape.Cilinder:
                                    proximitySolid = GetProximilitySolidCilinder(ruleParameterSet, fi);
                                    break;
                                case SolidProfileShape.Halfsphere:
                                    proximitySolid = GetProximilitySolidSphere(ruleParameterSet, fi, true);
                                    break;
                                case SolidProfileShape.Sphere:
                                    proximitySolid = GetProximilitySolidSphere(ruleParameterSet, fi, false);
                                    break;
                            }
                        }
                    }
                }
                else if (element != null && element.Location != null && element.Location is LocationCurve)
                {
                    if (shape == SolidProfileShape.Cilinder)
                    {
                        proximitySolid = GetProximilitySolidRound(ruleParameterSet, element);
                    }
                }

                // Null here covers an unknown shape, an unsupported location type, an empty space
                // list and any builder that returned null.
                if (proximitySolid == null)
                {
                    RunInterferenceCheckForElement(element, ref intersectingElements, elementSpaceDictionary, spaceElementsDictionary);

                    return;
                }

                GetIntersectElements(element, ref intersectingElements, intersectingElementsIds, proximitySolid, spaceElements);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a tube around a straight location curve. Its radius is the rule radius plus half
        /// the element's outer diameter, and it runs the full length of the line from its start
        /// point. Curved elements and any exception give null, which makes the caller fall back to
        /// the element's own solids.
        /// </summary>
        private Solid GetProximilitySolidRound(
            BelveTra.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet ruleParameterSet,
            Element element)
        {
            try
            {
                double radius = ruleParameterSet
                    .GetValueDouble1(InterferenceCheckConstants.Radius_ParameterName);
                // Only straight lines are handled; arcs and other curves return null.
                var line = element.GetLocationCurveCurve() as Line;

                if (line == null)
                {
                    return null;
                }

                XYZ origin = CurveUtils.GetEndPoint(line, 0);
                XYZ zAxis = line.GetVectorOfCurve();
                // A horizontal unit vector perpendicular to the line. When the line is parallel
                // to Z, the X axis is used instead.
                XYZ xAxis = zAxis.CrossProduct(XYZ.BasisZ);
                if (xAxis.IsZeroLength())
                {
                    xAxis = XYZ.BasisX;
                }
                xAxis = xAxis.Normalize();
                // Completes a frame with xAxis so the circle lies in the plane normal to the line.
                XYZ yAxis = zAxis.CrossProduct(xAxis).Normalize();
                // Reads the outer diameter parameter, so the clearance is measured from the
                // outside surface of the element.
                var sectionSize = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                    element, BuiltInParameter.RBS_PIPE_OUTER_DIAMETER);
                // Example: a rule radius of 0.5 ft on a pipe with a 0.2 ft outer diameter gives a
                // 0.6 ft tube radius.
                radius += sectionSize / 2.0;
                var loops = CurveArrayUtils.GetCircle(element.Document.Application, origin, radius, xAxis, yAxis);
                // Extruding from the start point by the line length makes the tube cover exactly
                // the segment, with flat ends.
                return GeometryCreationUtilities.CreateExtrusionGeometry(loops, zAxis, line.Length);
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// Builds a cylinder at the first connector of the family instance. Its radius is the rule
        /// radius and its length is the rule height, extruded against the connector's Z direction.
        /// Null instance data or any exception yields null.
        /// </summary>
        private static Solid GetProximilitySolidCilinder(
            BelveTra.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet ruleParameterSet,
            FamilyInstance familyInstance)
        {
            try
            {
                // Facing and hand orientations are required because they span the plane of the
                // circle.
                if (familyInstance == null || familyInstance.FacingOrientation == null
                    || familyInstance.HandOrientation == null)
                {
                    return null;
                }

                Document doc = familyInstance.Document;
                // The location point is needed only to define the axis line below.
                XYZ spLocPoint = familyInstance.GetLocationPointPoint();

                if (spLocPoint == null)
                {
                    return null;
                }

                var boundingBox = familyInstance.get_BoundingBox(null);

                if (boundingBox == null)
                {
                    return null;
                }

                List<Connector> connectors = familyInstance.GetConnectors();

                if (connectors == null && !(connectors.Count == 1))
                {
                    return null;
                }

                // Only the first connector is used: its origin is the circle centre and its Z axis
                // sets the extrusion direction.
                var origin = connectors[0].Origin;
                var zAxis = connectors[0].CoordinateSystem.BasisZ;
                // Projects the two bounding box corners onto the axis through the location point
                // and picks the projection farther from the connector origin.
                var axis = LineUtils.NewLineUnbound(spLocPoint, zAxis);

                var pts = new List<XYZ>();
                pts.Add(ProjectionUtils.GetPointProjected(axis, boundingBox.Min));
                pts.Add(ProjectionUtils.GetPointProjected(axis, boundingBox.Max));

                var pickedPointProj = pts.Select(item => new { item, dist = origin.DistanceTo(item) })
                    .OrderByDescending(a => a.dist).Select(a => a.item).FirstOrDefault();

                double radius = ruleParameterSet
                    .GetValueDouble1(InterferenceCheckConstants.Radius_ParameterName);
                double height = ruleParameterSet
                    .GetValueDouble1(InterferenceCheckConstants.Height_ParameterName);
                double horzRadius = radius;
                double vertRadius = height;
                // Example: a rule radius of 1 ft and height of 3 ft give a cylinder 2 ft across,
                // running 3 ft from the connector origin in the negated connector Z direction.
                var loops = CurveArrayUtils.GetCircle(familyInstance.Document.Application, origin, horzRadius, familyInstance.FacingOrientation,
                    familyInstance.HandOrientation);
                return GeometryCreationUtilities.CreateExtrusionGeometry(loops, zAxis * -1, vertRadius);
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// Builds a sphere or half sphere of rule radius centred on the first connector's origin. A
        /// half disk is revolved about its own diameter: a full turn sweeps a sphere, half a turn a
        /// half sphere. Null instance data or any exception yields null.
        /// </summary>
        private static Solid GetProximilitySolidSphere(
            BelveTra.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet ruleParameterSet,
            FamilyInstance familyInstance,
            bool half)
        {
            try
            {
                if (familyInstance == null || familyInstance.FacingOrientation == null
                    || familyInstance.HandOrientation == null)
                {
                    return null;
                }

                Document doc = familyInstance.Document;
                XYZ spLocPoint = familyInstance.GetLocationPointPoint(); ;

                if (spLocPoint == null)
                {
                    return null;
                }

                var boundingBox = familyInstance.get_BoundingBox(null);

                if (boundingBox == null)
                {
                    return null;
                }

                List<Connector> connectors = familyInstance.GetConnectors();

                if (connectors == null && !(connectors.Count == 1))
                {
                    return null;
                }

                // Connector origin and Z axis are taken as in the cylinder builder; the bounding
                // box projection is likewise computed here.
                var origin = connectors[0].Origin;
                var zAxis = connectors[0].CoordinateSystem.BasisZ;
                var axis = LineUtils.NewLineUnbound(spLocPoint, zAxis);

                var pts = new List<XYZ>();
                pts.Add(ProjectionUtils.GetPointProjected(axis, boundingBox.Min));
                pts.Add(ProjectionUtils.GetPointProjected(axis, boundingBox.Max));

                var pickedPointProj = pts.Select(item => new { item, dist = origin.DistanceTo(item) })
                    .OrderByDescending(a => a.dist).Select(a => a.item).FirstOrDefault();

                double radius = ruleParameterSet
                    .GetValueDouble1(InterferenceCheckConstants.Radius_ParameterName);
                double horzRadius = radius;

                CurveLoop solidCurves = new CurveLoop();
                // Half-circle arc from 0 to π in the plane of the facing and hand orientations.
                var arc12 = CurveUtils.NewArc(origin, horzRadius, 0, Math.PI, familyInstance.FacingOrientation,
                    familyInstance.HandOrientation);
                solidCurves.Append(arc12);
                // The closing line runs from the arc's end back to its start, so arc and line form
                // a closed D-shaped loop.
                var line = LineUtils.NewLineBound(arc12.GetEndPoint(1), arc12.GetEndPoint(0));
                solidCurves.Append(line);
                // Direction along the diameter, used below as the revolve axis.
                var lineV = line.GetVectorOfCurve().Negate();
                // The arc's midpoint by normalized parameter lies farthest from the diameter.
                var curveCenterPoint = arc12.Evaluate(0.5, true);
                // Points from the arc centre toward that midpoint, so it lies in the profile plane
                // perpendicular to the diameter.
                var lineCenterPointCurver = VectorUtils.GetVector(arc12.Center, curveCenterPoint);
                // Normal to the profile plane, completing the three frame directions.
                var cross2 = lineV.CrossProduct(lineCenterPointCurver);

                var loops = new List<CurveLoop>();
                loops.Add(solidCurves);
                // Frame origin is the connector origin and its Z direction is the diameter, so the
                // revolve turns the D shape about its straight edge.
                var frame = new Frame(origin, lineCenterPointCurver, cross2, lineV);
                double angle = Math.PI * 2.0;

                // Example: with a 2 ft radius, a full turn gives a 4 ft ball; the half-sphere case
                // stops at π and keeps one half of it.
                if (half)
                {
                    angle = Math.PI;
                }

                return GeometryCreationUtilities.CreateRevolvedGeometry(frame, loops, 0, angle);
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// Shared final step for the controller path. Runs the solid intersection over the space's
        /// element ids, excluding the element and its host, and appends new hits to the caller's
        /// list. The id set is passed in so that all hits for one check share the same duplicate
        /// filter.
        /// </summary>
        private void GetIntersectElements(Element element,
            ref List<Element> intersectingElements,
            HashSet<int> intersectingElementsIds,
            Solid proximitySolid,
            List<ElementId> elementIds)
        {
            // The collector only sees the given ids, so the search stays inside the element's
            // space.
            var fec = new FilteredElementCollector(element.Document, elementIds);
            var excludeIds = new List<ElementId>();

            // check host
            try
            {
                // If host lookup throws, the host is simply not excluded and may appear as a hit.
                ElementInfoCS dataCS = ElementInfoCS.GetHostData(element);

                if (dataCS != null && dataCS.HostElement != null && dataCS.HostElement.Id != null)
                {
                    excludeIds.Add(dataCS.HostElement.Id);
                }
            }
            catch
            {
            }

            excludeIds.Add(element.Id);
            // Both the host and the element must be in the list before Excluding is called.
            fec.Excluding(excludeIds);
            var filter = new ElementIntersectsSolidFilter(proximitySolid);
            var all = fec.WherePasses(filter).ToElements();

            if (all != null && all.Count > 0)
            {
                if (intersectingElements == null)
                {
                    intersectingElements = new List<Element>();
                }

                foreach (var item in all)
                {
                    try
                    {
                        // Besides the collector exclusion, the element's own id is checked again,
                        // and ids already in the shared set are skipped.
                        if (item != null
                            && item.Id != null
                            && item.Id.IntegerValue != element.Id.IntegerValue
                            && !intersectingElementsIds.Contains(item.Id.IntegerValue))
                        {
                            intersectingElements.Add(item);
                            intersectingElementsIds.Add(item.Id.IntegerValue);
                        }
                    }
                    catch
                    {
                    }
                }

                // Clears only the collector's result list; the caller's list keeps the appended
                // elements.
                all.Clear();
            }

            fec.Dispose();
        }
    }
}
