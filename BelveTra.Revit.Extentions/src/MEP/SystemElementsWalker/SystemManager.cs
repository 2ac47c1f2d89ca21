/*
 * Walks Revit pipe and duct networks through their connectors into trees of SystemTreeElement
 * nodes, estimates pressure drops for fittings and per-line totals, and writes balancing drops
 * into the PressureDropB parameter. BuildBalancingTrees fills the supply and return trees, their
 * element lists and the leaf dictionaries that BalanceSystem and BalanceSystem2 later read, so it
 * must run first. The BuildLineTree overloads set the system type and, in the connector-based
 * form, fill elementConnectors; the fitting estimates and the connector-record BuildLine depend on
 * these. Line drops come from building a chain from each element and summing child drops along the
 * first child.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BelveTra.Revit.Extentions.MEP.SystemElementsWalker
{
    /// <summary>
    /// Instance state carries across calls: the trees, leaf dictionaries and connector record are
    /// kept and replaced only by the next build, so results of one build are visible to every later
    /// call on the same instance.
    /// </summary>
    public class SystemManager
    {
        #region fieds
        /// <summary>
        /// Roots of the supply and return trees; assigned by BuildBalancingTrees and handed out
        /// unchanged by the two getters, null before the first build.
        /// </summary>
        private SystemTreeElement teSupply;
        private SystemTreeElement teReturn;
        /// <summary>
        /// Every node accepted by BuildTree, in the order it was reached, a parent before its
        /// children. BuildBalancingTree and SetLineDropBalanced iterate these lists rather than the
        /// trees, so nodes spliced out of a tree are still visited by them.
        /// </summary>
        private List<SystemTreeElement> elementsSupply;
        private List<SystemTreeElement> elementsReturn;
        Autodesk.Revit.Creation.Application _appCreation;
        Application _applicationServices;
        UIDocument _uidoc;
        /// <summary>
        /// Nodes that ended up without an accepted child, keyed by element id. BuildTree adds each
        /// node and removes it once a child is accepted. The balancing code pairs a supply leaf
        /// with the return leaf of the same id, so both trees are expected to end at the same
        /// elements.
        /// </summary>
        private Dictionary<ElementId, SystemTreeElement> leavesSupply;
        private Dictionary<ElementId, SystemTreeElement> leavesReturn;
        #endregion

        /// <summary>
        /// Leaves every field at its default: UI fields null, both flags true, and trees and leaf
        /// dictionaries unset until a build runs.
        /// </summary>
        public SystemManager()
        {
        }

        public SystemManager(UIApplication uiApp)
        {
            // The document wrapper and creation objects are taken from the active document at
            // construction time; the two calculation flags keep their field defaults of true.
            _uidoc = new UIDocument(uiApp.ActiveUIDocument.Document);
            _appCreation = uiApp.ActiveUIDocument.Document.Application.Create;
            _applicationServices = _uidoc.Application.Application;
        }

        /// <summary>
        /// Sets only the two flags; the UI fields stay null.
        /// </summary>
        public SystemManager(bool calculatePreasuseDrop, bool calculateFittingsPreasureDrop)
        {
            this.calculatePreasuseDrop = calculatePreasuseDrop;
            this.calculateFittingsPreasureDrop = calculateFittingsPreasureDrop;
        }

        #region public methods

        /// <summary>
        /// Returns the return root from the last BuildBalancingTrees call, or null before one; the
        /// tree reflects any splicing and balancing done since.
        /// </summary>
        public SystemTreeElement GetBalanceTreeReturn()
        {
            return teReturn;
        }

        /// <summary>
        /// Supply counterpart of GetBalanceTreeReturn, returning teSupply as last built.
        /// </summary>
        public SystemTreeElement GetBalanceTreeSuply()
        {
            return teSupply;
        }
        
        /// <summary>
        /// Balances leaf pairs in three passes. It recomputes each leaf's full line drop with stop
        /// off, sets PressureDropB to the largest leaf total minus the leaf's own total on both
        /// twins, and finally calls BalanceSet on the smaller sibling group of each leaf, moving
        /// the common part of the B values up to the parent. Example: leaf totals 10 and 14 give B
        /// values 4 and 0. It needs BuildBalancingTrees first, since it reads both leaf
        /// dictionaries.
        /// </summary>
        public void BalanceSystem2()
        {
            List<SystemTreeElement> supplyleavesElements = new List<SystemTreeElement>();
            List<SystemTreeElement> returnLeavesElements = new List<SystemTreeElement>();
            // Leaves are copied out of the dictionaries before line drops are recomputed.
            // SetLineDrop with a direction builds each leaf's chain against the walk direction and
            // sums it to the end, replacing the stop-limited sums SetLineDropBalanced stored
            // wherever the chain has a connector.
            supplyleavesElements.AddRange(leavesSupply.Values);
            SetLineDrop(supplyleavesElements, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
            returnLeavesElements.AddRange(leavesReturn.Values);
            SetLineDrop(returnLeavesElements, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
            #region original
            // Starts at zero, so with no leaves the max stays 0 and the loops below do nothing. A
            // leaf total is its own drop plus the supply-side and return-side line drops.
            double maxPressureDrop = 0;
            foreach (SystemTreeElement supplyTe in leavesSupply.Values)
            {
                // Throws KeyNotFoundException if a supply leaf has no return leaf with the same
                // element id.
                SystemTreeElement returnTe = leavesReturn[supplyTe.Id];
                double totalPresureDrop = supplyTe.PressureDrop + supplyTe.TotalLineDrop + returnTe.TotalLineDrop;
                if (totalPresureDrop > maxPressureDrop)
                {
                    maxPressureDrop = totalPresureDrop;
                }
            }
           
            foreach (SystemTreeElement supplyTe in leavesSupply.Values)
            {
                SystemTreeElement returnTe = leavesReturn[supplyTe.Id];

                Parameter pp1 = supplyTe.Element.GetParameter(SystemGlobalParameters.PressureDropB_ParameterName);
                Parameter pp2 = returnTe.Element.GetParameter(SystemGlobalParameters.PressureDropB_ParameterName);


                // Same total as in the first loop; both twins receive the identical difference so
                // the supply and return records agree.
                double totalPresureDropSupply = supplyTe.PressureDrop + supplyTe.TotalLineDrop + returnTe.TotalLineDrop;
                
                supplyTe.PressureDropB = maxPressureDrop - totalPresureDropSupply;
                returnTe.PressureDropB = maxPressureDrop - totalPresureDropSupply;
                supplyTe.Balanced = true;
                returnTe.Balanced = true;
                // Optimized is cleared on every leaf so the grouping pass below may rebalance each
                // sibling set, even one optimized by an earlier call.
                supplyTe.Optimized = false;
                returnTe.Optimized = false;
                // The node fields are updated regardless. The model parameters are written only
                // when the supply element carries the PressureDropB parameter, and in that case
                // the return twin's parameter is written too.
                if (pp1 != null)
                {
                    pp1.Set(maxPressureDrop - totalPresureDropSupply);
                    pp2.Set(maxPressureDrop - totalPresureDropSupply);
                }
            }
            #endregion
            // группировка элементов по веткам
            Dictionary<ElementId, List<SystemTreeElement>> setsSupply = new Dictionary<ElementId, List<SystemTreeElement>>();
            // Leaves are grouped by parent id so siblings sharing a branch can be balanced
            // together; a leaf whose Parent is null, as in a tree of a single node, throws here.
            foreach (SystemTreeElement supplyTe in leavesSupply.Values)
           
            {
                SystemTreeElement parentforsupply = supplyTe.Parent;
                if (!setsSupply.ContainsKey(parentforsupply.Id))
                {
                    setsSupply.Add(parentforsupply.Id, new List<SystemTreeElement>());
                }
                setsSupply[parentforsupply.Id].Add(supplyTe);
            }
            Dictionary<ElementId, List<SystemTreeElement>> setsReturn = new Dictionary<ElementId, List<SystemTreeElement>>();
            // Same grouping for the return tree, keyed by the return parents' ids, which can
            // differ from the supply parents.
            foreach (SystemTreeElement supplyTe in leavesReturn.Values)
            {
                SystemTreeElement parentforreturn = supplyTe.Parent;
                if (!setsReturn.ContainsKey(parentforreturn.Id))
                {
                    setsReturn.Add(parentforreturn.Id, new List<SystemTreeElement>());
                }
                setsReturn[parentforreturn.Id].Add(supplyTe);
            }

            // балансировка наборов
            foreach (SystemTreeElement supplyTe in leavesSupply.Values)
            {
                // Each supply leaf looks up its own sibling group and the sibling group of its
                // return twin.
                List<SystemTreeElement> setSupply = setsSupply[supplyTe.Parent.Id];
                SystemTreeElement returnTe = leavesReturn[supplyTe.Id];
                List<SystemTreeElement> setReturn = setsReturn[returnTe.Parent.Id];

                // Once BalanceSet marks a group optimized, later leaves of that group are skipped,
                // and so is a leaf whose twin's group was optimized.
                if ((!supplyTe.Optimized)&&(!returnTe.Optimized))
                {
                    // The smaller group is balanced; on a tie the return group is chosen. Example:
                    // a supply group of 3 siblings and a return group of 2 sends the return group
                    // to BalanceSet.
                    if (setSupply.Count < setReturn.Count)
                    {
                        BalanceSet(setSupply);
                    }
                    else
                    {
                        BalanceSet(setReturn);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the smallest B value of a sibling group up to their shared parent: each member's
        /// PressureDropB drops by the minimum, is written to its parameter and marked optimized,
        /// and the parent gets the minimum. Example: members 5 and 3 become 2 and 0, and the parent
        /// gets 3. The group must be non-empty, and all members and the parent need the
        /// PressureDropB parameter, since Set is called without a null check.
        /// </summary>
        private void BalanceSet(List<SystemTreeElement> set)
        {
            // MaxValue as the start value ensures the first member sets the minimum.
            double minPressureDropB = double.MaxValue;
            // The parent comes from the first member; callers build each group from leaves with
            // the same parent id, so it is shared.
            SystemTreeElement parent = set[0].Parent;
            foreach (SystemTreeElement te in set)
            {
                if (te.PressureDropB < minPressureDropB)
                {
                    minPressureDropB = te.PressureDropB;
                }
            }

            foreach (SystemTreeElement te in set)
            {
                Parameter p = te.Element.GetParameter(SystemGlobalParameters.PressureDropB_ParameterName);
                te.PressureDropB = te.PressureDropB - minPressureDropB;
                p.Set(te.PressureDropB);
                te.Optimized = true;
            }

            // The parent is marked balanced but not optimized, and its B value is overwritten
            // rather than added to.
            Parameter parentParameter = parent.Element.GetParameter(SystemGlobalParameters.PressureDropB_ParameterName);
            parent.Balanced = true;
            parent.PressureDropB = minPressureDropB;
            parentParameter.Set(minPressureDropB);
        }

        /// <summary>
        /// Builds both trees from scratch. The lists and leaf dictionaries are replaced and each
        /// tree is walked with BuildTree. Elements without the PressureDropB parameter are then
        /// spliced out and marked balanced, and each remaining balancing element gets the line drop
        /// up to the next balancing element.
        /// </summary>
        public void BuildBalancingTrees(Element eSupply, Element eReturn)
        {
            elementsSupply = new List<SystemTreeElement>();
            elementsReturn = new List<SystemTreeElement>();
            leavesSupply = new Dictionary<ElementId, SystemTreeElement>();
            leavesReturn = new Dictionary<ElementId, SystemTreeElement>();
            List<ElementId> visited = new List<ElementId>();
            teSupply = new SystemTreeElement(eSupply);
            teReturn = new SystemTreeElement(eReturn);
            BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Supply), teSupply, visited, elementsSupply, leavesSupply);
            // One visited list serves both walks. Clearing it between them lets an element in the
            // supply tree also enter the return tree, which the id-based pairing of leaves relies
            // on.
            visited.Clear();
            BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Return), teReturn, visited, elementsReturn, leavesReturn);
            // Splicing runs after both walks so each tree is complete; it works from the element
            // lists, so nodes already spliced still appear in them.
            BuildBalancingTree(elementsSupply);
            BuildBalancingTree(elementsReturn);
            SetLineDropBalanced(elementsSupply, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
            SetLineDropBalanced(elementsReturn, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
        }

        /// <summary>
        /// For each element carrying the PressureDropB parameter, builds its chain against the walk
        /// direction and sums drops with stop on, so TotalLineDrop covers the elements up to, but
        /// not including, the next element with that parameter. Elements without the parameter keep
        /// their previous TotalLineDrop.
        /// </summary>
        public void SetLineDropBalanced(List<SystemTreeElement> elements, TreeWalkDirection direction)
        {
            foreach (SystemTreeElement te in elements)
            {
                if (te.Element.GetParameter(SystemGlobalParameters.PressureDropB_ParameterName) != null)
                {
                    SystemTreeElement lineTreeElement = BuildLine(te.Element, direction);
                    if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                    {
                        // Supply chains take a missing velocity from the parent going down the
                        // chain; return chains take it from the nearest descendant.
                        CalculateSupplyLine(lineTreeElement, true);
                    }
                    else
                    {
                        CalculateReturnLine(lineTreeElement, true);
                    }
                    te.TotalLineDrop = lineTreeElement.TotalLineDrop;
                }
            }
        }

        /// <summary>
        /// Repeats the recursive balance on both trees until a round ends with both returning true,
        /// for at most 10 rounds. A tree returns false when sibling sections end at different
        /// unbalanced elements; each round balances what it can, so a later round may succeed.
        /// </summary>
        public void BalanceSystem()
        {
            bool balanced = false;
            int iteration = 0;
            while (!balanced && iteration < 10)
            {
                balanced = BalanceSystem(teSupply, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
                // The compound &= evaluates its right side, so the return tree is processed even
                // after the supply tree returned false.
                balanced &= BalanceSystem(teReturn, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
                iteration++;
            }
        }

        /// <summary>
        /// Fills a missing velocity and fitting drop for one node of a chain, recurses into the
        /// first child, then sums this node's line drop. Because recursion precedes
        /// UpdateTotalLineDrop, every descendant's PressureDrop is filled before it is summed. Only
        /// Childs[0] is followed.
        /// </summary>
        public void CalculateReturnLine(SystemTreeElement te, bool stop)
        {
            // определение скорости потока
            if (te.Velocity == 0)
            {
                // Velocity is searched downward along first children until a nonzero value or the
                // chain end. Example: node 0, child 0, grandchild 2.1 gives the node 2.1; when
                // recursion reaches the child it finds the same 2.1.
                SystemTreeElement curTreeElement = te;
                while (curTreeElement.Velocity == 0)
                {
                    if (curTreeElement.Childs.Count > 0)
                        curTreeElement = curTreeElement.Childs[0];
                    else
                        break;
                }
                te.Velocity = curTreeElement.Velocity;
            }

            // обновление потерь давления
            if (te.PressureDrop == 0)
            {
                // With _systemTypeEnum still Other, because SetSystemTypeEnumeration has not run
                // or the category matched neither list, no estimate is made and the drop stays 0.
                if (_systemTypeEnum == SystemTypeEnumeration.SystemType.Pipes)
                {
                    UpdatePressureDrop(te);
                }
                else if (_systemTypeEnum == SystemTypeEnumeration.SystemType.Ducts)
                {
                    UpdatePressureDropForDuctFitting(te);
                }
            }
            // определение потребных элементов
            if (te.Childs.Count > 0)
                CalculateReturnLine(te.Childs[0], stop);
            UpdateTotalLineDrop(te, stop);
        }

        /// <summary>
        /// Adds the PressureDrop of descendants along the first-child chain, excluding the node
        /// itself. With stop on, it halts before the first descendant that has the PressureDropB
        /// parameter. Example: node → a(3) → b(5, has the parameter) → c(2) gives 3 with stop and
        /// 10 without.
        /// </summary>
        public void UpdateTotalLineDrop(SystemTreeElement te, bool stop)
        {
            SystemTreeElement child = te;
            double totalLineDrop = 0;
            while (child.Childs.Count > 0)
            {
                child = child.Childs[0];
                // A null Element on a descendant does not end the chain; that node's drop is still
                // added.
                if (stop && child.Element != null && child.Element.GetParameter(SystemGlobalParameters.PressureDropB_ParameterName) != null)
                {
                    break;
                }
                totalLineDrop += child.PressureDrop;
            }
            te.TotalLineDrop = totalLineDrop;
        }

        /// <param name="te"></param>
        public void UpdatePressureDrop(SystemTreeElement te)
        {
            // Estimates a pipe fitting's drop from a loss coefficient zetta and the node's
            // velocity. It returns with nothing changed when either connector is missing, when the
            // element is not a FamilyInstance, or when its MEPModel is not a MechanicalFitting.
            // zetta depends on the part type; a part type not handled below keeps zetta 0, which
            // gives a drop of 0.
            FamilyInstance fi;
            fi = te.Element as FamilyInstance;
            if (te.ConnectorIn == null || te.ConnectorOut == null)
            {
                return;
            }
            else
            if (fi != null)
            {
                // тройник 
                MechanicalFitting mf = (fi.MEPModel as MechanicalFitting);
                PipingSystem ps;
                if (te.ConnectorIn != null)
                {
                    // The piping system, if any, supplies the fluid density below; a system that
                    // is not a PipingSystem gives null and the alternative formula.
                    ps = te.ConnectorIn.MEPSystem as PipingSystem;
                }
                else
                {
                    ps = te.ConnectorOut.MEPSystem as PipingSystem;
                }
                double zetta = 0;

                if (mf != null)
                {
                    if (mf.PartType == PartType.Elbow)
                    {
                        #region Elbow

                        Parameter center = fi.GetParameter(SystemGlobalParameters.CenterRadius_ParameterName);
                        Parameter ND = fi.GetParameter(SystemGlobalParameters.NominalDiameter_ParameterName);
                        if (center != null && ND != null)
                        {
                            // The ratio is nominal diameter over center radius, times 10,
                            // truncated. Example: 0.1 over 0.15 is 0.667, times 10 gives 6, so
                            // zetta is 1. A ratio of exactly 7 meets the first two conditions and
                            // ends with 0.35, because the later assignment wins.
                            int ratio = (int)((ND.AsDouble() / center.AsDouble()) * 10);
                            if (ratio <= 7)
                            {
                                zetta = 1;
                            }

                            if ((ratio >= 7) && (ratio < 15))
                            {
                                zetta = 0.35;
                            }
                            if ((ratio >= 15) && (ratio < 25))
                            {
                                zetta = 0.2;
                            }
                            if (ratio >= 25)
                            {
                                zetta = 0.15;
                            }
                        }
                        else
                        {
                            // Without both parameters a fixed 0.7 is used.
                            zetta = 0.7;
                        }
                        #endregion
                    }

                    if (mf.PartType == PartType.Transition)
                    {
                        double diameterOut = GetDiameter(te.ConnectorOut);
                        double diameterIn = GetDiameter(te.ConnectorIn);
                        // Narrowing, a smaller outflow diameter, gives 0.5; equal or widening
                        // diameters give 1.
                        if (diameterOut < diameterIn)
                        {
                            zetta = 0.5;
                        }
                        else
                        {
                            zetta = 1;
                        }
                    }

                    #region тройник version 2
                    if (mf.PartType == PartType.Tee)
                    {
                        int connectorsIn = 0, connectorsOut = 0;
                        // Angles are radians times 100, truncated, so a connector at π/2 (1.5708)
                        // becomes 157 and one at 0 stays 0; the patterns below compare these
                        // integers exactly.
                        int angleConnectorIn = (int)(te.ConnectorIn.Angle * 100);
                        int angleConnectorOut = (int)(te.ConnectorOut.Angle * 100);
                        Parameter center = fi.GetParameter(SystemGlobalParameters.CenterRadius_ParameterName);
                        Parameter ND = fi.GetParameter(SystemGlobalParameters.NominalDiameter_ParameterName);
                        // Only piping-domain connectors are counted, which tells a fitting with
                        // one In and two Out connectors apart from one with two In and one Out.
                        foreach (Connector mfC in mf.ConnectorManager.Connectors)
                        {
                            if (mfC.Domain == Domain.DomainPiping)
                            {
                                if (mfC.Direction == FlowDirectionType.In)
                                {
                                    connectorsIn++;
                                }
                                if (mfC.Direction == FlowDirectionType.Out)
                                {
                                    connectorsOut++;
                                }
                            }
                        }
                        // With both radius and nominal diameter present four in/out and angle
                        // patterns are recognised; otherwise six patterns with different
                        // coefficients. A tee matching no pattern keeps zetta 0.
                        if (center != null && ND != null)
                        {
                            // 1-
                            if ((connectorsIn == 1) && connectorsOut == 2 && angleConnectorIn == 0 && angleConnectorOut == 157)
                            {
                                //straight
                                zetta = 1.9;
                            }

                            // 2-
                            if ((connectorsIn == 2) && connectorsOut == 1 && angleConnectorIn == 157 && angleConnectorOut == 0)
                            {
                                //in
                                zetta = 0.4;
                            }

                            //3-
                            if ((connectorsIn == 1) && connectorsOut == 2 && angleConnectorIn == 0 && angleConnectorOut == 0)
                            {
                                //out
                                zetta = 0.3;
                            }


                            //4-
                            if ((connectorsIn == 2) && connectorsOut == 1 && angleConnectorIn == 0 && angleConnectorOut == 0)
                            {
                                //opposit
                                zetta = 0.2;
                            }


                        }
                        else
                        {

                            // 1-
                            if ((connectorsIn == 1) && connectorsOut == 2 && angleConnectorIn == 0 && angleConnectorOut == 157)
                            {
                                //straight
                                zetta = 1.3;
                            }

                            // 2-
                            if ((connectorsIn == 2) && connectorsOut == 1 && angleConnectorIn == 157 && angleConnectorOut == 0)
                            {
                                //in
                                zetta = 0.9;
                            }

                            //3-
                            if ((connectorsIn == 1) && connectorsOut == 2 && angleConnectorIn == 0 && angleConnectorOut == 0)
                            {
                                //out
                                zetta = 0.3;
                            }


                            //4-
                            if ((connectorsIn == 2) && connectorsOut == 1 && angleConnectorIn == 0 && angleConnectorOut == 0)
                            {
                                //opposit
                                zetta = 0.6;
                            }

                            // 5-
                            if ((connectorsIn == 2) && connectorsOut == 1 && angleConnectorIn == 0 && angleConnectorOut == 157)
                            {
                                //in
                                zetta = 3;
                            }

                            // 6-
                            if ((connectorsIn == 1) && connectorsOut == 2 && angleConnectorIn == 157 && angleConnectorOut == 0)
                            {
                                //out
                                zetta = 1.5;
                            }


                        }

                    }
                    #endregion
                    // Density comes from the system's fluid density parameter only when a piping
                    // system exists and the parameter stores a double; otherwise it stays 0.
                    Parameter p7 = null;
                    if (ps != null)
                    {
                        p7 = ps.GetParameter(BuiltInParameter.RBS_PIPE_FLUID_DENSITY_PARAM);
                    }
                    double density = 0;
                    if (p7 != null)
                    {
                        if (p7.StorageType == StorageType.Double)
                        {
                            density = p7.AsDouble();

                        }
                    }
                    try
                    {
                        // A failed conversion also leaves density at 0, which makes the density
                        // formula give 0.
                        density = UnitsFromApiConversionExtensionMethods.DUT_KILOGRAMS_PER_CUBIC_METER_FromApi(density);
                    }
                    catch
                    {
                        density = 0;
                    }

                    double p = 0;
                    // Velocity is converted from API units to metres per second before squaring.
                    double vm = UnitsFromApiConversionExtensionMethods.DUT_METERS_PER_SECOND_FromApi(te.Velocity);
                    if (ps != null)
                    {
                        // With a piping system: zetta × v² / 2 × density. Example: zetta 0.5, v 2
                        // m/s and density 1000 kg/m³ give 1000 Pa.
                        p = zetta * Math.Pow(vm, 2) / 2 * density;
                    }
                    else
                    {
                        // Without a piping system density is not used: zetta × v² / (2 × 9.8) ×
                        // 9807. Example: zetta 1 at 2 m/s gives about 2001 Pa.
                        double g = 9.8;
                        p = zetta * Math.Pow(vm, 2) / (2 * g) * 9807;
                    }

                    // The pascal result is converted back to API units before it is stored.
                    te.PressureDrop = UnitsToApiConversionExtensionMethods.DUT_PASCALS_ToApi(p);
                }
            }
        }



        /// <param name="te"></param>
        public void UpdatePressureDropForDuctFitting(SystemTreeElement te)
        {

            // Dispatches duct fittings by part type to the elbow, transition or tee estimate, each
            // wrapped so an exception leaves PressureDrop at its current value. It returns with
            // nothing changed when either connector is missing or the element is not a
            // FamilyInstance with a MechanicalFitting model.
            FamilyInstance fi;
            fi = te.Element as FamilyInstance;
            if (te.ConnectorIn == null || te.ConnectorOut == null)
            {
                return;
            }
            else
            if (fi != null)
            {
                MechanicalFitting mf = (fi.MEPModel as MechanicalFitting);

                if (mf != null)
                {
                    PipingSystem ps;
                    if (te.ConnectorIn != null)
                    {
                        ps = te.ConnectorIn.MEPSystem as PipingSystem;
                    }
                    else
                    {
                        ps = te.ConnectorOut.MEPSystem as PipingSystem;
                    }
                    // g is passed to each estimate and used there as 2 × g in the velocity-head
                    // term.
                    double g = 9.8;

                    if (mf.PartType == PartType.Elbow)
                    {
                        #region Elbow
                        try
                        {
                            CalculatePreasureDropForElbow(te, g);
                        }
                        catch
                        { }
                        #endregion
                    }

                    if (mf.PartType == PartType.Transition)
                    {
                        #region Transition
                        try
                        {
                            CalculatePreasureDropForTransition(te, g);
                        }
                        catch
                        { }
                        #endregion
                    }

                    if (mf.PartType == PartType.Tee)
                    {
                        #region Tee & Cross
                        try
                        {
                            CalculatePreasureDropForTee(mf, te, te.ConnectorIn, te.ConnectorOut, g);
                        }
                        catch
                        { }
                        #endregion
                    }

                }




            }
        }

        private void CalculatePreasureDropForElbow(SystemTreeElement te, double g)
        {
            // Estimates the bend radius from geometry: each connector's Z axis defines a line
            // through its origin, the two lines are made unbound and intersected, and r is the
            // distance from the inflow origin to that point.
            XYZ insC = te.ConnectorIn.CoordinateSystem.BasisZ;
            XYZ outC = te.ConnectorOut.CoordinateSystem.BasisZ;
            if (insC != null && outC != null)
            {
                // Points 5 units out from each origin give each bound line its length; the outflow
                // axis is negated before the offset.
                XYZ p1 = te.ConnectorIn.CoordinateSystem.Origin + 5 * insC;
                XYZ p2 = te.ConnectorOut.CoordinateSystem.Origin + 5 * -outC;
                Line line1 = LineUtils.NewLineBound(p1, te.ConnectorIn.CoordinateSystem.Origin);
                Line line2 = LineUtils.NewLineBound(p2, te.ConnectorOut.CoordinateSystem.Origin);
                line1 = LineUtils.MakeLineUnbound(line1);
                line2 = LineUtils.MakeLineUnbound(line2);
                XYZ intersP = IntersectionUtils.GetLinesIntersectionPoint(line1, line2);
                double r = 0;
                if (intersP != null)
                {
                    r = intersP.DistanceTo(te.ConnectorIn.CoordinateSystem.Origin);
                }
                double diameterIn = GetDiameter(te.ConnectorIn);
                double diameterOut = GetDiameter(te.ConnectorOut);
                // If the lines do not meet, r stays 0 and ratio is 0, so no drop is assigned.
                double ratio = r / diameterOut;
                if (!(ratio > 0))
                {
                    return;
                }
                // zeta = 0.2758 / ratio², scaled by the inflow connector angle relative to π/2.
                // Example: r 0.3 and outflow diameter 0.2 give ratio 1.5 and, at angle π/2, zeta ≈
                // 0.1226; at 5 m/s the drop is ≈ 0.1226 × 25 / 19.6 × 9807 ≈ 1533 Pa.
                double zeta1 = 0.2758 / Math.Pow(ratio, 2);
                double zeta = zeta1 * te.ConnectorIn.Angle / (Math.PI / 2);
                double velocity = UnitsFromApiConversionExtensionMethods.DUT_METERS_PER_SECOND_FromApi(te.Velocity);
                double preasureDrop = (zeta * Math.Pow(velocity, 2) / (2 * g)) * 9807;
                te.PressureDrop = UnitsToApiConversionExtensionMethods.DUT_PASCALS_ToApi(preasureDrop);
            }
        }

        /// <summary>
        /// Estimates a transition's drop from the velocity ratio across it and the taper angle. d1
        /// and d4 are the inflow and outflow diameters and d3 the distance between connector
        /// origins; alpha is atan of half the diameter difference over d3, or π/2 when the
        /// diameters agree within 0.001. Example: d1 0.4, d4 0.2 and d3 0.5 give alpha = atan(0.2)
        /// ≈ 0.197. Connectors at the same origin with different diameters give atan(∞) = π/2.
        /// </summary>
        private void CalculatePreasureDropForTransition(SystemTreeElement te, double g)
        {
            if (te.ConnectorIn != null && te.ConnectorOut != null)
            {
                double d1 = GetDiameter(te.ConnectorIn);
                double d4 = GetDiameter(te.ConnectorOut);
                double alpha = Math.PI / 2;
                double d3 = te.ConnectorIn.Origin.DistanceTo(te.ConnectorOut.Origin);
                double sub = Math.Abs(d1 - d4) / 2;
                if (sub > 0.001)
                {
                    alpha = Math.Atan(sub / d3);
                }
                double zeta = 0;
                double velocity_in = 0;
                double velocity_out = 0;
                // Inflow velocity is the first positive velocity up the parent chain and, if that
                // is below 0.0001, the result of a search through the model from the inflow
                // connector.
                velocity_in = GetVelocityFromNearesParent(te);
                if (velocity_in < 0.0001)
                {
                    velocity_in = GetVelocityFromAnyNearestElementToInConnector(te.ConnectorIn);
                }
                // Outflow velocity is searched depth first in the first child's subtree only; a
                // node without children leaves it 0.
                if (te.Childs != null)
                {
                    if (te.Childs.Count > 0)
                    {
                        velocity_out = GetVelocityFromNearesChild(te.Childs[0]);
                    }
                }

                // If either velocity stays 0, the node's PressureDrop is left as it was.
                if (velocity_in > 0 && velocity_out > 0)
                {
                    double v = velocity_in / velocity_out;
                    if (Math.Abs(alpha - Math.PI / 2) < 0.001)
                    {
                        // The logarithmic form is used only when alpha is π/2 within 0.001.
                        zeta = 0.415 * Math.Log(v) - 0.0099;
                    }
                    else
                    {
                        // Otherwise a polynomial in log10 of the ratio minus a small alpha term.
                        // Example: 4 in and 2 out give v = 2 and log10 ≈ 0.301, so zeta ≈ −0.0526
                        // + 0.2077 − 0.00006 ≈ 0.155.
                        zeta = -0.58038182760732 * Math.Pow(Math.Log10(v), 2) + 0.68996565826337 * Math.Log10(v) - 0.0002862281611 * alpha;
                    }

                    // A ratio within 0.001 of 1 overrides either formula with zeta 1; at a ratio
                    // of exactly 1 the logarithmic form alone would give −0.0099.
                    if (Math.Abs(v - 1) < 0.001)
                    {
                        zeta = 1;
                    }
                    double velocity = UnitsFromApiConversionExtensionMethods.DUT_METERS_PER_SECOND_FromApi(te.Velocity);
                    // The drop uses the transition's own velocity, not the in or out values; 1000
                    // × 9.807 equals the 9807 factor of the other estimates.
                    double pDrop = (zeta * Math.Pow(velocity, 2) / (2 * g)) * 1000 * 9.807;
                    te.PressureDrop = UnitsToApiConversionExtensionMethods.DUT_PASCALS_ToApi(pDrop);
                }
            }
        }

        /// <param name="connector"></param>
        /// <returns></returns>
        private double GetVelocityFromAnyNearestElementToInConnector(Connector connector)
        {
            // Finds a velocity near a connector, first from the owner's pipe velocity parameter
            // and then from its generic velocity parameter. Below 0.001 it tries each connector
            // joined to this one on another element. It follows one whose direction is Out when
            // elementConnectors is empty, or otherwise one whose origin elementConnectors records
            // as OUT for that owner, and recurses from it. The first result above 0.001 is
            // returned; an exception ends the search with the value reached so far.
            double returnValue = 0;
            try
            {
                if (connector.Owner != null)
                {
                    Parameter p5 = connector.Owner.GetParameter(BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
                    if (p5 == null)
                    {
                        p5 = connector.Owner.GetParameter(BuiltInParameter.RBS_VELOCITY);
                    }
                    if (p5 != null)
                    {
                        returnValue = p5.AsDouble();
                    }

                    if (returnValue < 0.001)
                    {
                        if (connector.AllRefs != null)
                        {
                            if (connector.AllRefs.Size > 0)
                            {
                                foreach (Connector connectorForReturn in connector.AllRefs)
                                {
                                    if (connectorForReturn.Owner != null)
                                    {
                                        if (connectorForReturn.Owner.Id.IntegerValue != connector.Owner.Id.IntegerValue)
                                        {
                                            Connector cForTest = null;
                                            if (elementConnectors == null || (elementConnectors != null && elementConnectors.Count == 0))
                                            {
                                                if (connectorForReturn.Direction == FlowDirectionType.Out)
                                                {
                                                    cForTest = connectorForReturn;
                                                }

                                            }
                                            else
                                            {

                                                if ((elementConnectors != null && elementConnectors.Count > 0) && elementConnectors.ContainsKey(connectorForReturn.Owner.Id.IntegerValue) && this.ContainsOrigin(connectorForReturn, elementConnectors[connectorForReturn.Owner.Id.IntegerValue]) && this.GetConnectorsDirection(connectorForReturn, elementConnectors[connectorForReturn.Owner.Id.IntegerValue]) == SystemTypeEnumeration.ConnectorFlowDirection.OUT)
                                                {

                                                    cForTest = connectorForReturn;
                                                }
                                            }
                                            if (cForTest != null)
                                            {
                                                returnValue = GetVelocityFromAnyNearestElementToInConnector(connectorForReturn);
                                                if (returnValue > 0.001)
                                                {
                                                    return returnValue;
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
            { }

            return returnValue;
        }

        /// <summary>
        /// Climbs Parent links from the node itself until a positive velocity is found; returns 0
        /// when no ancestor has one.
        /// </summary>
        private double GetVelocityFromNearesParent(SystemTreeElement te)
        {
            double return_value = 0;
            if (te.Velocity > 0)
            {
                return te.Velocity;
            }
            if (te != null)
            {
                if (te.Parent != null)
                {
                    return_value = GetVelocityFromNearesParent(te.Parent);
                }
            }
            return return_value;

        }

        /// <summary>
        /// Depth-first search over all children in order, the node itself first, returning the
        /// first positive velocity found, or 0 when the subtree has none.
        /// </summary>
        private double GetVelocityFromNearesChild(SystemTreeElement te)
        {
            double return_value = 0;
            if (te.Velocity > 0)
            {
                return te.Velocity;
            }
            if (te != null)
            {
                if (te.Childs != null)
                {
                    if (te.Childs.Count > 0)
                    {
                        foreach (SystemTreeElement se in te.Childs)
                        {
                            return_value = GetVelocityFromNearesChild(se);
                            if (return_value > 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return return_value;
        }

        /// <summary>
        /// Duct tee estimate with a single coefficient: zeta is 1 when the fitting has one In and
        /// two Out connectors, or two In and one Out, counting piping and HVAC domains; any other
        /// mix gives zeta 0 and a drop of 0. Example: zeta 1 at 4 m/s gives 16 / 19.6 × 9807 ≈ 8006
        /// Pa.
        /// </summary>
        private void CalculatePreasureDropForTee(MechanicalFitting mf, SystemTreeElement te, Connector inC, Connector outC, double g)
        {
            int connectorsIn = 0, connectorsOut = 0;
            int angleConnectorIn = (int)(te.ConnectorIn.Angle * 100);
            int angleConnectorOut = (int)(te.ConnectorOut.Angle * 100);

            foreach (Connector mfC in mf.ConnectorManager.Connectors)
            {
                if ((mfC.Domain == Domain.DomainPiping || mfC.Domain == Domain.DomainHvac))
                {
                    if (mfC.Direction == FlowDirectionType.In)
                    {
                        connectorsIn++;
                    }
                    if (mfC.Direction == FlowDirectionType.Out)
                    {
                        connectorsOut++;
                    }
                }
            }
            double zeta = 0;
            if ((connectorsIn == 1) && connectorsOut == 2) 
            {
                zeta = 1;
            }
            if ((connectorsIn == 2) && connectorsOut == 1) 
            {
                zeta = 1;
            }
            // Velocity is converted to metres per second and the result from pascals to API units,
            // as in the other estimates.
            double velocity = UnitsFromApiConversionExtensionMethods.DUT_METERS_PER_SECOND_FromApi(te.Velocity);
            double preasureDrop = (zeta * Math.Pow(velocity, 2) / (2 * g)) * 9807;
            te.PressureDrop = UnitsToApiConversionExtensionMethods.DUT_PASCALS_ToApi(preasureDrop);
        }

        /// <summary>
        /// Raised by the connector-based BuildSystemTree for each candidate node before any other
        /// check, with the node as sender. Setting Cancel keeps that node and everything beyond it
        /// out of the tree, and since the element is not added to the visited list, it can be
        /// offered again from another connection.
        /// </summary>
        public event CancelEventHandler ElementValidationHandler;
        #endregion


        #region privates methods



        /// <summary>
        /// Balances one tree level recursively from the root. Unbalanced children are balanced
        /// first, and only if all succeed are this node's children compared. Each child's total is
        /// its own drop, its line drop and the section drop to the next unbalanced element,
        /// including the way back up the twin tree. The largest total sets the target, and each
        /// unbalanced child gets PressureDropB = largest − its total. Example: totals 12, 9 and 15
        /// give 3, 6 and 0.
        /// </summary>
        private bool BalanceSystem(SystemTreeElement tree, TreeWalkDirection direction)
        {
            bool result = true;
            // All is true for an empty list, so a node without children returns true here.
            if (tree.Childs.All(c => c.Balanced))
                return true;
            // обходим все потребляющие ветви
            foreach (SystemTreeElement child in tree.Childs)
            {
                // сбалансированную ветвь пропускаем, остальные обходим
                if (child.Balanced)
                    continue;
                result &= BalanceSystem(child, direction);
            }

            // A failed branch stops this level before anything is written, so the next round of
            // BalanceSystem retries it.
            if (!result)
                return result;

            // если потребляющих ветвей нет, то сбалансировать элементы и на этом закончить
            if (tree.Childs.Count < 2)
            {
                // A single child has nothing to balance against: it is marked balanced, as are the
                // leaf entries with its id, and no PressureDropB is written.
                foreach (SystemTreeElement child in tree.Childs)
                {
                    child.Balanced = true;
                    this.SetLeavesBalanced(child);
                }
                return true;
            }

            // нахождение максимального давления системы
            double maxPreasureDrop = 0;
            // oldId holds where the first child's section ended; if another child's section ends
            // at a different element, the sections are not comparable yet and the level reports
            // false without writing anything.
            ElementId oldId = null;
            foreach (SystemTreeElement child in tree.Childs)
            {
                var v = GetSectionPressureDrop(child, direction);
                double preasure = child.PressureDrop + child.TotalLineDrop + v.sectionDrop;
                if (oldId == null)
                    oldId = v.lastId;
                else
                if (oldId != v.lastId)
                    return false;

                // Children already balanced still count toward the maximum, though only unbalanced
                // ones are written below.
                if (preasure > maxPreasureDrop)
                    maxPreasureDrop = preasure;
            }

            // сбалансировать элементы системы
            foreach (SystemTreeElement child in tree.Childs)
            {
                if (child.Balanced)
                    continue;
                var v = GetSectionPressureDrop(child, direction);
                double preasure = child.PressureDrop + child.TotalLineDrop + v.sectionDrop;
                // Every unbalanced child must have the PressureDropB parameter, as Set is called
                // without a null check.
                Parameter p = child.Element.GetParameter(SystemGlobalParameters.PressureDropB_ParameterName);
                p.Set(maxPreasureDrop - preasure);
                child.PressureDropB = maxPreasureDrop - preasure;
                child.Balanced = true;
                this.SetLeavesBalanced(child);
            }
            return true;
        }

        /// <summary>
        /// Marks the nodes with this id in both leaf dictionaries, so GetSectionPressureDrop sees
        /// the same balanced state whichever tree it climbs; ids not present are ignored.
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
        /// Result pair of a section walk: the id where summation stopped and the drop collected up
        /// to there.
        /// </summary>
        private class GetSectionResult
        {
            public ElementId lastId;
            public double sectionDrop;

            public GetSectionResult(ElementId lastId, double sectionDrop)
            {
                this.lastId = lastId;
                this.sectionDrop = sectionDrop;
            }
        }

        /// <summary>
        /// Sums the drops from a node to the next unbalanced element. It goes down the first-child
        /// chain adding TotalLineDrop, stopping at the first unbalanced node and adding
        /// TotalPressureDrop for balanced ones. At the chain end it switches to the twin leaf in
        /// the other tree and climbs its parents the same way. If nothing is unbalanced, the id
        /// returned is the other tree's topmost node. The start node itself contributes nothing
        /// from its own tree.
        /// </summary>
        private GetSectionResult GetSectionPressureDrop(SystemTreeElement e, TreeWalkDirection direction)
        {
            SystemTreeElement child = e;
            double sectionDrop = 0; // возвращаемый результат

            while (child.Childs.Count > 0)
            {
                child = child.Childs[0];
                sectionDrop += child.TotalLineDrop;
                if (!child.Balanced)
                {
                    return new GetSectionResult(child.Id, sectionDrop);
                }
                sectionDrop += child.TotalPressureDrop;
            }

            // сложение потерь обратной линии у потребителей и у ветвей
            if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                child = leavesReturn[child.Id];
            else
                child = leavesSupply[child.Id];
            // The twin leaf must exist in the opposite dictionary; its line drop is added before
            // climbing, and the climb starts at its parent.
            sectionDrop += child.TotalLineDrop;
            child = child.Parent;
            SystemTreeElement outChild = child;

            while (child != null)
            {
                sectionDrop += child.TotalLineDrop;
                if (!child.Balanced)
                {
                    return new GetSectionResult(child.Id, sectionDrop);
                }
                sectionDrop += child.TotalPressureDrop;
                outChild = child;
                child = child.Parent;
            }

            // Reached only when every ancestor was balanced; outChild is then the topmost node
            // reached.
            return new GetSectionResult(outChild.Id, sectionDrop);
        }

       
        /// <summary>
        /// Removes elements without the PressureDropB parameter from the tree when they sit between
        /// a parent and children: the node is detached and its children are attached to its parent.
        /// Such elements with no parent or no children stay in place. Every element without the
        /// parameter is marked balanced, so the balancing treats it as done.
        /// </summary>
        private void BuildBalancingTree(List<SystemTreeElement> elements)
        {
            foreach (SystemTreeElement te in elements)
            {
                Parameter p = te.Element.GetParameter(SystemGlobalParameters.PressureDropB_ParameterName);
                if (p == null)
                {
                    if (te.Parent != null && te.Childs.Count != 0)
                    {
                        te.Parent.RemoveChild(te);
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
        /// Recursive walk for the balancing trees. An element is accepted unless already visited,
        /// its classification is non-empty and lacks the direction text, or it has no connector
        /// manager. Connectors whose direction is the walk's outflow are followed into joined
        /// connectors whose direction is the walk's inflow. Accepted children are attached and the
        /// parent leaves the leaf dictionary.
        /// </summary>
        private bool BuildTree(TreeWalkDirection d, SystemTreeElement e, List<ElementId> visited, List<SystemTreeElement> elements, Dictionary<ElementId, SystemTreeElement> leaves)
        {
            if (visited.Contains(e.Id))
                return false;

            Parameter p = e.Element.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);

            if (p != null)
            {
                string sysClassification = p.AsString();
                // A missing parameter or empty classification passes; only a non-empty one lacking
                // the direction text rejects the element.
                if (!String.IsNullOrEmpty(sysClassification) && sysClassification.IndexOf(d.GetDirection()) < 0)
                    return false;
            }

            ConnectorManager cm = null;
            // The element is marked visited before the connector manager is checked, so an element
            // with neither kind of manager is rejected once and not retried.
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve curve = (MEPCurve)e.Element;
                cm = curve.ConnectorManager;
            }
            if (e.Element is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)e.Element;
                // A FamilyInstance's connectors come from its MEPModel; element types other than
                // MEPCurve and FamilyInstance leave cm null.
                cm = fi.MEPModel.ConnectorManager;
            }
            if (cm == null)
                return false;

            // Fills e.PressureDrop from parameters or connectors before the node is listed.
            GetElementsPreasureDrop(d, e, cm);

            elements.Add(e);

            // Every accepted element starts as a leaf; the Remove below drops it when a child is
            // accepted, and removing an id already removed does nothing.
            leaves.Add(e.Id, e);

            foreach (Connector c in cm.Connectors)
            {
                if (c.ConnectorType != ConnectorType.Curve)
                {
                    // Only piping-domain connectors are followed here, so duct connections end
                    // this walk.
                    if ((c.Domain == Domain.DomainPiping)&&(c.Direction == d.GetFlowOut()))
                    {
                        foreach (Connector localC in c.AllRefs)
                        {
                            if (localC.ConnectorType != ConnectorType.Curve)
                            {
                                if (localC.Direction == d.GetFlowIn())
                                {
                                    SystemTreeElement child = new SystemTreeElement(localC.Owner);
                                    if (BuildTree(d, child, visited, elements, leaves))
                                    {

                                        e.AddChild(child);

                                        leaves.Remove(e.Id);
                                    }
                                }
                            }

                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Starts a connector-based walk from the connector's owner.
        /// </summary>
        public SystemTreeElement BuildLineTree(Connector conectorToGoFrom, bool SelectOnlyInModel = false)
        {
            Element eSystem = conectorToGoFrom.Owner;
            return BuildLineTree(eSystem, conectorToGoFrom, SelectOnlyInModel);
        }

        /// <summary>
        /// Per-element record, keyed by element integer id, of each connector origin and whether
        /// the walk entered through it (OUT) or left through it (IN). BuildLine and the velocity
        /// search trace flow using these entries. It is never cleared here; a second
        /// BuildLineTree on the same start element replaces that element's entry.
        /// </summary>
        public Dictionary<int, Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection>> elementConnectors = new Dictionary<int, Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection>>();
        /// <summary>
        /// Set from the start element's category by SetSystemTypeEnumeration; it selects the pipe
        /// or duct estimate in CalculateSupplyLine and CalculateReturnLine and, while Other, turns
        /// both estimates off.
        /// </summary>
        private SystemTypeEnumeration.SystemType _systemTypeEnum = SystemTypeEnumeration.SystemType.Other;
        public bool calculatePreasuseDrop = true;
        public bool calculateFittingsPreasureDrop = true;


        /// <summary>
        /// Connector-based walk: no flow directions are read; instead each element records which of
        /// its connector origins the walk entered through (OUT) and its other origins (IN). The
        /// start element's record is reset first, then BuildSystemTree walks from the given
        /// connector, and line drops are filled unless only selecting or in design-point mode.
        /// </summary>
        public SystemTreeElement BuildLineTree(Element eSystem, Connector conectorToGoFrom, bool SelectOnlyInModel = false, bool DesingPointMode=false)
        {
            SetSystemTypeEnumeration(eSystem);

            List<ElementId> visited = new List<ElementId>();
            Dictionary<ElementId, SystemTreeElement> leavesV = new Dictionary<ElementId, SystemTreeElement>();
            SystemTreeElement returnTe = new SystemTreeElement(eSystem);
            List<SystemTreeElement> elementsV = new List<SystemTreeElement>();

            elementConnectors[eSystem.Id.IntegerValue] = new Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection>();
            // The start connector is recorded as the entry point, so BuildLine later leaves this
            // element only through its other connectors; for a start element that is not a
            // MEPCurve no other origins are recorded.
            elementConnectors[eSystem.Id.IntegerValue].Add(conectorToGoFrom.Origin, SystemTypeEnumeration.ConnectorFlowDirection.OUT);

            #region MEPEelements
            if (eSystem is MEPCurve)
            {
                MEPCurve mepC = eSystem as MEPCurve;
                if (mepC != null)
                {
                    ConnectorManager cManager2 = mepC.ConnectorManager;
                    if (cManager2 != null)
                    {
                        foreach (Connector c in cManager2.Connectors)
                        {
                            // Connectors within 0.001 of the start origin count as the start
                            // itself.
                            if (c.Origin.DistanceTo(conectorToGoFrom.Origin) > 0.001)
                            {
                                if (elementConnectors.ContainsKey(eSystem.Id.IntegerValue))
                                {
                                    if (!elementConnectors[eSystem.Id.IntegerValue].ContainsKey(c.Origin))
                                    {
                                        elementConnectors[eSystem.Id.IntegerValue].Add(c.Origin, SystemTypeEnumeration.ConnectorFlowDirection.IN);
                                    }
                                }
                            }
                        }
                    }

                }
            }
            #endregion

            // firstConnector true makes the walk on the start element follow taps along its body
            // and then only the start connector.
            BuildSystemTree(conectorToGoFrom, returnTe, visited, elementsV, leavesV, true);

            // SetLineDrop without a direction relies on the connector record this walk has just
            // filled.
            if (SelectOnlyInModel == false && DesingPointMode == false)
                SetLineDrop(elementsV);
            return returnTe;
        }

        /// <summary>
        /// Connector-based recursive walk. An element is rejected when the validation handler
        /// cancels it, when it was visited, when it has no system classification parameter, or when
        /// it has no connector manager. On first arrival the incoming connector is recorded as OUT
        /// for its owner and the owner's other origins as IN. For a MEPCurve with more than two
        /// connectors, tap origins are numbered by distance along the curve so children can carry
        /// their position.
        /// </summary>
        private bool BuildSystemTree(Connector connectorToGoFrom, SystemTreeElement e, List<ElementId> visited, List<SystemTreeElement> elements, Dictionary<ElementId, SystemTreeElement> leaves, bool firstConnector)
        {
           
            if (ElementValidationHandler != null)
            {
                CancelEventArgs args = new CancelEventArgs(false);
                ElementValidationHandler(e, args);
                if (args.Cancel == true)
                    return false;
            }
            // проверка, нет ли элемента в дереве
            if (visited.Contains(e.Id))
            {
                return false;
            }

            Parameter p = e.Element.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
           // Only the presence of the parameter is checked here; its text is not filtered.
           if (p == null)
            {
                   return false;
            }

               
            ConnectorManager cm = null;
            // элемент проверен добавляем в посещенные
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve curve = (MEPCurve)e.Element;
                cm = curve.ConnectorManager;
            }
            if (e.Element is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)e.Element;
                cm = fi.MEPModel.ConnectorManager;
            }
            if (cm == null)
            {
                return false;
            }


            // An element already recorded, such as the start element set up by BuildLineTree,
            // keeps its existing record.
            if (elementConnectors.ContainsKey(connectorToGoFrom.Owner.Id.IntegerValue) == false)
            {
                if (cm != null)
                {
                    elementConnectors.Add(connectorToGoFrom.Owner.Id.IntegerValue, new Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection>());
                    elementConnectors[connectorToGoFrom.Owner.Id.IntegerValue].Add(connectorToGoFrom.Origin, SystemTypeEnumeration.ConnectorFlowDirection.OUT);
                    foreach (Connector c in cm.Connectors)
                    {
                        if (c.Origin.DistanceTo(connectorToGoFrom.Origin) > 0.001)
                        {
                            if (elementConnectors.ContainsKey(connectorToGoFrom.Owner.Id.IntegerValue))
                            {
                                if (!elementConnectors[connectorToGoFrom.Owner.Id.IntegerValue].ContainsKey(c.Origin))
                                {
                                    elementConnectors[connectorToGoFrom.Owner.Id.IntegerValue].Add(c.Origin, SystemTypeEnumeration.ConnectorFlowDirection.IN);
                                }
                            }
                        }
                    }
                }
            }


            #region Гидравлическое сопротивление элемента
            // Only the PressureDrop_ParameterName parameter is read here, not the built-in ones
            // GetElementsPreasureDrop uses.
            Parameter p1 = e.Element.GetParameter(SystemGlobalParameters.PressureDrop_ParameterName);

            if (p1 != null)
            {
                e.PressureDrop = p1.AsDouble();
            }
            #endregion

            elements.Add(e);

            leaves.Add(e.Id, e);

            #region Скорость
            Dictionary<int, List<XYZ>> orderedOrigins = null;
            if (e.Element is MEPCurve)
            {
                if (cm != null)
                {
                    // Tap ordering applies only to MEPCurves with more than two connectors; any
                    // exception leaves orderedOrigins null, and children then get no order
                    // information.
                    if (cm.Connectors.Size > 2)
                    {
                        try
                        {

                            MEPCurve mepCurve = (MEPCurve)e.Element;
                            Curve curveC = (mepCurve.Location as LocationCurve).Curve;
                            double l = curveC.Length;

                            Dictionary<XYZ, double> distanceToOrigin = new Dictionary<XYZ, double>();

                            XYZ currentOrigin = connectorToGoFrom.Origin;
                            // On the start element distances are measured from the opposite end:
                            // the connector whose distance from the start origin is at least the
                            // curve length minus 0.0001 becomes the reference. Example: on a pipe
                            // 10 units long, the connector 10 from the start is chosen.
                            if (firstConnector == true)
                            {
                                foreach (Connector c in cm.Connectors)
                                {
                                    if (l - c.Origin.DistanceTo(connectorToGoFrom.Origin) < 0.0001)
                                    {
                                        currentOrigin = c.Origin;
                                    }
                                }
                            }

                            foreach (Connector c in cm.Connectors)
                            {
                                // Each connector is projected perpendicularly onto the curve,
                                // taken as a Line; only projections more than 0.001 from the
                                // reference and less than the length away are kept, which excludes
                                // the reference end and the far end.
                                XYZ projP = ProjectionUtils.GetPointProjectedPerpendicular(curveC as Line, c.Origin);
                                if (projP.DistanceTo(currentOrigin) > 0.001 && projP.DistanceTo(currentOrigin) < l)
                                {
                                    distanceToOrigin.Add(c.Origin, projP.DistanceTo(currentOrigin));
                                }
                            }

                            if (distanceToOrigin != null)
                            {
                                if (distanceToOrigin.Count > 0)
                                {
                                    // Origins are sorted by distance and grouped: origins whose
                                    // distances agree within 0.0001 share a position, and
                                    // positions count up from 1. Example: distances 2.0, 2.0 and
                                    // 5.5 give position 1 with two origins and position 2 with
                                    // one.
                                    var distanceToOriginOrdered = distanceToOrigin.OrderBy(k => k.Value).ToDictionary(k => k.Key, kv => kv.Value);
                                    orderedOrigins = new Dictionary<int, List<XYZ>>();
                                    List<XYZ> alreadyInserted = new List<XYZ>();
                                    int positionV = 1;
                                    foreach (KeyValuePair<XYZ, double> kvv in distanceToOriginOrdered)
                                    {
                                        if (CheckIfIsInserted(kvv.Key, alreadyInserted) == false)
                                        {
                                            List<XYZ> currentOrddered = new List<XYZ>();

                                            currentOrddered.Add(kvv.Key);
                                            alreadyInserted.Add(kvv.Key);

                                            foreach (KeyValuePair<XYZ, double> kv in distanceToOriginOrdered)
                                            {
                                                if (CheckIfIsInserted(kv.Key, currentOrddered) == false)
                                                {
                                                    if (CheckIfIsInserted(kv.Key, alreadyInserted) == false)
                                                    {
                                                        if (Math.Abs(kvv.Value - kv.Value) < 0.0001)
                                                        {
                                                            currentOrddered.Add(kv.Key);
                                                            alreadyInserted.Add(kv.Key);

                                                        }
                                                    }
                                                }
                                            }

                                            orderedOrigins.Add(positionV, currentOrddered);
                                            positionV++;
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
            #endregion


            #region MEPEelements
            // Taps along the start element: each connector between 0.001 and the curve length from
            // the start origin is followed into its joined connectors. For a start element that is
            // not a MEPCurve l stays 0, so nothing qualifies here.
            if (firstConnector==true)
            {
                double l = 0;
                if (e.Element is MEPCurve)
                {
                    MEPCurve mepCurve = e.Element as MEPCurve;
                    LocationCurve lc = (mepCurve.Location as LocationCurve);
                    l = lc.Curve.Length;
                }
                if (cm != null)
                {
                    foreach (Connector c in cm.Connectors)
                    {
                        if (firstConnector == true)
                        {
                            if (c.Origin.DistanceTo(connectorToGoFrom.Origin) > 0.001)
                            {
                                if (c.Origin.DistanceTo(connectorToGoFrom.Origin) < l)
                                {
                                    if (c.ConnectorType != ConnectorType.Curve)
                                    {
                                        if (c.Domain == Domain.DomainHvac || c.Domain == Domain.DomainPiping)
                                        {
                                            foreach (Connector localC in c.AllRefs)
                                            {
                                                if (localC.ConnectorType != ConnectorType.Curve)
                                                {
                                                    SystemTreeElement child = new SystemTreeElement(localC.Owner);
                                                    if (BuildSystemTree(localC, child, visited, elements, leaves, false))
                                                    {
                                                        if (orderedOrigins != null)
                                                        {
                                                            // Children reached through a numbered tap get its
                                                            // position; the parent stops being a leaf once any
                                                            // child is accepted.
                                                            SetAdditionalInfoForTreeElement(c, ref child, orderedOrigins);
                                                        }
                                                        e.AddChild(child);
                                                        leaves.Remove(e.Id);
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
            }
            #endregion

            #region InnerWalking
            // Connector walk. On the start element only the connector at the start origin is
            // followed and the loop ends after it; on other elements every non-curve piping or
            // HVAC connector is followed, including the one entered through, whose owner is
            // already visited and so returns false.
            if (cm != null)
            {
                foreach (Connector c in cm.Connectors)
                {
                    if (firstConnector == true)
                    {
                        if (c.Origin.DistanceTo(connectorToGoFrom.Origin) > 0.001)
                        {
                            continue;
                        }
                    }
                    if (c.ConnectorType != ConnectorType.Curve)
                    {
                        if (c.Domain == Domain.DomainHvac || c.Domain == Domain.DomainPiping)
                        {
                            foreach (Connector localC in c.AllRefs)
                            {
                                if (localC.ConnectorType != ConnectorType.Curve)
                                {
                                    SystemTreeElement child = new SystemTreeElement(localC.Owner);
                                    if (BuildSystemTree(localC, child, visited, elements, leaves, false))
                                    {
                                        if (orderedOrigins != null)
                                        {
                                            SetAdditionalInfoForTreeElement(c, ref child, orderedOrigins);
                                        }
                                        e.AddChild(child);
                                        leaves.Remove(e.Id);
                                    }
                                }
                            }
                            // The break runs after the first connector that passed the domain
                            // check, which on the start element is the start connector.
                            if (firstConnector == true)
                            {
                                break;
                            }
                        }

                    }
                }
            }
            #endregion


            return true;
        }

        /// <summary>
        /// Marks a child as directly connected and gives it the position whose origin lies within
        /// 0.001 of connector c; if several positions match, the last in iteration order wins, and
        /// no match leaves the child unchanged. Exceptions are swallowed.
        /// </summary>
        public void SetAdditionalInfoForTreeElement(Connector c, ref SystemTreeElement child, Dictionary<int, List<XYZ>> orderedOrigins)
        {
            try
            {
                foreach (KeyValuePair<int, List<XYZ>> kv in orderedOrigins)
                {
                    if (kv.Value != null)
                    {
                        foreach (XYZ p in kv.Value)
                        {
                            if (p.DistanceTo(c.Origin) < 0.001)
                            {
                                child.directConnectionToPipe = true;
                                child.orderNumber = kv.Key;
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
        /// Direction-less line drop for a connector-based tree: each element's chain follows the
        /// connector record and is summed as a supply line with stop off. Elements whose chain got
        /// neither connector keep their previous TotalLineDrop.
        /// </summary>
        public void SetLineDrop(List<SystemTreeElement> elements)
        {
            foreach (SystemTreeElement te in elements)
            {
                SystemTreeElement lineTreeElement = BuildLine(te.Element);
                if (lineTreeElement.ConnectorIn != null || lineTreeElement.ConnectorOut != null)
                {
                    CalculateSupplyLine(lineTreeElement, false);
                    te.TotalLineDrop = lineTreeElement.TotalLineDrop;
                }
            }
        }
        /// <summary>
        /// Membership is decided by equal GetHashCode values of the points, not by a distance
        /// tolerance; the loop runs through the whole list even after a match.
        /// </summary>
        private bool CheckIfIsInserted(XYZ origin, List<XYZ> alreadyInserted)
        {
            bool returnValue = false;
            foreach (XYZ p in alreadyInserted)
            {
                if (p.GetHashCode() == origin.GetHashCode())
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }



        /// <summary>
        /// Builds a chain from an element using elementConnectors; the root is returned even when
        /// the walk rejected it, in which case it has no connectors or children.
        /// </summary>
        public SystemTreeElement BuildLine(Element eSystem)
        {
            List<ElementId> visited = new List<ElementId>();
            SystemTreeElement systemTreeE = new SystemTreeElement(eSystem);
            BuildLine(systemTreeE, visited);

            return systemTreeE;
           
        }
     
        /// <summary>
        /// Connector-record walk. An element is rejected if visited, if it has no record in
        /// elementConnectors, or if its classification string is null. Its pressure drop and
        /// velocity are read from parameters. For each of its connectors recorded as IN it takes
        /// that connector as ConnectorIn, and each joined element whose record marks the joining
        /// origin as OUT is built as a child with that connector as ConnectorOut. The chain thus
        /// follows the original walk outward from the element.
        /// </summary>
        private bool BuildLine(SystemTreeElement e, List<ElementId> visited)
        {
            // проверка, нет ли элемента в дереве
            if (visited.Contains(e.Id))
            {
                return false;
            }

            // Elements the BuildLineTree walk never recorded end the chain.
            if (elementConnectors.ContainsKey(e.Id.IntegerValue) == false)
            {
                return false;
            }

            string sysClassification = e.Element.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM).AsString();
            if (sysClassification == null)
            {
                return false;
            }

           
            ConnectorManager cm = null;
            // элемент проверен добавляем в посещенные
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve curve = (MEPCurve)e.Element;
                cm = curve.ConnectorManager;
            }
            if (e.Element is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)e.Element;
                cm = fi.MEPModel.ConnectorManager;
            }
            if (cm == null)
                return false;

            Parameter p = e.Element.GetParameter(SystemGlobalParameters.PressureDrop_ParameterName);
            if (p != null)
            {
                e.PressureDrop = p.AsDouble();
            }

            //Velocity
            p = e.Element.GetParameter(BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
            if (p == null)
            {
                p = e.Element.GetParameter(BuiltInParameter.RBS_VELOCITY);
            }
            if (p != null)
            {
                // The pipe velocity parameter is preferred; elements without it fall back to the
                // generic velocity parameter.
                e.Velocity = p.AsDouble();
            }
            //Velocity

            foreach (Connector c in cm.Connectors)
            {
                if (c.ConnectorType != ConnectorType.Curve)
                {
                        // Only connectors whose origin is in the element's own record are
                        // considered; the lookup tolerance is 0.0001.
                        if (ContainsOrigin(c, elementConnectors[c.Owner.Id.IntegerValue]))
                        {
                            if (c.Domain == Domain.DomainHvac || c.Domain == Domain.DomainPiping)
                            {
                                if (GetConnectorsDirection(c, elementConnectors[c.Owner.Id.IntegerValue]) == SystemTypeEnumeration.ConnectorFlowDirection.IN)
                                {
                                    if (GetConnectorsDirection(c, elementConnectors[c.Owner.Id.IntegerValue]) == SystemTypeEnumeration.ConnectorFlowDirection.IN)
                                    {
                                        e.ConnectorIn = c;
                                    }
                                    else
                                    {
                                        e.ConnectorOut = c;
                                    }
                                    foreach (Connector localC in c.AllRefs)
                                    {
                                        if (localC.ConnectorType != ConnectorType.Curve)
                                        {
                                            if (elementConnectors.ContainsKey(localC.Owner.Id.IntegerValue))
                                            {
                                                if (ContainsOrigin(localC, elementConnectors[localC.Owner.Id.IntegerValue]))
                                                {
                                                    if ((localC.Domain == Domain.DomainHvac || localC.Domain == Domain.DomainPiping))
                                                    {
                                                        // Only a neighbour whose recorded entry point is at
                                                        // this joint is followed, which keeps the chain in
                                                        // the direction the tree was walked.
                                                        if (GetConnectorsDirection(localC, elementConnectors[localC.Owner.Id.IntegerValue]) == SystemTypeEnumeration.ConnectorFlowDirection.OUT)
                                                        {
                                                            SystemTreeElement child = new SystemTreeElement(localC.Owner);
                                                            if (GetConnectorsDirection(localC, elementConnectors[localC.Owner.Id.IntegerValue]) == SystemTypeEnumeration.ConnectorFlowDirection.OUT)
                                                            {
                                                                child.ConnectorOut = localC;
                                                            }
                                                            else
                                                            {
                                                                child.ConnectorIn = localC;
                                                            }
                                                            if (child.ConnectorOut != null)
                                                            {
                                                                if (this.BuildLine(child, visited))
                                                                {
                                                                    e.AddChild(child);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (child.ConnectorIn != null)
                                                                {
                                                                    if (BuildLine(child, visited))
                                                                    {
                                                                        e.AddChild(child);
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
                            }
                        }
                }
            }
            return true;
        }

        /// <summary>
        /// True when GetConnectorsDirection finds any recorded origin for the connector.
        /// </summary>
        private bool ContainsOrigin(Connector c, Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection> cElementConnectors)
        {
            SystemTypeEnumeration.ConnectorFlowDirection returnValue = GetConnectorsDirection(c, cElementConnectors);
            if (returnValue == SystemTypeEnumeration.ConnectorFlowDirection.NONE)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Returns the direction of the first recorded origin within 0.0001 of the connector, or
        /// NONE when none matches; dictionary order decides if two recorded origins are that close.
        /// </summary>
        private SystemTypeEnumeration.ConnectorFlowDirection GetConnectorsDirection(Connector c, Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection> cElementConnectors)
        {
            foreach (KeyValuePair<XYZ, SystemTypeEnumeration.ConnectorFlowDirection> kv in cElementConnectors)
            {
                if (kv.Key.DistanceTo(c.Origin) < 0.0001)
                {
                    return kv.Value;

                }
            }
            return SystemTypeEnumeration.ConnectorFlowDirection.NONE;
        }

        /// <summary>
        /// Supply-side counterpart of CalculateReturnLine. A node without velocity takes its
        /// parent's, and since the parent is processed first, a value at the chain root passes down
        /// to every node lacking its own. Drops are then estimated, the first child is recursed
        /// into, and the line drop is summed.
        /// </summary>
        public void CalculateSupplyLine(SystemTreeElement te, bool stop)
        {
            // определение скорости потока
            if (te.Velocity == 0)
            {
                if (te.Parent != null)
                {
                    te.Velocity = te.Parent.Velocity;
                }
            }

            // обновление потерь давления
            if (te.PressureDrop == 0)
            {
                if (_systemTypeEnum == SystemTypeEnumeration.SystemType.Pipes)
                {
                    UpdatePressureDrop(te);
                }
                else if (_systemTypeEnum == SystemTypeEnumeration.SystemType.Ducts)
                {
                    UpdatePressureDropForDuctFitting(te);
                }
            }
            // определение потребных элементов
            if (te.Childs.Count > 0)
                CalculateSupplyLine(te.Childs[0], stop);
            UpdateTotalLineDrop(te, stop);
        }

        /// <summary>
        /// Chooses ducts or pipes from the start element's category; a category in neither list
        /// leaves the previous value in place, and an exception, such as from a null Category, sets
        /// Other.
        /// </summary>
        private void SetSystemTypeEnumeration(Element eSystem)
        {
            try
            {
                if (eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctCurves || eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_FlexDuctCurves || eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlaceHolderDucts)
                {

                    _systemTypeEnum = SystemTypeEnumeration.SystemType.Ducts;
                }
                else if (eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves || eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_FlexPipeCurves || eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlaceHolderPipes)
                {

                    _systemTypeEnum = SystemTypeEnumeration.SystemType.Pipes;
                }
            }
            catch
            {
                _systemTypeEnum = SystemTypeEnumeration.SystemType.Other;
            }
        }

        /// <summary>
        /// Sets e.PressureDrop. It looks up the pipe pressure-drop parameter, then the generic one.
        /// For the first category set the parameter is discarded; for the second set the drop is
        /// taken from the first non-curve connector whose direction is the walk's inflow. A
        /// remaining parameter then overwrites the connector value. Elements matching neither rule
        /// and without a parameter keep their current drop.
        /// </summary>
        private static void GetElementsPreasureDrop(TreeWalkDirection d, SystemTreeElement e, ConnectorManager cm)
        {
            Parameter p = null;
            try
            {
                p = e.Element.GetParameter(BuiltInParameter.RBS_PIPE_PRESSUREDROP_PARAM);

                if (p == null)
                {
                    p = e.Element.GetParameter(BuiltInParameter.RBS_PRESSURE_DROP);
                }
            }
            catch
            {
                p = null;
            }

            HashSet<int> idIntegers = new HashSet<int>();
            idIntegers.Add(-2008049);
            idIntegers.Add(-2008010);
            idIntegers.Add(-2008126);
            idIntegers.Add(-2008128);
            if (e.Element != null)
            {
                if (e.Element.Category != null)
                {
                    if (e.Element.Category.Id != null)
                    {
                        // Elements in these categories do not take their drop from the
                        // pressure-drop parameter.
                        if (idIntegers.Contains(e.Element.Category.Id.IntegerValue))
                        {
                            p = null;
                        }
                    }
                }
            }

            // Second category set, checked separately from the first.
            HashSet<int> idIntegersCategories = new HashSet<int>();
            idIntegersCategories.Add(-2008013);
            idIntegersCategories.Add(-2001140);
            idIntegersCategories.Add(-2008016);
            idIntegersCategories.Add(-2008055);
            idIntegersCategories.Add(-2001160);
            idIntegersCategories.Add(-2008099);


            try
            {
                if (e.Element != null)
                {
                    if (e.Element.Category != null)
                    {
                        if (e.Element.Category.Id != null)
                        {
                            // For elements in these categories the drop is read from the inflow
                            // connector, unless the pressure-drop parameter assigns it afterwards.
                            if (idIntegersCategories.Contains(e.Element.Category.Id.IntegerValue))
                            {
                                // The connector loop stops at the first match; without a matching
                                // connector the drop stays unchanged.
                                foreach (Connector c1 in cm.Connectors)
                                {
                                    if (c1 != null)
                                    {
                                        if (c1.ConnectorType != ConnectorType.Curve)
                                        {
                                            if (c1.Direction == d.GetFlowIn())
                                            {
                                                e.PressureDrop = c1.PressureDrop;
                                                break;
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




            // A pressure-drop parameter, when present and not cleared above, overrides the
            // connector value.
            if (p != null)
            {
                // AsDouble reads the stored value, so the drop is kept in API units as in the
                // fitting estimates.
                e.PressureDrop = p.AsDouble();
            }

        }

        /// <summary>
        /// Round connectors give twice the radius, rectangular and oval ones an equivalent
        /// diameter; any other shape or a null connector gives 0.
        /// </summary>
        public double GetDiameter(Connector c)
        {
            if (c != null)
            {
                if (c.Shape == ConnectorProfileType.Round)
                {
                    return c.Radius * 2;
                }
                if (c.Shape == ConnectorProfileType.Rectangular)
                {
                    double r = 0;
                    GetEquivalentDiameterRec(c.Width, c.Height, ref r);
                    return r;
                }
                if (c.Shape == ConnectorProfileType.Oval)
                {
                    double r = 0;
                    GetEquivalentDiameterOval(c.Width, c.Height, ref r);
                    return r;
                }
            }
            return 0;
        }





        /// <summary>
        /// Calculates the equivalent diameter for a simple rectangular air duct.
        /// </summary>
        /// <param name="w">Width</param>
        /// <param name="h"> height</param>
        /// <param name="eqD">Equivalent diameter</param>
        public static void GetEquivalentDiameterRec(double w, double h, ref double eqD)
        {
            try
            {
                // Applied to the raw values passed, with no unit conversion: 1.3 × (w·h)^0.625 /
                // (w+h)^0.25. Example: w 0.5 and h 0.3 give 1.3 × 0.3055 / 0.9457 ≈ 0.42.
                eqD = 1.3 * (Math.Pow(w * h, 0.625) / Math.Pow(w + h, 0.25));
            }
            catch
            {
                eqD = 0;
            }
        }

        /// <summary>
        /// Calculates the equivalent diameter for a simple oval air duct.
        /// </summary>
        /// <param name="w"></param>
        /// <param name="h"></param>
        /// <param name="eqD"></param>
        public static void GetEquivalentDiameterOval(double w, double h, ref double eqD)
        {
            try
            {
                // p is the ellipse perimeter approximation 2π·√(((w/2)² + (h/2)²)/2) and s the
                // ellipse area π·w·h/4; eqD = 1.55 · s^0.625 / p^0.2. Example: w 0.4 and h 0.2
                // give p ≈ 0.993, s ≈ 0.0628 and eqD ≈ 0.275.
                double p = 2 * Math.PI * Math.Pow(0.5 * (Math.Pow(w / 2, 2) + Math.Pow(h / 2, 2)), 0.5);
                double s = Math.PI * w * h / 4;
                eqD = 1.55 * Math.Pow(s, 0.625) / Math.Pow(p, 0.2);
            }
            catch
            {
                eqD = 0;
            }
        }


        /// <summary>
        /// Pre-order collection: a node's element comes before its children's; nodes without an
        /// element are skipped, but their children are still visited.
        /// </summary>
        public void CollectElements(List<ElementInfoCS> elements, SystemTreeElement e)
        {
            if (e.Element != null)
            {
                elements.Add(new ElementInfoCS(e.Element, true));
            }
            foreach (SystemTreeElement child in e.Childs)
                CollectElements(elements, child);
        }

        /// <summary>
        /// Direction-aware walk from an element. The start element's classification turns the
        /// classification filter on or off, BuildSystemTree then follows flow directions, and line
        /// drops are summed against the walk direction for each element unless only selecting or in
        /// design-point mode. Nothing here writes to elementConnectors.
        /// </summary>
        public SystemTreeElement BuildLineTree(Element eSystem, TreeWalkDirection.Direction direction, bool SelectOnlyInModel, bool DesignPointMode=false)
        {
            List<ElementId> visited = new List<ElementId>();
            Dictionary<ElementId, SystemTreeElement> leavesV = new Dictionary<ElementId, SystemTreeElement>();
            SystemTreeElement returnTe = new SystemTreeElement(eSystem);
            List<SystemTreeElement> elementsV = new List<SystemTreeElement>();
            Parameter p = eSystem.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
            SetSystemTypeEnumeration(eSystem);
            bool checkSystemClasification = false;

            if (p != null)
            {
                // Filtering by classification is turned on only when the start element's
                // classification names supply or return; an empty classification leaves it off.
                if (!String.IsNullOrEmpty(p.AsString()) && (p.AsString().IndexOf(SystemGlobalParameters.returnDirection) >= 0 || p.AsString().IndexOf(SystemGlobalParameters.supplyDirection) >= 0))
                {
                    checkSystemClasification = true;
                }
            }

            BuildSystemTree(new TreeWalkDirection(direction), returnTe, visited, elementsV, leavesV, checkSystemClasification);

            if (SelectOnlyInModel == false && DesignPointMode == false)
                SetLineDrop(elementsV, new TreeWalkDirection(direction));
            return returnTe;
        }

        /// <summary>
        /// Direction-aware recursive walk like BuildTree, but it follows both HVAC and piping
        /// connectors, rejects elements without a classification parameter, and applies the
        /// classification filter only when asked; with the filter on, an empty classification is
        /// rejected too.
        /// </summary>
        private bool BuildSystemTree(TreeWalkDirection d, SystemTreeElement e, List<ElementId> visited, List<SystemTreeElement> elements, Dictionary<ElementId, SystemTreeElement> leaves, bool checkSystemClasification)
        {
            //проверка, нет ли элемента в дереве
            if (visited.Contains(e.Id))
            {
                return false;
            }


            Parameter p = e.Element.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
            if (p == null)
            {
                return false;
            }

            string sysClassification = p.AsString();
            if (checkSystemClasification == true)
            {
                if (String.IsNullOrEmpty(sysClassification) || (String.IsNullOrEmpty(sysClassification) == false && sysClassification.IndexOf(d.GetDirection()) < 0))
                {
                    return false;
                }
            }

            ConnectorManager cm = null;
            // элемент проверен добавляем в посещенные
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve curve = (MEPCurve)e.Element;
                cm = curve.ConnectorManager;
            }
            if (e.Element is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)e.Element;
                cm = fi.MEPModel.ConnectorManager;
            }
            if (cm == null)
                return false;

            // Drops are read before the node is listed, so later line summation finds them filled.
            GetElementsPreasureDrop(d, e, cm);

            elements.Add(e);

            leaves.Add(e.Id, e);

            foreach (Connector c in cm.Connectors)
            {
                if (c.ConnectorType != ConnectorType.Curve)
                {
                    if ((c.Domain == Domain.DomainHvac || c.Domain == Domain.DomainPiping) && c.Direction == d.GetFlowOut())
                    {
                        foreach (Connector localC in c.AllRefs)
                        {
                            if (localC.ConnectorType != ConnectorType.Curve)
                            {
                                if (localC.Direction == d.GetFlowIn())
                                {
                                    SystemTreeElement child = new SystemTreeElement(localC.Owner);
                                    if (BuildSystemTree(d, child, visited, elements, leaves, checkSystemClasification))
                                    {

                                        e.AddChild(child);

                                        leaves.Remove(e.Id);
                                    }
                                }
                            }

                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// For each element, builds its chain against the walk direction and sums it to the end
        /// with stop off, using the supply or return rule for a missing velocity. Elements whose
        /// chain got no connector keep their TotalLineDrop.
        /// </summary>
        public void SetLineDrop(List<SystemTreeElement> elements, TreeWalkDirection direction)
        {
            foreach (SystemTreeElement te in elements)
            {
                SystemTreeElement lineTreeElement = BuildLine(te.Element, direction);
                if (lineTreeElement.ConnectorIn != null || lineTreeElement.ConnectorOut != null)
                {
                    if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                    {
                        CalculateSupplyLine(lineTreeElement, false);
                    }
                    else
                    {
                        CalculateReturnLine(lineTreeElement, false);
                    }
                    te.TotalLineDrop = lineTreeElement.TotalLineDrop;
                }
            }
        }

        /// <summary>
        /// Direction-based chain, independent of elementConnectors.
        /// </summary>
        public SystemTreeElement BuildLine(Element eSystem, TreeWalkDirection direction)
        {
            List<ElementId> visited = new List<ElementId>();
            SystemTreeElement systemTreeE = new SystemTreeElement(eSystem);

            BuildLine(systemTreeE, visited, direction);

            return systemTreeE;
        }
        /// <summary>
        /// Walks from an element against the direction BuildSystemTree uses: it follows its
        /// connectors with the walk's inflow direction into joined connectors with the outflow
        /// direction. A non-empty classification lacking the direction text rejects an element; an
        /// empty one passes. On the supply side the node records the connector as ConnectorIn and
        /// the child the joined one as ConnectorOut; on the return side the roles swap.
        /// </summary>
        private bool BuildLine(SystemTreeElement e, List<ElementId> visited, TreeWalkDirection direction)
        {
            // проверка, нет ли элемента в дереве
            if (visited.Contains(e.Id))
            {
                return false;
            }

            Parameter p = e.Element.GetParameter(BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
            if (p == null)
            {
                return false;
            }

            string sysClassification = p.AsString();
            if ((String.IsNullOrEmpty(sysClassification) == false) && (sysClassification.IndexOf(direction.GetDirection()) < 0))
            {
                return false;
            }


            ConnectorManager cm = null;
            // элемент проверен добавляем в посещенные
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve curve = (MEPCurve)e.Element;
                cm = curve.ConnectorManager;
            }
            if (e.Element is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)e.Element;
                cm = fi.MEPModel.ConnectorManager;
            }
            if (cm == null)
                return false;

            // The drop uses the same rules as BuildTree and BuildSystemTree.
            GetElementsPreasureDrop(direction, e, cm);

            //Velocity
            p = e.Element.GetParameter(BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
            if (p == null)
            {
                p = e.Element.GetParameter(BuiltInParameter.RBS_VELOCITY);
            }
            if (p != null)
            {
                // The pipe velocity parameter is preferred, with the generic velocity parameter as
                // fallback; without either the node's velocity is left for CalculateSupplyLine or
                // CalculateReturnLine to fill.
                e.Velocity = p.AsDouble();
            }
            //Velocity

            foreach (Connector c in cm.Connectors)
            {
                if (c.ConnectorType != ConnectorType.Curve)
                {
                    if ((c.Domain == Domain.DomainHvac || c.Domain == Domain.DomainPiping) && c.Direction == direction.GetFlowIn())
                    {
                        if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                        {
                            e.ConnectorIn = c;
                        }
                        else
                        {
                            e.ConnectorOut = c;
                        }

                        foreach (Connector localC in c.AllRefs)
                        {
                            if (localC.ConnectorType != ConnectorType.Curve)
                            {
                                if ((localC.Domain == Domain.DomainHvac || localC.Domain == Domain.DomainPiping) && localC.Direction == direction.GetFlowOut())
                                {
                                    SystemTreeElement child = new SystemTreeElement(localC.Owner);
                                    if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                                    {
                                        child.ConnectorOut = localC;
                                    }
                                    else
                                    {
                                        child.ConnectorIn = localC;
                                    }
                                    if (BuildLine(child, visited, direction))
                                    {
                                        e.AddChild(child);
                                    }
                                }
                            }

                        }
                    }
                }
            }

            return true;
        }
        #endregion

    }
}
