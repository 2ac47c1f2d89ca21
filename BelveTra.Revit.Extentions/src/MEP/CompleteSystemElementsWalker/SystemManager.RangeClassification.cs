/*
 * Classifies the nodes of a sprinkler piping tree, writes the results back to Revit parameters,
 * and builds such a tree from one picked pipe. A pipe counts as a range pipe when its Yes/No
 * "Range Pipe" parameter is set. CollectAdditionalInformation walks the tree and marks those
 * pipes; through FittingCheck it also marks sprinkler branches and labels elbow, tee and
 * breaks-into fittings that touch range pipes as Range fittings, each with a connection type and a
 * range sprinkler count. CountRangeNumber then numbers groups of Range fittings that reach one
 * another without crossing a range pipe and writes each group's values to parameters, so it needs
 * the Range marks from the earlier pass. The passes share state through each node's
 * SystemTreeElementAdditionalInfo and the sprinklerLeaves and rangePipes collections, and the tree
 * builder fills the shared elementConnectors map.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using Autodesk.Revit.UI;
using System.Windows.Media.Media3D;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;
using Parameter = Autodesk.Revit.DB.Parameter;


using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;
namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    public partial class SystemManager
    {
        /// <summary>
        /// For each direct child, searches that child's whole subtree for an element in the
        /// Sprinklers category. A child whose subtree reaches a sprinkler is marked Sprinkler,
        /// together with all of its descendants. Returns true if at least one child was marked. An
        /// exception ends the loop and is swallowed, so children after the failing one stay
        /// unmarked and the result reflects only the children handled before it.
        /// </summary>
        private static bool SetChildsForSprinklerPipes( SystemTreeElement systemTreeElement)
        {
            bool success = false;
            try
            {
                foreach(SystemTreeElement child in systemTreeElement.Childs)
                {
                    // The flag must start false for each child, because the search does nothing
                    // when it is handed true.
                    bool rez = false;
                    CheckIfSystemtTreeElemetnGoesToSprinkler(child, ref rez);
                    if (rez)
                    {
                        if(child.SystemTreeElementAdditionalInfo == null)
                            child.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                        child.SystemTreeElementAdditionalInfo.PipeAssignedType = PipeAssignedType.Sprinkler;
                        // The child itself was marked just above; this call marks only its
                        // descendants, and fittings and invisible points among them also get
                        // FittingType.Sprinkler.
                        SetAsSprinklerTypeAllLeaveas(child);
                        success = true;
                    }
                }
            }
            catch
            {

            }
            return success;
        }

        /// <summary>
        /// Depth-first search for an OST_Sprinklers element at or below this node. The ref flag is
        /// also the stop condition: once it is true no further node is inspected, and a caller that
        /// passes true gets no search at all. Example: for pipe → elbow → sprinkler, the flag is
        /// set at the third level, and the remaining siblings on each level above are skipped.
        /// </summary>
        private static void CheckIfSystemtTreeElemetnGoesToSprinkler(SystemTreeElement systemTreeElement, ref bool sprinklerFound)
        {
            if (!sprinklerFound)
            {
                // Nodes with no element, and elements without a category, never match.
                if(systemTreeElement.Element != null && systemTreeElement.Element.Category != null && systemTreeElement.Element.Category.Id != null
                    && systemTreeElement.Element.Category.Id != ElementId.InvalidElementId
                    && systemTreeElement.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers)
                {
                    sprinklerFound = true; ;
                }
                if(!sprinklerFound && systemTreeElement.Childs != null && systemTreeElement.Childs.Count > 0)
                {
                    foreach(SystemTreeElement child in systemTreeElement.Childs)
                    {
                        CheckIfSystemtTreeElemetnGoesToSprinkler(child, ref sprinklerFound);
                        // Stops scanning siblings as soon as one branch has reached a sprinkler.
                        if (sprinklerFound)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports through the ref flag whether a Range fitting lies below this node without
        /// crossing a range pipe. Each elbow, tee or breaks-into pipe fitting, and each invisible
        /// point, is run through JunctionCheck with an empty fixture dictionary. The flag is raised
        /// if the node that JunctionCheck leaves in elementTo carries FittingType.Range. Exceptions
        /// are swallowed, and the flag keeps whatever value it had.
        /// </summary>
        private static void CheckChildsForDistributionFittings(SystemTreeElement systemTreeElement, ref bool childContainsDistributionFitting)
        {
            try
            {
                // Once a Range fitting has been found anywhere, further calls return at once.
                if (childContainsDistributionFitting)
                {
                    return;
                }
                if (systemTreeElement.Childs != null)
                {
                    foreach (SystemTreeElement child in systemTreeElement.Childs)
                    {                        
                        if (child.Element != null && child.Element is MEPCurve &&
                            SystemManager.IsRangePipe(child.Element))
                        {
                            continue; // pipe is Range by default, so we does not go deeper in structure if child is Range Pipe
                        }
                        // Only fittings and invisible points are probed; any other non-range-pipe
                        // child is only walked through by the recursion below.
                        if (child.InvisiblePoint ||
                            (child.Element != null && child.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting))
                        {
                            // elementTo is passed by ref, so JunctionCheck may replace it; the
                            // result is read from whatever node it holds afterwards.
                            SystemTreeElement elementTo = child;
                            if (child.Element is FamilyInstance)
                            {
                                FamilyInstance fi = (FamilyInstance)child.Element;
                                MechanicalFitting mechFitt = fi.MEPModel as MechanicalFitting;
                                if (mechFitt.PartType == PartType.Elbow ||
                                 mechFitt.PartType == PartType.Tee || mechFitt.PartType == PartType.BreaksInto)
                                {
                                    JunctionCheck( ref elementTo, new Dictionary<string, PipeFixtureInformation>());
                                }
                            }
                            else if (child.InvisiblePoint)
                            {
                                JunctionCheck( ref elementTo, new Dictionary<string, PipeFixtureInformation>());
                            }
                            if (elementTo.SystemTreeElementAdditionalInfo != null && elementTo.SystemTreeElementAdditionalInfo.FittingType == FittingType.Range)
                            {
                                childContainsDistributionFitting = true;
                            }
                            // The info object is replaced by a fresh one after it is read, so the
                            // classification computed for this probe is not left on the tree.
                            elementTo.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                            if(childContainsDistributionFitting)
                            {
                                return;
                            }
                        }
                        // Fittings that did not turn out to be Range, and every other child that
                        // is not a range pipe, are descended into; the flag test stops the walk
                        // after a find.
                        if (!childContainsDistributionFitting && child.Childs != null && child.Childs.Count > 0)
                        {
                            CheckChildsForDistributionFittings(child, ref childContainsDistributionFitting);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Marks every descendant of the given node, at any depth, with PipeAssignedType.Sprinkler.
        /// Descendants that are pipe fittings or invisible points also get FittingType.Sprinkler.
        /// The node passed in is not changed here. An exception stops the walk at that point and is
        /// swallowed.
        /// </summary>
        private static void SetAsSprinklerTypeAllLeaveas(SystemTreeElement child)
        {
            try
            {
                foreach(SystemTreeElement c in child.Childs)
                {
                    // A node without additional info gets a fresh one, so the assignment below
                    // always has a target.
                    if (c.SystemTreeElementAdditionalInfo == null)
                        c.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                    c.SystemTreeElementAdditionalInfo.PipeAssignedType = PipeAssignedType.Sprinkler;
                    if (c.InvisiblePoint ||
                        (c.Element != null && c.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting))
                    {
                        c.SystemTreeElementAdditionalInfo.FittingType = FittingType.Sprinkler;
                    }
                    if(c.Childs != null && c.Childs.Count > 0)
                    {
                        SetAsSprinklerTypeAllLeaveas(c);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Counts the MEPCurve elements reached first from this node's children. A curve child is
        /// counted as range, which raises both childsAreRange and rangeCountGeneral, or else as
        /// distribution. A non-curve child is followed only when it has exactly one child, so
        /// single-path chains are passed through and branching nodes end the search. Example:
        /// children [range pipe, elbow → distribution pipe] add 1 to childsAreRange and to
        /// rangeCountGeneral, and 1 to distributionCountGeneral.
        /// </summary>
        private static void CheckChildsForRange(SystemTreeElement systemTreeElement, ref bool stop, ref int childsAreRange, ref int rangeCountGeneral, ref int distributionCountGeneral)
        {
            try
            {
                foreach (SystemTreeElement child in systemTreeElement.Childs)
                {
                    if (child.Element is MEPCurve)
                    {
                        if (SystemManager.IsRangePipe(child.Element))
                        {
                            childsAreRange += 1;
                            rangeCountGeneral += 1;
                        }
                        else
                        {
                            distributionCountGeneral += 1;
                        }
                    }
                    else
                    {
                        // Non-curve nodes with no children, or with several children, are not
                        // followed.
                        if (child.Childs != null && child.Childs.Count == 1)
                        {
                            CheckChildsForRange(child, ref stop, ref childsAreRange, ref rangeCountGeneral, ref distributionCountGeneral);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Walks upward through Parent links to the first MEPCurve, starting with the node itself,
        /// and counts that one curve as range (which also sets parentIsRange) or as distribution.
        /// If no MEPCurve is met before the root, nothing is counted and the flag keeps the value
        /// it was passed. Exceptions are swallowed.
        /// </summary>
        private static void CheckIfParentIsRangePipe(SystemTreeElement systemTreeElement, ref bool parentIsRange, ref int rangeCountGeneral, ref int distributionCountGeneral)
        {
            try
            {
                if (systemTreeElement.Element is MEPCurve)
                {
                    if (SystemManager.IsRangePipe(systemTreeElement.Element))
                    {
                        parentIsRange = true;
                        rangeCountGeneral += 1;
                    }
                    else
                    {
                        distributionCountGeneral += 1;
                    }
                }
                else
                {
                    if (systemTreeElement.Parent != null)
                    {
                        CheckIfParentIsRangePipe(systemTreeElement.Parent, ref parentIsRange, ref rangeCountGeneral, ref distributionCountGeneral);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sets the flag when this node is a range pipe, or is a pipe fitting or invisible point
        /// that has children and whose every child passes the same test recursively. Any other node
        /// leaves the flag false: a non-range MEPCurve, a childless fitting, or an element of
        /// another category. One such child makes its fitting fail. Example: a tee with two
        /// range-pipe children passes; a tee with one range and one distribution pipe scores 1 of 2
        /// and fails. A flag that is already true returns at once.
        /// </summary>
        private static void CheckParentForRange(SystemTreeElement parent, ref bool parentOnlyRange)
        {
            if (!parentOnlyRange)
            {
                if (parent.Element is MEPCurve)
                {
                    if (SystemManager.IsRangePipe(parent.Element))
                    {
                        parentOnlyRange = true;
                    }
                }
                else
                {
                    if ((parent.Element != null && parent.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting
                       || parent.InvisiblePoint) && parent.Childs != null && parent.Childs.Count > 0)
                    {
                        // Each child is tested with its own fresh flag, so one child's result
                        // cannot carry over to the next.
                        int childsRange = 0;
                        foreach (SystemTreeElement parentChild in parent.Childs)
                        {
                            bool childIsRange = false;
                            CheckParentForRange(parentChild, ref childIsRange);
                            if (childIsRange)
                            {
                                childsRange++;
                            }
                        }
                        // All children must pass; an empty child list was already excluded by the
                        // condition above.
                        if (childsRange == parent.Childs.Count)
                        {
                            parentOnlyRange = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches below te in depth-first order for the first MEPCurve it reaches and counts it
        /// as distribution or as range. A range pipe also adds its SK value from the dictionary.
        /// Finding a curve sets stop, and because stop is shared by ref, every level of the
        /// recursion then breaks out of its loop. So at most one curve is counted per call.
        /// </summary>
        private static void CountDistributionRange(ref bool stop, SystemTreeElement te, ref int distributionCount, ref int rangeCount, ref int count, ref Dictionary<string, PipeFixtureInformation> elementsPipeFixtureInformation)
        {
            if (te != null && te.Childs != null)
            {
                foreach (SystemTreeElement child in te.Childs)
                {
                    if (child.Element != null)
                    {
                        if (child.Element is MEPCurve)
                        {
                            if (!SystemManager.IsRangePipe(child.Element))
                            {
                                distributionCount += 1;
                            }
                            else
                            {
                                // Dictionary keys are element ids written as decimal strings; a
                                // range pipe without an entry is still counted but adds nothing to
                                // count.
                                if (elementsPipeFixtureInformation.ContainsKey(child.Element.Id.IntegerValue.ToString()))
                                {
                                    count += elementsPipeFixtureInformation[child.Element.Id.IntegerValue.ToString()].SK;
                                }
                                rangeCount += 1;
                            }
                            stop = true;
                        }
                        else
                        {
                            CountDistributionRange(ref stop, child, ref distributionCount, ref rangeCount, ref count, ref elementsPipeFixtureInformation);
                        }
                    }
                    if(!stop)
                        CountDistributionRange(ref stop, child, ref distributionCount, ref rangeCount, ref count, ref elementsPipeFixtureInformation);
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Pre-order pass that records range pipes and classifies distribution fittings across the
        /// whole subtree. Range pipes get PipeAssignedType.Range, and each of their ids is added to
        /// rangePipes once. Elbow, tee and breaks-into pipe fittings are handed to FittingCheck.
        /// FittingCheck runs on a node before its children are visited and may put those children's
        /// ids into sprinklerLeaves, so the sprinkler branches it marks are skipped by the
        /// recursion here.
        /// </summary>
        public static void CollectAdditionalInformation(ref SystemTreeElement systemTreeElement, Dictionary<string, PipeFixtureInformation> elementsPipeFixtureInformation, ref SystemTreeSpecificElements systemTreeSpecificElements)
        {
            // A node already listed as a sprinkler leaf is skipped together with its whole
            // subtree, which keeps the Sprinkler marks set earlier.
            if (systemTreeElement.Element != null && systemTreeSpecificElements.sprinklerLeaves.Contains(systemTreeElement.Id.IntegerValue))
                return;
            if (systemTreeElement.SystemTreeElementAdditionalInfo == null)
                systemTreeElement.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
            // Invisible points have no element; they only get an info object and the descent into
            // their children.
            if (systemTreeElement.Element != null)
            {
                if (systemTreeElement.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                {
                    if(systemTreeElement.Element is FamilyInstance)
                    {
                        FamilyInstance fi = (FamilyInstance)systemTreeElement.Element;
                        MechanicalFitting mechFitt = fi.MEPModel as MechanicalFitting;
                        if (mechFitt.PartType == PartType.Elbow ||
                         mechFitt.PartType == PartType.Tee || mechFitt.PartType == PartType.BreaksInto)
                        {
                            ConnectorManager cm = fi.MEPModel.ConnectorManager;
                            if(cm != null)
                            {
                                FittingCheck(ref systemTreeElement, fi, cm, elementsPipeFixtureInformation, ref systemTreeSpecificElements);
                            }
                        }
                    }
                }
                else if (systemTreeElement.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                {
                    MEPCurve mc = systemTreeElement.Element as MEPCurve;
                    if (SystemManager.IsRangePipe(systemTreeElement.Element))
                    {                        
                        systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType = PipeAssignedType.Range;
                        // The same pipe can appear as more than one node, as with the second tap
                        // node built in BuildLineTreeWithInvisiblePoints, so this check keeps
                        // rangePipes free of duplicates.
                        if (!systemTreeSpecificElements.rangePipes.Contains(systemTreeElement.Id.IntegerValue))
                        {
                            systemTreeSpecificElements.rangePipes.Add(systemTreeElement.Id.IntegerValue);
                        }                        
                    }
                }
            }
            if(systemTreeElement.Childs != null && systemTreeElement.Childs.Count > 0)
            {
                foreach (SystemTreeElement ch in systemTreeElement.Childs)
                {
                    // A foreach variable cannot be passed by ref, so a local copy is used; a
                    // reassignment inside the call would not reach the Childs list.
                    SystemTreeElement child = ch;
                    CollectAdditionalInformation(ref child, elementsPipeFixtureInformation, ref systemTreeSpecificElements);
                }
            }
        }

        /// <summary>
        /// Decides whether a distribution fitting is a Range fitting and, if so, how its range
        /// branches attach. A fitting becomes a candidate only if one of its connectors with
        /// exactly one reference leads to a range pipe. Along the way, a connected non-range pipe
        /// whose SK entry is 1 and which is a child of this node, not its parent, is marked
        /// Sprinkler with its whole subtree and recorded in sprinklerLeaves. Errors are swallowed
        /// at two levels; an exception after FittingType is set leaves the later values unset.
        /// </summary>
        private static void FittingCheck(ref SystemTreeElement systemTreeElement, FamilyInstance fi, ConnectorManager cm,
            Dictionary<string, PipeFixtureInformation> elementsPipeFixtureInformation, ref SystemTreeSpecificElements systemTreeSpecificElements)
        {
            try
            {
                if (systemTreeElement != null && fi != null && cm != null)
                {
                    if (systemTreeElement.SystemTreeElementAdditionalInfo == null)
                        systemTreeElement.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                    bool isFitting = false;
                    foreach (Connector con in cm.Connectors)
                    {
                        // Connectors with no reference, or with several references, are ignored.
                        if (con != null && con.AllRefs != null && con.AllRefs.Size == 1)
                        {
                            foreach (Connector connOther in con.AllRefs)
                            {
                                if (connOther != null && connOther.Owner != null &&
                                    (connOther.Owner.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves))// MEPCurve
                                {

                                    // One range pipe on any qualifying connector is enough to make
                                    // the fitting a candidate.
                                    if (SystemManager.IsRangePipe(connOther.Owner))
                                    {
                                        isFitting = true;
                                    }
                                    if (!SystemManager.IsRangePipe(connOther.Owner) && elementsPipeFixtureInformation != null
                                     && elementsPipeFixtureInformation.ContainsKey(connOther.Owner.Id.IntegerValue.ToString())
                                     && elementsPipeFixtureInformation[connOther.Owner.Id.IntegerValue.ToString()].SK == 1 && systemTreeElement.Childs != null)
                                    {
                                        // The connected pipe must not be the tree parent, so only
                                        // a downstream pipe is marked. The mark goes on the
                                        // matching child node, and a pipe that is not among the
                                        // children is left alone.
                                        if (systemTreeElement.Parent == null || systemTreeElement.Parent != null && systemTreeElement.Parent.Id.IntegerValue != connOther.Owner.Id.IntegerValue)
                                        {
                                            foreach (SystemTreeElement c in systemTreeElement.Childs)
                                            {
                                                if (c.Id.IntegerValue == connOther.Owner.Id.IntegerValue)
                                                {
                                                    SystemTreeElement child = c;
                                                    if (c.SystemTreeElementAdditionalInfo == null)
                                                        c.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                                                    c.SystemTreeElementAdditionalInfo.PipeAssignedType = PipeAssignedType.Sprinkler;
                                                    // Recording these ids lets
                                                    // CollectAdditionalInformation skip this branch when
                                                    // it reaches it.
                                                    systemTreeSpecificElements.sprinklerLeaves.Add(c.Id.IntegerValue);
                                                    SetSprinklerPipeTypeForChildren(ref child, ref systemTreeSpecificElements);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Starts true and is cleared when any child carries
                    // PipeAssignedType.Sprinkler, whether that mark was set just above or earlier;
                    // such a child also cancels the Range candidacy.
                    bool sprinklerFound = true;
                    if(systemTreeElement.Childs != null)
                    {
                        foreach(SystemTreeElement c in systemTreeElement.Childs)
                        {
                            if (c.SystemTreeElementAdditionalInfo != null && c.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.Sprinkler)
                            {
                                isFitting = false;
                                sprinklerFound = false;
                            }
                        }
                    }

                    // CheckParentForRange counts the parent as range-only when it is a range pipe,
                    // or a fitting or invisible point that leads only to range pipes.
                    bool parentForRange = false;
                    if(systemTreeElement.Parent != null)
                    {
                        CheckParentForRange(systemTreeElement.Parent, ref parentForRange);
                    }
                    // The fitting therefore stays a candidate only if it touches a range pipe, has
                    // no child marked Sprinkler, and either has no parent or has a parent that is
                    // not range-only.
                    if(parentForRange && sprinklerFound)
                    {
                        isFitting = false;
                    }

                    if (isFitting)
                    {
                        try
                        {
                            systemTreeElement.SystemTreeElementAdditionalInfo.FittingType = FittingType.Range;
                            // sk sums the SK entries of the range-pipe children; cRange and
                            // cDistrib count the fitting's sides, with the parent side included.
                            int sk = 0; int cRange = 0; int cDistrib = 0;
                            // An invisible-point parent has no element and counts as the
                            // distribution side.
                            if (systemTreeElement.Parent != null && systemTreeElement.Parent.Element != null && systemTreeElement.Parent.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                            {
                                if (!SystemManager.IsRangePipe(systemTreeElement.Parent.Element))
                                {
                                    cDistrib++;
                                }
                                else
                                {
                                    cRange++;
                                    
                                }

                            }
                            else
                            {
                                cDistrib++;
                            }

                            if (systemTreeElement.Childs != null)
                            {
                                foreach(SystemTreeElement ch in systemTreeElement.Childs)
                                {
                                    // A child with no element, or one that is not a range pipe,
                                    // counts as a distribution side, since IsRangePipe returns
                                    // false in both cases.
                                    if (!SystemManager.IsRangePipe(ch.Element))
                                    {
                                        cDistrib++;
                                    }
                                    else
                                    {
                                        // A range child without a dictionary entry still counts as
                                        // a side but adds nothing to sk.
                                        if (elementsPipeFixtureInformation.ContainsKey(ch.Element.Id.IntegerValue.ToString()))
                                        {
                                            sk += elementsPipeFixtureInformation[ch.Element.Id.IntegerValue.ToString()].SK;
                                        }
                                        cRange++;
                                    }
                                }
                            }

                            systemTreeElement.SystemTreeElementAdditionalInfo.RangeSprinklerCount = sk;

                            // Example: a tee fed by a distribution pipe, with one distribution
                            // child and one range child, has cRange 1 and cDistrib 2 and is Sided.
                            // An elbow between a distribution pipe and a range pipe gives 1 and 1
                            // and is also Sided.
                            if ((cRange == 1 && cDistrib == 2) || cRange == 1 && cDistrib ==1)
                            {
                                systemTreeElement.SystemTreeElementAdditionalInfo.RangeConnectionType = RangeConnectionType.Sided;
                            }
                            else if((cRange == 2 && cDistrib == 1) || (cRange > 1 && cRange == cDistrib)){
                                // Example: a tee fed by a distribution pipe, with two range
                                // children whose SK entries are 3 and 4, gives cRange 2 and
                                // cDistrib 1, so it is Centerd with RangeSprinklerCount 7. Counts
                                // that match neither pattern, such as 3 range and 1 distribution,
                                // leave RangeConnectionType unchanged.
                                systemTreeElement.SystemTreeElementAdditionalInfo.RangeConnectionType = RangeConnectionType.Centerd;
                            }
                        }
                        catch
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
        /// Marks every descendant of the node. Pipe-curve descendants get
        /// PipeAssignedType.Sprinkler, and each descendant's id, whatever its category, goes into
        /// sprinklerLeaves so later passes skip it. The node passed in is not changed here;
        /// FittingCheck marks it before calling.
        /// </summary>
        private static void SetSprinklerPipeTypeForChildren(ref SystemTreeElement systemTreeElement, ref SystemTreeSpecificElements systemTreeSpecificElements)
        {
            if(systemTreeElement != null && systemTreeElement.Childs != null)
            {
                foreach(SystemTreeElement ch in systemTreeElement.Childs)
                {
                    if(ch.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                    {
                        if (ch.SystemTreeElementAdditionalInfo == null)
                            ch.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                        ch.SystemTreeElementAdditionalInfo.PipeAssignedType = PipeAssignedType.Sprinkler;
                    }
                    systemTreeSpecificElements.sprinklerLeaves.Add(ch.Id.IntegerValue);
                    if (ch.Childs != null)
                    {
                        SystemTreeElement child = ch;
                        SetSprinklerPipeTypeForChildren(ref child, ref systemTreeSpecificElements);
                    }
                }
            }
        } 

        /// <returns>If element has parameter "Range Pipe" and parameter value is set on Yes - 1</returns>
        public static bool IsRangePipe(Element e)
        {
            try
            {
                // Only elements in the pipe-curve category can qualify; null elements, elements
                // without a category, and elements of other categories return false.
                if (e != null &&
                    e.Category != null && e.Category.Id != null && e.Category.Id != ElementId.InvalidElementId
                    && e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)// MEPCurve))
                {

                    Parameter par = ParameterUtilsAc.GetParameter(e, "Range Pipe");
                    // The parameter must be of the Yes/No type and set to Yes, which is stored as
                    // 1; a parameter of another type with the same name does not count.
                    if (par != null && par.Definition.GetDataType() == SpecTypeId.Boolean.YesNo && par.AsInteger() == 1)
                    {
                        return true;
                    }
                }
            }
            catch
            {

            }
            // An exception during the lookup also yields false.
            return false;
        }

        /// <summary>
        /// Entry point for range numbering. Walks the tree in pre-order, starts a new numbered
        /// group at each Range fitting not yet counted, and then visits every child. Nodes already
        /// numbered in an earlier group carry RNCounted and are passed over.
        /// CollectAdditionalInformation must have run first, because this pass reads its
        /// FittingType.Range marks. Values are written with Parameter.Set, which Revit accepts only
        /// inside an open transaction.
        /// </summary>
        public static void CountRangeNumber(ref SystemTreeElement systemTreeElement, bool begining, Dictionary<string,PipeFixtureInformation> elementsPipeFixtureInformation)
        {
            if(systemTreeElement.SystemTreeElementAdditionalInfo != null && systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.Range
                && !systemTreeElement.SystemTreeElementAdditionalInfo.RNCounted)
            {
                CountRangeNumber(ref systemTreeElement, elementsPipeFixtureInformation);
            }
            if (systemTreeElement.Childs != null && systemTreeElement.Childs.Count > 0)
            {
                foreach (SystemTreeElement ch in systemTreeElement.Childs)
                {
                    SystemTreeElement child = ch;
                    CountRangeNumber(ref child, true, elementsPipeFixtureInformation);
                }
            }
        }

        /// <summary>
        /// Numbers one group of Range fittings that starts at this node. The start fitting gets
        /// RangeNumber 1 and is marked counted. The walk then follows every child that is not a
        /// range pipe, so the group spans the distribution network reachable without entering a
        /// range branch. Example: Range fittings A, B and C met in that order end up as A=3, B=2
        /// and C=1. The group's parameters are then written.
        /// </summary>
        public static void CountRangeNumber(ref SystemTreeElement systemTreeElement, Dictionary<string, PipeFixtureInformation> elementsPipeFixtureInformation)
        {
            List<SystemTreeElement> rangeNumberElements = new List<SystemTreeElement>();
            if(systemTreeElement.SystemTreeElementAdditionalInfo == null)
            {
                systemTreeElement.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
            }
            systemTreeElement.SystemTreeElementAdditionalInfo.RNCounted = true;
            systemTreeElement.SystemTreeElementAdditionalInfo.RangeNumber = 1;
            rangeNumberElements.Add(systemTreeElement);
            if(systemTreeElement.Childs != null)
            {
                foreach(SystemTreeElement c in systemTreeElement.Childs)
                {
                    if (c.Element != null && c.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves
                            && SystemManager.IsRangePipe(c.Element))
                    {
                        continue;
                    }
                    else
                    {
                        SystemTreeElement child = c;
                        CountRangeNumber(ref child, ref rangeNumberElements);
                    }
                }
            }
            // The list always holds at least the start fitting here, so parameters are always
            // written for the group.
            if(rangeNumberElements != null && rangeNumberElements.Count > 0)
            {
                SetParametersForDistributionFittings(rangeNumberElements, elementsPipeFixtureInformation);
            }
        }

        /// <summary>
        /// Writes the computed values to Revit parameters on each listed element: the connection
        /// type as text, the element's own SK entry when the dictionary has one, the range
        /// sprinkler count, and the range number. Each parameter is written only if it exists with
        /// the expected storage type; otherwise it is skipped without notice.
        /// </summary>
        private static void SetParametersForDistributionFittings(List<SystemTreeElement> rangeNumberElements, Dictionary<string, PipeFixtureInformation> elementsPipeFixtureInformation)
        {
            foreach (SystemTreeElement el in rangeNumberElements)
            {
                if (el != null && el.Element != null && el.SystemTreeElementAdditionalInfo != null)
                {
                    Parameter par0 = ParameterUtilsAc.GetParameter(el.Element, SystemGlobalParameters.ParameterName_RangeConnectionType);
                    if (par0 != null && par0.StorageType == StorageType.String)
                    {
                        // The enum value's name is stored as text, for example Sided or Centerd.
                        par0.Set(el.SystemTreeElementAdditionalInfo.RangeConnectionType.ToString());
                    }

                    // Unlike the other values, this one comes from the fixture dictionary, looked
                    // up by the fitting's own id.
                    if (elementsPipeFixtureInformation != null && elementsPipeFixtureInformation.ContainsKey(el.Element.Id.IntegerValue.ToString()))
                    {
                        Parameter par = ParameterUtilsAc.GetParameter(el.Element, SystemGlobalParameters.ParameterName_NPF);
                        if (par != null && par.StorageType == StorageType.Integer)
                        {
                            par.Set(elementsPipeFixtureInformation[el.Element.Id.IntegerValue.ToString()].SK);
                        }
                    }

                    Parameter par2 = ParameterUtilsAc.GetParameter(el.Element, SystemGlobalParameters.ParameterName_RangeSprinklersCount);
                    if (par2 != null && par2.StorageType == StorageType.Integer)
                    {
                        par2.Set(el.SystemTreeElementAdditionalInfo.RangeSprinklerCount);
                    }

                    Parameter par3 = ParameterUtilsAc.GetParameter(el.Element, SystemGlobalParameters.ParameterName_RangeNumber);
                    if (par3 != null && par3.StorageType == StorageType.Integer)
                    {
                        par3.Set(el.SystemTreeElementAdditionalInfo.RangeNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Recursive step of the group numbering. Range fittings met here join the group whatever
        /// their RNCounted state, and the walk stops at range pipes just as in the starting
        /// overload. Each new member raises the number of every earlier member by one. So a
        /// fitting's final number is one plus the count of Range fittings added after it in
        /// depth-first order. Example: start A with B on one branch and C on another gives A=3,
        /// B=2, C=1.
        /// </summary>
        public static void CountRangeNumber(ref SystemTreeElement systemTreeElement, ref List<SystemTreeElement> rangeNumberElements)
        {
            if (systemTreeElement.SystemTreeElementAdditionalInfo != null && systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.Range)
            {
                foreach(SystemTreeElement e in rangeNumberElements)
                {
                    // Every member has an info object before it joins the list, so e needs no null
                    // check here.
                    e.SystemTreeElementAdditionalInfo.RangeNumber++;
                }
                systemTreeElement.SystemTreeElementAdditionalInfo.RNCounted = true;
                systemTreeElement.SystemTreeElementAdditionalInfo.RangeNumber = 1;
                rangeNumberElements.Add(systemTreeElement);
            }
            if (systemTreeElement.Childs != null)
            {
                foreach (SystemTreeElement c in systemTreeElement.Childs)
                {
                    if (c.Element != null && c.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves
                        && SystemManager.IsRangePipe(c.Element))
                    {
                        continue;
                    }
                    else
                    {
                        SystemTreeElement child = c;
                        CountRangeNumber(ref child, ref rangeNumberElements);
                    }
                }
            }
        }

        /// <summary>
        /// This methos calculates diameter of pipe elements based on connector property Shape 
        /// and related properties Radius, Width and Height
        /// There are circular, rectangular and oval connectors. Dimensions must be calculated in separate ways for each shape. 
        /// But the resulted diameter will be used in same calculation algorithms
        /// </summary>
        public double GetDiameter(Connector c)
        { 
            if (c != null)
            {
                // A round connector's diameter is twice its radius.
                if(c.Shape == ConnectorProfileType.Round)
                {
                    return c.Radius * 2;
                }
                else if (c.Shape == ConnectorProfileType.Rectangular)
                {
                    // Rectangular and oval profiles are converted by the equivalent-diameter
                    // helpers, which return their result through the ref argument.
                    double rez = 0;
                    SystemManager.GetEquivalentDiameterRec(c.Width, c.Height, ref rez);
                    return rez;
                }
                else if (c.Shape == ConnectorProfileType.Oval)
                {
                    double rez = 0;
                    SystemManager.GetEquivalentDiameterOval(c.Width, c.Height, ref rez);
                    return rez;
                }
            }
            // A null connector, or any other profile shape, yields 0.
            return 0;
        }

        /// <summary>
        /// Builds the system tree from one picked pipe and returns its root node, or null when the
        /// pipe has no location curve or no connector manager. The start point is the reference's
        /// GlobalPoint, or startPointP when no reference is given. The connector to walk out of is
        /// chosen by flow direction for a directional walk, or otherwise by proximity. When taps
        /// lie between the pick and that end, they are first laid out as invisible points, and the
        /// walk resumes from a second node for the same pipe. The direct cast requires an MEPCurve.
        /// </summary>
        public SystemTreeElement BuildLineTreeWithInvisiblePoints(Element eSystem, Reference r, XYZ startPointP = null,
            TreeWalkDirection.Direction direction = TreeWalkDirection.Direction.Bidirectional)
        {
            SystemTreeElement returnRezElement = null;
            List<ElementId> addedIds = new List<ElementId>();
            List<SystemTreeElement> unParsedIds = new List<SystemTreeElement>();
            SetSystemTypeEnumeration(eSystem);
            bool hasReturnElements = false;
            TreeWalkDirection twd = null;
            // Only a directional walk gets a TreeWalkDirection and a system-type check; in
            // bidirectional mode twd stays null and hasReturnElements stays false.
            if (direction != TreeWalkDirection.Direction.Bidirectional)
            {
                twd = new TreeWalkDirection(direction);
                Parameter parSystemType = ParameterUtilsAc.GetParameter(eSystem, BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM);

                if(parSystemType != null)
                {
                    // The value is read as text, or as its displayed name when the parameter
                    // stores an element id.
                    string systemTypeText = parSystemType.AsString() ?? parSystemType.AsValueString();
                    // hasReturnElements is raised when the system type text contains either the
                    // return marker or the supply marker from SystemGlobalParameters.
                    if(systemTypeText != null && (systemTypeText.IndexOf(SystemGlobalParameters.returnDirection)>=0
                        || systemTypeText.IndexOf(SystemGlobalParameters.supplyDirection) >= 0))
                    {
                        hasReturnElements = true;
                    }
                }
            }
            MEPCurve mc = (MEPCurve)eSystem;
            Curve locCurve = null;
            ConnectorManager cm = mc.ConnectorManager;
            if(mc.Location != null && mc.Location is LocationCurve)
            {
                locCurve = (mc.Location as LocationCurve).Curve;
            }

            if (locCurve != null && cm != null)
            {
                // connector end, connector start
                Connector conEnd = null;
                SystemTreeElement systemTreeLine = null;
                SystemTreeElement systemTreeTapChild = null;
                returnRezElement = new SystemTreeElement(eSystem);
                XYZ referencePoint = null;
                if (r == null)
                {
                    referencePoint = startPointP;
                }
                else
                {
                    referencePoint = r.GlobalPoint;
                }

                // The pick point is projected perpendicularly onto the pipe's line, so that tap
                // positions can be measured from it along the pipe.
                XYZ perpendLocation = ProjectionUtils.GetPointProjectedPerpendicular(locCurve as Line, referencePoint);
                if (twd != null)
                {
                    GetConnectorToGoFromForDirectionalMepCurve(twd, cm, ref conEnd, locCurve);
                }
                else
                {                    
                    // Without a direction, a pipe with taps (more than two connectors) picks its
                    // end from the projected pick and the nearest tap; a plain pipe takes the
                    // connector nearest the reference point.
                    if (cm.Connectors.Size > 2)
                    {
                        GetEndConnectorToGoFromByPointAndNearestTapConnector(locCurve, cm, ref conEnd, perpendLocation, _uiApp.ActiveUIDocument.Document );
                    }
                    else
                    {
                        conEnd = GetNearestConnectorToReferenceGlobalPoint(eSystem, referencePoint, conEnd, _uiApp.ActiveUIDocument);
                    }
                }

                // In bidirectional mode, the shared elementConnectors map records the chosen end
                // as OUT and the opposite end connector as IN. Dictionary.Add throws if this
                // pipe's id is already a key, so the map must not hold it before this call.
                if(direction == TreeWalkDirection.Direction.Bidirectional)
                {
                    elementConnectors.Add(eSystem.Id.IntegerValue, new Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection>());
                    elementConnectors[eSystem.Id.IntegerValue].Add(conEnd.Origin, SystemTypeEnumeration.ConnectorFlowDirection.OUT );
                    foreach (Connector cn in cm.Connectors)
                    {
                        // Only end connectors qualify: those within 0.0001 of either curve end and
                        // more than 0.001 from the chosen end, which leaves out tap connectors
                        // along the pipe.
                        if (cn.Origin.DistanceTo(conEnd.Origin) > 0.001 && (cn.Origin.DistanceTo(CurveUtils.GetEndPoint(locCurve, 0)) < 0.0001 || cn.Origin.DistanceTo(CurveUtils.GetEndPoint(locCurve, 1)) < 0.0001))
                        {

                            if (elementConnectors.ContainsKey(eSystem.Id.IntegerValue))
                            {
                                if (!elementConnectors[eSystem.Id.IntegerValue].ContainsKey(cn.Origin))
                                {
                                    elementConnectors[eSystem.Id.IntegerValue].Add(cn.Origin, SystemTypeEnumeration.ConnectorFlowDirection.IN );
                                }
                            }
                        }
                    }
                }

                // for first element we need to process tap 
                bool iToolSideAdded = false;
                bool childSprinkler = false;

                // The tap chain is built only for pipes with taps, and only when the projected
                // pick lies more than 0.04 internal length units from the chosen end connector.
                if (cm.Connectors.Size > 2 && perpendLocation.DistanceTo(conEnd.Origin) > 0.04)
                {
                    SystemTreeElement tapTreeLine = null;                    
                    Line elementsOnLineL = LineUtils.NewLineBound(perpendLocation, conEnd.Origin);
                    Dictionary<XYZ, Connector> midConnCons = new Dictionary<XYZ, Connector>();
                    // Tap connectors on the segment from the projected pick toward the chosen end
                    // are gathered and grouped; midConnCons is filled by this call, and its keys
                    // are passed on to BuildTreeWithInvisible.
                    Dictionary<int, List<XYZ>> elementsOnLine = CollectAndGroupConnectorDictionaryWhichLieOnLineWithDirection(perpendLocation,
                        cm, elementsOnLineL, locCurve, (conEnd.Origin - perpendLocation).Normalize(), ref midConnCons, twd );
                    Connector tapCon = null;
                    foreach (Connector c in cm.Connectors)
                    {
                        if ((c.Origin.DistanceTo(CurveUtils.GetEndPoint(locCurve, 0)) < 0.0001 || c.Origin.DistanceTo(CurveUtils.GetEndPoint(locCurve, 1)) < 0.0001)
                            && c.Origin.DistanceTo(conEnd.Origin) > 0.001)
                        {
                            tapCon = c;
                            break;
                        }
                    }


                    if (elementsOnLine != null && elementsOnLine.Count > 0)
                    {
                        // firstPipeWithTapsId is set on the shared instance only while the tap
                        // chain is built and is cleared right after, so it is null again by the
                        // time the walk from the end connector runs.
                        firstPipeWithTapsId = returnRezElement.Element.Id;

                        tapTreeLine = null;
                        systemTreeLine = BuildTreeWithInvisible(childSprinkler, ref iToolSideAdded, elementsOnLine, cm, ref returnRezElement, addedIds,
                            unParsedIds, midConnCons.Keys.ToList(), ref tapTreeLine, hasReturnElements, twd );
                        if (systemTreeLine != null)
                        {
                            returnRezElement.AddChild(systemTreeLine);
                            // A second node for the same pipe is attached at the end of the chain,
                            // on the tap node when one is returned and otherwise on the line node,
                            // so the part of the pipe beyond its taps continues from there.
                            systemTreeTapChild = new SystemTreeElement(returnRezElement.Element);
                            if (tapTreeLine == null)
                            {
                                systemTreeLine.AddChild(systemTreeTapChild);
                            }
                            else
                            {
                                tapTreeLine.AddChild(systemTreeTapChild);
                            }
                        }
                        firstPipeWithTapsId = null;
                    }

                }

                // The outward walk continues from the chosen end connector, below the tap node
                // when a chain was built and below the root otherwise; iToolSideAdded is shared by
                // ref between both builders.
                if (systemTreeTapChild != null)
                {
                    SystemTreeElement invisibleElementTreeLine = null;
                    BuildSystemTreeWithInvisiblePoints( childSprinkler, ref iToolSideAdded , conEnd, systemTreeTapChild, addedIds,
                        unParsedIds, true, ref invisibleElementTreeLine, hasReturnElements, twd );
                }
                else
                {
                    SystemTreeElement invisibleElementTreeLine = null;
                    BuildSystemTreeWithInvisiblePoints( childSprinkler, ref iToolSideAdded, conEnd, returnRezElement, addedIds,
                        unParsedIds, true, ref invisibleElementTreeLine, hasReturnElements, twd );
                }
            }

            return returnRezElement;
        }

        /// <summary>
        /// Picks the first non-logical connector in the piping or HVAC domain that sits at an end
        /// of the curve, within 0.0001, and whose flow direction equals the walk's outgoing
        /// direction. When none matches, connectorToGoFrom keeps the value the caller passed in.
        /// </summary>
        private void GetConnectorToGoFromForDirectionalMepCurve(TreeWalkDirection d, ConnectorManager cm, ref Connector connectorToGoFrom, Curve locCurve)
        {
            foreach (Connector c in cm.Connectors)
            {
                if (c.ConnectorType != ConnectorType.Logical
                    && (c.Domain == Domain.DomainHvac || c.Domain == Domain.DomainPiping)
                    && c.Direction == d.GetFlowOut()
                    && (c.Origin.DistanceTo(CurveUtils.GetEndPoint(locCurve, 0)) < 0.0001 || c.Origin.DistanceTo(CurveUtils.GetEndPoint(locCurve, 1)) < 0.0001))
                {
                    connectorToGoFrom = c;
                    break;
                }
            }
        }
    }
}
