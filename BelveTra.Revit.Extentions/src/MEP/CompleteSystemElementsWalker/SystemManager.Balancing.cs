/*
 * Balances the supply and return trees of a piped system and classifies what lies downstream of a
 * pipe fitting. BuildBalancingTrees walks both trees from two start elements by connector flow
 * direction. It then collapses elements that lack the balancing pressure-drop parameter and
 * computes line drops. BalanceSystem or BalanceSystem2 then write into that parameter the pressure
 * drop each branch needs, so the trees must be built first. Supply and return leaves are paired by
 * element Id through the shared leavesSupply and leavesReturn dictionaries.
 * CheckFittingForConnection and CheckIfGoesOnlyToRange call each other through fittings, probing
 * branches with temporary trees and setting a ConnectionStatus by reference.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.MepUtils;
using BelveTra.Revit.Extentions.MEP.Connections;
using BelveTra.Revit.UnitUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static BelveTra.Revit.UnitUtilities.MyUnit;

using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;
namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    public partial class SystemManager
    {
        /// <summary>
        /// Scans a fitting's connectors, except the one touching parentConnector, and sets
        /// connectionStatus from the first neighbour that decides it: a range pipe, a non-range
        /// pipe probed with a temporary tree, or another pipe fitting judged by its connector
        /// count. A sprinkler neighbour sets EndingFitting, but the scan goes on, so a later
        /// neighbour can overwrite it. startFitting is only written in the fitting branches. The
        /// status stays unchanged when nothing matches, and any exception ends the scan silently.
        /// </summary>
        private void CheckFittingForConnection(Connector parentConnector, ConnectorSet connectorSet, ref ConnectionStatus connectionStatus, ref Element startFitting,
            List<ElementId> visited)
        {
            try
            {
                foreach (Connector connector in connectorSet)
                {
                    // Connectors within 0.0001 of the parent connector's origin are the side the
                    // walk came from and are skipped.
                    if (connector.Origin.DistanceTo(parentConnector.Origin) > 0.0001)
                    {
                        try
                        {
                            if (connector.AllRefs != null && connector.AllRefs.Size > 0)
                            {
                                foreach (Connector connector1 in connector.AllRefs)
                                {
                                    // Refs owned by the parent connector's owner lead back along
                                    // the walk and are ignored.
                                    if (connector1.Owner != null && parentConnector.Owner.Id != connector1.Owner.Id)
                                    {
                                        if(connector1.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers)
                                        {
                                            connectionStatus = ConnectionStatus.EndingFitting;
                                        }
                                        else if (connector1.Owner is MEPCurve && IsRangePipe(connector1.Owner))
                                        {
                                            // A range pipe directly on this fitting decides the
                                            // status at once and ends the scan.
                                            connectionStatus = ConnectionStatus.ConnectedToFittingWithRange;
                                            return;
                                        }
                                        else if (connector1.Owner is MEPCurve && !IsRangePipe(connector1.Owner))
                                        {
                                            // The probe builds a throwaway tree from the pipe with
                                            // fresh visited and element lists, so the caller's
                                            // visited list is not touched.
                                            List<ElementId> visitedTemp = new List<ElementId>();
                                            List<SystemTreeElement> elementsTemp = new List<SystemTreeElement>();
                                            SystemTreeElement seTemp = new SystemTreeElement(connector1.Owner);
                                            SystemTreeElement childTemp = null;

                                            // The shared omit list holds the parent's owner, the
                                            // pipe and this fitting only for the probe. It is
                                            // reset to null right after, together with
                                            // firstPipeWithTapsId, so later walks do not inherit
                                            // them.
                                            elementsToOmmitForRangePipeLeave = new List<int>
                                            {
                                                parentConnector.Owner.Id.IntegerValue,
                                                connector1.Owner.Id.IntegerValue,
                                                connector.Owner.Id.IntegerValue
                                            };

                                            bool takeOffFound = false;
                                            BuildSystemTreeWithInvisiblePoints(true, ref takeOffFound, connector1, seTemp, 
                                                visitedTemp, elementsTemp, false, ref childTemp, false, null);
                                            firstPipeWithTapsId = null;

                                            elementsToOmmitForRangePipeLeave = null;

                                            bool sprinklerFound = false;
                                            // When the probe reports a take-off, the sprinkler
                                            // search is skipped, sprinklerFound stays false and
                                            // the status becomes
                                            // ConnectedToFittingWithDistribution.
                                            if (!takeOffFound)
                                            {
                                                CheckForSprinkler(seTemp, ref sprinklerFound);
                                            }

                                            // A non-range pipe branch counts as ending only when a
                                            // sprinkler is found somewhere below it; otherwise it
                                            // is treated as distribution.
                                            if (!sprinklerFound)
                                            {
                                                connectionStatus = ConnectionStatus.ConnectedToFittingWithDistribution;
                                            }
                                            else if (sprinklerFound)
                                            {
                                                connectionStatus = ConnectionStatus.EndingFitting;
                                            }
                                            
                                            seTemp = null;
                                            return;
                                        }
                                        else if (connector1.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                                        {
                                            FamilyInstance instance = connector1.Owner as FamilyInstance;
                                            ConnectorManager cm = instance.MEPModel.ConnectorManager;
                                            // The next fitting's connector count picks the case. 1
                                            // is a closing fitting. 2 is a pass-through, followed
                                            // recursively from this connector. More than 2 is a
                                            // branch, handed to CheckIfGoesOnlyToRange.
                                            if (cm.Connectors != null && cm.Connectors.Size == 1)
                                            {
                                                connectionStatus = ConnectionStatus.ConnectedToClosingFitting;
                                                return;
                                            }
                                            else if (cm.Connectors != null && cm.Connectors.Size == 2)
                                            {
                                                Element elementTemp = null;

                                                CheckFittingForConnection(
                                                    connector,
                                                    cm.Connectors, ref connectionStatus,
                                                    ref elementTemp, visited);
                                                // startFitting takes whatever the recursive call
                                                // found, which stays null if that call reached no
                                                // branching fitting.
                                                startFitting = elementTemp;
                                                return;
                                            }
                                            else if (cm.Connectors != null && cm.Connectors.Size > 2)
                                            {
                                                CheckIfGoesOnlyToRange(
                                                    connector, cm.Connectors, 
                                                    ref connectionStatus, visited);
                                                // For a branching fitting the fitting itself is
                                                // reported back as startFitting.
                                                startFitting = instance;
                                                return;
                                            }
                                        }
                                    }
                                }
                            }                            
                        }
                        catch (Exception)
                        {
                        }
                    }                    
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Depth-first search under te for any child whose element is in the sprinkler category.
        /// The flag is passed by reference, so descent stops once any branch finds one. A child
        /// with a null element is not tested itself, but its subtree still is.
        /// </summary>
        private void CheckForSprinkler(SystemTreeElement te, ref bool sprinklerFound)
        {
            try
            {
                if (!sprinklerFound)
                {
                    if (te.Childs != null && te.Childs.Count > 0)
                    {
                        foreach (SystemTreeElement child in te.Childs)
                        {
                            if (child.Element != null && child.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers)
                            {
                                sprinklerFound = true;
                                break;
                            }
                            // After a recursive call sets the flag, later siblings are still
                            // tested as direct sprinklers but are no longer descended into.
                            if (!sprinklerFound)
                            {
                                if(child.Childs != null && child.Childs.Count > 0)
                                {
                                    CheckForSprinkler(child, ref sprinklerFound);
                                }
                            }
                        }
                    }
                }
                else return;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Classifies a fitting with more than two connectors by counting what hangs off each
        /// connector other than the one at parentConnector: range pipes, branches that end in
        /// sprinklers, and take-offs to distribution. A take-off found anywhere stops the scan.
        /// Pipe fittings met on the way are added to visited and classified through
        /// CheckFittingForConnection. An exception leaves connectionStatus as it was.
        /// </summary>
        private void CheckIfGoesOnlyToRange(Connector parentConnector, ConnectorSet connectorSet, ref ConnectionStatus connectionStatus, List<ElementId> visited)
        {
            try
            {
                bool takeOffFound = false;
                int emptyConnectors = 0;
                int nonRangePipes = 0;
                // Starts at 1, so the later test rangePipes == 1 means no further range pipe was
                // found on the fitting's other connectors.
                int rangePipes = 1;
                foreach (Connector connector in connectorSet)
                {
                    // Every unconnected connector counts, including one at the parent's origin,
                    // because this runs before the distance test.
                    if(!connector.IsConnected) emptyConnectors++;

                    if (connector.Origin.DistanceTo(parentConnector.Origin) > 0.0001)
                    {
                        try
                        {
                            if (connector.AllRefs != null && connector.AllRefs.Size > 0)
                            {
                                foreach (Connector connector1 in connector.AllRefs)
                                {
                                    if (connector1.Owner != null && connector1.Owner.Id != parentConnector.Owner.Id 
                                        && connector1.Owner is MEPCurve && !IsRangePipe(connector1.Owner))
                                    {
                                        List<ElementId> visitedTemp = new List<ElementId>();
                                        List<SystemTreeElement> elementsTemp = new List<SystemTreeElement>();
                                        SystemTreeElement seTemp = new SystemTreeElement(connector1.Owner);
                                        SystemTreeElement childTemp = null;

                                        elementsToOmmitForRangePipeLeave = new List<int>
                                        {
                                            parentConnector.Owner.Id.IntegerValue,
                                            connector1.Owner.Id.IntegerValue,
                                            connector.Owner.Id.IntegerValue
                                        };

                                        // takeOffFound is passed by reference, so a take-off
                                        // inside this probe ends both loops through the breaks
                                        // that follow.
                                        BuildSystemTreeWithInvisiblePoints(true, ref takeOffFound, connector1, seTemp, 
                                            visitedTemp, elementsTemp, false, ref childTemp, false, null);
                                        firstPipeWithTapsId = null;
                                        elementsToOmmitForRangePipeLeave = null;

                                        if (takeOffFound)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            // Without a take-off, the branch counts as non-range
                                            // only when a sprinkler lies below it. A branch with
                                            // neither adds to no counter.
                                            bool sprinklerFound = false;
                                            CheckForSprinkler(seTemp, ref sprinklerFound);
                                            if (sprinklerFound)
                                                nonRangePipes++;

                                        }
                                        seTemp = null;
                                    }                                    
                                    else if (connector1.Owner != null && connector1.Owner.Id != parentConnector.Owner.Id
                                        && connector1.Owner is MEPCurve && IsRangePipe(connector1.Owner))
                                    {
                                        rangePipes++;
                                    }
                                    else if (connector1.Owner != null && connector1.Owner.Id != parentConnector.Owner.Id
                                        && connector1.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers)
                                    {
                                        // A sprinkler attached directly to the fitting counts as a
                                        // non-range branch.
                                        nonRangePipes++;
                                    }
                                    else if (connector1.Owner != null &&
                                        connector1.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                                    {
                                        // Fittings passed through are added to the caller's
                                        // visited list once each; the list may be null, in which
                                        // case nothing is recorded.
                                        if(visited != null && !visited.Contains(connector1.Owner.Id))
                                        {
                                            visited.Add(connector1.Owner.Id);
                                        }
                                        FamilyInstance instance = connector1.Owner as FamilyInstance;
                                        ConnectorManager cm = instance.MEPModel.ConnectorManager;
                                        ConnectionStatus status = ConnectionStatus.Empty;
                                        Element fittingTemp = null;
                                        // The next fitting is scanned from its own connector,
                                        // starting from status Empty. EndingFitting counts as a
                                        // non-range branch, ConnectedToFittingWithRange as a range
                                        // pipe, and ConnectedToFittingWithDistribution as a
                                        // take-off.
                                        CheckFittingForConnection(
                                            connector1,
                                            cm.Connectors, ref status, ref fittingTemp, visited);
                                        if (status == ConnectionStatus.EndingFitting)
                                        {
                                            nonRangePipes++;
                                        }
                                        else if (status == ConnectionStatus.ConnectedToFittingWithRange)
                                        {
                                            rangePipes++;
                                        }
                                        else if(status == ConnectionStatus.ConnectedToFittingWithDistribution)
                                        {
                                            takeOffFound = true;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // No further connectors are examined once any take-off is known.
                    if (takeOffFound)
                        break;
                }
                if (takeOffFound)
                {
                    // Decision order is take-off, then an otherwise empty fitting, then
                    // sprinkler-only branches, and ConnectedToFittingWithRange for all else.
                    // Example: a tee with a connected entry and two free connectors gives
                    // emptyConnectors 2 = 3 - 1, so Empty. A tee with one direct sprinkler and one
                    // free outlet gives emptyConnectors 1, nonRangePipes 1 and rangePipes 1, so
                    // EndingFitting.
                    connectionStatus = ConnectionStatus.ConnectedToFittingWithDistribution;
                }
                else if(emptyConnectors == connectorSet.Size - 1)
                {
                    connectionStatus = ConnectionStatus.Empty;
                }
                else if (emptyConnectors >= 0 && rangePipes == 1 && nonRangePipes > 0)
                {
                    connectionStatus = ConnectionStatus.EndingFitting;
                }
                else
                {
                    connectionStatus = ConnectionStatus.ConnectedToFittingWithRange;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the return tree root that BuildBalancingTrees assigns to teReturn.
        /// </summary>
        public SystemTreeElement GetBalanceTreeReturn()
        {
            return this.teReturn;
        }

        /// <summary>
        /// Returns the supply tree root that BuildBalancingTrees assigns to teSupply.
        /// </summary>
        public SystemTreeElement GetBalanceTreeSuply()
        {
            return this.teSupply;
        }

        /// <summary>
        /// Balances by whole branches. Each supply leaf is paired with the return leaf of the same
        /// Id. Its full drop is the leaf's own pressure drop plus the supply and return line drops,
        /// and every pair gets the difference to the largest full drop. Leaves are then grouped by
        /// parent. For each pair not yet optimized, the smaller sibling group hands its shared
        /// minimum up to the parent through BalanceSet.
        /// </summary>
        public void BalanceSystem2()
        {
            List<SystemTreeElement> supleLeaves = new List<SystemTreeElement>();
            List<SystemTreeElement> returnLeaves = new List<SystemTreeElement>();

            // SetLineDrop is run on both leaf sets before any TotalLineDrop is read below.
            supleLeaves.AddRange(leavesSupply.Values);
            SetLineDrop(supleLeaves, 
                new TreeWalkDirection(TreeWalkDirection.Direction.Supply));

            returnLeaves.AddRange(leavesReturn.Values);
            SetLineDrop(returnLeaves, 
                new TreeWalkDirection(TreeWalkDirection.Direction.Return));

            //calculate the total presure drop for each branch from leaf to top of tree
            double maxBranchPreasure = 0;

            foreach (SystemTreeElement _supply in leavesSupply.Values)
            {
                // Every supply leaf must have a return leaf with the same Id; a missing one throws
                // KeyNotFoundException.
                SystemTreeElement _return = leavesReturn[_supply.Id];
                double currentBranchPreasure = _supply.PressureDrop + _supply.TotalLineDrop + 
                    _return.TotalLineDrop;
                if (currentBranchPreasure > maxBranchPreasure)
                    maxBranchPreasure = currentBranchPreasure;
            }

            //set pressure drop for balancing
            foreach (SystemTreeElement _supply in leavesSupply.Values)
            {
                SystemTreeElement _return = leavesReturn[_supply.Id];

                Parameter p1 =_supply.Element.GetParameter(
                    SystemGlobalParameters.PressureDropB_ParameterName);
                Parameter p2 = _return.Element.GetParameter(
                    SystemGlobalParameters.PressureDropB_ParameterName);


                double preasureDropFull = _supply.PressureDrop + _supply.TotalLineDrop +
                    _return.TotalLineDrop;

                // Example: branches with full drops 10 and 14 give a maximum of 14, so they get 4
                // and 0. The same value goes on the supply and the return leaf, and both start out
                // not optimized.
                _supply.PressureDropB = maxBranchPreasure - preasureDropFull;
                _return.PressureDropB = maxBranchPreasure - preasureDropFull;
                _supply.Balanced = true;
                _return.Balanced = true;
                _supply.Optimized = false;
                _return.Optimized = false;

                if (p1 != null)
                {
                    p1.Set(maxBranchPreasure - preasureDropFull);
                    p2.Set(maxBranchPreasure - preasureDropFull);
                }
            }

            //check if any of the system branches can be optimized
            //start with supple system            
            Dictionary<ElementId, List<SystemTreeElement>> dictionarySupply = new Dictionary<ElementId, List<SystemTreeElement>>();
            // Leaves are grouped under their parent's Id so siblings can be balanced together;
            // every leaf needs a parent here.
            foreach (SystemTreeElement se in leavesSupply.Values)
            {
                SystemTreeElement parent = se.Parent;

                if (!dictionarySupply.ContainsKey(parent.Id))
                    dictionarySupply.Add(parent.Id, new List<SystemTreeElement>());

                dictionarySupply[parent.Id].Add(se);
            }

            Dictionary<ElementId, List<SystemTreeElement>> dictionaryReturn = new Dictionary<ElementId, List<SystemTreeElement>>();
            foreach (SystemTreeElement se in leavesReturn.Values)
            {
                SystemTreeElement parent = se.Parent;

                if (!dictionaryReturn.ContainsKey(parent.Id))
                    dictionaryReturn.Add(parent.Id, new List<SystemTreeElement>());

                dictionaryReturn[parent.Id].Add(se);
            }

            foreach (SystemTreeElement seSupply in leavesSupply.Values)
            {
                List<SystemTreeElement> supplyRelativeElements = dictionarySupply[seSupply.Parent.Id];
                SystemTreeElement _return = leavesReturn[seSupply.Id];
                List<SystemTreeElement> returnRelativeElements = dictionaryReturn[_return.Parent.Id];

                // A pair is skipped when its supply or return leaf was already optimized by an
                // earlier BalanceSet call.
                if (!seSupply.Optimized && !_return.Optimized)
                {
                    // The group with fewer siblings is balanced; on a tie the return group is
                    // used.
                    if (supplyRelativeElements.Count < returnRelativeElements.Count)
                        BalanceSet(supplyRelativeElements);
                    else
                        BalanceSet(returnRelativeElements);
                }
            }
        }

        /// <summary>
        /// Moves the smallest balancing drop of a sibling group onto their common parent. Each
        /// member keeps only its excess over that minimum and is marked optimized; the parent takes
        /// the minimum and is marked balanced. Example: siblings at 4 and 6 become 0 and 2, and the
        /// parent gets 4. The set must not be empty, and set[0]'s parent is taken as the parent of
        /// all.
        /// </summary>
        private void BalanceSet(List<SystemTreeElement> set)
        {
            double minPreasure = double.MaxValue;
            SystemTreeElement parentTe = set[0].Parent;
            Parameter parentBalance = parentTe.Element.GetParameter(
                    SystemGlobalParameters.PressureDropB_ParameterName);
            foreach (SystemTreeElement te in set)
            {
                if (te.PressureDropB < minPreasure)
                {
                    minPreasure = te.PressureDropB;
                }
            }
            foreach (SystemTreeElement te in set)
            {
                Parameter p1 = te.Element.GetParameter(
                    SystemGlobalParameters.PressureDropB_ParameterName);
                te.PressureDropB = te.PressureDropB - minPreasure;
                p1.Set(te.PressureDropB);
                te.Optimized = true;
            }
            parentTe.Balanced = true;
            parentTe.PressureDropB = minPreasure;
            parentBalance.Set(minPreasure);
        }

        /// <summary>
        /// Builds the supply and return trees that both balancing methods use. visited is cleared
        /// between the two walks, so one terminal element can appear in both trees, which lets
        /// leaves be paired by Id. The order matters: walk both trees, collapse them with
        /// BuildBalancingTree, then compute line drops on the collapsed elements.
        /// </summary>
        public void BuildBalancingTrees(
            Element eSupply, Element eReturn)
        {
            // All four collections are recreated, so results of an earlier build are discarded.
            elementsSupply = new List<SystemTreeElement>();
            elementsReturn = new List<SystemTreeElement>();
            leavesSupply = new Dictionary<ElementId, SystemTreeElement>();
            leavesReturn = new Dictionary<ElementId, SystemTreeElement>();

            List<ElementId> visited = new List<ElementId>();
            

            // These roots are what GetBalanceTreeSuply and GetBalanceTreeReturn return and what
            // BalanceSystem walks.
            teSupply = new SystemTreeElement(eSupply);
            teReturn = new SystemTreeElement(eReturn);

            BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Supply), 
                teSupply, visited, elementsSupply, leavesSupply);
            visited.Clear();
            BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Return), 
                teReturn, visited, elementsReturn, leavesReturn);

            BuildBalancingTree(elementsSupply);
            BuildBalancingTree(elementsReturn);

            SetLineDropBalanced(elementsSupply, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
            SetLineDropBalanced(elementsReturn, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
        }

        /// <summary>
        /// For each element that carries the balancing parameter, builds the line from that element
        /// in the given direction. It calculates that line with the balanced flag set and copies
        /// the top element's TotalLineDrop into the tree element. Elements without the parameter
        /// keep their earlier TotalLineDrop.
        /// </summary>
        public void SetLineDropBalanced(List<SystemTreeElement> elements, TreeWalkDirection direction)
        {
            foreach (SystemTreeElement te in elements)
            {
                if (te.Element.GetParameter(
                    SystemGlobalParameters.PressureDropB_ParameterName) != null)
                {
                    SystemTreeElement topTest = BuildLine(te.Element, direction);
                    if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                        CalculateSupplyLine(topTest, true);
                    else
                        CalculateReturnLine(topTest, true);

                    te.TotalLineDrop = topTest.TotalLineDrop;
                }
            }
        }

        /// <summary>
        /// Repeats bottom-up passes over both trees until one pass reports both balanced, with at
        /// most 10 passes. After the tenth pass the trees are left as they are.
        /// </summary>
        public void BalanceSystem()
        {
            bool balanced = false;
            int counter = 0;
            while (!balanced && counter < 10)
            {
                balanced = BalanceSystem(teSupply, 
                    new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
                // &= on bool always evaluates its right side, so the return tree gets a pass even
                // when the supply pass failed.
                balanced &= BalanceSystem(teReturn, 
                    new TreeWalkDirection(TreeWalkDirection.Direction.Return));
                counter++;
            }
        }

        /// <summary>
        /// Balances the children of one node after their subtrees. Unbalanced children are balanced
        /// recursively first, and this node's children are settled only once all of those succeed.
        /// It returns false when a child subtree or the section check fails, so the caller's loop
        /// retries on its next pass.
        /// </summary>
        private bool BalanceSystem(SystemTreeElement tree, TreeWalkDirection direction)
        {
            bool balance = true;
            // Also true for a node without children, since All is true on an empty list.
            if (tree.Childs.All(c => c.Balanced)) return true;
            foreach(SystemTreeElement child in tree.Childs)
            {
                // An already balanced child is passed over, and the remaining siblings are still
                // visited on this pass.
                if (child.Balanced)
                {
                    continue;
                }
                balance &= BalanceSystem(child, direction);
            }

            // If any child subtree is not balanced yet, this node's children are left for a later
            // pass.
            if (!balance) return balance;

            // Reached only with one child, since a childless node returned earlier. A single child
            // needs no balancing drop and is just marked balanced.
            if(tree.Childs.Count < 2)
            {
                foreach (SystemTreeElement child in tree.Childs)
                {
                    child.Balanced = true;
                    SetLeavesBalanced(child);
                }

                return true;
            }

            //at least two elements
            double maxPreasure = 0;
            // Each child's section walk must end at the same element Id; differing end points make
            // this pass fail.
            ElementId startElementIdForCheck = null; //to be sure that all elements has one same sub system

            //foreach element calculate max pressure drop
            //for element can can go from top to bottom also from bottom to top
            foreach (SystemTreeElement child in tree.Childs)
            {
                // A child's drop is its own pressure drop and line drop plus the section drop,
                // found by walking down its first children and back up the other tree.
                GetSectionResult res = GetSectionPressureDrop(child, direction);
                double presureByElement = child.PressureDrop + child.TotalLineDrop + res.sectionDrop;
                if (startElementIdForCheck == null)
                {
                    startElementIdForCheck = res.lastId;
                }
                else
                {
                    if (startElementIdForCheck != res.lastId)
                        return false;
                }
                if (presureByElement > maxPreasure)
                    maxPreasure = presureByElement;
            }

            //now need to calculate pressure drop for balancing
            foreach (SystemTreeElement child in tree.Childs)
            {
                // Children balanced earlier keep their value, but they still counted toward the
                // maximum above.
                if (child.Balanced)
                {
                    continue;
                }
                GetSectionResult res = GetSectionPressureDrop(child, direction);
                double presureByElement = child.PressureDrop + child.TotalLineDrop + res.sectionDrop;

                Parameter p1 = child.Element.GetParameter(
                    SystemGlobalParameters.PressureDropB_ParameterName);
                // The value is written without a null check; children without the balancing
                // parameter were marked balanced by BuildBalancingTree and are passed over above.
                p1.Set(maxPreasure - presureByElement);
                // Example: children with drops 8 and 5 give a maximum of 8, so they receive 0 and
                // 3.
                child.PressureDropB = maxPreasure - presureByElement;
                child.Balanced = true;

                // Leaf entries with the child's Id in both leaf dictionaries are marked balanced
                // as well.
                SetLeavesBalanced(child);
            }

            return true;
        }

        /// <summary>
        /// Marks the entry with e's Id as balanced in whichever leaf dictionaries hold it; absent
        /// keys are passed over.
        /// </summary>
        private void SetLeavesBalanced(SystemTreeElement e)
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
        /// Walks down from e through each first child to a leaf, jumps to the leaf with the same Id
        /// in the opposite tree, and climbs from its parent toward the root. It sums line drops,
        /// plus the pressure drops of balanced elements. It stops at the first unbalanced element
        /// and returns that element's Id with the sum; otherwise it returns the topmost element
        /// reached. The bottom element's Id must be a key in the opposite leaf dictionary.
        /// </summary>
        private GetSectionResult GetSectionPressureDrop(SystemTreeElement e, TreeWalkDirection direction)
        {
            SystemTreeElement te = e;
            //start to see bottom 
            double res = 0;
            while (te.Childs.Count > 0)
            {
                te = te.Childs[0];
                res += te.TotalLineDrop;

                // An unbalanced element adds its line drop but not its pressure drop, and the walk
                // ends there.
                if (!te.Balanced)
                {
                    return new GetSectionResult(te.Id, res);
                }

                res += te.TotalPressureDrop;
            }

            //go from bottom to top
            if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                te = leavesReturn[te.Id];
            else
                te = leavesSupply[te.Id];
            // te is now the matching leaf in the opposite tree. Only its line drop is added, and
            // the climb starts at its parent.
            res += te.TotalLineDrop;
            te = te.Parent;

            //go from one leave to root
            SystemTreeElement last = te;
            while (te != null)
            {
                res += te.TotalLineDrop;

                if (!te.Balanced)
                {
                    return new GetSectionResult(te.Id, res);
                }

                res += te.TotalPressureDrop;
                last = te;
                te = te.Parent;
            }

            return new GetSectionResult(last.Id, res);
        }

        /// <summary>
        /// Removes from the balancing structure every element that lacks the balancing parameter.
        /// An inner element with a parent and children is unlinked from its parent, and its
        /// children are attached to that parent instead. Each such element, including roots and
        /// leaves that stay in place, is marked balanced so the balancing passes skip it.
        /// </summary>
        private void BuildBalancingTree(List<SystemTreeElement> elements)
        {
            foreach(SystemTreeElement te in elements)
            {
                if(te.Element.GetParameter(
                    SystemGlobalParameters.PressureDropB_ParameterName) == null)
                {
                    if (te.Parent != null && te.Childs.Count != 0)
                    {
                        //remove from parent childs
                        te.Parent.RemoveChild(te);
                        //and add all childs to parent for child
                        foreach (SystemTreeElement child in te.Childs)
                        {
                            te.Parent.AddChild(child);
                        }
                    }
                    te.Balanced = true;
                }
            }
        }

        /// <summary>
        /// Depth-first walk in direction d that returns false when the element is not added. Each
        /// added element goes into elements and, at first, into leaves. It is removed from leaves
        /// once any child is attached, so only elements without children stay there.
        /// </summary>
        private bool BuildTree(TreeWalkDirection d, SystemTreeElement e, 
            List<ElementId> visited, List<SystemTreeElement> elements,
            Dictionary<ElementId, SystemTreeElement> leaves)
        {
            // An element reached twice is refused, which also stops cycles in the network.
            if(visited.Contains(e.Id))
            {                
                return false;
            }
            #region element direction check 
            Parameter p = e.Element.GetParameter(BuiltInParameter.RBS_SYSTEM_FLOW_DIRECTION_PARAM);
            if (p != null)
            {
                string direction = p.AsString();
                // An element whose flow direction text is set but lacks the direction's text is
                // left out of this walk; an empty or missing value lets it through.
                if (!string.IsNullOrEmpty(direction) && direction.IndexOf(d.GetDirection()) < 0)
                {
                    return false;
                }
            }
            #endregion

            ConnectorManager cm = null;
            // The element is marked visited before its connectors are followed, so a connection
            // leading back to it is refused.
            visited.Add(e.Id);

            if (e.Element is MEPCurve)
            {
                MEPCurve curve = (MEPCurve)e.Element;
                cm = curve.ConnectorManager;
            }
            if (e.Element is FamilyInstance)
            {
                FamilyInstance instance = (FamilyInstance)e.Element;
                cm = instance.MEPModel.ConnectorManager;
            }

            // An element that is neither an MEPCurve nor a FamilyInstance is left out here, though
            // it is already in visited.
            if (cm == null) return false;

            GetElementsPreasureDrop(d, e, cm);

            elements.Add(e);
            leaves.Add(e.Id, e);

            foreach (Connector c in cm.Connectors)
            {
                // Only non-logical piping connectors flowing out in this direction are followed,
                // and from their refs only non-logical connectors flowing in. A child node is
                // created for each and attached only if its own walk succeeds.
                if (c.ConnectorType != ConnectorType.Logical && c.Domain == Domain.DomainPiping
                    && c.Direction == d.GetFlowOut())
                {                    
                    foreach (Connector c2 in c.AllRefs)
                    {
                        if (c2.ConnectorType != ConnectorType.Logical &&  c2.Direction == d.GetFlowIn())
                        {
                            SystemTreeElement child = new SystemTreeElement(c2.Owner);
                            
                            if (BuildTree(d, child, visited, elements, leaves))
                            {
                                e.AddChild(child);
                                leaves.Remove(e.Id);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the connector's owner as the start element, with DesingPointMode left false.
        /// </summary>
        public SystemTreeElement BuildLineTree(Connector conectorToGoFrom, bool SelectOnlyInModel = false)
        {
            Element eSystem = conectorToGoFrom.Owner;

            return BuildLineTree(eSystem, conectorToGoFrom, SelectOnlyInModel);
        }

        /// <summary>
        /// Starts a line tree at eSystem from a given connector. The start connector is recorded as
        /// OUT in elementConnectors and, for an MEPCurve, its other connectors as IN, before
        /// BuildSystemTree walks from that connector. Line drops are computed only when neither
        /// SelectOnlyInModel nor DesingPointMode is set.
        /// </summary>
        public SystemTreeElement BuildLineTree(Element eSystem, Connector conectorToGoFrom, 
            bool SelectOnlyInModel = false, bool DesingPointMode = false)
        {
            SetSystemTypeEnumeration(eSystem);

            List<ElementId> visited = new List<ElementId>();
            Dictionary<ElementId, SystemTreeElement> leaves = new Dictionary<ElementId, SystemTreeElement>();

            SystemTreeElement teTogoFrom = new SystemTreeElement(eSystem);
            List<SystemTreeElement> elements = new List<SystemTreeElement>();

            // A second walk from the same start element replaces its entry in elementConnectors.
            elementConnectors[eSystem.Id.IntegerValue] =
                new Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection>();

            elementConnectors[eSystem.Id.IntegerValue].Add(conectorToGoFrom.Origin, 
                SystemTypeEnumeration.ConnectorFlowDirection.OUT);

            MEPCurve mepCurve = eSystem as MEPCurve;
            if(mepCurve != null)
            {
                ConnectorManager connectorManager = mepCurve.ConnectorManager;
                if (connectorManager != null)
                {
                    foreach(Connector connector in connectorManager.Connectors)
                    {
                        // Connectors farther than 0.001 from the start connector are the curve's
                        // other ends; an origin already listed keeps its recorded direction.
                        if (connector.Origin.DistanceTo(conectorToGoFrom.Origin) > 0.001)
                        {
                            if(elementConnectors.ContainsKey(eSystem.Id.IntegerValue))
                            {
                                if(!elementConnectors[eSystem.Id.IntegerValue].
                                    ContainsKey(connector.Origin))
                                {
                                    elementConnectors[eSystem.Id.IntegerValue].
                                        Add(connector.Origin,
                                        SystemTypeEnumeration.ConnectorFlowDirection.IN);
                                }
                            }
                        }
                    }
                }
            }

            BuildSystemTree(conectorToGoFrom, teTogoFrom, visited, elements, leaves, true);

            if (!SelectOnlyInModel && !DesingPointMode)
                SetLineDrop(elements);

            return teTogoFrom;
        }
    }
}
