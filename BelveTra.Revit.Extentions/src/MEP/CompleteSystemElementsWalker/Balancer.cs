/*
 * Builds supply and return trees of piping elements by walking Revit connectors in the flow
 * direction, then works out pressure drops per node and writes an extra balancing drop into each
 * element's "Pressure Drop B" parameter. BuildBalancingTrees must run first: it fills the two
 * roots, the element lists and the leaf maps that BalanceSystem, BalanceSystem2 and the section
 * walk read. Terminal elements are paired across the two trees by element Id, and lookups into the
 * other tree's leaf map throw if the Id is missing there. Line losses come from BuildLine, which
 * walks upstream against the flow, and from CalculateSupplyLine or CalculateReturnLine, which fill
 * fitting drops from loss coefficients and sum them along the first-child chain.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    public class Balancer
    {
        /// <summary>
        /// Root of the supply tree, created in BuildBalancingTrees; null until that call.
        /// </summary>
        BalancingSystemTreeElement teSupply;
        /// <summary>
        /// Root of the return tree, built in the same call by a separate walk, so an element may
        /// sit in both trees.
        /// </summary>
        BalancingSystemTreeElement teReturn;

        public BalancingSystemTreeElement GetBalanceTreeReturn()
        {
            return teReturn;
        }
        public BalancingSystemTreeElement GetBalanceTreeSuply()
        {
            return teSupply;
        }
        #region другие системы
        /// <summary>
        /// Balances leaf by leaf: each supply leaf and the return leaf with the same Id form one
        /// loop, every loop is raised to the largest loop loss, and then part of each extra drop is
        /// moved up to the parent of the smaller section. BuildBalancingTrees must have run, and
        /// every supply leaf needs a parent and a matching return leaf, or the lookups throw.
        /// </summary>
        public void BalanceSystem2()
        {
            // подготовка
            // проставить величины для падения в трубопроводах
            List<BalancingSystemTreeElement> supplyEElements = new List<BalancingSystemTreeElement>();
            List<BalancingSystemTreeElement> returnEElements = new List<BalancingSystemTreeElement>();
            supplyEElements.AddRange(leavesSupply.Values);
            // Sums the whole upstream line, with no stop at Pressure Drop B nodes. For leaves
            // whose line root found a connector, this replaces the stopped sums that
            // BuildBalancingTrees stored.
            SetLineDrop(supplyEElements, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
            returnEElements.AddRange(leavesReturn.Values);
            SetLineDrop(returnEElements, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
            // найти максимальное падение
            double MaxPressureDrop = 0;
            foreach (BalancingSystemTreeElement eSupply in leavesSupply.Values)
            {
                BalancingSystemTreeElement eReturn = leavesReturn[eSupply.Id];
                // Loop loss is the supply leaf's own drop plus the upstream supply and return line
                // sums; the return leaf's own PressureDrop is not added.
                double pdr = eSupply.PressureDrop + eSupply.TotalLineDrop + eReturn.TotalLineDrop;
                if (pdr > MaxPressureDrop)
                {
                    MaxPressureDrop = pdr;
                }
            }
            // выставить разницу падений для всех узлов обвязки
            foreach (BalancingSystemTreeElement eSupply in leavesSupply.Values)
            {
                BalancingSystemTreeElement eReturn = leavesReturn[eSupply.Id];
                Parameter parSupplyPDB = eSupply.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
                Parameter parReturnPDB = eReturn.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
                double pdr = eSupply.PressureDrop + eSupply.TotalLineDrop + eReturn.TotalLineDrop;
                // Each loop is raised to the worst one: for loop losses 10, 14 and 20 the maximum
                // is 20, and the extra drops are 10, 6 and 0. Both nodes of a pair get the same
                // value.
                eSupply.PressureDropB = MaxPressureDrop - pdr;
                eReturn.PressureDropB = MaxPressureDrop - pdr;
                eSupply.Balanced = true;
                eReturn.Balanced = true;
                // Optimized is cleared so that the section pass below starts fresh; BalanceSet
                // sets it again for every member it shifts.
                eSupply.Optimized = false;
                eReturn.Optimized = false;
                // The return parameter is written only when the supply element has the parameter.
                if (parSupplyPDB !=null)
                {
                    parSupplyPDB.Set(MaxPressureDrop - pdr);
                    parReturnPDB.Set(MaxPressureDrop - pdr);
                }
            }
            // рассортировать участок подающей линии по участкам
            // если только одна линия на участке, то сбалансировать на месте
            // если несколько на участке - то сбалансировать на предыдущем участке
            Dictionary<ElementId, List<BalancingSystemTreeElement>> supplySections = new Dictionary<ElementId, List<BalancingSystemTreeElement>>();
            foreach (BalancingSystemTreeElement eSupply in leavesSupply.Values)
            {
                BalancingSystemTreeElement eParent = eSupply.Parent;
                if (!supplySections.ContainsKey(eParent.Id))
                {
                    supplySections.Add(eParent.Id, new List<BalancingSystemTreeElement>());
                }
                supplySections[eParent.Id].Add(eSupply);
            }
            Dictionary<ElementId, List<BalancingSystemTreeElement>> returnSections = new Dictionary<ElementId, List<BalancingSystemTreeElement>>();
            foreach (BalancingSystemTreeElement eReturn in leavesReturn.Values)
            {
                BalancingSystemTreeElement eParent = eReturn.Parent;
                if (!returnSections.ContainsKey(eParent.Id))
                {
                    returnSections.Add(eParent.Id, new List<BalancingSystemTreeElement>());
                }
                returnSections[eParent.Id].Add(eReturn);
            }

            foreach (BalancingSystemTreeElement eSupply in leavesSupply.Values)
            {
                List<BalancingSystemTreeElement> sectionSupply = supplySections[eSupply.Parent.Id];

                BalancingSystemTreeElement eReturn = leavesReturn[eSupply.Id];
                List<BalancingSystemTreeElement> sectionReturn = returnSections[eReturn.Parent.Id];

                // A pair is skipped once its supply or return node has been shifted by an earlier
                // BalanceSet, so no section is shifted twice.
                if (eSupply.Optimized == false && eReturn.Optimized == false)
                {
                    // The smaller section is shifted, and on a tie the return section is used;
                    // with 2 supply and 3 return members the supply section is chosen.
                    if (sectionSupply.Count < sectionReturn.Count)
                    {
                        BalanceSet(sectionSupply);
                    }
                    else
                    {
                        BalanceSet(sectionReturn);
                    }
                }
            }
        }
        /// <summary>
        /// Moves the smallest extra drop in a set to the shared parent and leaves each member only
        /// the remainder. For example, 300, 500 and 800 become 0, 200 and 500, and the parent gets
        /// 300. The set must not be empty, and the parent must carry the parameter; a member
        /// without it keeps the remainder in memory only.
        /// </summary>
        void BalanceSet(List<BalancingSystemTreeElement> set)
        {
            double minPDR = double.MaxValue;
            // All members are taken to share set[0]'s parent, which holds for the sections grouped
            // by parent Id in BalanceSystem2.
            BalancingSystemTreeElement parent = set[0].Parent;
            foreach (BalancingSystemTreeElement e in set)
            {
                if (e.PressureDropB < minPDR)
                {
                    minPDR = e.PressureDropB;
                }
            }
            foreach (BalancingSystemTreeElement e in set)
            {
                Parameter par = e.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
                e.PressureDropB = e.PressureDropB - minPDR;
                if (par != null)
                {
                    par.Set(e.PressureDropB);
                }
                e.Optimized = true;
            }
            Parameter parParent = parent.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
            parent.Balanced = true;
            parent.PressureDropB = minPDR;
            parParent.Set(minPDR);
        }
        #endregion
        #region строим дерево балансировки
        /// <summary>
        /// Builds one tree with the plumbing walk, which accepts any element that has a system
        /// type, stores the full upstream line sum on each node and returns the root. The class
        /// fields are not touched.
        /// </summary>
        public BalancingSystemTreeElement BuildLineTree(Element eSystem, TreeWalkDirection.Direction direction)
        {
            // Construct Tree System
            List<ElementId> visitedElements = new List<ElementId>();
            Dictionary<ElementId, BalancingSystemTreeElement> lines = new Dictionary<ElementId, BalancingSystemTreeElement>();
            BalancingSystemTreeElement te = new BalancingSystemTreeElement(eSystem);
            List<BalancingSystemTreeElement> elements = new List<BalancingSystemTreeElement>();
            BuildTreePlumbing(new TreeWalkDirection(direction), te, visitedElements, elements, lines);
            SetLineDrop(elements, new TreeWalkDirection(direction));
            return te;
        }
        /// <summary>
        /// Entry point for node-by-node balancing: resets the shared lists and leaf maps, walks
        /// both trees, splices out nodes that cannot be balanced and stores stopped line sums.
        /// Calling it again discards the previous trees.
        /// </summary>
        public void BuildBalancingTrees(Element eSupply, Element eReturn)
        {
            elementsSupply = new List<BalancingSystemTreeElement>();
            elementsReturn = new List<BalancingSystemTreeElement>();
            leavesSupply = new Dictionary<ElementId, BalancingSystemTreeElement>();
            leavesReturn = new Dictionary<ElementId, BalancingSystemTreeElement>();
            // Construct Tree Supply
            List<ElementId> visitedElements = new List<ElementId>();

            teSupply = new BalancingSystemTreeElement(eSupply);
            teReturn = new BalancingSystemTreeElement(eReturn);

            BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Supply), teSupply, visitedElements, elementsSupply, leavesSupply);
            // The list is cleared between the walks so that elements reached by the supply walk
            // can be visited again by the return walk; this is what lets terminals show up as
            // leaves in both maps.
            visitedElements.Clear();
            BuildTree(new TreeWalkDirection(TreeWalkDirection.Direction.Return), teReturn, visitedElements, elementsReturn, leavesReturn);

            // Elements without Pressure Drop B are marked Balanced here, so BalanceSystem passes
            // over them.
            BuildBalancingTree(elementsSupply);
            BuildBalancingTree(elementsReturn);

            SetLineDropBalanced(elementsSupply, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
            SetLineDropBalanced(elementsReturn, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
        }
        /// <summary>
        /// Only elements that carry Pressure Drop B are handled. For each one it walks upstream and
        /// stores the sum of drops up to, but not including, the next element that also carries the
        /// parameter. Other elements keep their earlier TotalLineDrop.
        /// </summary>
        public void SetLineDropBalanced(List<BalancingSystemTreeElement> elements, TreeWalkDirection direction)
        {
            foreach (BalancingSystemTreeElement e in elements)
            {
                Parameter parPressDropB = e.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
                if (parPressDropB != null)
                {
                    BalancingSystemTreeElement te = BuildLine(e.Element, direction);
                    if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                    {
                        CalculateSupplyLine(te, true);
                    }
                    else
                    {
                        CalculateReturnLine(te, true);
                    }
                    e.TotalLineDrop = te.TotalLineDrop;
                }
            }
        }

        /// <summary>
        /// Works for every element and sums the whole first-child chain upstream. The sum is stored
        /// only when the line root found a flow-in piping connector, because BuildLine sets just
        /// that one connector on a root.
        /// </summary>
        public void SetLineDrop(List<BalancingSystemTreeElement> elements, TreeWalkDirection direction)
        {
            foreach (BalancingSystemTreeElement e in elements)
            {
                BalancingSystemTreeElement te = BuildLine(e.Element, direction);
                if(te.ConnectorIn !=null || te.ConnectorOut != null)
                {
                    if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                    {
                        CalculateSupplyLine(te, false);
                    }
                    else
                    {
                        CalculateReturnLine(te, false);
                    }
                    e.TotalLineDrop = te.TotalLineDrop;
                }                
            }
        }
        /// <summary>
        /// Runs both tree passes, up to 10 times. A pass returns false when a node's children close
        /// their loops at different nodes. The loop ends on the first round where both trees report
        /// true, or after 10 rounds with no error if still unbalanced. The &amp;= still runs the
        /// return pass when the supply pass failed.
        /// </summary>
        public void BalanceSystem()
        {
            bool balanced = false;
            int times = 0;
            while (!balanced && times < 10)
            {
                balanced = BalanceSystem(teSupply, new TreeWalkDirection(TreeWalkDirection.Direction.Supply));
                balanced &= BalanceSystem(teReturn, new TreeWalkDirection(TreeWalkDirection.Direction.Return));
                times++;
            }
        }

        /// <summary>
        /// Balances depth first. A node is levelled only after all its children have been levelled;
        /// already balanced children are passed over.
        /// </summary>
        Boolean BalanceSystem(BalancingSystemTreeElement tree, TreeWalkDirection direction)
        {
            bool balance = true;
            // A leaf has no children, so All is true and it counts as balanced.
            if (tree.Childs.All(c => c.Balanced))
            {
                return true;
            }
            foreach (BalancingSystemTreeElement te in tree.Childs)
            {
                // сбалансированную ветвь пропускаем, остальные обходим
                if (te.Balanced)
                {
                    continue;
                }
                balance &= BalanceSystem(te, direction);
            }
            if (!balance)
            {
                return balance;
            }
            // выравниваем!
            if (tree.Childs.Count < 2)
            {
                // A lone child has nothing to be compared with, so it is marked Balanced without
                // any Pressure Drop B being written.
                foreach (var child in tree.Childs)
                {
                    child.Balanced = true;
                    // найти линии отвод-подача
                    SetLeavesBalanced(child);
                }
                return true;
            }

            // The first loop finds each child's loop loss, already balanced children included, and
            // the maximum; for losses 12 and 20, maxp is 20.
            double maxp = 0;
            ElementId sectionId = null;
            foreach (BalancingSystemTreeElement te in tree.Childs)
            {
                GetSectionResult r = GetSectionPressureDrop(te, direction);
                double cp = te.PressureDrop + te.TotalLineDrop + r.sectionDrop;
                if (sectionId == null)
                {
                    sectionId = r.lastId;
                }
                else
                {
                    // балансируем разные участки
                    if (sectionId != r.lastId)
                    {
                        // Children whose loops stop at different unbalanced nodes can't be
                        // compared yet. Returning before the write loop leaves every child of this
                        // node untouched in this pass.
                        return false;
                    }
                }
                if (cp > maxp)
                {
                    maxp = cp;
                }
            }
            foreach (BalancingSystemTreeElement te in tree.Childs)
            {
                if (te.Balanced)
                {
                    continue;
                }
                GetSectionResult r = GetSectionPressureDrop(te, direction);
                double cp = te.PressureDrop + te.TotalLineDrop + r.sectionDrop;
                Parameter par = te.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
                // Every unbalanced child must have "Pressure Drop B", or par is null and Set throws.
                par.Set(maxp - cp);
                // With maxp 20, a child at 12 gets 8 and a child at 20 gets 0. Balanced children
                // keep their value, but they still counted toward maxp.
                te.PressureDropB = maxp - cp;
                te.Balanced = true;
                // найти линии отвод-подача
                SetLeavesBalanced(te);
            }
            return true;
        }
        /// <summary>
        /// Result of the section walk: the Id of the node where it stopped (the first unbalanced
        /// node, or the root of the other tree) and the drop summed up to that point.
        /// </summary>
        class GetSectionResult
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
        /// Marks the leaf with the same Id as balanced in both maps, so the other tree's pass skips
        /// it too. Nodes that are not leaves match nothing.
        /// </summary>
        void SetLeavesBalanced(BalancingSystemTreeElement e)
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
        /// Sums the losses around the rest of child e's loop: down this tree's first-child chain to
        /// a leaf, across to the leaf with the same Id in the other tree, then up that tree's
        /// parents. The walk stops at the first unbalanced node, whose TotalLineDrop is counted but
        /// whose TotalPressureDrop is not. The caller adds e's own values.
        /// </summary>
        GetSectionResult GetSectionPressureDrop(BalancingSystemTreeElement e, TreeWalkDirection direction)
        {
            BalancingSystemTreeElement end = e;
            double PressDrop = 0;

            // прибавляем Total и Line вверх
            while (end.Childs.Count > 0)
            {
                end = end.Childs[0];
                PressDrop += end.TotalLineDrop;
                if (end.Balanced == false)
                {
                    return new GetSectionResult(end.Id, PressDrop);
                }
                PressDrop += end.TotalPressureDrop;
            }
            // найти линии отвод-подача
            if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
            {
                // The leaf must exist in the other map or the lookup throws. The opposite leaf
                // adds only its TotalLineDrop.
                end = leavesReturn[end.Id];
            }
            else
            {
                end = leavesSupply[end.Id];
            }
            PressDrop += end.TotalLineDrop;

            // прибавляем Total и Line вниз
            end = end.Parent;
            BalancingSystemTreeElement lastEnd = end;
            while (end != null)
            {
                PressDrop += end.TotalLineDrop;
                if (end.Balanced == false)
                {
                    return new GetSectionResult(end.Id, PressDrop);
                }
                PressDrop += end.TotalPressureDrop;
                lastEnd = end;
                end = end.Parent;
            }

            // When every node up to the other tree's root is balanced, the root's Id is returned.
            return new GetSectionResult(lastEnd.Id, PressDrop);
        }
        #endregion
        #region удаляем из дерева исключаемые элементы
        /// <summary>
        /// Marks elements without Pressure Drop B as Balanced. Inner ones, which have a parent and
        /// children, are also cut out, and their children are hung on the parent, so BalanceSystem
        /// compares those children directly under it. Roots and leaves stay in place. It iterates
        /// the flat list, so editing the tree does not disturb the loop.
        /// </summary>
        void BuildBalancingTree(List<BalancingSystemTreeElement> elements)
        {
            // удаляем из списка все элементы, которые не подходят для балансировки
            foreach (BalancingSystemTreeElement e in elements)
            {
                Parameter parPressDrop = e.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName);
                if (parPressDrop == null)
                {
                    // удаляем, выходим
                    if (e.Parent != null && e.Childs.Count > 0)
                    {
                        e.Parent.RemoveChild(e);
                        foreach (BalancingSystemTreeElement child in e.Childs)
                        {
                            e.Parent.AddChild(child);
                        }

                    }
                    e.Balanced = true;
                }
            }
        }
        #endregion
        #region строим дерево системы
        /// <summary>
        /// Depth-first walk in the flow direction: from each non-logical piping connector of the
        /// walk's flow-out type to every linked non-logical connector of the flow-in type. It
        /// returns false for an element already visited, for one whose non-empty system type name
        /// lacks the direction text, or for one without a connector manager. Only accepted elements
        /// become children.
        /// </summary>
        bool BuildTree(TreeWalkDirection d, BalancingSystemTreeElement e, List<ElementId> visited, List<BalancingSystemTreeElement> elements, Dictionary<ElementId, BalancingSystemTreeElement> leaves)
        {
            if (visited.Contains(e.Id))
            {
                return false;
            }
            Parameter parSystemType = e.Element.GetParameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM);
            if (parSystemType != null)
            {
                string name = parSystemType.AsString();
                // A rejected system type returns before the element is marked visited, so the
                // element is tested again if another path reaches it.
                if (!string.IsNullOrEmpty(name) && name.IndexOf(d.GetDirection()) < 0)
                {
                    return false;
                }
            }

            ConnectorManager cManager = null;
            // Marking the element visited before recursing stops cycles and keeps leaves.Add from
            // meeting a duplicate Id.
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve mEPCurve = (MEPCurve)e.Element;
                cManager = mEPCurve.ConnectorManager;
            }

            // если это фитинг, то конектор менеджер от MEPModel
            if (e.Element is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)e.Element;
                cManager = fi.MEPModel.ConnectorManager;
            }
            // нет конектор менеджера - выходим
            if (cManager == null)
            {
                return false;
            }
            Parameter parPressDrop = e.Element.GetParameter(BalancingGlobalParameters.PressureDrop_ParameterName);
            if (parPressDrop != null)
            {
                e.PressureDrop = parPressDrop.AsDouble();
            }
            elements.Add(e);
            // Every accepted element starts as a leaf and is removed once it gains a child, so at
            // the end the map holds the walk's end points.
            leaves.Add(e.Id, e);
            foreach (Connector c in cManager.Connectors)
            {
                // если этот конектор для системы не учитываем
                if (c.ConnectorType != ConnectorType.Logical && c.Domain == Domain.DomainPiping && c.Direction == d.GetFlowOut())
                {
                    foreach (Connector cr in c.AllRefs)
                    {
                        // если конектор не для системы, значит ему не нужно
                        if (cr.ConnectorType != ConnectorType.Logical && cr.Direction == d.GetFlowIn())
                        {
                            BalancingSystemTreeElement newe = new BalancingSystemTreeElement(cr.Owner);
                            // проверяем есть ли дальше что то для системы
                            // если есть - подвешиваем
                            if (BuildTree(d, newe, visited, elements, leaves))
                            {
                                e.AddChild(newe);
                                leaves.Remove(e.Id);
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Same walk as BuildTree except for the system filter: an element with no system type
        /// parameter is rejected, and any system type name is accepted.
        /// </summary>
        bool BuildTreePlumbing(TreeWalkDirection d, BalancingSystemTreeElement e, List<ElementId> visited, List<BalancingSystemTreeElement> elements, Dictionary<ElementId, BalancingSystemTreeElement> leaves)
        {
            if (visited.Contains(e.Id))
            {
                return false;
            }
            Parameter parSystemType = e.Element.GetParameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM);
            if (parSystemType == null)
            {
                return false;
            }

            ConnectorManager cManager = null;
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve mEPCurve = (MEPCurve)e.Element;
                cManager = mEPCurve.ConnectorManager;
            }

            // если это фитинг, то конектор менеджер от MEPModel
            if (e.Element is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)e.Element;
                cManager = fi.MEPModel.ConnectorManager;
            }
            // нет конектор менеджера - выходим
            if (cManager == null)
            {
                return false;
            }
            Parameter parPressDrop = e.Element.GetParameter(BalancingGlobalParameters.PressureDrop_ParameterName);
            if (parPressDrop != null)
            {
                e.PressureDrop = parPressDrop.AsDouble();
            }
            elements.Add(e);
            leaves.Add(e.Id, e);
            foreach (Connector c in cManager.Connectors)
            {
                // если этот конектор для системы не учитываем
                if (c.ConnectorType != ConnectorType.Logical && c.Domain == Domain.DomainPiping && c.Direction == d.GetFlowOut())
                {
                    foreach (Connector cr in c.AllRefs)
                    {
                        // если конектор не для системы, значит ему не нужно
                        if (cr.ConnectorType != ConnectorType.Logical && cr.Direction == d.GetFlowIn())
                        {
                            BalancingSystemTreeElement newe = new BalancingSystemTreeElement(cr.Owner);
                            // проверяем есть ли дальше что то для системы
                            // если есть - подвешиваем
                            if (BuildTreePlumbing(d, newe, visited, elements, leaves))
                            {
                                e.AddChild(newe);
                                leaves.Remove(e.Id);
                            }
                        }
                    }
                }
            }
            return true;
        }
        #endregion
        #region строим линию от старта до конца системы
        /// <summary>
        /// Uses its own visited list, so repeated calls from SetLineDrop and SetLineDropBalanced
        /// don't affect each other.
        /// </summary>
        public BalancingSystemTreeElement BuildLine(Element eSystem, TreeWalkDirection direction)
        {
            // Construct Tree Line
            List<ElementId> visitedElements = new List<ElementId>();

            BalancingSystemTreeElement te = new BalancingSystemTreeElement(eSystem);

            BuildLine(te, visitedElements, direction);
            return te;
        }
        /// <summary>
        /// Walks against the flow, from flow-in connectors to the flow-out connectors they link to,
        /// and records on each node the connector pair used for loss formulas. An element without
        /// the system type parameter is walked like one with an empty system type.
        /// </summary>
        bool BuildLine(BalancingSystemTreeElement e, List<ElementId> visited, TreeWalkDirection direction)
        {
            if (visited.Contains(e.Id))
            {
                return false;
            }
            Parameter parSystemType = e.Element.GetParameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM);
            string name = parSystemType != null ? parSystemType.AsString() : null;
            // A missing parameter leaves name null, which passes the filter.
            if (name != null && name.IndexOf(direction.GetDirection()) < 0)
            {
                return false;
            }
            ConnectorManager cManager = null;
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve mEPCurve = (MEPCurve)e.Element;
                cManager = mEPCurve.ConnectorManager;
            }

            // если это фитинг, то конектор менеджер от MEPModel
            if (e.Element is FamilyInstance)
            {
                FamilyInstance fi = (FamilyInstance)e.Element;
                cManager = fi.MEPModel.ConnectorManager;
            }
            // нет конектор менеджера - выходим
            if (cManager == null)
            {
                return false;
            }
            Parameter parPressDrop = e.Element.GetParameter(BalancingGlobalParameters.PressureDrop_ParameterName);
            if (parPressDrop != null)
            {
                e.PressureDrop = parPressDrop.AsDouble();
            }
            Parameter parVelocity = e.Element.GetParameter(BuiltInParameter.RBS_VELOCITY);
            if (parVelocity != null)
            {
                e.Velocity = parVelocity.AsDouble();
            }
            // Only the direction's flow-in connectors are followed, the opposite of BuildTree, so
            // the line grows against the flow. If there are several, the last one found stays on
            // the node.
            foreach (Connector c in cManager.Connectors)
            {
                // если этот конектор для системы не учитываем
                if (c.ConnectorType != ConnectorType.Logical && c.Domain == Domain.DomainPiping && c.Direction == direction.GetFlowIn())
                {
                    // Supply lines store this connector as the inlet and return lines as the
                    // outlet, while the linked node gets the other side. A non-root node therefore
                    // has both connectors only if it also has a flow-in piping connector of its
                    // own, and the root never has both.
                    if(direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                    {
                        e.ConnectorIn = c;
                    }
                    else
                    {
                        e.ConnectorOut = c;
                    }
                    foreach (Connector cr in c.AllRefs)
                    {
                        // если конектор не для системы, значит ему не нужно
                        if (cr.ConnectorType != ConnectorType.Logical && cr.Domain == Domain.DomainPiping && cr.Direction == direction.GetFlowOut())
                        {
                            BalancingSystemTreeElement newe = new BalancingSystemTreeElement(cr.Owner);
                            if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                            {
                                newe.ConnectorOut = cr;
                            }
                            else
                            {
                                newe.ConnectorIn = cr;
                            }
                            // проверяем есть ли дальше что-то для системы
                            // если есть - подвешиваем
                            if (BuildLine(newe, visited, direction))
                            {
                                // Every linked upstream node becomes a child, but the line
                                // calculations follow only Childs[0].
                                e.AddChild(newe);
                            }
                        }
                    }
                }
            }
            return true;
        }
        #endregion
        #region обовляем информацию о цепочке
        /// <summary>
        /// Для линии подачи
        /// 1) Записываем скорость сквозь линий 
        /// 2) Сосчитываем KSI сквозь линии
        /// 3) Сосчитываем общее падение давления для всех линий
        /// </summary>
        public void CalculateSupplyLine(BalancingSystemTreeElement te, bool stop)
        {
            // Parents are handled before their children, so a zero velocity is inherited from the
            // nearest node above that has a non-zero one.
            if (te.Velocity == 0 && te.Parent != null)
            {
                te.Velocity = te.Parent.Velocity;
            }
            // A drop of 0, from a missing or zero Pressure Drop parameter, is filled in from loss
            // coefficients; a non-zero value read from the model is kept.
            if (te.PressureDrop == 0)
            {
                UpdatePressureDrop(te);
            }
            if (te.Childs.Count > 0)
            {
                CalculateSupplyLine(te.Childs[0], stop);
            }
            // Summed after the recursion, so the drops worked out for the chain below are already
            // in place.
            UpdateTotalLineDrop(te, stop);
        }

        /// <summary>
        /// Return counterpart of CalculateSupplyLine; it differs only in how a zero velocity is
        /// filled.
        /// </summary>
        public void CalculateReturnLine(BalancingSystemTreeElement te, bool stop)
        {
            if (te.Velocity == 0)
            {
                // Takes the velocity of the first node down the first-child chain that has a
                // non-zero one, or of the last node, which may still be 0.
                BalancingSystemTreeElement e = te;
                while (e.Velocity == 0)
                {
                    if (e.Childs.Count > 0)
                    {
                        e = e.Childs[0];
                    }
                    else
                    {
                        break;
                    }
                }
                te.Velocity = e.Velocity;
            }
            if (te.PressureDrop == 0)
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
        /// Sums PressureDrop over the first-child chain below te, not counting te. With stop set,
        /// the sum ends before the first node carrying Pressure Drop B: for te, a (2), b (3, has
        /// it), c (4), the result is 2 with stop and 9 without.
        /// </summary>
        public void UpdateTotalLineDrop(BalancingSystemTreeElement te, bool stop)
        {
            // считаем падение в подключениях к линии
            BalancingSystemTreeElement e = te;
            double pressdroptotal = 0;
            while (e.Childs.Count > 0)
            {
                e = e.Childs[0];
                // если мы уже посчитали Supply - выходим из цикла
                if (stop && e.Element != null && e.Element.GetParameter(BalancingGlobalParameters.PressureDropB_ParameterName) != null)
                {
                    break;
                }
                pressdroptotal += e.PressureDrop;
            }
            te.TotalLineDrop = pressdroptotal;
        }

        /// <summary>
        /// Only fittings whose MEPModel is a MechanicalFitting and which have both connectors get a
        /// value: drop = ksi × velocity² / 2 × the fluid density of the inlet's piping system. Part
        /// types other than elbow, transition and tee leave ksi at 0, so the drop is 0.
        /// </summary>
        public void UpdatePressureDrop(BalancingSystemTreeElement te)
        {
            // если фитинг
            FamilyInstance familyInstance = te.Element as FamilyInstance;
            if (te.ConnectorIn == null || te.ConnectorOut == null)
            {
                return;
            }
            if (familyInstance != null)
            {
                // считаем потери давления по формуле
                MechanicalFitting fitting = familyInstance.MEPModel as MechanicalFitting;

                PipingSystem pipingSystem;
                if (te.ConnectorIn != null)
                {
                    pipingSystem = te.ConnectorIn.MEPSystem as PipingSystem;
                }
                else
                {
                    pipingSystem = te.ConnectorOut.MEPSystem as PipingSystem;
                }

                double ksi = 0;
                if (fitting != null)
                {
                    // прямой отвод
                    if (fitting.PartType == PartType.Elbow)
                    {
                        Parameter parRadius = familyInstance.GetParameter(BalancingGlobalParameters.CenterRadius_ParameterName);
                        Parameter parDiameter = familyInstance.GetParameter(BalancingGlobalParameters.NominalDiameter_ParameterName);
                        if (parRadius != null && parDiameter != null)
                        {
                            // The diameter-to-radius ratio is scaled by 10 and truncated: diameter
                            // 0.1 and radius 0.15 give 6.67 and so 6, which selects 1.0. At
                            // exactly 7 both of the first two checks match, and the later one sets
                            // 0.35.
                            int intersept = (int)(parDiameter.AsDouble() / parRadius.AsDouble() * 10);
                            if (intersept <= 7)
                            {
                                ksi = 1.0;
                            }
                            if (intersept >= 7 && intersept < 15)
                            {
                                ksi = 0.35;
                            }
                            if (intersept >= 15 && intersept < 25)
                            {
                                ksi = 0.2;
                            }
                            if (intersept >= 25)
                            {
                                ksi = 0.15;
                            }
                        }
                        else
                        {
                            // Without both parameters an elbow gets a fixed 0.7.
                            ksi = 0.7;
                        }
                    }
                    // переход
                    if (fitting.PartType == PartType.Transition)
                    {
                        // An outlet narrower than the inlet gives 0.5; an equal or wider one gives
                        // 1.0.
                        if (te.ConnectorOut.Radius < te.ConnectorIn.Radius)
                        {
                            ksi = 0.5;
                        }
                        else
                        {
                            ksi = 1.0;
                        }
                    }

                    // тройник
                    if (fitting.PartType == PartType.Tee)
                    {
                        int otvod = 0;
                        int vhod = 0;
                        // Angles are multiplied by 100 and truncated, so 157 matches any Angle
                        // from 1.57 up to 1.58, and 0 matches any Angle from 0 up to 0.01.
                        int angleindeg = (int)(te.ConnectorIn.Angle * 100);
                        int angleoutdeg = (int)(te.ConnectorOut.Angle * 100);

                        Parameter parRadius = familyInstance.GetParameter(BalancingGlobalParameters.CenterRadius_ParameterName);
                        Parameter parDiameter = familyInstance.GetParameter(BalancingGlobalParameters.NominalDiameter_ParameterName);
                        // Counts the fitting's piping connectors by flow direction; combinations
                        // not listed below leave ksi at 0.
                        foreach (Connector c in fitting.ConnectorManager.Connectors)
                        {
                            if (c.Domain == Domain.DomainPiping)
                            {
                                if (c.Direction == FlowDirectionType.In)
                                {
                                    otvod++;
                                }
                                if (c.Direction == FlowDirectionType.Out)
                                {
                                    vhod++;
                                }
                            }
                        }
                        // в ответвление
                        if (parRadius != null && parDiameter != null)
                        {
                            // Radius and diameter are only tested for presence. Their values never
                            // enter the tee coefficients and only choose which of the two tables
                            // applies.
                            if (otvod == 1 && vhod == 2 && angleindeg == 0 && angleoutdeg == 157)
                            {
                                ksi = 1.9;
                            }

                            if (otvod == 2 && vhod == 1 && angleindeg == 157 && angleoutdeg == 0)
                            {
                                ksi = 0.4;
                            }

                            if (otvod == 1 && vhod == 2 && angleindeg == 0 && angleoutdeg == 0)
                            {
                                ksi = 0.3;
                            }
                            if (otvod == 2 && vhod == 1 && angleindeg == 0 && angleoutdeg == 0)
                            {
                                ksi = 0.2;
                            }
                        }
                        else
                        {
                            if (otvod == 1 && vhod == 2 && angleindeg == 0 && angleoutdeg == 157)
                            {
                                ksi = 1.3;
                            }

                            if (otvod == 2 && vhod == 1 && angleindeg == 157 && angleoutdeg == 0)
                            {
                                ksi = 0.9;
                            }

                            if (otvod == 1 && vhod == 2 && angleindeg == 0 && angleoutdeg == 0)
                            {
                                ksi = 0.3;
                            }
                            if (otvod == 2 && vhod == 1 && angleindeg == 0 && angleoutdeg == 0)
                            {
                                ksi = 0.6;
                            }

                            if (otvod == 2 && vhod == 1 && angleindeg == 0 && angleoutdeg == 157)
                            {
                                ksi = 3;
                            }
                            if (otvod == 1 && vhod == 2 && angleindeg == 157 && angleoutdeg == 0)
                            {
                                ksi = 1.5;
                            }
                        }
                    }
                    // A missing or non-double density gives 0, and so a drop of 0.
                    Parameter parDensity = pipingSystem.GetParameter(BuiltInParameter.RBS_PIPE_FLUID_DENSITY_PARAM);
                    double density = 0;
                    if (parDensity != null && parDensity.StorageType == StorageType.Double)
                    {
                        density = parDensity.AsDouble();
                    }
                    // For ksi 0.5, velocity 2 and density 1000: 0.5 × 4 / 2 × 1000 = 1000.
                    te.PressureDrop = ksi * Math.Pow(te.Velocity, 2) / 2 * density;
                }
            }
        }
        #endregion
        #region переменные для балансировки
        /// <summary>
        /// Filled in depth-first visit order by BuildTree; BuildBalancingTree and
        /// SetLineDropBalanced iterate over these lists.
        /// </summary>
        List<BalancingSystemTreeElement> elementsSupply; // список элементов в порядке создания
        List<BalancingSystemTreeElement> elementsReturn; // список элементов в порядке создания

        /// <summary>
        /// Keyed by element Id and holding only nodes that got no child during the walk. The same
        /// Id in both maps pairs the two ends of one loop.
        /// </summary>
        Dictionary<ElementId, BalancingSystemTreeElement> leavesSupply; // список листьев, все узлы связавшие с ними
        Dictionary<ElementId, BalancingSystemTreeElement> leavesReturn; // список листьев, все узлы связавшие с ними
        #endregion
    }
}
