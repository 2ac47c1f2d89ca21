/*
 * Finds elements that clash with a given element by building a solid and asking Revit which other
 * elements in the same space intersect it. For a sprinkler,
 * RunInterferenceCheckForSelectedSprinkler builds a cylinder at its first connector, oriented
 * along the connector's Z axis and sized from the bounding box and a minimum radius.
 * RunInterferenceCheckForElement instead tests the element's own solids. Both look up the
 * element's space in elementSpaceDictionary, take the candidate ids from spaceElementsDictionary,
 * exclude the element and its host, and append each hit once to the caller's list, creating the
 * list if it is null. Both catch every exception, so a failure leaves the list unchanged or only
 * partly filled.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.Utilities.InterferenceCheck;
using System.Collections.Generic;
using BelveTra.Repository;
using BelveTra.ElementUtils;
using BelveTra.ElementExtentions;
using BelveTra.Revit.UnitUtilities;

namespace BelveTra.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun
{
    public class SprinklerSystemInterferenceRun : IInterferenceRun
    {
        /// <summary>
        /// Minimum cylinder radius of 500 mm, converted to Revit internal units. The sprinkler
        /// check takes its minimum from its defaultRadius parameter, not from this field.
        /// </summary>
        public double DefaultRadius = 500.0.DUT_MILLIMETERS_ToApi();

        public SprinklerSystemInterferenceRun()
        {

        }

        /// <summary>
        /// Runs only for a FamilyInstance with a point location, a bounding box and at least one
        /// connector, whose id and space both appear in the two dictionaries. Any other input
        /// returns without adding anything.
        /// </summary>
        public void RunInterferenceCheckForSelectedSprinkler(
            Element element, 
            ref List<Element> intersectingElements,
            double defaultRadius,
            Dictionary<int, int> elementSpaceDictionary, 
            Dictionary<int, 
            List<ElementId>> spaceElementsDictionary)
        {
            // Local to this call, so an element is added at most once per call. Elements already
            // in the caller's list from earlier calls are not checked and can be appended again.
            HashSet<int> insertedIntersectingElements = new HashSet<int>();
            try
            {
                if (element != null && element is FamilyInstance && element.Location != null && element.Location is LocationPoint)
                {
                    BoundingBoxXYZ orginalBBox = element.get_BoundingBox(null);
                    if (orginalBBox != null)
                    {
                        FamilyInstance familyInstance = element as FamilyInstance;
                        if (familyInstance != null)
                        {
                            ConnectorManager connectorManager = familyInstance.MEPModel.ConnectorManager;
                            if (connectorManager != null && connectorManager.Connectors != null && connectorManager.Connectors.Size > 0)
                            {
                                // The first non-null connector anchors the cylinder. For a family
                                // with several connectors, the enumeration order of the collection
                                // decides which one is used.
                                Connector connector = null;
                                foreach (Connector conItem in connectorManager.Connectors)
                                {
                                    if (conItem != null)
                                    {
                                        connector = conItem;
                                        break;
                                    }
                                }
                                if (connector != null)
                                {
                                    // Both lookups use the indexer. A missing element or space key
                                    // throws KeyNotFoundException, the outer catch swallows it,
                                    // and nothing is added.
                                    int spaceKey = elementSpaceDictionary[element.Id.IntegerValue];
                                    List<ElementId> elementInSpace = spaceElementsDictionary[spaceKey];

                                    if (elementInSpace != null && elementInSpace.Count > 0)
                                    {
                                        XYZ location = (familyInstance.Location as LocationPoint).Point;
                                        XYZ min = orginalBBox.Min;
                                        XYZ max = orginalBBox.Max;

                                        // pointA is the max corner lowered to min Z, so its
                                        // distance to min is the plan diagonal and the radius is
                                        // half of it. Example: a 0.4 by 0.3 ft box gives a
                                        // diagonal of 0.5 and a radius of 0.25. A 500 mm default
                                        // (about 1.64 ft) then replaces that radius.
                                        XYZ pointA = new XYZ(max.X, max.Y, min.Z);
                                        double radius = pointA.DistanceTo(min);
                                        radius = radius / 2;
                                        if (radius < defaultRadius)
                                        {
                                            radius = defaultRadius;
                                        }

                                        // pointC differs from min only in Z, so this is the box's
                                        // vertical extent. It is the fallback height when no
                                        // suitable face is found below.
                                        XYZ pointC = new XYZ(min.X, min.Y, max.Z);
                                        double bBHeight = pointC.DistanceTo(min);

                                        List<Face> faces = FaceUtils.GetFacesAll(familyInstance);
                                        if (faces != null && faces.Count > 0)
                                        {
                                            // Looks for the first face whose projection of the
                                            // connector origin lies along plus or minus the
                                            // connector's Z axis. The distance to that point
                                            // becomes the height. The 0.004 minimum skips faces
                                            // that the origin sits on. If several faces qualify,
                                            // the order of the face list decides which one wins.
                                            foreach (Face faceItem in faces)
                                            {
                                                XYZ projectedPoint = ProjectionUtils.GetPointProjected(faceItem, connector.Origin);
                                                if (projectedPoint != null)
                                                {
                                                    double distane = projectedPoint.DistanceTo(connector.Origin);
                                                    if (projectedPoint!=null && distane > 0.004 && 
                                                        (
                                                        ((projectedPoint - connector.Origin).Normalize().IsAlmostEqualTo(connector.CoordinateSystem.BasisZ)) 
                                                        || ((projectedPoint - connector.Origin).Normalize().IsAlmostEqualTo(-connector.CoordinateSystem.BasisZ))
                                                        ))
                                                    {
                                                        bBHeight = distane;
                                                        break;
                                                    }
                                                }
                                            }
                                        }

                                        // The circle is built from two half arcs, 0 to π and π to
                                        // 2π, appended into one closed loop. It lies in a plane
                                        // through the connector origin.
                                        CurveLoop curveLoop1 = new CurveLoop();
                                        Plane plane = PlaneUtils.NewPlane(familyInstance.Document.Application.Create, -connector.CoordinateSystem.BasisZ, connector.Origin);
                                        Autodesk.Revit.ApplicationServices.Application application = familyInstance.Document.Application;
                                        Arc Circle1 = CurveUtils.NewArc(plane, radius, 0, System.Math.PI);
                                        Arc Circle2 = CurveUtils.NewArc(plane, radius, System.Math.PI, 2 * System.Math.PI);
                                        curveLoop1.Append(Circle1);
                                        curveLoop1.Append(Circle2);
                                        List<CurveLoop> curveLoops = new List<CurveLoop>();
                                        curveLoops.Add(curveLoop1);

                                        // The extrusion runs from the connector origin along the
                                        // negative connector Z axis for bBHeight. The solid
                                        // therefore covers the side opposite the connector's Z
                                        // direction.
                                        Solid proximitySolid = GeometryCreationUtilities.CreateExtrusionGeometry(curveLoops, -connector.CoordinateSystem.BasisZ,bBHeight);

                                        // Limiting the collector to the ids of the sprinkler's
                                        // space means elements in other spaces are never reported,
                                        // even when they touch the solid.
                                        FilteredElementCollector collector = new FilteredElementCollector(familyInstance.Document, elementInSpace);
                                        List<ElementId> excludeElements = new List<ElementId>();
                                        // If the host lookup throws, the check still runs and
                                        // excludes only the sprinkler itself.
                                        try
                                        {
                                            ElementInfoCS elementInfo = ElementInfoCS.GetHostData(familyInstance);
                                            if (elementInfo != null && elementInfo.HostElement != null && elementInfo.HostElement.Id != null)
                                            {
                                                excludeElements.Add(elementInfo.HostElement.Id);
                                            }
                                        }
                                        catch { }
                                        excludeElements.Add(familyInstance.Id);
                                        collector.Excluding(excludeElements);

                                        var elementsWhichIntersectXYZ = collector.WherePasses(new ElementIntersectsSolidFilter(proximitySolid));
                                        var elementsList = elementsWhichIntersectXYZ.ToElements();

                                        if (elementsList != null && elementsList.Count > 0)
                                        {
                                            // The list is created only when there is at least one
                                            // hit. A caller that passes null gets null back when
                                            // nothing intersects.
                                            if (intersectingElements == null)
                                            {
                                                intersectingElements = new List<Element>();
                                            }

                                            foreach (Element elementInSolid in elementsList)
                                            {
                                                try
                                                {
                                                    if (elementInSolid != null &&
                                                        elementInSolid.Id != null &&
                                                        elementInSolid.Id.IntegerValue != element.Id.IntegerValue &&
                                                        !insertedIntersectingElements.Contains(elementInSolid.Id.IntegerValue)
                                                       )
                                                    {
                                                        intersectingElements.Add(elementInSolid);
                                                        insertedIntersectingElements.Add(elementInSolid.Id.IntegerValue);
                                                    }
                                                }
                                                catch { }
                                            }
                                            elementsList.Clear();
                                        }

                                        // Reached only on the normal path. An exception earlier
                                        // jumps to the outer catch without this call.
                                        collector.Dispose();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Tests each solid of the element separately against the other elements of its space and
        /// merges the hits. The element's id must be a key in elementSpaceDictionary. The mapped id
        /// must also resolve to a SpatialElement in the element's document, or nothing is added.
        /// </summary>
        public void RunInterferenceCheckForElement(
            Element element,
            ref List<Element> intersectingElements,
            Dictionary<int,int> elementSpaceDictionary,
            Dictionary<int, List<ElementId>> spaceElementsDictionary)
        {
            try
            {
                if (elementSpaceDictionary != null && 
                    elementSpaceDictionary.Count>0 &&
                    elementSpaceDictionary.ContainsKey(element.Id.IntegerValue))
                {
                    HashSet<int> insertedIntersectingElements = new HashSet<int>();
                    SpatialElement spatialElement = (CollectorUtils.GetElement(element.Document, elementSpaceDictionary[element.Id.IntegerValue]) as SpatialElement);
                    if (spatialElement != null)
                    {
                        int spaceKey = elementSpaceDictionary[element.Id.IntegerValue];
                        // This indexer throws if the space has no entry. The outer catch then ends
                        // the call with nothing added.
                        List<ElementId> elementInSpace = spaceElementsDictionary[spaceKey];
                        if (elementInSpace !=null && elementInSpace.Count > 0)
                        {
                            List<Solid> solids = SolidUtilities.GetSolids(element, false);
                            if (solids != null && solids.Count > 0)
                            {
                                // Failure to read host data only means the host is not excluded.
                                // The check itself goes on.
                                ElementInfoCS elementInfo = null;
                                try
                                {
                                    elementInfo = ElementInfoCS.GetHostData(element);
                                }
                                catch { }

                                List<ElementId> excludeElements = new List<ElementId>();
                                if (elementInfo != null && elementInfo.HostElement != null && elementInfo.HostElement.Id != null)
                                {
                                    excludeElements.Add(elementInfo.HostElement.Id);
                                }
                                excludeElements.Add(element.Id);

                                // insertedIntersectingElements spans all solids. Example: if two
                                // solids of the element both touch the same pipe, the pipe is
                                // added once.
                                foreach (Solid coreSolid in solids)
                                {
                                    if (coreSolid != null)
                                    {
                                        // A new filter and collector are built for each solid, and
                                        // the filter is disposed at the end of each pass.
                                        ElementIntersectsSolidFilter elementIntersectSolidFilter = new ElementIntersectsSolidFilter(coreSolid);

                                        var elementsWhichIntersectXYZ = new FilteredElementCollector(element.Document, elementInSpace).Excluding(excludeElements).WherePasses(elementIntersectSolidFilter);

                                        var elementsList = elementsWhichIntersectXYZ.ToElements();
                                        if (elementsList != null && elementsList.Count > 0)
                                        {
                                            if (intersectingElements == null)
                                            {
                                                intersectingElements = new List<Element>();
                                            }
                                            foreach (Element elementInSolid in elementsList)
                                            {
                                                try
                                                {
                                                    if (elementInSolid != null && elementInSolid.Id != null && !insertedIntersectingElements.Contains(elementInSolid.Id.IntegerValue))
                                                    {
                                                        intersectingElements.Add(elementInSolid);
                                                        insertedIntersectingElements.Add(elementInSolid.Id.IntegerValue);
                                                    }
                                                }
                                                catch { }
                                            }
                                        }

                                        elementIntersectSolidFilter.Dispose();

                                        if (elementsList != null)
                                        {
                                            elementsList.Clear();
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds a cylinder around a line-based element. A circle of the Radius rule value (0 is
        /// the fallback argument) is placed at the line's start point and extruded along the line
        /// for its length. Returns null when the location curve is not a Line.
        /// </summary>
        private Solid GetProximilitySolidRound(RuleParameterSet ruleParameterSet, Element element)
        {
            double radius = ruleParameterSet.GetValueDouble1(InterferenceCheckConstants.Radius_ParameterName, 0);

            Line curve = element.GetLocationCurveCurve() as Line;
            if (curve == null)
            {
                return null;
            }

            XYZ curveMinPoint = CurveUtils.GetEndPoint(curve, 0);
            XYZ normalCurveVector = curve.GetVectorOfCurve();

            // For vertical lines, where the cross product with BasisZ is a zero vector, the X
            // axis is used instead; both axes are made unit length.
            XYZ vecNormalX = normalCurveVector.CrossProduct(XYZ.BasisZ);
            if (vecNormalX.IsZeroLength())
            {
                vecNormalX = XYZ.BasisX;
            }
            vecNormalX = vecNormalX.Normalize();
            // vecNormalY is perpendicular to both the line and vecNormalX, so the two vectors span
            // the circle's plane across the line. Example: for a line along X, vecNormalX is X×Z =
            // −Y, and vecNormalY is X×(−Y) = −Z.
            XYZ vecNormalY = normalCurveVector.CrossProduct(vecNormalX).Normalize();

            List<CurveLoop> curveLoop = CurveArrayUtils.GetCircle(element.Document.Application, curveMinPoint, radius, vecNormalX, vecNormalY);

            return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoop, normalCurveVector, curve.Length);
        }

        /// <summary>
        /// Builds a cylinder for a point-based instance. A circle is placed at its location in the
        /// transform's XY plane and extruded along the transform's Z axis. Radius and height each
        /// take the larger of the bounding-box value and the rule parameter. Example: a half
        /// diagonal of 0.3 with Radius 1.0 gives 1.0; a box height of 2 with Height 1 gives 2.
        /// </summary>
        private static Solid GetProximilitySolidRound(RuleParameterSet ruleParameterSet, BoundingBoxXYZ eBBox, Element familyInstance, Transform instanceTransform)
        {
            double radius = ruleParameterSet.GetValueDouble1(InterferenceCheckConstants.Radius_ParameterName, 0);
            double height = ruleParameterSet.GetValueDouble1(InterferenceCheckConstants.Height_ParameterName, 0);

            // The cast assumes a point location. For any other location the null result throws on
            // .Point, and this method has no catch.
            XYZ location = (familyInstance.Location as LocationPoint).Point;
            XYZ min = eBBox.Min;
            XYZ max = eBBox.Max;

            XYZ pointA = new XYZ(max.X, max.Y, min.Z);
            double actualRadius = pointA.DistanceTo(min);
            actualRadius = actualRadius / 2;
            if (actualRadius < radius)
            {
                actualRadius = radius;
            }

            XYZ pointC = new XYZ(min.X, min.Y, max.Z);
            double actualHeight = pointC.DistanceTo(min);
            if (actualHeight < height)
            {
                actualHeight = height;
            }

            List<CurveLoop> curveLoop = CurveArrayUtils.GetCircle(familyInstance.Document.Application, location, actualRadius, instanceTransform.BasisX, instanceTransform.BasisY);

            return GeometryCreationUtilities.CreateExtrusionGeometry(curveLoop, instanceTransform.BasisZ, actualHeight);
        }

        /// <summary>
        /// Runs the same collect, exclude and dedupe steps as the sprinkler check for a given solid
        /// and candidate ids. insertedElements comes from the caller, so duplicates are suppressed
        /// across several calls that share it.
        /// </summary>
        private void GetIntersectElements(
            Element element,
            ref List<Element> intersectingElements,
            HashSet<int> insertedElements,
            Solid proximitySolid,
            List<ElementId> elementIds)
        {
            FilteredElementCollector collector = new FilteredElementCollector(element.Document, elementIds);
            List<ElementId> excludeElements= new List<ElementId>();
            try
            {
                ElementInfoCS elementInfo = ElementInfoCS.GetHostData(element);
                if (elementInfo != null && elementInfo.HostElement != null && elementInfo.HostElement.Id != null)
                {
                    excludeElements.Add(elementInfo.HostElement.Id);
                }
            }
            catch { }
            excludeElements.Add(element.Id);
            collector.Excluding(excludeElements);
            var elementsWhichIntersectXYZ = collector.WherePasses(new ElementIntersectsSolidFilter(proximitySolid));
            var elementsList = elementsWhichIntersectXYZ.ToElements();
            if (elementsList != null && elementsList.Count > 0)
            {
                if (intersectingElements == null)
                {
                    intersectingElements = new List<Element>();
                }

                foreach (Element item in elementsList)
                {
                    try
                    {
                        // The check against the element's own id repeats the exclusion. The set
                        // lookup skips ids recorded earlier through the shared insertedElements.
                        if (item != null && item.Id != null && item.Id.IntegerValue != element.Id.IntegerValue && !insertedElements.Contains(item.Id.IntegerValue))
                        {
                            intersectingElements.Add(item);
                            insertedElements.Add(item.Id.IntegerValue);
                        }
                    }
                    catch { }
                }
                elementsList.Clear();
            }

            collector.Dispose();
        }
    }
}
