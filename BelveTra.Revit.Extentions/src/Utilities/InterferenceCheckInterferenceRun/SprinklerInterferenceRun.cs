/*
 * Finds the elements that clash with a family instance, searching only the element ids mapped to
 * that instance's space through the two dictionaries. Both methods look up the space, collect its
 * elements that intersect a solid while excluding the instance and its host, and append the new
 * hits to the ref list. The sprinkler method builds a cylinder centred on the instance's location
 * point, extruded along the instance's own Z axis. The element method tests the instance's own
 * solids and builds the exclusion list once. Every exception is swallowed, so missing dictionary
 * entries or geometry failures just end the call.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;

using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;


using System;
using System.Collections.Generic;
using System.Linq;

using BelveTra.Revit.UnitUtilities;


using BelveTra.Geometry;

namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun
{
    /// <summary>
    /// Stateless apart from DefaultRadius; the methods read only their arguments.
    /// </summary>
    public class SprinklerInterferenceRun : IInterferenceRun
    {
        #region Properties
        /// <summary>
        /// 500 millimetres in API length units; the sprinkler method uses its defaultRadius
        /// parameter instead.
        /// </summary>
        public double DefaultRadius = UnitsToApiConversionExtensionMethods.DUT_MILLIMETERS_ToApi(500);
        #endregion

        #region Constructors
        public SprinklerInterferenceRun()
        {

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds a cylinder centred on the instance's location point and collects the space
        /// elements that intersect it. The radius is half the bounding box's diagonal in plan, but
        /// never below defaultRadius. The height is the bounding box's Z extent. No connector is
        /// needed here.
        /// </summary>
        public void RunInterferenceCheckForSelectedSprinkler(Element element, ref List<Element> intersectingElements, double defaultRadius,
          Dictionary<int, int> elementSpaceDictionary,
         Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            // Integer ids added in this call, used to skip duplicate hits.
            HashSet<int> elementIds = new HashSet<int>();
            try
            {
                // Only point-placed family instances proceed; anything else leaves the list
                // untouched.
                if (element != null && element is FamilyInstance && element.Location != null
                    && element.Location is LocationPoint)
                {
                    BoundingBoxXYZ bbox = element.get_BoundingBox(null);
                    if (bbox != null)
                    {
                        FamilyInstance familyInstance = element as FamilyInstance;
                        if (familyInstance != null)
                        {
                            // The instance's Z axis sets the extrusion direction, so a missing
                            // transform ends the call.
                            Transform instanceTransform = familyInstance.GetTransform();
                            if (instanceTransform != null && instanceTransform.BasisZ != null)
                            {
                                // An unmapped instance or space id throws, and the outer catch
                                // swallows it.
                                int spaceId = elementSpaceDictionary[familyInstance.Id.IntegerValue];
                                List<ElementId> spaceElementIds = spaceElementsDictionary[spaceId];
                                if (spaceElementIds != null && spaceElementIds.Count > 0)
                                {
                                    XYZ location = (familyInstance.Location as LocationPoint).Point;
                                    XYZ min = bbox.Min;
                                    XYZ max = bbox.Max;

                                    // Matches max in X and Y but min in Z, so the distance below
                                    // is the diagonal in plan only.
                                    XYZ sameXYNewZ = new XYZ(max.X, max.Y, min.Z);

                                    // Example: a bbox from (0,0,0) to (0.3,0.4,0.2) gives a
                                    // diagonal of 0.5 and a radius of 0.25, which the clamp below
                                    // raises to defaultRadius if that is larger.
                                    double radius = sameXYNewZ.DistanceTo(min);
                                    radius = radius / 2;

                                    if (radius < defaultRadius)
                                    {
                                        radius = defaultRadius;
                                    }
                                    // Matches min in X and Y with max's Z, so the distance is the
                                    // box's vertical extent, 0.2 in the example.
                                    XYZ lowerZ = new XYZ(min.X, min.Y, max.Z);
                                    double height = lowerZ.DistanceTo(min);

                                    CurveLoop cl = new CurveLoop();
                                    XYZ cent = location;
                                    Autodesk.Revit.ApplicationServices.Application app = familyInstance.Document.Application;

                                    #region offsetUp

                                    // Two half arcs in the global XY plane, centred on the
                                    // location point, join into one closed circle whatever the
                                    // instance's rotation.
                                    Arc arc1 = BelveTra.Geometry.CurveUtils.NewArc(cent, radius, 0, Math.PI, XYZ.BasisX, XYZ.BasisY);
                                    Arc arc2 = BelveTra.Geometry.CurveUtils.NewArc(cent, radius, Math.PI, Math.PI + Math.PI, XYZ.BasisX, XYZ.BasisY);

                                    cl.Append(arc1);
                                    cl.Append(arc2);


                                    List<CurveLoop> curveLoops = new List<CurveLoop>() { cl };


                                    // Unlike the connector-based variant, the extrusion runs from
                                    // the location point along the instance's +BasisZ for the box
                                    // height.
                                    Solid solid = GeometryCreationUtilities
                                       .CreateExtrusionGeometry(curveLoops, instanceTransform.BasisZ, height);

                                    #endregion

                                    // The search is limited to the ids collected for this space.
                                    FilteredElementCollector col = new FilteredElementCollector(familyInstance.Document, spaceElementIds);
                                    

                                    // Host lookup failure is tolerated; only the instance itself
                                    // is then excluded.
                                    List<ElementId> idsToExclude = new List<ElementId>();
                                    try
                                    {
                                        ElementInfoCS hostData = ElementInfoCS.GetHostData(familyInstance);
                                        if (hostData != null && hostData.HostElement != null && hostData.HostElement.Id != null)
                                        {
                                            idsToExclude.Add(hostData.HostElement.Id);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    idsToExclude.Add(familyInstance.Id);
                                    // The list always holds the instance id, so the exclusion is
                                    // never empty.
                                    col.Excluding(idsToExclude);
                                    ElementIntersectsSolidFilter intersectsSolidFilter = new ElementIntersectsSolidFilter(solid);
                                    // Only elements whose geometry intersects the cylinder remain.
                                    var elements = col.WherePasses(intersectsSolidFilter).ToElements();
                                    if (elements != null && elements.Count > 0)
                                    {
                                        // Created lazily, so a null list passed in stays null when
                                        // nothing is hit.
                                        if (intersectingElements == null)
                                        {
                                            intersectingElements = new List<Autodesk.Revit.DB.Element>();
                                        }
                                        foreach (var e in elements)
                                        {
                                            try
                                            {
                                                // Drops nulls, the selected element itself and any
                                                // id already added in this call.
                                                if (e != null && e.Id != null && e.Id.IntegerValue != element.Id.IntegerValue && !elementIds.Contains(e.Id.IntegerValue))
                                                {
                                                    intersectingElements.Add(e);
                                                    elementIds.Add(e.Id.IntegerValue);
                                                }
                                            }
                                            catch
                                            { }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Collects the space elements that intersect any non-null solid of the instance, adding
        /// each at most once per call.
        /// </summary>
        public void RunInterferenceCheckForElement(Element element, ref List<Element> intersectingElements,
          Dictionary<int, int> elementSpaceDictionary,
         Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            HashSet<int> elementIds = new HashSet<int>();
            try
            {
                // A null element or one that is not a FamilyInstance returns with the list
                // untouched.
                if (element != null && element is FamilyInstance)
                {
                    FamilyInstance familyInstance = element as FamilyInstance;
                    if (familyInstance != null)
                    {
                        // Both lookups throw for missing keys, which the outer catch swallows.
                        int spaceId = elementSpaceDictionary[familyInstance.Id.IntegerValue];
                        List<ElementId> spaceElementIds = spaceElementsDictionary[spaceId];
                        if (spaceElementIds != null && spaceElementIds.Count > 0)
                        {
                            // With no solids there is nothing to test.
                            List<Solid> solids = SolidUtilities.GetSolids(familyInstance, false);
                            if (solids != null && solids.Count > 0)
                            {
                                // Stays null if the host lookup throws; the instance is then the
                                // only exclusion.
                                ElementInfoCS hostData = null;
                                try
                                {
                                    hostData = ElementInfoCS.GetHostData(familyInstance);
                                }
                                catch
                                { }
                                // The host and the instance are excluded from every solid's
                                // collector; each solid gets a fresh one, as WherePasses narrows the
                                // one it is called on.
                                List<ElementId> idsToExclude = new List<ElementId>();
                                if (hostData != null && hostData.HostElement != null && hostData.HostElement.Id != null)
                                {
                                    idsToExclude.Add(hostData.HostElement.Id);
                                }
                                idsToExclude.Add(familyInstance.Id);
                                foreach (Solid solid in solids)
                                {
                                    if (solid != null)
                                    {                                        

                                        ElementIntersectsSolidFilter intersectsSolidFilter = new ElementIntersectsSolidFilter(solid);
                                        // Builds the collector, exclusion and intersection filter
                                        // in one chain for this solid only.
                                        var elements = new FilteredElementCollector(familyInstance.Document, spaceElementIds).Excluding(idsToExclude).WherePasses(intersectsSolidFilter).ToElements();
                                        if (elements != null && elements.Count > 0)
                                        {
                                            // Created only when there is a hit.
                                            if (intersectingElements == null)
                                            {
                                                intersectingElements = new List<Autodesk.Revit.DB.Element>();
                                            }
                                            foreach (var e in elements)
                                            {
                                                try
                                                {
                                                    // An element hit by several solids is added once, by
                                                    // its integer id.
                                                    if (e != null && e.Id != null && !elementIds.Contains(e.Id.IntegerValue))
                                                    {
                                                        intersectingElements.Add(e);
                                                        elementIds.Add(e.Id.IntegerValue);
                                                    }
                                                }
                                                catch
                                                { }
                                            }
                                        }

                                        // The filter wraps this solid only, so it is disposed on
                                        // every loop pass.
                                        intersectsSolidFilter.Dispose();

                                        // Only the local result is emptied; the hits already
                                        // copied into intersectingElements remain.
                                        if (elements != null)
                                            elements.Clear();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            { }
        }
        #endregion
    }
}
