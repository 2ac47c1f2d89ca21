/*
 * Finds elements that clash with a fixture, but only among the element ids that the caller's
 * dictionaries list for the fixture's space. The caller passes two maps: one from element id to
 * space id, and one from space id to candidate ids. Both methods look up the fixture's space in
 * the first map and its candidates in the second. One method tests a cylinder built from the
 * fixture's bounding box and location point, and the other tests each of the fixture's own solids.
 * Hits are added to the caller's list by ref, and repeats are skipped only within one call. Every
 * error is swallowed, so a failure leaves the list as it stood at that point.
 */
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.Common.InterferenceCheck.WithTable
{
    /// <summary>
    /// Finds elements in the fixture's space that collide with the fixture or with a cylinder
    /// around it. Both the fixture and its host are left out.
    /// </summary>
    public class SprinklerInterferenceRun : IInterferenceRun
    {
        /// <summary>
        /// Радиус по умолчанию 500 мм
        /// </summary>
        public double DefaultRadius = UnitsToApiConversionExtensionMethods.DUT_MILLIMETERS_ToApi(500);

        /// <summary>
        /// Sets nothing up; DefaultRadius gets its value from the field initializer.
        /// </summary>
        public SprinklerInterferenceRun()
        {
        }

        /// <summary>
        /// Uses a cylinder with a radius of at least defaultRadius and the height of the bounding
        /// box. The fixture's own solids are not used.
        /// </summary>
        public void RunInterferenceCheckForSelectedSprinkler(Element element, ref List<Element> intersectingElements, double defaultRadius, Dictionary<int, int> elementSpaceDictionary, Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            //ищем колизии для отдельного принадлежащего указанным системам экземпляра оборудования пожаротушения
            //Берем BasisZ и Location

            HashSet<int> addedIds = new HashSet<int>();

            // Any exception, including a missing key in either dictionary, ends the call silently
            // and keeps whatever was already added to intersectingElements.
            try
            {
                // Only point-placed family instances are checked; any other element returns
                // without touching the list.
                if (element != null && element is FamilyInstance && element.Location != null && element.Location is LocationPoint)
                {
                    // Passing null asks for the model bounding box rather than a view-specific
                    // one.
                    var box = element.get_BoundingBox(null);

                    if (box != null)
                    {
                        var familyInstance = element as FamilyInstance;

                        if (familyInstance != null)
                        {
                            var transform = familyInstance.GetTransform();

                            if (transform != null)
                            {

                                if (transform.BasisZ != null)
                                {
                                    // A missing space entry throws, and the outer catch ends the
                                    // call with no results.
                                    int spaceId = elementSpaceDictionary[familyInstance.Id.IntegerValue];
                                    // The space id must also be a key here, or the lookup throws
                                    // into the outer catch.
                                    var elementIds = spaceElementsDictionary[spaceId];

                                    // A space with no candidate ids leaves nothing to test, so the
                                    // method returns unchanged.
                                    if (elementIds != null && elementIds.Count > 0)
                                    {
                                        //Создаем цилиндр вокруг и ищем элементы внутри
                                        XYZ centerPoint = (familyInstance.Location as LocationPoint).Point;

                                        // min and max are opposite corners, and both derived
                                        // points below share one coordinate set with min so that
                                        // each distance measures a single extent.
                                        XYZ min = box.Min;
                                        XYZ max = box.Max;

                                        // This corner keeps min's Z, so its distance to min spans
                                        // only the horizontal diagonal and not the height.
                                        XYZ x = new XYZ(max.X, max.Y, min.Z);

                                        // Half of the footprint diagonal is used. For example, a
                                        // 600 by 800 footprint gives 1000 / 2 = 500.
                                        double a1 = x.DistanceTo(min);

                                        a1 /= 2;

                                        // The radius is never less than defaultRadius.
                                        if (a1 < defaultRadius)
                                        {
                                            // This also covers a zero-size box, which gives a
                                            // diagonal of 0.
                                            a1 = defaultRadius;
                                        }

                                        // Only Z differs from min here, so the distance below is
                                        // exactly the box height.
                                        XYZ y = new XYZ(min.X, min.Y, max.Z);

                                        // The height of the bounding box becomes the extrusion
                                        // length.
                                        double a2 = y.DistanceTo(min);

                                        var curves = new CurveLoop();

                                        // The circle is centred on the location point, not on the
                                        // centre of the bounding box.
                                        XYZ center = centerPoint;

                                        Application app = familyInstance.Document.Application;

                                        // The circle is built from two half arcs, because a single
                                        // full arc cannot be appended as a closed loop.
                                        Arc arc1 = CurveUtils.NewArc(center, a1, 0, 2 * System.Math.PI * 0.5, XYZ.BasisX, XYZ.BasisY);

                                        // This arc runs from pi to 2 pi and ends where arc1
                                        // starts, which closes the circle.
                                        Arc arc2 = CurveUtils.NewArc(center, a1, 2 * System.Math.PI * 0.5, 2 * System.Math.PI, XYZ.BasisX, XYZ.BasisY);

                                        // The append order matters: arc2 begins where arc1 ends,
                                        // so the loop stays continuous.
                                        curves.Append(arc1);
                                        curves.Append(arc2);

                                        List<CurveLoop> loopArray = new List<CurveLoop>();

                                        loopArray.Add(curves);

                                        // The extrusion runs along the instance's Z axis from its
                                        // location point.
                                        Solid solid = GeometryCreationUtilities.CreateExtrusionGeometry(loopArray, transform.BasisZ, a2);

                                        // Restricting the collector to the space's ids means an
                                        // element in another space is never reported, even if it
                                        // touches the cylinder.
                                        var col = new FilteredElementCollector(familyInstance.Document, elementIds);

                                        List<ElementId> ids = new List<ElementId>();

                                        // The host lookup has its own try, so a failure there
                                        // still runs the check, with only the fixture excluded.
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

                                        // The fixture itself is always excluded, whether or not a
                                        // host was found.
                                        ids.Add(familyInstance.Id);

                                        col.Excluding(ids);

                                        // The solid filter runs only over the candidates that
                                        // remain after the exclusions.
                                        var elements = col.WherePasses(new ElementIntersectsSolidFilter(solid)).ToElements();

                                        if (elements != null && elements.Count > 0)
                                        {
                                            // The list is created here only when the caller passed
                                            // null, and because it is passed by ref the caller
                                            // receives the new list.
                                            if (intersectingElements == null)
                                            {
                                                intersectingElements = new List<Element>();
                                            }

                                            foreach (var elm in elements)
                                            {
                                                // Each element has its own try, so one bad element
                                                // does not drop the rest.
                                                try
                                                {
                                                    // Also skips the fixture by id, beyond the
                                                    // collector's exclusion list.
                                                    if (elm != null && elm.Id != null && elm.Id.IntegerValue != element.Id.IntegerValue)
                                                    {
                                                        // addedIds is local to this call, so an element
                                                        // already in the list from an earlier call is not
                                                        // detected and can be added again.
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
        /// <summary>
        /// Tests each of the fixture's solids against the elements of its space and merges the hits
        /// without duplicates.
        /// </summary>
        public void RunInterferenceCheckForElement(Element element, ref List<Element> intersectingElements, Dictionary<int, int> elementSpaceDictionary, Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            // One id set covers every solid, so an element touching several of the fixture's
            // solids is added only once.
            HashSet<int> addedIds = new HashSet<int>();

            try
            {
                if (element != null && element is FamilyInstance)
                {
                    var familyInstance = element as FamilyInstance;

                    if (familyInstance != null)
                    {
                        // Same lookups as the cylinder check; a missing key in either dictionary
                        // throws into the outer catch.
                        int spaceId = elementSpaceDictionary[familyInstance.Id.IntegerValue];
                        var elementIds = spaceElementsDictionary[spaceId];

                        if (elementIds != null && elementIds.Count > 0)
                        {
                            // If the fixture yields no solids, nothing is tested and the list is
                            // left unchanged.
                            List<Solid> solids = SolidUtilities.GetSolids(familyInstance, false);

                            if (solids != null && solids.Count > 0)
                            {
                                ElementInfoCS host = null;
                                try
                                {
                                    // A failure here leaves host null, so only the fixture is
                                    // excluded below.
                                    host = ElementInfoCS.GetHostData(familyInstance);
                                }
                                catch
                                {
                                }

                                // The exclusions are built once and applied to a fresh collector
                                // for every solid below.
                                List<ElementId> ids = new List<ElementId>();

                                if (host != null)
                                {
                                    if (host.HostElement != null)
                                    {
                                        if (host.HostElement.Id != null)
                                        {
                                            ids.Add(host.HostElement.Id);
                                        }
                                    }
                                }

                                // Leaves out the host and the fixture itself, which would
                                // otherwise always report a collision.
                                ids.Add(familyInstance.Id);

                                // Each solid is tested on its own, and the hits of all of them are
                                // merged into one list.
                                foreach (Solid solid in solids)
                                {


                                    if (solid != null && solid != default(Solid))
                                    {
                                        ElementIntersectsSolidFilter solidFilter = new ElementIntersectsSolidFilter(solid);

                                        // A new collector is needed for each solid, because
                                        // filters applied to a collector accumulate; reusing one
                                        // would test each later solid only against elements that
                                        // passed the earlier filters.
                                        var solidCol = new FilteredElementCollector(familyInstance.Document, elementIds).Excluding(ids);

                                        var elements = solidCol.WherePasses(solidFilter).ToElements();

                                        if (elements != null && elements.Count > 0)
                                        {
                                            // The list is created only when it is null, so earlier
                                            // contents passed in by the caller are kept.
                                            if (intersectingElements == null)
                                            {
                                                intersectingElements = new List<Element>();
                                            }

                                            foreach (var elm in elements)
                                            {
                                                // Each element has its own try, so one bad element
                                                // does not stop the loop.
                                                try
                                                {
                                                    // There is no separate check against the fixture's
                                                    // id here; the exclusion list already leaves it out.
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

                                        // The filter and the collector are disposed on every pass,
                                        // so they are not kept alive across the loop.
                                        solidFilter.Dispose();
                                        solidCol.Dispose();

                                        if (elements != null)
                                        {
                                            // Only the returned list is emptied; the elements
                                            // already copied into intersectingElements stay.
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
    }
}
