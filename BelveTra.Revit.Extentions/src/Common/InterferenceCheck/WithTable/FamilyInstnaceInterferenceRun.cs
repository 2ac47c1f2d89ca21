/*
 * Finds the elements that physically collide with one family instance, taking candidates only from
 * the element list of the space that instance belongs to. Both public methods look up the
 * instance's space id in elementSpaceDictionary and read that space's element ids from
 * spaceElementsDictionary. They then build a solid and run an ElementIntersectsSolidFilter over a
 * collector limited to those ids, with the instance and its host left out. The first method tests
 * the instance's own solids, and the second tests a cylinder built from the instance's bounding
 * box and transform. Results are appended to a caller-owned list passed by ref, and each method
 * swallows every exception, so a failure leaves whatever was added before it.
 */
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.Revit.Extentions.Common.InterferenceCheck.WithTable
{
   /// <summary>
   /// Gathers elements from the fixture's space that collide with the fixture, excluding the
   /// fixture itself and its host.
   /// </summary>
   public class FamilyInstnaceInterferenceRun : IInterferenceRun
    {
        /// <summary>
        /// Радиус по умолчанию 500 мм
        /// </summary>
        public double DefaultRadius = UnitsToApiConversionExtensionMethods.DUT_MILLIMETERS_ToApi(500);

        /// <summary>
        /// The instance keeps no state apart from the public DefaultRadius, and both methods work
        /// only on their arguments, so one instance can serve many calls.
        /// </summary>
        public FamilyInstnaceInterferenceRun()
        {
        }

        /// <summary>
        /// Results are added to intersectingElements, which is created only when something is
        /// found. Each id appears once per call.
        /// </summary>
        public void RunInterferenceCheckForElement(Element element, ref List<Element> intersectingElements, Dictionary<int, int> elementSpaceDictionary, Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            // Holds the integer ids added during this call only. Elements already in
            // intersectingElements from an earlier call are not checked, so a list reused across
            // calls can hold the same element twice.
            HashSet<int> addedIds = new HashSet<int>();

            try
            {
                // A null element or any element that is not a FamilyInstance returns at once.
                // intersectingElements is left untouched, so a null list stays null.
                if (element != null && element is FamilyInstance)
                {
                    var familyInstance = element as FamilyInstance;

                    if (familyInstance != null)
                    {
                        // A missing key in either dictionary throws, and the outer catch ends the
                        // call with no results.
                        int spaceId = elementSpaceDictionary[familyInstance.Id.IntegerValue];
                        // A space mapped to a null or empty id list ends the call with no results,
                        // because no candidates exist.
                        var elementIds = spaceElementsDictionary[spaceId];

                        if (elementIds != null && elementIds.Count > 0)
                        {
                            // An instance that yields no solids gives no results, since nothing
                            // can be tested.
                            List<Solid> solids = SolidUtilities.GetSolids(familyInstance, false);

                            if (solids != null && solids.Count > 0)
                            {
                                ElementInfoCS host = null;
                                // A failed host lookup is ignored. Host stays null, and only the
                                // fixture itself is then excluded from each collector.
                                try
                                {
                                    host = ElementInfoCS.GetHostData(familyInstance);
                                }
                                catch
                                {
                                }

                                // Each solid is tested on its own. An element that collides with
                                // several solids is still added once, through addedIds.
                                foreach (Solid solid in solids)
                                {
                                    if (solid != null && solid != default(Solid))
                                    {
                                        // A fresh collector is built for each solid, so the
                                        // exclusions and the solid filter apply to that solid
                                        // alone.
                                        var col = new FilteredElementCollector(familyInstance.Document, elementIds);

                                        // The exclusion list is rebuilt for every solid, so it
                                        // always holds at most the host id and the fixture id.
                                        List<ElementId> ids = new List<ElementId>();

                                        if (host != null)
                                        {
                                            if (host.HostElement != null)
                                            {
                                                if (host.HostElement.Id != null)
                                                {
                                                    // The host always touches a hosted fixture, so it is
                                                    // excluded from the results.
                                                    ids.Add(host.HostElement.Id);
                                                }
                                            }
                                        }

                                        ids.Add(familyInstance.Id);

                                        col.Excluding(ids);

                                        ElementIntersectsSolidFilter solidFilter = new ElementIntersectsSolidFilter(solid);

                                        // ToElements runs the collector. Only candidates from this
                                        // space that actually intersect the solid are returned.
                                        var elements = col.WherePasses(solidFilter).ToElements();

                                        if (elements != null && elements.Count > 0)
                                        {
                                            // The list is created only when a hit is found.
                                            // Callers must therefore expect a null list after a
                                            // call that found nothing.
                                            if (intersectingElements == null)
                                            {
                                                intersectingElements = new List<Element>();
                                            }

                                            foreach (var elm in elements)
                                            {
                                                // An element that throws while its id is read is
                                                // skipped, and the loop goes on with the rest.
                                                try
                                                {
                                                    if (elm != null && elm.Id != null)
                                                    {
                                                        if (!addedIds.Contains(elm.Id.IntegerValue))
                                                        {
                                                            intersectingElements.Add(elm);
                                                            addedIds.Add(elm.Id.IntegerValue);
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }

                                        // The collector and filter are disposed here because a new
                                        // pair is made for every solid.
                                        col.Dispose();
                                        solidFilter.Dispose();

                                        if (elements != null)
                                        {
                                            elements.Clear();
                                        }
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
        /// Tests a cylinder around the fixture rather than its own geometry. The cylinder's radius
        /// is at least defaultRadius and its height equals the bounding box height.
        /// </summary>
        public void RunInterferenceCheckForSelectedSprinkler(Element element, ref List<Element> intersectingElements, double defaultRadius, Dictionary<int, int> elementSpaceDictionary, Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            //ищем колизии для отдельного принадлежащего указанным системам экземпляра оборудования пожаротушения
            //Берем BasisZ и Location

            HashSet<int> addedIds = new HashSet<int>();

            // Any exception below, including a missing dictionary key, ends the call silently.
            // Results added before the failure stay in the list.
            try
            {
                // Requires a point-based family instance. Other elements return with no results.
                if (element != null && element is FamilyInstance && element.Location != null && element.Location is LocationPoint)
                {
                    // With a null view this returns the model bounding box. An element without one
                    // gives no results.
                    var box = element.get_BoundingBox(null);

                    if (box != null)
                    {
                        var familyInstance = element as FamilyInstance;

                        if (familyInstance != null)
                        {
                            // BasisZ of this transform becomes the extrusion direction, so a
                            // tilted fixture gets a cylinder tilted the same way.
                            var transform = familyInstance.GetTransform();

                            if (transform != null)
                            {

                                if (transform.BasisZ != null)
                                {
                                    // As in RunInterferenceCheckForElement, a missing key in
                                    // either dictionary throws, and the outer catch ends the call
                                    // with no results.
                                    int spaceId = elementSpaceDictionary[familyInstance.Id.IntegerValue];
                                    var elementIds = spaceElementsDictionary[spaceId];

                                    if (elementIds != null && elementIds.Count > 0)
                                    {
                                        //Создаем цилиндр вокруг и ищем элементы внутри
                                        XYZ centerPoint = (familyInstance.Location as LocationPoint).Point;

                                        XYZ min = box.Min;
                                        XYZ max = box.Max;

                                        // This corner shares min.Z, so its distance to min
                                        // measures only the horizontal diagonal of the box
                                        // footprint.
                                        XYZ x = new XYZ(max.X, max.Y, min.Z);

                                        // The cylinder radius is half the diagonal of the box
                                        // footprint. For example, a footprint of 600 by 800 gives
                                        // a diagonal of 1000 and a radius of 500, in internal
                                        // units.
                                        double a1 = x.DistanceTo(min);

                                        a1 /= 2;

                                        // Small fixtures still get a radius of at least
                                        // defaultRadius.
                                        if (a1 < defaultRadius)
                                        {
                                            a1 = defaultRadius;
                                        }

                                        // This corner shares min.X and min.Y, so its distance to
                                        // min is purely vertical. For example, min.Z 0 and max.Z
                                        // 0.3 give 0.3.
                                        XYZ y = new XYZ(min.X, min.Y, max.Z);

                                        // The extrusion length equals the box height, max.Z minus
                                        // min.Z.
                                        double a2 = y.DistanceTo(min);

                                        // The circle is centred on the location point, not on the
                                        // box centre. A fixture whose location point is off its
                                        // footprint centre gets an off-centre cylinder.
                                        var curves = new CurveLoop();

                                        XYZ center = centerPoint;

                                        Application app = familyInstance.Document.Application;

                                        // Two half arcs, 0 to π and π to 2π, make the closed
                                        // circle, because one arc cannot form a closed loop.
                                        Arc arc1 = CurveUtils.NewArc(center, a1, 0, 2 * System.Math.PI * 0.5, XYZ.BasisX, XYZ.BasisY);

                                        // arc2 starts where arc1 ends, at angle π, and ends where
                                        // arc1 starts. The two arcs join end to end, which
                                        // CurveLoop.Append needs for a closed loop.
                                        Arc arc2 = CurveUtils.NewArc(center, a1, 2 * System.Math.PI * 0.5, 2 * System.Math.PI, XYZ.BasisX, XYZ.BasisY);

                                        curves.Append(arc1);
                                        curves.Append(arc2);

                                        List<CurveLoop> loopArray = new List<CurveLoop>();

                                        loopArray.Add(curves);

                                        // Extrudes along the instance's Z axis, starting at its
                                        // location point.
                                        Solid solid = GeometryCreationUtilities.CreateExtrusionGeometry(loopArray, transform.BasisZ, a2);

                                        // The collector starts from the space's ids only. Elements
                                        // of other spaces are never tested, even if the cylinder
                                        // reaches them.
                                        var col = new FilteredElementCollector(familyInstance.Document, elementIds);

                                        List<ElementId> ids = new List<ElementId>();

                                        // The host lookup has its own try block, so a failure here
                                        // still lets the check run with only the fixture excluded.
                                        try
                                        {
                                            ElementInfoCS hostData = ElementInfoCS.GetHostData(familyInstance);

                                            if (hostData != null)
                                            {
                                                if (hostData.HostElement != null)
                                                {
                                                    if (hostData.HostElement.Id != null)
                                                    {
                                                        ids.Add(hostData.HostElement.Id);
                                                    }
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        ids.Add(familyInstance.Id);

                                        // Both the host and the fixture are removed before the
                                        // solid filter runs, because each would otherwise always
                                        // intersect the cylinder.
                                        col.Excluding(ids);

                                        var elements = col.WherePasses(new ElementIntersectsSolidFilter(solid)).ToElements();

                                        // As in the first method, the results list is created only
                                        // once a hit exists. A call that finds nothing leaves a
                                        // null list null.
                                        if (elements != null && elements.Count > 0)
                                        {
                                            if (intersectingElements == null)
                                            {
                                                intersectingElements = new List<Element>();
                                            }

                                            foreach (var elm in elements)
                                            {
                                                try
                                                {
                                                    // Excludes the fixture once more by id, on top of
                                                    // the collector exclusion.
                                                    if (elm != null && elm.Id != null && elm.Id.IntegerValue != element.Id.IntegerValue)
                                                    {
                                                        // addedIds keeps each element once per call,
                                                        // matching the first method.
                                                        if (!addedIds.Contains(elm.Id.IntegerValue))
                                                        {
                                                            intersectingElements.Add(elm);
                                                            addedIds.Add(elm.Id.IntegerValue);
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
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
    }
}
