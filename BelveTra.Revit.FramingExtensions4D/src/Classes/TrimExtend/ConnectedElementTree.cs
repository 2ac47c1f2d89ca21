/*
 * Builds a tree of curve-driven elements that share the start element's category and type and are
 * joined end to end, walking outward from both ends of the start element.
 * ElementDetectorByDistance finds candidates whose bounding boxes touch a small cube around an end
 * point. CurveBasedConnectedElementTraverser keeps only candidates whose location curves really
 * connect at that end, and adds each one as a child tagged with the neighbour's touching end. Each
 * child then gets a node for its opposite end, which is expanded recursively. A shared visited map
 * keyed by UniqueId records the element ends already reached, so an end that is already recorded
 * is not added again and loops through the model stop.
 */
using BelveTra.ElementUtils.StorageClasses;
using Autodesk.Revit.DB;
using Filter = System.Func<Autodesk.Revit.DB.Element, bool>;
using static BelveTra.Geometry.LocationUtils;
using static BelveTra.Revit.FramingExtensions4D.Classes.Utils.FramingBeamUtils;
using static BelveTra.Geometry.CurveConnectionUtils;
using static BelveTra.ElementUtils.CategoryUtils;
using System.Collections.Generic;
using System.Linq;
using System;
using BelveTra.Geometry;
namespace BelveTra.Revit.FramingExtensions4D.Classes.TrimExtend
{
    /// <summary>
    /// Generic tree node. Only the root built by Traverse has a null Parent, and Childs holds the
    /// nodes reached from this one.
    /// </summary>
    public class ConnectedElementsNode<T>
    {
        public ConnectedElementsNode<T> Parent;
        public T NodeData;
        public List<ConnectedElementsNode<T>> Childs = new List<ConnectedElementsNode<T>>();
    }

    public class ElementDetectorByDistance : IElementNeaerPointDetector
    {
        private readonly BuiltInCategory _bic;
        private readonly double _tolerance;
        private readonly Func<Element, bool> _filter;

        public ElementDetectorByDistance(BuiltInCategory bic, double tolerance, Document doc, Filter filter)
        {
            _filter = filter;
            _tolerance = tolerance;
            _bic = bic;
            // The tolerance is clamped up to the application's ShortCurveTolerance. For example,
            // passing 0 makes the probe use ShortCurveTolerance.
            if (_tolerance < doc.Application.ShortCurveTolerance)
            {
                _tolerance = doc.Application.ShortCurveTolerance;
            }
        }

        public IEnumerable<Element> GetElementsNearEnd(XYZ location, Document doc, ElementId exclude)
        {
            // This is the half-size of the probe cube. The extra 1e-6 keeps an element lying
            // exactly at the tolerance distance inside the box: a tolerance of 0.01 gives corners
            // at location ±0.010001 on each axis.
            double smallAmount = _tolerance + 1.0E-06;

            Outline outline = new Outline(
                location.Add(new XYZ(-smallAmount, -smallAmount, -smallAmount)),
                 location.Add(new XYZ(smallAmount, smallAmount, smallAmount)));
            BoundingBoxIntersectsFilter intersectsFilter = new BoundingBoxIntersectsFilter(outline);
            // The collector narrows by category, box intersection and curve-driven elements before
            // the caller's filter runs as a LINQ Where. The result is a deferred enumerable that
            // is evaluated when the caller iterates it. The excluded id keeps the probed element
            // out of its own neighbours.
            IEnumerable<Element> strFrameElements = new FilteredElementCollector(doc)
                .OfCategory(_bic)
                .WherePasses(intersectsFilter)
                .WhereElementIsCurveDriven()
                .Excluding(new List<ElementId> { exclude })
                .Where(_filter);

            return strFrameElements;
        }
    }

    public class CurveBasedConnectedElementTraverser
    {
        private readonly Element _startElement;
        private readonly IElementNeaerPointDetector _nearDetector;
        /// <summary>
        /// Maps an element's UniqueId to the end indices (0 or 1) already placed in the tree.
        /// </summary>
        private readonly Dictionary<string, List<int>> _visited = new Dictionary<string, List<int>>();
        private readonly double _tolerance;

        public CurveBasedConnectedElementTraverser(Element startElement)
        {
            _startElement = startElement;
            // The same tolerance from GetB drives both the bounding-box probe and the curve
            // connection test.
            _tolerance = GetB(_startElement);
            // Only elements whose type id equals the start element's are followed, so the walk
            // never crosses to a different type.
            _nearDetector = new ElementDetectorByDistance(_startElement.Category.GetBuiltInCategory(), _tolerance,
                _startElement.Document, element => element.GetTypeId() == _startElement.GetTypeId());
        }

