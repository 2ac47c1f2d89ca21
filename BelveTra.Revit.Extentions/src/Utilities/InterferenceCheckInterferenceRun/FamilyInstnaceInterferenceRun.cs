/*
 * Finds the elements that clash with a family instance, searching only the element ids listed for
 * the space that instance belongs to. Both methods follow the same path: they look up the
 * instance's space id in elementSpaceDictionary and take that space's id list from
 * spaceElementsDictionary. They then build one or more solids, filter the space's elements by
 * intersection with each solid while excluding the instance and its host, and append new hits to
 * the caller's list. Both dictionaries must already hold entries for the instance, because every
 * exception is swallowed and the call then just adds nothing further.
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
    /// Stateless apart from DefaultRadius; each call works only on its arguments.
    /// </summary>
    public class FamilyInstnaceInterferenceRun : IInterferenceRun
    {
        #region Properties
        /// <summary>
        /// 500 millimetres converted to API length units; the methods here take their radius from a
        /// parameter instead.
        /// </summary>
        public double DefaultRadius = UnitsToApiConversionExtensionMethods.DUT_MILLIMETERS_ToApi(500);
        #endregion

        #region Constructors
        public FamilyInstnaceInterferenceRun()
        {
           
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Unions the clashes of every non-null solid of the instance, adding each clashing element
        /// at most once per call. The list is passed by ref so it can be created when the caller
        /// passes null.
        /// </summary>
        public void RunInterferenceCheckForElement(Element element, ref List<Element> intersectingElements,
           Dictionary<int, int> elementSpaceDictionary,
          Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            // Integer ids added during this call only; entries already in intersectingElements are
            // not in this set, so an element from an earlier call can be appended again.
            HashSet<int> elementIds = new HashSet<int>();
            try
            {
                // A null element or one that is not a FamilyInstance returns at once, leaving the
                // list untouched.
                if (element != null && element is FamilyInstance)
                {
                    FamilyInstance familyInstance = element as FamilyInstance;
                    if (familyInstance != null)
                    {
                        // Both indexers throw KeyNotFoundException for an unmapped instance or
                        // space; the outer catch ends the call with nothing added.
                        int spaceId = elementSpaceDictionary[familyInstance.Id.IntegerValue];
                        List<ElementId> spaceElementIds = spaceElementsDictionary[spaceId];
                        if (spaceElementIds != null && spaceElementIds.Count > 0)
                        {
              
                            // With no solids there is nothing to test, so nothing is queried.
                            List<Solid> solids = SolidUtilities.GetSolids(familyInstance, false);
                            if (solids != null && solids.Count > 0)
                            {
                                // Host lookup failure is tolerated: hostData stays null and only
                                // the instance itself is excluded below.
                                ElementInfoCS hostData = null;
                                try
                                {
                                    hostData = ElementInfoCS.GetHostData(familyInstance);
                                }
                                catch
                                { }
                                foreach (Solid solid in solids)
                                {
                                    if (solid != null)
                                    {
                                        // A new collector for each solid, limited to the space's
                                        // ids, because filtering narrows the collector it runs on
                                        // and cannot be undone for the next solid.
                                        FilteredElementCollector col = new FilteredElementCollector(familyInstance.Document, spaceElementIds);

                                        List<ElementId> idsToExclude = new List<ElementId>();
                                        // The host is excluded so the element the instance is
                                        // placed on is not reported against it.
                                        if (hostData != null && hostData.HostElement != null && hostData.HostElement.Id != null)
                                        {
                                            idsToExclude.Add(hostData.HostElement.Id);
                                        }
                                        // The instance always clashes with its own solids, so it
                                        // is always excluded; this also keeps the exclusion list
                                        // non-empty.
                                        idsToExclude.Add(familyInstance.Id);
                                        col.Excluding(idsToExclude);

                                        ElementIntersectsSolidFilter intersectsSolidFilter = new ElementIntersectsSolidFilter(solid);
                                        // Only elements whose geometry intersects this solid
                                        // remain.
                                        var elements = col.WherePasses(intersectsSolidFilter).ToElements();
                                        if (elements != null && elements.Count > 0)
                                        {
                                            // The list is created only on the first hit, so a null
                                            // list passed in stays null when nothing intersects.
                                            if (intersectingElements == null)
                                            {
                                                intersectingElements = new List<Autodesk.Revit.DB.Element>();
                                            }
                                            foreach (var e in elements)
                                            {
                                                try
                                                {
                                                    // The id check stops an element hit by several
                                                    // solids from being added more than once.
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
                                        // Both native objects are disposed on every loop pass,
                                        // since each solid gets its own.
                                        col.Dispose();
                                        intersectsSolidFilter.Dispose();

                                        // Only the local result is cleared; the hits already
                                        // copied into intersectingElements stay.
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

        /// <summary>
        /// Builds a cylinder at the first connector and returns the space elements that intersect
        /// it. The circle lies in the plane through the connector origin with normal -BasisZ of the
        /// connector, and it is extruded along -BasisZ. The radius is half the horizontal diagonal
        /// of the bounding box, but never less than defaultRadius. The height is the bounding box's
        /// Z extent unless a face lies straight along the connector axis.
        /// </summary>
        public void RunInterferenceCheckForSelectedSprinkler(Element element, ref List<Element> intersectingElements, double defaultRadius,
         Dictionary<int, int> elementSpaceDictionary,
        Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            // Ids added in this call; it is used to drop duplicates among the hits.
            HashSet<int> elementIds = new HashSet<int>();
            try
            {
                // Only point-placed instances qualify; anything else returns with the list
                // untouched.
                if (element != null && element is FamilyInstance && element.Location != null
                    && element.Location is LocationPoint)
                {
                    // A null bounding box means there is no geometry to size the cylinder, so
                    // nothing is done.
                    BoundingBoxXYZ bbox = element.get_BoundingBox(null);
                    if (bbox != null)
                    {
                        FamilyInstance familyInstance = element as FamilyInstance;
                        if (familyInstance != null)
                        {

                            // An instance without an MEPModel throws here, and the outer catch
                            // ends the call with nothing added.
                            ConnectorManager connectorManager = familyInstance.MEPModel.ConnectorManager;
                            if (connectorManager != null && connectorManager.Connectors != null && connectorManager.Connectors.Size > 0)
                            {

                                Connector connector = null;
                                // The first non-null connector in enumeration order fixes the
                                // cylinder's origin and axis.
                                foreach (Connector c in connectorManager.Connectors)
                                {
                                    if (c != null)
                                    {
                                        connector = c;
                                        break;
                                    }
                                }
                                if (connector != null)
                                {
                                    // Unmapped instance or space ids throw and are swallowed, as
                                    // in RunInterferenceCheckForElement.
                                    int spaceId = elementSpaceDictionary[familyInstance.Id.IntegerValue];
                                    List<ElementId> spaceElementIds = spaceElementsDictionary[spaceId];
                                    if (spaceElementIds != null && spaceElementIds.Count > 0)
                                    {
                                        XYZ location = (familyInstance.Location as LocationPoint).Point;
                                        XYZ min = bbox.Min;
                                        XYZ max = bbox.Max;

                                        // Same X and Y as max but min's Z, so its distance to min
                                        // is the diagonal in plan only.
                                        XYZ sameXYNewZ = new XYZ(max.X, max.Y, min.Z);

                                        // Example: bbox min (0,0,0) and max (0.6,0.8,0.3) give a
                                        // diagonal of 1.0 and a radius of 0.5; with defaultRadius
                                        // 0.8 the clamp below raises it to 0.8.
                                        double radius = sameXYNewZ.DistanceTo(min);
                                        radius = radius / 2;

                                        if (radius < defaultRadius)
                                        {
                                            radius = defaultRadius;
                                        }
                                        // Same X and Y as min with max's Z, so this distance is
                                        // the box's vertical extent, 0.3 in the example above.
                                        XYZ lowerZ = new XYZ(min.X, min.Y, max.Z);
                                        double height = lowerZ.DistanceTo(min);
                                        #region Check for offsetsed sprinklers

                                        // The faces are searched for one that lies along the
                                        // connector axis, whose distance then replaces the box
                                        // height.
                                        List<Autodesk.Revit.DB.Face> sprinkerlFaces = BelveTra.Geometry.FaceUtils.GetFacesAll(familyInstance);

                                        if (sprinkerlFaces != null && sprinkerlFaces.Count > 0)
                                        {
                                            foreach (Autodesk.Revit.DB.Face fa in sprinkerlFaces)
                                            {
                                                XYZ faceProjection = ProjectionUtils.GetPointProjected(fa, connector.Origin);
                                                if (faceProjection != null)
                                                {
                                                    var dist = faceProjection.DistanceTo(connector.Origin);
                                                    // Distances of 0.004 or less are skipped so faces
                                                    // through the connector origin itself do not zero
                                                    // the height. The projection must lie along +BasisZ
                                                    // or -BasisZ, so sideways faces are ignored.
                                                    // Example: a face 0.25 straight below the connector
                                                    // sets height to 0.25, and the first match wins.
                                                    if (faceProjection != null && dist > 0.004
                                                        && ((faceProjection - connector.Origin).Normalize().IsAlmostEqualTo(connector.CoordinateSystem.BasisZ)
                                                         || (faceProjection - connector.Origin).Normalize().IsAlmostEqualTo(-connector.CoordinateSystem.BasisZ)))
                                                    {
                                                        height = dist;
                                                        break;
                                                    }
                                                }

                                            }
                                        }

                                        // A single loop made of two half arcs, which meet end to
                                        // end to close the circle.
                                        CurveLoop cl = new CurveLoop();

                                        Autodesk.Revit.ApplicationServices.Application app = familyInstance.Document.Application;

                                        #region offsetUp

                                        // The plane's normal is the reverse of the connector's Z
                                        // axis, with its origin at the connector.
                                        Autodesk.Revit.DB.Plane plane = BelveTra.Geometry.PlaneUtils.NewPlane(app.Create, -connector.CoordinateSystem.BasisZ, connector.Origin);

                                        // Angles 0 to π and π to 2π make the two halves of a full
                                        // circle of the chosen radius.
                                        Arc arc1 = BelveTra.Geometry.CurveUtils.NewArc(plane, radius, 0, Math.PI);
                                        Arc arc2 = BelveTra.Geometry.CurveUtils.NewArc(plane, radius, Math.PI, Math.PI + Math.PI);

                                        cl.Append(arc1);
                                        cl.Append(arc2);


                                        List<CurveLoop> curveLoops = new List<CurveLoop>() { cl };

                                        // The extrusion starts at the connector origin and runs
                                        // along -BasisZ for height, so the cylinder lies on the
                                        // side opposite the connector's Z axis.
                                        Solid solid = GeometryCreationUtilities
                                            .CreateExtrusionGeometry(curveLoops, -connector.CoordinateSystem.BasisZ, height);

                                        #endregion
                                        #endregion

                                       
                                        // The search is limited to the ids collected for the
                                        // instance's space.
                                        FilteredElementCollector col = new FilteredElementCollector(familyInstance.Document, spaceElementIds);


                                        List<ElementId> idsToExclude = new List<ElementId>();
                                        // Host lookup failure is tolerated here too; the instance
                                        // id alone is then excluded.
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
                                        // The exclusion list always holds at least the instance's
                                        // own id.
                                        idsToExclude.Add(familyInstance.Id);
                                        col.Excluding(idsToExclude);
                                        ElementIntersectsSolidFilter intersectsSolidFilter = new ElementIntersectsSolidFilter(solid);
                                        var elements = col.WherePasses(intersectsSolidFilter).ToElements();
                                        if (elements != null && elements.Count > 0)
                                        {
                                            // Created only when there is at least one hit.
                                            if (intersectingElements == null)
                                            {
                                                intersectingElements = new List<Autodesk.Revit.DB.Element>();
                                            }
                                            foreach (var e in elements)
                                            {
                                                try
                                                {
                                                    // Besides dropping nulls and duplicates, this also
                                                    // drops the selected element itself.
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
            }
            catch
            { }
        }
        #endregion
    }
}
