/*
 * Finds the analytical hubs and point-load reference points near a truss and turns them into
 * AgaHub records that hold the truss members meeting at each hub. The bounding-box finders supply
 * candidates. The connector walkers turn a hub into the elements whose analytical models connect
 * to it. GetHubs and GetReferencePointNodes keep a hub only when every connected element belongs
 * to the truss. AddMissingBeamsToApropriateHubs can then add further members whose location curve
 * passes through a hub's point. Most failures are swallowed, and the caller gets whatever had been
 * gathered before the exception.
 */
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils.StorageClasses;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.ElementUtils
{
    public static class AnalyticalModelUtilities
    {
        /// <summary>
        /// The candidates come from the element's own bounding-box collector extension, narrowed to
        /// the Hub class; any exception yields an empty list.
        /// </summary>
        public static List<Hub> GetHubsFromBoundingBox(Element element)
        {
            List<Hub> value = new List<Hub>();
            try
            {
                var collector = element.GetFilteredElementCollectorByBoundingBoxXYZ(false);
                collector.OfClass(typeof(Hub));
                value = collector.ToElements().Cast<Hub>().ToList();
            }
            catch
            {
            }
            return value;
        }


        /// <summary>
        /// The search box is the element's bounding box widened by Expand3(1), and the collector
        /// keeps only ReferencePoint elements in the point-load category.
        /// </summary>
        public static List<ReferencePoint> GetNodesFromBoundingBox(Element element)
        {
            List<ReferencePoint> value = new List<ReferencePoint>();
            try
            {
                BoundingBoxXYZ boundingBox = element.get_BoundingBox(null);
                boundingBox.Expand3(1);
                Outline outlineFomboundingBox = boundingBox.GetOutline();
                // A missing outline returns null rather than an empty list, so callers must handle
                // null; GetReferencePointNodes then fails in its foreach and returns its own empty
                // list.
                if (outlineFomboundingBox == null)
                    return null;

                var boundingBoxFilter = new BoundingBoxIntersectsFilter(outlineFomboundingBox);

                var collector = new FilteredElementCollector(element.Document);
                collector
                      .WherePasses(boundingBoxFilter)
                      .OfCategory(BuiltInCategory.OST_PointLoads)
                      .OfClass(typeof(ReferencePoint))
                      ;
                value = collector.ToElements().Cast<ReferencePoint>().ToList();
            }
            catch
            {

            }
            return value;
        }

        /// <summary>
        /// Each connector's AllRefs are followed to the connected connectors, and each owner is
        /// resolved to its physical element; the list is not deduplicated, so an element reached
        /// through several connectors appears several times.
        /// </summary>
        public static List<Element> GetElementsInHub(Hub hub)
        {
            List<Element> value = new List<Element>();
            try
            {
                if (hub != null)
                {
                    ConnectorManager conn = hub.GetHubConnectorManager();
                    if (conn != null)
                    {
                        foreach (Connector connector1 in conn.Connectors)
                        {
                            foreach (Connector connector2 in connector1.AllRefs)
                            {
                                try
                                {
                                    // An owner that is not an AnalyticalModel throws on the cast;
                                    // the inner catch skips only that reference, so the other
                                    // connections are still collected.
                                    var id = ((AnalyticalModel)connector2.Owner).GetElementId();
                                    Element e = CollectorUtils.GetElement(hub.Document, id);
                                    if (e != null)
                                    {
                                        value.Add(e);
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
            catch
            {

            }
            return value;
        }

        /// <summary>
        /// Walks the connectors the same way as GetElementsInHub but stops at the element ids,
        /// without looking the elements up in the document.
        /// </summary>
        public static List<ElementId> GetElementIdsInHub(Hub hub)
        {
            List<ElementId> value = new List<ElementId>();
            try
            {
                if (hub != null)
                {
                    ConnectorManager conn = hub.GetHubConnectorManager();
                    if (conn != null)
                    {
                        foreach (Connector connector1 in conn.Connectors)
                        {
                            foreach (Connector connector2 in connector1.AllRefs)
                            {
                                try
                                {
                                    var id = ((AnalyticalModel)connector2.Owner).GetElementId();
                                    if (id != null)
                                    {
                                        value.Add(id);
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
            catch
            {

            }
            return value;
        }

        /// <summary>
        /// A hub is kept only if it has at least one connected id and all of them are in
        /// truss.Members; for example, a hub joining two chords of this truss and a brace of
        /// another truss is dropped.
        /// </summary>
        public static List<AgaHub> GetHubs(Truss truss)
        {
            List<AgaHub> hubs = new List<AgaHub>();
            try
            {
                var hubsIntersecting = GetHubsFromBoundingBox(truss);
                foreach (Hub hub in hubsIntersecting)
                {
                    List<ElementId> ids = GetElementIdsInHub(hub);
                    if (ids != null && ids.Count > 0 && ids.All(x => truss.Members.Contains(x)))
                    {
                        List<Element> elementsInHub = new List<Element>();
                        ids.ForEach(x => elementsInHub.Add(CollectorUtils.GetElement(truss.Document, x)));

                        // Zero-volume elements are removed after the membership test, so a hub
                        // whose members all have zero volume still yields an AgaHub with an empty
                        // element list.
                        elementsInHub.RemoveAll(x => DoubleUtilities.IsDoublesEqual(0, VolumeUtils.GetElementVolume(x)));

                        AgaHub hubData = new AgaHub(hub, elementsInHub);
                        hubs.Add(hubData);
                    }
                }
            }
            catch
            {

            }
            return hubs;
        }

        /// <summary>
        /// Starts from point-load reference points and reaches each hub through GetHubId. The
        /// membership filter matches GetHubs, but zero-volume members are kept here, and the
        /// reference point is stored on the result.
        /// </summary>
        public static List<AgaHub> GetReferencePointNodes(Truss truss)
        {
            List<AgaHub> hubs = new List<AgaHub>();
            try
            {
                var nodes = GetNodesFromBoundingBox(truss);
                foreach (ReferencePoint node in nodes)
                {
                    if (node != null)
                    {
                        var hub = CollectorUtils.GetElement(truss.Document, node.GetHubId()) as Hub;
                        if (hub != null)
                        {
                            List<ElementId> ids = GetElementIdsInHub(hub);
                            if (ids != null && ids.Count > 0 && ids.All(x => truss.Members.Contains(x)))
                            {
                                List<Element> elementsInHub = new List<Element>();
                                ids.ForEach(x => elementsInHub.Add(CollectorUtils.GetElement(truss.Document, x)));

                                AgaHub hubData = new AgaHub(hub, elementsInHub);
                                hubData.NodeReferencePoint = node;
                                hubs.Add(hubData);
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return hubs;
        }

        /// <summary>
        /// First maps each member to its location curve in the ref dictionary. Then, for every hub
        /// with a point, it adds each member with non-zero volume whose curve passes through that
        /// point by distance. Dictionary.Add throws on a duplicate key, which happens with a
        /// repeated instance or with a passed map that already holds a member. The outer catch then
        /// ends the whole method: the hubs are left as they were, and the dictionary keeps what was
        /// added so far.
        /// </summary>
        public static void AddMissingBeamsToApropriateHubs(ref List<AgaHub> hubs, List<FamilyInstance> allTrussMembers, ref Dictionary<FamilyInstance, Curve> memebersLocationCurves)
        {
            try
            {
                if (memebersLocationCurves == null)
                {
                    memebersLocationCurves = new Dictionary<FamilyInstance, Curve>();
                }
                foreach (FamilyInstance fi in allTrussMembers)
                {
                    if (fi != null)
                    {
                        Curve locCurve = fi.GetLocationCurveCurve();
                        if (locCurve != null)
                        {
                            memebersLocationCurves.Add(fi, locCurve);
                        }
                    }
                }
                foreach (AgaHub hub in hubs)
                {
                    if (hub.Point != null)
                    {
                        foreach (KeyValuePair<FamilyInstance, Curve> item in memebersLocationCurves)
                        {
                            // The try here means a failing volume or curve test skips only this
                            // member-hub pair.
                            try
                            {
                                if (!DoubleUtilities.IsDoublesEqual(0, VolumeUtils.GetElementVolume(item.Key)))
                                {
                                    if (item.Value.IsOnCurveByDistance(hub.Point))
                                    {
                                        hub.AddElement(item.Key);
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
            catch
            {

            }
        }


    }
}