        /// <summary>
        /// The root stands for end 0 of the start element. End 1 is attached as a child of the root
        /// rather than as a second root, so the result has one root. End 0 is expanded completely
        /// before end 1.
        /// </summary>
        public ConnectedElementTree<EndPointAndElement<Element>> Traverse()
        {
            ConnectedElementsNode<EndPointAndElement<Element>> root = new ConnectedElementsNode<EndPointAndElement<Element>>
            {
                Parent = null,
                NodeData = new EndPointAndElement<Element>(0, _startElement)
            };
            // End 0 is marked before expansion, so a loop that leads back to the start element's
            // end 0 does not add it again.
            _visited.Add(_startElement.UniqueId, new List<int> { 0 });
            Traverse(root, 0);

            ConnectedElementsNode<EndPointAndElement<Element>> child = new ConnectedElementsNode<EndPointAndElement<Element>>
            {
                Parent = root,
                NodeData = new EndPointAndElement<Element>(1, _startElement)
            };
            root.Childs.Add(child);
            Traverse(child, 1);
            return new ConnectedElementTree<EndPointAndElement<Element>> { RootNode = root };
        }

        private void Traverse(ConnectedElementsNode<EndPointAndElement<Element>> node, int endPoint)
        {
            Curve curve = node.NodeData.Element.GetLocationCurveCurve();

            IEnumerable<Element> elements = _nearDetector.GetElementsNearEnd(curve.GetEndPoint(endPoint),
                _startElement.Document, node.NodeData.Element.Id);
            foreach (Element element in elements)
            {
                // A box hit is only a candidate. It must truly connect within the tolerance, and
                // at the probed end, otherwise it is skipped. For example, a short neighbour lying
                // near the other end can still fall inside the box.
                CurveConnectionData curveConnExtend = curve.GetCurvesConnectionData(element.GetLocationCurveCurve(), _tolerance);
                if (!curveConnExtend.IsConnected || curveConnExtend.ConnectionInfo.FirstCurveEndPointInConnection != endPoint)
                {
                    continue;
                }

                ConnectedElementsNode<EndPointAndElement<Element>> newNode = new ConnectedElementsNode<EndPointAndElement<Element>>()
                {
                    Parent = node,
                    NodeData = new EndPointAndElement<Element>(curveConnExtend.ConnectionInfo.SecondCurveEndPointInConnection, element)
                };
                // A neighbour already visited at that end is not added. The remaining neighbours
                // and the child expansion below still run for this node.
                AddChild(node, newNode);
            }

            // Second phase: each neighbour was entered at its touching end, and (e + 1) % 2 maps
            // 0→1 and 1→0. Expansion therefore continues from the neighbour's far end.
            foreach (ConnectedElementsNode<EndPointAndElement<Element>> child in node.Childs)
            {
                ConnectedElementsNode<EndPointAndElement<Element>> newNode = new ConnectedElementsNode<EndPointAndElement<Element>>()
                {
                    Parent = child,
                    NodeData = new EndPointAndElement<Element>((child.NodeData.EndPoint + 1) % 2, child.NodeData.Element)
                };
                // Recursion happens only when the far end was not yet recorded; this is what ends
                // the walk around closed loops.
                if (AddChild(child, newNode))
                {
                    Traverse(newNode, newNode.NodeData.EndPoint);
                }
            }
        }

        /// <summary>
        /// Returns false and changes nothing when the element and end are already in _visited.
        /// Otherwise it attaches the child and records the end, creating the list on the first
        /// visit.
        /// </summary>
        private bool AddChild(ConnectedElementsNode<EndPointAndElement<Element>> node, ConnectedElementsNode<EndPointAndElement<Element>> childNode)
        {
            if (_visited.ContainsKey(childNode.NodeData.Element.UniqueId))
            {
                if (_visited[childNode.NodeData.Element.UniqueId].Contains(childNode.NodeData.EndPoint))
                {
                    return false;
                }
            }

            node.Childs.Add(childNode);
            if (!_visited.ContainsKey(childNode.NodeData.Element.UniqueId))
            {
                _visited.Add(childNode.NodeData.Element.UniqueId, new List<int> { childNode.NodeData.EndPoint });
            }
            else
            {
                _visited[childNode.NodeData.Element.UniqueId].Add(childNode.NodeData.EndPoint);
            }

            return true;
        }
    }
}
