/*
 * Sums the length of an MEP tree by walking from the root along only the first child of each node,
 * so side branches are not counted. A node whose element is an MEPCurve adds its location-curve
 * length. A fitting adds the gap between the nearest ends of the closest MEP curves before and
 * after it, but only when its parent is itself an MEP curve. Elements are resolved through
 * GetNodeElement with the stored document on every visit.
 */
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.ElementUtils;
using BelveTra.MepUtils.TraverseMep;

namespace BelveTra.MepUtils.TraverseMep.Calculation
{
    public class LengthOfMepTreeCalculator
    {
        private readonly IMepTreeNode _root;
        private readonly Document _doc; 
        public LengthOfMepTreeCalculator(IMepTreeNode root, Document doc)
        {
            _doc = doc;
            _root = root;
        }

        /// <summary>
        /// A null root gives 0.
        /// </summary>
        public double CalculateLength()
        {
            if (_root != null)
            {
                double rootTreeLength = 0;
                CalculateLength(_root, ref rootTreeLength);
                return rootTreeLength;
            }

            return 0;
        }

        /// <summary>
        /// Recursion depth equals the number of nodes along the first-child chain.
        /// </summary>
        private void CalculateLength(IMepTreeNode node, ref double totalLength)
        {
            if (node != null)
            {
                double lengthOfNode = GetLengthOfNode(node);
                totalLength += lengthOfNode;
                var nextNode = GetNextNode(node);
                if (nextNode != null)
                    CalculateLength(nextNode, ref totalLength);
            }
        }

        /// <summary>
        /// A node whose element cannot be resolved adds nothing.
        /// </summary>
        private double GetLengthOfNode(IMepTreeNode node)
        {
            var nodeElement = node.GetNodeElement(_doc);
            if (nodeElement != null)
            {
                if (IsNodeElementMepCurve(nodeElement))
                    return GetLengthMepCurveNode(nodeElement);

                return GetLengthOfFittingNode(node);
            }
            return 0;
        }

        private static double GetLengthMepCurveNode(Element nodeElement)
        {
            MEPCurve mep = nodeElement as MEPCurve;
            var curve = LocationUtils.GetLocationCurveCurve(mep);
            if (curve != null)
                return curve.ApproximateLength;

            return 0;
        }

        /// <summary>
        /// Example: in the chain pipe A, elbow E, pipe B, E adds the shortest end-to-end distance
        /// between A and B. In the chain A, F1, F2, B, F1 adds the A-B gap, while F2 adds 0 because
        /// its parent is not an MEP curve, so the gap is counted once. A fitting with no MEP curve
        /// after it also adds 0.
        /// </summary>
        private double GetLengthOfFittingNode(IMepTreeNode fittingNode)
        {
            var nextMepCurveNode = FindNextMepCuveNode(fittingNode);
            if (nextMepCurveNode != null)
            {
                var previousMepCurveNode = FindPreviousMepCuveNode(fittingNode);
                if (previousMepCurveNode != null && previousMepCurveNode == GetPreviousNode(fittingNode))
                    return GetLengthBetweenTwoMepCurveNodes(previousMepCurveNode, nextMepCurveNode);
            }
            return 0;
        }

        /// <summary>
        /// Takes the smallest of the four distances between the two curves' end points, so each
        /// curve's direction does not matter. Example: A ends at (10,0,0) and B starts at (12,0,0),
        /// so the result is 2.
        /// </summary>
        private double GetLengthBetweenTwoMepCurveNodes(IMepTreeNode previousMepCurveNode, IMepTreeNode nextMepCurveNode)
        {
            MEPCurve mep1 = previousMepCurveNode.GetNodeElement(_doc) as MEPCurve;
            MEPCurve mep2 = nextMepCurveNode.GetNodeElement(_doc) as MEPCurve;
            var endPoints1 = CurveUtils.GetEndPoints(LocationUtils.GetLocationCurveCurve(mep1));
            var endPoints2 = CurveUtils.GetEndPoints(LocationUtils.GetLocationCurveCurve(mep2));
            return DoubleUtilities.GetMin(new double[] { endPoints1[0].DistanceTo(endPoints2[0]),
                                                     endPoints1[0].DistanceTo(endPoints2[1]),
                                                     endPoints1[1].DistanceTo(endPoints2[0]),
                                                     endPoints1[1].DistanceTo(endPoints2[1]) });
        }

        /// <summary>
        /// Skips non-curve nodes along first children; returns null at the end of the chain.
        /// </summary>
        private IMepTreeNode FindNextMepCuveNode(IMepTreeNode node)
        {
            var nextNode = GetNextNode(node);
            if (nextNode != null)
            {
                if (IsNodeElementMepCurve(nextNode))
                    return nextNode;

                return FindNextMepCuveNode(nextNode);
            }
            return null;
        }

        private IMepTreeNode FindPreviousMepCuveNode(IMepTreeNode node)
        {
            var previousNode = GetPreviousNode(node);
            if (previousNode != null)
            {
                if (IsNodeElementMepCurve(previousNode))
                    return previousNode;

                return FindPreviousMepCuveNode(previousNode);
            }
            return null;
        }

        /// <summary>
        /// Resolves the node's element from the document again on each call.
        /// </summary>
        private bool IsNodeElementMepCurve(MepTreeNode node)
        {
            return IsNodeElementMepCurve(node.GetNodeElement(_doc));
        }

        private static bool IsNodeElementMepCurve(Element nodeElement)
        {
            return nodeElement is MEPCurve;
        }

        /// <summary>
        /// The first child is taken as the continuation. Returns null when there are no children or
        /// the child list is null.
        /// </summary>
        private static MepTreeNode GetNextNode(IMepTreeNode node)
        {
            return node?.ChildNodes?.FirstOrDefault();
        }

        /// <summary>
        /// Null at the root, which ends the backward search.
        /// </summary>
        private static MepTreeNode GetPreviousNode(IMepTreeNode node)
        {
            return node?.Parent;
        }
    }
}
