/*
 * Computes balancing pressure drops for a pair of Revit piping systems, one supply and one return.
 * BuildBalancingTrees walks piping connectors from each system element into a tree of
 * BalancingSystemTreeElement nodes, records every accepted element and the leaf elements, splices
 * out nodes lacking the Pressure Drop B parameter, and fills each remaining node's line drop.
 * BalanceSystem and BalanceSystem2 then read those trees and leaf maps and write the extra drop
 * each branch must take into Pressure Drop B, so BuildBalancingTrees must run first. Line drops
 * come from BuildLine, which walks connectors the opposite way to the tree builders, and from
 * CalculateSupplyLine and CalculateReturnLine, which follow only each node's first child.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.Extentions.MEP.SystemElementsWalker
{
    public class Balancer
    {
        /// <summary>
        /// Result of GetSectionPressureDrop: the element where its walk stopped and the drop summed
        /// up to that point.
        /// </summary>
        private class GetSectionResult
        {
            /// <summary>
            /// Id of the first unbalanced element met, or of the topmost ancestor reached when
            /// every element on the way was balanced.
            /// </summary>
            public ElementId lastId;

            public double sectionDrop;

            public GetSectionResult(ElementId lastId, double sectionDrop)
            {
                this.lastId = lastId;
                this.sectionDrop = sectionDrop;
            }
        }

        /// <summary>
        /// Root of the supply tree; set by BuildBalancingTrees and null until it runs.
        /// </summary>
        private BalancingSystemTreeElement teSupply;

        private BalancingSystemTreeElement teReturn;

        /// <summary>
        /// Every element accepted by BuildTree for the supply tree, in depth-first visit order, so
        /// a parent precedes its children.
        /// </summary>
        private List<BalancingSystemTreeElement> elementsSupply;

        private List<BalancingSystemTreeElement> elementsReturn;

        /// <summary>
        /// Supply elements that ended with no children, keyed by element id. BalanceSystem2 and
        /// GetSectionPressureDrop look each key up in leavesReturn, so matching ids must exist in
        /// both maps.
        /// </summary>
        private Dictionary<ElementId, BalancingSystemTreeElement> leavesSupply;

        private Dictionary<ElementId, BalancingSystemTreeElement> leavesReturn;

        public BalancingSystemTreeElement GetBalanceTreeReturn()
        {
            return teReturn;
        }

        public BalancingSystemTreeElement GetBalanceTreeSuply()
        {
            return teSupply;
        }

        /// <summary>
        /// Balances leaf by leaf: each terminal's path drop is its own drop plus the supply and
        /// return line drops, and every terminal gets the gap to the largest such drop. Sibling
        /// groups then have their common share moved up to the parent by BalanceSet. Example:
        /// totals 5 and 8 give maxDrop 8, so Pressure Drop B becomes 3 and 0.
        /// </summary>
        public void BalanceSystem2()
        {
            List<BalancingSystemTreeElement> supplyLeaves = new List<BalancingSystemTreeElement>();
            List<BalancingSystemTreeElement> returnLeaves = new List<BalancingSystemTreeElement>();
            supplyLeaves.AddRange(leavesSupply.Values);
            // Recomputes line drops for the leaves without the stop rule, so each sum runs the
            // whole first-child chain.
            SetLineDrop(supplyLeaves, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
            returnLeaves.AddRange(leavesReturn.Values);
            SetLineDrop(returnLeaves, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
            // Starts at zero, so a leaf total of zero or below never raises the maximum.
            double maxDrop = 0.0;
            foreach (BalancingSystemTreeElement supplyLeaf in leavesSupply.Values)
            {
                BalancingSystemTreeElement returnLeaf = leavesReturn[supplyLeaf.Id];
                double totalDrop = supplyLeaf.PressureDrop + supplyLeaf.TotalLineDrop + returnLeaf.TotalLineDrop;
                if (totalDrop > maxDrop)
                {
                    maxDrop = totalDrop;
                }
            }
            foreach (BalancingSystemTreeElement supplyLeaf in leavesSupply.Values)
            {
                BalancingSystemTreeElement returnLeaf = leavesReturn[supplyLeaf.Id];
                Parameter supplyParameter = supplyLeaf.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
                Parameter returnParameter = returnLeaf.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
                double totalDrop = supplyLeaf.PressureDrop + supplyLeaf.TotalLineDrop + returnLeaf.TotalLineDrop;
                supplyLeaf.PressureDropB = maxDrop - totalDrop;
                returnLeaf.PressureDropB = maxDrop - totalDrop;
                // Optimized is cleared here so the grouping pass below starts with every leaf
                // eligible.
                supplyLeaf.Balanced = true;
                returnLeaf.Balanced = true;
                supplyLeaf.Optimized = false;
                returnLeaf.Optimized = false;
                if (supplyParameter != null)
                {
                    supplyParameter.Set(maxDrop - totalDrop);
                    returnParameter.Set(maxDrop - totalDrop);
                }
            }
            // Groups leaves by their parent's id, which needs every leaf to have a parent.
            Dictionary<ElementId, List<BalancingSystemTreeElement>> supplyGroups = new Dictionary<ElementId, List<BalancingSystemTreeElement>>();
            foreach (BalancingSystemTreeElement leaf in leavesSupply.Values)
            {
                BalancingSystemTreeElement parent = leaf.Parent;
                if (!supplyGroups.ContainsKey(parent.Id))
                {
                    supplyGroups.Add(parent.Id, new List<BalancingSystemTreeElement>());
                }
                supplyGroups[parent.Id].Add(leaf);
            }
            Dictionary<ElementId, List<BalancingSystemTreeElement>> returnGroups = new Dictionary<ElementId, List<BalancingSystemTreeElement>>();
            foreach (BalancingSystemTreeElement leaf in leavesReturn.Values)
            {
                BalancingSystemTreeElement parent = leaf.Parent;
                if (!returnGroups.ContainsKey(parent.Id))
                {
                    returnGroups.Add(parent.Id, new List<BalancingSystemTreeElement>());
                }
                returnGroups[parent.Id].Add(leaf);
            }
            // For each supply/return pair still unoptimized, only the smaller of the two sibling
            // groups is reduced; a tie picks the return group. BalanceSet marks that group
            // Optimized, so its other members are skipped on later iterations.
            foreach (BalancingSystemTreeElement supplyLeaf in leavesSupply.Values)
            {
                List<BalancingSystemTreeElement> supplySet = supplyGroups[supplyLeaf.Parent.Id];
                BalancingSystemTreeElement returnLeaf = leavesReturn[supplyLeaf.Id];
                List<BalancingSystemTreeElement> returnSet = returnGroups[returnLeaf.Parent.Id];
                if (supplyLeaf.Optimized || returnLeaf.Optimized)
                {
                    continue;
                }
                if (supplySet.Count < returnSet.Count)
                {
                    BalanceSet(supplySet);
                }
                else
                {
                    BalanceSet(returnSet);
                }
            }
        }

        /// <summary>
        /// Moves the smallest Pressure Drop B of a sibling set up to their shared parent. Example:
        /// values 2 and 4 give a minimum of 2, so the members become 0 and 2 and the parent gets 2.
        /// Needs a non-empty set whose members all share set[0].Parent, as the grouping in
        /// BalanceSystem2 ensures.
        /// </summary>
        private void BalanceSet(List<BalancingSystemTreeElement> set)
        {
            // Starts at double.MaxValue so the first member always sets the minimum.
            double minDrop = double.MaxValue;
            BalancingSystemTreeElement parent = set[0].Parent;
            foreach (BalancingSystemTreeElement item in set)
            {
                if (item.PressureDropB < minDrop)
                {
                    minDrop = item.PressureDropB;
                }
            }
            foreach (BalancingSystemTreeElement item in set)
            {
                Parameter parameter = item.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
                item.PressureDropB -= minDrop;
                parameter.Set(item.PressureDropB);
                item.Optimized = true;
            }
            Parameter parentParameter = parent.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
            parent.Balanced = true;
            parent.PressureDropB = minDrop;
            parentParameter.Set(minDrop);
        }

        /// <summary>
        /// Builds a tree with the plumbing walker from one system element and fills every node's
        /// line drop without the stop rule; the leaf map is local and is discarded.
        /// </summary>
        public BalancingSystemTreeElement BuildLineTree(Element eSystem, TreeWalkDirection.Direction direction)
        {
            List<ElementId> visited = new List<ElementId>();
            Dictionary<ElementId, BalancingSystemTreeElement> leaves = new Dictionary<ElementId, BalancingSystemTreeElement>();
            BalancingSystemTreeElement root = new BalancingSystemTreeElement(eSystem);
            List<BalancingSystemTreeElement> elements = new List<BalancingSystemTreeElement>();
            BuildTreePlumbing(new TreeWalkDirection(direction), root, visited, elements, leaves);
            SetLineDrop(elements, new TreeWalkDirection(direction));
            return root;
        }

        /// <summary>
        /// Order matters: walk both trees, splice out nodes without Pressure Drop B, then compute
        /// line drops, which stop at the next node that carries that parameter.
        /// </summary>
        public void BuildBalancingTrees(Element eSupply, Element eReturn)
        {
            elementsSupply = new List<BalancingSystemTreeElement>();
            elementsReturn = new List<BalancingSystemTreeElement>();
            leavesSupply = new Dictionary<ElementId, BalancingSystemTreeElement>();
            leavesReturn = new Dictionary<ElementId, BalancingSystemTreeElement>();
            List<ElementId> visited = new List<ElementId>();
            teSupply = new BalancingSystemTreeElement(eSupply);
            teReturn = new BalancingSystemTreeElement(eReturn);
            BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Supply), teSupply, visited, elementsSupply, leavesSupply);
            // Clearing visited lets an element that is already in the supply tree also be added to
            // the return tree.
            visited.Clear();
            BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Return), teReturn, visited, elementsReturn, leavesReturn);
            BuildBalancingTree(elementsSupply);
            BuildBalancingTree(elementsReturn);
            SetLineDropBalanced(elementsSupply, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
            SetLineDropBalanced(elementsReturn, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
        }

        /// <summary>
        /// Only elements carrying Pressure Drop B get a line drop; with stop set, the sum ends
        /// before the next element on the line that also carries it. Each element builds its own
        /// line with BuildLine.
        /// </summary>
        public void SetLineDropBalanced(List<BalancingSystemTreeElement> elements, TreeWalkDirection direction)
        {
            foreach (BalancingSystemTreeElement element in elements)
            {
                if (element.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName) != null)
                {
                    BalancingSystemTreeElement line = BuildLine(element.Element, direction);
                    if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                    {
                        CalculateSupplyLine(line, stop: true);
                    }
                    else
                    {
                        CalculateReturnLine(line, stop: true);
                    }
                    element.TotalLineDrop = line.TotalLineDrop;
                }
            }
        }

        /// <summary>
        /// Computes each element's line drop over its whole first-child chain, without the stop
        /// rule.
        /// </summary>
        public void SetLineDrop(List<BalancingSystemTreeElement> elements, TreeWalkDirection direction)
        {
            foreach (BalancingSystemTreeElement element in elements)
            {
                BalancingSystemTreeElement line = BuildLine(element.Element, direction);
                // The root of a line gets a connector only when it has a matching piping
                // connector, so a root with neither has nothing to walk and keeps its old
                // TotalLineDrop.
                if (line.ConnectorIn == null && line.ConnectorOut == null)
                {
                    continue;
                }
                if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                {
                    CalculateSupplyLine(line, stop: false);
                }
                else
                {
                    CalculateReturnLine(line, stop: false);
                }
                element.TotalLineDrop = line.TotalLineDrop;
            }
        }

        /// <summary>
        /// Repeats up to 10 passes until both trees report balanced. The &amp;= operator still
        /// evaluates the return-tree call when the supply pass failed, so both trees are worked on
        /// in every pass.
        /// </summary>
        public void BalanceSystem()
        {
            bool balanced = false;
            int iteration = 0;
            while (!balanced && iteration < 10)
            {
                balanced = BalanceSystem(teSupply, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
                balanced &= BalanceSystem(teReturn, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
                iteration++;
            }
        }

        /// <summary>
        /// Balances one tree bottom-up: children first, then this node's children against each
        /// other. Returns false when some child subtree is not yet balanced, or when the children's
        /// sections end at different unbalanced elements; the outer loop then tries again in the
        /// next pass.
        /// </summary>
        private bool BalanceSystem(BalancingSystemTreeElement tree, TreeWalkDirection direction)
        {
            bool balanced = true;
            // Also true for a node with no children, since All on an empty list is true.
            if (tree.Childs.All(c => c.Balanced))
            {
                return true;
            }
            using (List<BalancingSystemTreeElement>.Enumerator enumerator = tree.Childs.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    BalancingSystemTreeElement child = enumerator.Current;
                    if (child.Balanced)
                    {
                        // An already balanced child is skipped, and its later siblings are still
                        // visited.
                        continue;
                    }
                    balanced &= BalanceSystem(child, direction);
                }
            }
            // A parent is balanced only after all of its children are, so this level waits for a
            // later pass.
            if (!balanced)
            {
                return balanced;
            }
            // Only one child can reach here, because an empty child list has already returned; a
            // lone branch needs no extra drop.
            if (tree.Childs.Count < 2)
            {
                foreach (BalancingSystemTreeElement child in tree.Childs)
                {
                    child.Balanced = true;
                    SetLeavesBalanced(child);
                }
                return true;
            }
            // Each child's drop covers its own drop, its line drop, and the section beyond it down
            // to the paired leaf of the other tree and back up. Example: drops 4 and 7 give
            // maxDrop 7, so the first child gets 3 and the second 0.
            double maxDrop = 0.0;
            ElementId lastId = null;
            foreach (BalancingSystemTreeElement child in tree.Childs)
            {
                GetSectionResult section = GetSectionPressureDrop(child, direction);
                double drop = child.PressureDrop + child.TotalLineDrop + section.sectionDrop;
                if (lastId == null)
                {
                    lastId = section.lastId;
                }
                else if (lastId != section.lastId)
                {
                    return false;
                }
                if (drop > maxDrop)
                {
                    maxDrop = drop;
                }
            }
            // Already balanced children still count toward maxDrop above, but their stored values
            // are left unchanged.
            foreach (BalancingSystemTreeElement child in tree.Childs)
            {
                if (child.Balanced)
                {
                    continue;
                }
                GetSectionResult section = GetSectionPressureDrop(child, direction);
                double drop = child.PressureDrop + child.TotalLineDrop + section.sectionDrop;
                Parameter parameter = child.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
                parameter.Set(maxDrop - drop);
                child.PressureDropB = maxDrop - drop;
                child.Balanced = true;
                SetLeavesBalanced(child);
            }
            return true;
        }

        /// <summary>
        /// Marks the leaf entries with this id as balanced in both maps, so the paired terminal in
        /// the other tree is settled too.
        /// </summary>
        private void SetLeavesBalanced(BalancingSystemTreeElement e)
        {
            if (leavesSupply.ContainsKey(e.Id))
            {
                leavesSupply[e.Id].Balanced = true;
            }
            if (leavesReturn.ContainsKey(e.Id))
            {
                leavesReturn[e.Id].Balanced = true;
            }
        }

        /// <summary>
        /// Walks down the first-child chain, adding line drops and the total drops of balanced
        /// nodes, until it meets an unbalanced node. At a leaf it switches to the leaf with the
        /// same id in the other tree and climbs its parents in the same way. It stops at the first
        /// unbalanced ancestor, or at the root of that tree.
        /// </summary>
        private GetSectionResult GetSectionPressureDrop(BalancingSystemTreeElement e, TreeWalkDirection direction)
        {
            BalancingSystemTreeElement current = e;
            double drop = 0.0;
            // When e itself has no children, the switch below starts from e's own id.
            while (current.Childs.Count > 0)
            {
                current = current.Childs[0];
                drop += current.TotalLineDrop;
                if (!current.Balanced)
                {
                    return new GetSectionResult(current.Id, drop);
                }
                drop += current.TotalPressureDrop;
            }
            // A supply walk continues in the return leaves and a return walk in the supply leaves;
            // a missing id throws KeyNotFoundException.
            current = ((direction.WalkDirection != TreeWalkDirection.Direction.Supply) ? leavesSupply[current.Id] : leavesReturn[current.Id]);
            drop += current.TotalLineDrop;
            current = current.Parent;
            BalancingSystemTreeElement last = current;
            while (current != null)
            {
                drop += current.TotalLineDrop;
                if (!current.Balanced)
                {
                    return new GetSectionResult(current.Id, drop);
                }
                drop += current.TotalPressureDrop;
                last = current;
                current = current.Parent;
            }
            return new GetSectionResult(last.Id, drop);
        }

        /// <summary>
        /// Splices every element without Pressure Drop B out of the tree: its children are attached
        /// to its parent in its place and it is marked balanced so balancing skips it. A root or a
        /// leaf without the parameter stays in place but is still marked balanced.
        /// </summary>
        private void BuildBalancingTree(List<BalancingSystemTreeElement> elements)
        {
            foreach (BalancingSystemTreeElement element in elements)
            {
                if (!(element.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName) == null))
                {
                    continue;
                }
                if (element.Parent != null && element.Childs.Count != 0)
                {
                    element.Parent.RemoveChild(element);
                    foreach (BalancingSystemTreeElement child in element.Childs)
                    {
                        element.Parent.AddChild(child);
                    }
                }
                element.Balanced = true;
            }
        }

        /// <summary>
        /// Depth-first walk that follows each non-reference piping connector whose direction
        /// matches the flow-out direction to the connected elements whose connector matches
        /// flow-in. Returns false for an element that was already visited, belongs to another
        /// classification, or has no connector manager, so the caller does not attach it.
        /// </summary>
        private bool BuildTree(TreeWalkDirection d, BalancingSystemTreeElement e, List<ElementId> visited, List<BalancingSystemTreeElement> elements, Dictionary<ElementId, BalancingSystemTreeElement> leaves)
        {
            if (visited.Contains(e.Id))
            {
                return false;
            }
            Parameter classification = e.Element.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
            if (classification != null)
            {
                string text = classification.AsString();
                // An empty or missing classification is accepted; a non-empty one must contain the
                // walk direction's text.
                if (!string.IsNullOrEmpty(text) && text.IndexOf(d.GetDirection()) < 0)
                {
                    return false;
                }
            }
            ConnectorManager connectorManager = null;
            // Marked visited only after the classification check, so an element rejected there may
            // be tried again along another path.
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve curve = (MEPCurve)e.Element;
                connectorManager = curve.ConnectorManager;
            }
            if (e.Element is FamilyInstance)
            {
                FamilyInstance familyInstance = (FamilyInstance)e.Element;
                connectorManager = familyInstance.MEPModel.ConnectorManager;
            }
            if (connectorManager == null)
            {
                return false;
            }
            Parameter pressureDrop = e.Element.GetParameter(BalancingGlobalParameters.PressureDrop_ParameterName);
            if (pressureDrop != null)
            {
                e.PressureDrop = pressureDrop.AsDouble();
            }
            elements.Add(e);
            // Every accepted element starts as a leaf and is removed from the map once a child is
            // attached to it.
            leaves.Add(e.Id, e);
            foreach (Connector connector in connectorManager.Connectors)
            {
                if (connector.ConnectorType == ConnectorType.Reference || connector.Domain != Domain.DomainPiping || connector.Direction != d.GetFlowOut())
                {
                    continue;
                }
                foreach (Connector reference in connector.AllRefs)
                {
                    if (reference.ConnectorType != ConnectorType.Reference && reference.Direction == d.GetFlowIn())
                    {
                        BalancingSystemTreeElement child = new BalancingSystemTreeElement(reference.Owner);
                        if (BuildTree(d, child, visited, elements, leaves))
                        {
                            e.AddChild(child);
                            leaves.Remove(e.Id);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same walk as BuildTree, except that it rejects any element without a classification
        /// parameter and does not check the classification text.
        /// </summary>
        private bool BuildTreePlumbing(TreeWalkDirection d, BalancingSystemTreeElement e, List<ElementId> visited, List<BalancingSystemTreeElement> elements, Dictionary<ElementId, BalancingSystemTreeElement> leaves)
        {
            if (visited.Contains(e.Id))
            {
                return false;
            }
            Parameter classification = e.Element.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
            if (classification == null)
            {
                return false;
            }
            ConnectorManager connectorManager = null;
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve curve = (MEPCurve)e.Element;
                connectorManager = curve.ConnectorManager;
            }
            if (e.Element is FamilyInstance)
            {
                FamilyInstance familyInstance = (FamilyInstance)e.Element;
                connectorManager = familyInstance.MEPModel.ConnectorManager;
            }
            if (connectorManager == null)
            {
                return false;
            }
            Parameter pressureDrop = e.Element.GetParameter(BalancingGlobalParameters.PressureDrop_ParameterName);
            if (pressureDrop != null)
            {
                e.PressureDrop = pressureDrop.AsDouble();
            }
            elements.Add(e);
            leaves.Add(e.Id, e);
            foreach (Connector connector in connectorManager.Connectors)
            {
                if (connector.ConnectorType == ConnectorType.Reference || connector.Domain != Domain.DomainPiping || connector.Direction != d.GetFlowOut())
                {
                    continue;
                }
                foreach (Connector reference in connector.AllRefs)
                {
                    if (reference.ConnectorType != ConnectorType.Reference && reference.Direction == d.GetFlowIn())
                    {
                        BalancingSystemTreeElement child = new BalancingSystemTreeElement(reference.Owner);
                        if (BuildTreePlumbing(d, child, visited, elements, leaves))
                        {
                            e.AddChild(child);
                            leaves.Remove(e.Id);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a line from one element, with a fresh visited list for every call.
        /// </summary>
        public BalancingSystemTreeElement BuildLine(Element eSystem, TreeWalkDirection direction)
        {
            List<ElementId> visited = new List<ElementId>();
            BalancingSystemTreeElement root = new BalancingSystemTreeElement(eSystem);
            BuildLine(root, visited, direction);
            return root;
        }

        /// <summary>
        /// Walks the opposite way to BuildTree: from the element's flow-in connectors to connected
        /// flow-out connectors. It records each node's own connector on one side and the
        /// neighbour-facing connector on the other, so UpdatePressureDrop has both ends for every
        /// node except the root.
        /// </summary>
        private bool BuildLine(BalancingSystemTreeElement e, List<ElementId> visited, TreeWalkDirection direction)
        {
            if (visited.Contains(e.Id))
            {
                return false;
            }
            // An element without a classification parameter is treated as having no classification.
            string text = e.Element.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM)?.AsString();
            // Unlike BuildTree, an empty classification string is not exempted; it passes only
            // when IndexOf finds the direction text in it.
            if (text != null && text.IndexOf(direction.GetDirection()) < 0)
            {
                return false;
            }
            ConnectorManager connectorManager = null;
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve curve = (MEPCurve)e.Element;
                connectorManager = curve.ConnectorManager;
            }
            if (e.Element is FamilyInstance)
            {
                FamilyInstance familyInstance = (FamilyInstance)e.Element;
                connectorManager = familyInstance.MEPModel.ConnectorManager;
            }
            if (connectorManager == null)
            {
                return false;
            }
            Parameter parameter = e.Element.GetParameter(BalancingGlobalParameters.PressureDrop_ParameterName);
            if (parameter != null)
            {
                e.PressureDrop = parameter.AsDouble();
            }
            // Velocity is read here so CalculateSupplyLine and CalculateReturnLine can fill the
            // gaps from neighbouring nodes.
            parameter = e.Element.GetParameter(BuiltInParameter.RBS_VELOCITY);
            if (parameter != null)
            {
                e.Velocity = parameter.AsDouble();
            }
            foreach (Connector connector in connectorManager.Connectors)
            {
                if (connector.ConnectorType == ConnectorType.Reference || connector.Domain != Domain.DomainPiping || connector.Direction != direction.GetFlowIn())
                {
                    continue;
                }
                if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                {
                    e.ConnectorIn = connector;
                }
                else
                {
                    e.ConnectorOut = connector;
                }
                foreach (Connector reference in connector.AllRefs)
                {
                    if (reference.ConnectorType != ConnectorType.Reference && reference.Domain == Domain.DomainPiping && reference.Direction == direction.GetFlowOut())
                    {
                        BalancingSystemTreeElement child = new BalancingSystemTreeElement(reference.Owner);
                        if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                        {
                            // The child's connector that faces this element becomes its outgoing
                            // end in supply order, and its incoming end in return order.
                            child.ConnectorOut = reference;
                        }
                        else
                        {
                            child.ConnectorIn = reference;
                        }
                        if (BuildLine(child, visited, direction))
                        {
                            e.AddChild(child);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Fills velocity and pressure drop from the root down the first-child chain, then sums
        /// line drops on the way back. A node with no velocity takes its parent's, which has
        /// already been set because the parent is handled first. Recursion depth equals the length
        /// of the line.
        /// </summary>
        public void CalculateSupplyLine(BalancingSystemTreeElement te, bool stop)
        {
            if (te.Velocity == 0.0 && te.Parent != null)
            {
                te.Velocity = te.Parent.Velocity;
            }
            if (te.PressureDrop == 0.0)
            {
                UpdatePressureDrop(te);
            }
            if (te.Childs.Count > 0)
            {
                CalculateSupplyLine(te.Childs[0], stop);
            }
            UpdateTotalLineDrop(te, stop);
        }

        /// <summary>
        /// A node with no velocity takes the first non-zero velocity found down its first-child
        /// chain, or the last node's value if none is found.
        /// </summary>
        public void CalculateReturnLine(BalancingSystemTreeElement te, bool stop)
        {
            if (te.Velocity == 0.0)
            {
                BalancingSystemTreeElement source = te;
                while (source.Velocity == 0.0)
                {
                    if (source.Childs.Count <= 0)
                    {
                        break;
                    }
                    source = source.Childs[0];
                }
                te.Velocity = source.Velocity;
            }
            if (te.PressureDrop == 0.0)
            {
                UpdatePressureDrop(te);
            }
            if (te.Childs.Count > 0)
            {
                CalculateReturnLine(te.Childs[0], stop);
            }
            UpdateTotalLineDrop(te, stop);
        }

        /// <summary>
        /// Sums the PressureDrop of the nodes below te along the first-child chain, excluding te
        /// itself. Example: chain te, a(2), b(3, with Pressure Drop B), c(1) gives 2 when stop is
        /// set and 6 otherwise.
        /// </summary>
        public void UpdateTotalLineDrop(BalancingSystemTreeElement te, bool stop)
        {
            BalancingSystemTreeElement current = te;
            double total = 0.0;
            while (current.Childs.Count > 0)
            {
                current = current.Childs[0];
                if (stop && current.Element != null && current.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName) != null)
                {
                    break;
                }
                total += current.PressureDrop;
            }
            te.TotalLineDrop = total;
        }

        /// <summary>
        /// Estimates a fitting's drop as coefficient times velocity squared over two, times the
        /// piping system's calculated friction value. Needs both connectors, so a line root is
        /// never updated. Non-fittings and other part types keep a drop of zero.
        /// </summary>
        public void UpdatePressureDrop(BalancingSystemTreeElement te)
        {
            FamilyInstance familyInstance = te.Element as FamilyInstance;
            if (te.ConnectorIn == null || te.ConnectorOut == null)
            {
                return;
            }
            if (familyInstance != null)
            {
                MechanicalFitting mechanicalFitting = familyInstance.MEPModel as MechanicalFitting;
                PipingSystem pipingSystem = ((te.ConnectorIn == null) ? (te.ConnectorOut.MEPSystem as PipingSystem) : (te.ConnectorIn.MEPSystem as PipingSystem));
                double coefficient = 0.0;
                if (mechanicalFitting != null)
                {
                    if (mechanicalFitting.PartType == PartType.Elbow)
                    {
                        Parameter centerRadius = familyInstance.GetParameter(BalancingGlobalParameters.CenterRadius_ParameterName);
                        Parameter nominalDiameter = familyInstance.GetParameter(BalancingGlobalParameters.NominalDiameter_ParameterName);
                        if (centerRadius != null && nominalDiameter != null)
                        {
                            // The ratio is truncated to an integer. Example: diameter 0.1 over
                            // radius 0.15 gives 6.67, so 6, and coefficient 1.0. A ratio of
                            // exactly 7 matches the first two checks, and the later one wins with
                            // 0.35.
                            int ratio = (int)(nominalDiameter.AsDouble() / centerRadius.AsDouble() * 10.0);
                            if (ratio <= 7)
                            {
                                coefficient = 1.0;
                            }
                            if (ratio >= 7 && ratio < 15)
                            {
                                coefficient = 0.35;
                            }
                            if (ratio >= 15 && ratio < 25)
                            {
                                coefficient = 0.2;
                            }
                            if (ratio >= 25)
                            {
                                coefficient = 0.15;
                            }
                        }
                        else
                        {
                            coefficient = 0.7;
                        }
                    }
                    if (mechanicalFitting.PartType == PartType.Transition)
                    {
                        coefficient = ((te.ConnectorOut.Radius < te.ConnectorIn.Radius) ? 0.5 : 1.0);
                    }
                    if (mechanicalFitting.PartType == PartType.Tee)
                    {
                        int inCount = 0;
                        int outCount = 0;
                        // Angles are compared in truncated hundredths, so 1.571 and 1.579 both
                        // give 157.
                        int inAngle = (int)(te.ConnectorIn.Angle * 100.0);
                        int outAngle = (int)(te.ConnectorOut.Angle * 100.0);
                        Parameter centerRadius = familyInstance.GetParameter(BalancingGlobalParameters.CenterRadius_ParameterName);
                        Parameter nominalDiameter = familyInstance.GetParameter(BalancingGlobalParameters.NominalDiameter_ParameterName);
                        foreach (Connector connector in mechanicalFitting.ConnectorManager.Connectors)
                        {
                            if (connector.Domain == Domain.DomainPiping)
                            {
                                if (connector.Direction == FlowDirectionType.In)
                                {
                                    inCount++;
                                }
                                if (connector.Direction == FlowDirectionType.Out)
                                {
                                    outCount++;
                                }
                            }
                        }
                        // Tee patterns not listed in the branch taken leave the coefficient at
                        // zero.
                        if (centerRadius != null && nominalDiameter != null)
                        {
                            if (inCount == 1 && outCount == 2 && inAngle == 0 && outAngle == 157)
                            {
                                coefficient = 1.9;
                            }
                            if (inCount == 2 && outCount == 1 && inAngle == 157 && outAngle == 0)
                            {
                                coefficient = 0.4;
                            }
                            if (inCount == 1 && outCount == 2 && inAngle == 0 && outAngle == 0)
                            {
                                coefficient = 0.3;
                            }
                            if (inCount == 2 && outCount == 1 && inAngle == 0 && outAngle == 0)
                            {
                                coefficient = 0.2;
                            }
                        }
                        else
                        {
                            if (inCount == 1 && outCount == 2 && inAngle == 0 && outAngle == 157)
                            {
                                coefficient = 1.3;
                            }
                            if (inCount == 2 && outCount == 1 && inAngle == 157 && outAngle == 0)
                            {
                                coefficient = 0.9;
                            }
                            if (inCount == 1 && outCount == 2 && inAngle == 0 && outAngle == 0)
                            {
                                coefficient = 0.3;
                            }
                            if (inCount == 2 && outCount == 1 && inAngle == 0 && outAngle == 0)
                            {
                                coefficient = 0.6;
                            }
                            if (inCount == 2 && outCount == 1 && inAngle == 0 && outAngle == 157)
                            {
                                coefficient = 3.0;
                            }
                            if (inCount == 1 && outCount == 2 && inAngle == 157 && outAngle == 0)
                            {
                                coefficient = 1.5;
                            }
                        }
                    }
                    Parameter systemParameter = pipingSystem.GetParameter(BuiltInParameter.RBS_CALCULATED_FRICTION);
                    double systemValue = 0.0;
                    // A friction value that is missing or not stored as a double counts as zero,
                    // which makes the drop zero.
                    if (systemParameter != null && systemParameter.StorageType == StorageType.Double)
                    {
                        systemValue = systemParameter.AsDouble();
                    }
                    te.PressureDrop = coefficient * Math.Pow(te.Velocity, 2.0) / 2.0 * systemValue;
                }
            }
        }
    }
}
