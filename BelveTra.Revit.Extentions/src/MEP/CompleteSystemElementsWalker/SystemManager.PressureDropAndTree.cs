/*
 * Builds trees of connected duct and pipe elements by walking Revit connectors, reads each
 * element's pressure drop and velocity, and tags sprinkler-system pipes and fittings as range,
 * distribution or sprinkler. BuildLineTree starts at one element and lets BuildSystemTree follow
 * connectors whose direction is the walk's outflow, collecting every reached node in a flat list.
 * Unless selection-only or design-point mode is asked for, SetLineDrop then runs BuildLine from
 * each collected element, which walks against that flow, and copies the resulting TotalLineDrop
 * back. CollectAdditionalInformationForSystemWithInvisiblePoints separately walks a finished tree
 * top-down and lets JunctionCheck classify junctions. Instance state shared between calls is the
 * elementConnectors direction map read by the velocity lookup and the system type set from the
 * start element's category.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;

using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;
namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    public partial class SystemManager
    {
        public event System.ComponentModel.CancelEventHandler ElementValidationHandler;

        /// <summary>
        /// Keyed by element id integer, then by connector origin, giving that connector's flow
        /// direction. When it holds any entry, the velocity lookup trusts this map instead of
        /// Revit's own connector Direction to decide which neighbouring connectors are outgoing.
        /// </summary>
        public Dictionary<int, Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection>> elementConnectors = new Dictionary<int, Dictionary<XYZ, SystemTypeEnumeration.ConnectorFlowDirection>>();
        /// <summary>
        /// Set by SetSystemTypeEnumeration from the start element of BuildLineTree; stays Other
        /// until a duct or pipe category is seen.
        /// </summary>
        private SystemTypeEnumeration.SystemType _systemTypeEnum = SystemTypeEnumeration.SystemType.Other;
        /// <summary>
        /// This and the next flag both default to true and are replaced only by the two-flag
        /// constructor.
        /// </summary>
        public bool calculatePreasuseDrop = true;
        public bool calculateFittingsPreasureDrop = true;

        private ElementId firstPipeWithTapsId = null;
        private List<int> elementsToOmmitForRangePipeLeave = null;

        /// <summary>
        /// Returns the velocity of the connector's owner, or, when that is near zero, the first
        /// positive velocity found by following attached connectors on other elements that count as
        /// outgoing. Each recursive step looks only at the refs of the one connector it was given,
        /// not at the other connectors of its owner. Any exception is swallowed and whatever
        /// velocity was read so far, possibly 0, is returned.
        /// </summary>
        private double GetVelocityFromAnyNearestElementToInConnector(Connector connector)
        {
            double Velocity = 0;
            try
            {
                if (connector.Owner != null)
                {
                    // The duct velocity parameter is tried first and the pipe one only when it is
                    // absent, so one lookup serves both domains.
                    Parameter velocityParam = ParameterUtilsAc.GetParameter(connector.Owner, BuiltInParameter.RBS_VELOCITY);

                    if (velocityParam == null)
                        velocityParam = ParameterUtilsAc.GetParameter(connector.Owner, BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);

                    if (velocityParam != null)
                        Velocity = velocityParam.AsDouble();

                    // Values below 0.001 internal units are treated as no velocity, which is what
                    // starts the search through neighbours.
                    if (Velocity < 0.001)
                    {
                        if (connector.AllRefs != null && connector.AllRefs.Size > 0)
                        {
                            foreach (Connector cref in connector.AllRefs)
                            {
                                // Refs that point back to the same element are skipped so the
                                // search only moves to other elements.
                                if (cref.Owner != null && cref.Owner.Id.IntegerValue != connector.Owner.Id.IntegerValue)
                                {
                                    Connector crout = null;
                                    // With an empty map the Revit connector direction decides;
                                    // with a filled map the neighbour must be in it, its origin
                                    // must be listed, and the listed direction must be OUT,
                                    // otherwise the neighbour is ignored.
                                    if (elementConnectors == null || (elementConnectors != null && elementConnectors.Count == 0))
                                    {
                                        if (cref.Direction == FlowDirectionType.Out)
                                            crout = cref;
                                    }
                                    else if (elementConnectors != null && elementConnectors.Count > 0 && elementConnectors.ContainsKey(cref.Owner.Id.IntegerValue) && ContainsOrigin(cref, elementConnectors[cref.Owner.Id.IntegerValue]) && GetConnectorsDirection(cref, elementConnectors[cref.Owner.Id.IntegerValue]) == SystemTypeEnumeration.ConnectorFlowDirection.OUT)
                                        crout = cref;

                                    if (crout != null)
                                    {
                                        // The first neighbour chain that yields more than 0.001
                                        // ends the whole search; later refs are not examined.
                                        Velocity = GetVelocityFromAnyNearestElementToInConnector(cref);
                                        if (Velocity > 0.001)
                                        {
                                            return Velocity;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return Velocity;

        }
        /// <summary>
        /// Climbs from a node toward the root and returns the first positive Velocity met, or 0 if
        /// no ancestor has one.
        /// </summary>
        private double GetVelocityFromNearesParent(SystemTreeElement te)
        {
            double velocity = 0;
            if (te.Velocity > 0)
                return te.Velocity;

            else if (te != null && te.Parent != null)
                velocity = GetVelocityFromNearesParent(te.Parent);
            return velocity;
        }

        /// <summary>
        /// Depth-first search down the subtree in child order; the first positive Velocity found in
        /// any branch is returned and the remaining siblings are not visited.
        /// </summary>
        private double GetVelocityFromNearesChild(SystemTreeElement te)
        {
            double velocity = 0;

            if (te.Velocity > 0)
                return te.Velocity;

            else if (te != null && te.Childs != null && te.Childs.Count > 0)
            {
                foreach (SystemTreeElement child in te.Childs)
                {
                    velocity = GetVelocityFromNearesChild(child);
                    if (velocity > 0)
                        break;
                }
            }
            return velocity;
        }

        /// <summary>
        /// The tee loss is k·v²/(2g), with v in metres per second, converted to pascals at 9807 Pa
        /// per metre of water and stored in API units. k is 1 only when the domain connectors
        /// count one in and two out, or two in and one out; any other count gives a drop of 0.
        /// The connector angles are read but do not affect the result.
        /// </summary>
        private void CalculatePreasureDropForTee(MechanicalFitting mf, SystemTreeElement te, Connector inC, Connector outC, double g)
        {
            // Counters of HVAC and piping connectors by direction; connectors of other domains and
            // bidirectional ones count toward neither.
            int inno = 0;
            int outno = 0;
            int angle_inIntValue = (int)(te.ConnectorIn.Angle * 100);
            int angle_outIntValue = (int)(te.ConnectorOut.Angle * 100);
            foreach (Connector c in mf.ConnectorManager.Connectors)
            {
                if (c.Domain == Domain.DomainHvac || c.Domain == Domain.DomainPiping)
                    if (c.Direction == FlowDirectionType.In)
                        inno++;
                    else if (c.Direction == FlowDirectionType.Out)
                        outno++;
            }
            double k = 0;
            if (inno == 1 && outno == 2)
            {
                k = 1.0;
            }
            else if (inno == 2 && outno == 1)
            {
                k = 1.0;
            }
            // Worked example: at 2 m/s with g = 9.81 and k = 1 the drop is 4 / 19.62 × 9807 ≈ 1999
            // Pa before conversion back to API units.
            double velocity = UnitUtilities.UnitsFromApiConversionExtensionMethods.DUT_METERS_PER_SECOND_FromApi(te.Velocity);
            te.PressureDrop = UnitUtilities.UnitsToApiConversionExtensionMethods.DUT_PASCALS_ToApi(k * Math.Pow(velocity, 2) / (2 * g) * 9807);
        }
        #region Constructors
        public SystemManager()
        {
        }
        /// <summary>
        /// Binds the manager to the active document: a new UIDocument is created over it, and the
        /// application creation object and application services are taken from it for later use.
        /// </summary>
        public SystemManager(UIApplication uiApp)
        {
            this._uiApp = uiApp;
            this._uidoc = new UIDocument(uiApp.ActiveUIDocument.Document);
            this._appCreation = uiApp.ActiveUIDocument.Document.Application.Create;
            this._applicationServices = this._uidoc.Application.Application;
        }

        /// <summary>
        /// Used when no Revit UI context is needed; only the two calculation flags are set and the
        /// UI fields stay unassigned.
        /// </summary>
        public SystemManager(bool calculatePreasuseDrop, bool calculateFittingsPreasureDrop)
        {
            this.calculatePreasuseDrop = calculatePreasuseDrop;
            this.calculateFittingsPreasureDrop = calculateFittingsPreasureDrop;
        }

        #endregion
        /// <summary>
        /// Ducts, flex ducts and duct placeholders map to Ducts; pipes, flex pipes and pipe
        /// placeholders map to Pipes. A category in neither group leaves the previous value
        /// unchanged, and only an exception (for example a missing category) forces Other.
        /// </summary>
        private void SetSystemTypeEnumeration(Element eSystem)
        {
            try
            {
                if (eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctCurves ||
                   eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_FlexDuctCurves ||
                   eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlaceHolderDucts)
                {
                    _systemTypeEnum = SystemTypeEnumeration.SystemType.Ducts;
                }
                else if (eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves ||
                         eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_FlexPipeCurves ||
                         eSystem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlaceHolderPipes)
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
        /// Sluzi za dohvacanje pada tlaka za element. Kroz parametre elementa ili konektora.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        /// <param name="cm"></param>
        private static void GetElementsPreasureDrop(TreeWalkDirection d, SystemTreeElement e, ConnectorManager cm)
        {
            // Order matters: the element's own pressure-drop parameter is read first, cleared for
            // fittings, the connector value is applied for the listed categories, and then any
            // surviving parameter value overwrites it.
            Parameter p = null;
            try
            {
                p = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_PRESSURE_DROP);

                // The duct pressure-drop parameter is tried first, the pipe one only when the
                // first is missing.
                if (p == null)
                    p = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_PIPE_PRESSUREDROP_PARAM);
            }
            catch
            {
                p = null;
            }
            HashSet<int> ductsHashSetForExclude = new HashSet<int>();
            ductsHashSetForExclude.Add((int)BuiltInCategory.OST_PipeFitting);
            ductsHashSetForExclude.Add((int)BuiltInCategory.OST_DuctFitting);
            ductsHashSetForExclude.Add((int)BuiltInCategory.OST_DuctFittingCenterLine);
            ductsHashSetForExclude.Add((int)BuiltInCategory.OST_PipeFittingCenterLine);

            // Duct and pipe fittings, including their centre-line categories, never take the
            // parameter value here, so their PressureDrop stays whatever the tree node already
            // held.
            if (e.Element != null && e.Element.Category != null && e.Element.Category.Id != null && ductsHashSetForExclude.Contains(e.Element.Category.Id.IntegerValue))
            {
                p = null;
            }

            HashSet<int> pipeHashSetForUseConnecotrPreasureDrop = new HashSet<int>();
            pipeHashSetForUseConnecotrPreasureDrop.Add((int)BuiltInCategory.OST_DuctTerminal);
            pipeHashSetForUseConnecotrPreasureDrop.Add((int)BuiltInCategory.OST_MechanicalEquipment);
            pipeHashSetForUseConnecotrPreasureDrop.Add((int)BuiltInCategory.OST_DuctAccessory);
            pipeHashSetForUseConnecotrPreasureDrop.Add((int)BuiltInCategory.OST_PipeAccessory);
            pipeHashSetForUseConnecotrPreasureDrop.Add((int)BuiltInCategory.OST_PlumbingFixtures);
            pipeHashSetForUseConnecotrPreasureDrop.Add((int)BuiltInCategory.OST_Sprinklers);

            try
            {
                // For terminals, equipment, accessories, plumbing fixtures and sprinklers the drop
                // comes from the first non-reference connector whose direction equals the walk's
                // inflow; later matching connectors are ignored.
                if (e.Element != null && e.Element.Category != null && e.Element.Category.Id != null && pipeHashSetForUseConnecotrPreasureDrop.Contains(e.Element.Category.Id.IntegerValue))
                {
                    foreach (Connector c in cm.Connectors)
                    {
                        if (c != null && c.ConnectorType != ConnectorType.Reference && c.Direction == d.GetFlowIn())
                        {
                            e.PressureDrop = c.PressureDrop;
                            break;
                        }
                    }
                }
            }
            catch
            {

            }
            // When an element of those categories also has a pressure-drop parameter, this
            // assignment replaces the connector value read above.
            if (p != null)
            {
                e.PressureDrop = p.AsDouble();
            }
        }

        /// <summary>
        /// Equivalent round diameter of a rectangular section: 1.3 × (w·h)^0.625 / (w+h)^0.25. With
        /// w = h = 1 this gives 1.3 / 2^0.25 ≈ 1.093. With w and h both 0 the quotient is 0/0,
        /// which yields NaN rather than an exception, so the catch does not apply.
        /// </summary>
        public static void GetEquivalentDiameterRec(double w, double h, ref double eqD)
        {
            try
            {
                eqD = 1.3 * (Math.Pow(w * h, 0.625) / Math.Pow(w + h, 0.25));
            }
            catch
            {
                eqD = 0;
            }
        }
        /// <summary>
        /// Uses an ellipse perimeter o = 2π·√((a²+b²)/2) with semi-axes a = w/2, b = h/2, the area
        /// p = π·w·h/4, and eqD = 1.55 · p^0.625 / o^0.2. For w = h = 1, o = π, p ≈ 0.785 and eqD ≈
        /// 1.06.
        /// </summary>
        public static void GetEquivalentDiameterOval(double w, double h, ref double eqD)
        {
            try
            {
                double o = 2 * Math.PI * (Math.Pow(0.5 * (Math.Pow(w / 2, 2) + Math.Pow(h / 2, 2)), 0.5));
                double p = Math.PI * w * h / 4;
                eqD = 1.55 * (Math.Pow(p, 0.625)) / (Math.Pow(o, 0.2));
            }
            catch
            {
                eqD = 0;
            }
        }

        /// <summary>
        /// Pre-order depth-first walk that appends one ElementInfoCS per node with an element;
        /// nodes without an element are skipped but their children are still visited. Childs must
        /// be non-null on every node reached.
        /// </summary>
        public void CollectElements(List<ElementInfoCS> elements, SystemTreeElement e)
        {
            if (e.Element != null)
            {
                elements.Add(new ElementInfoCS(e.Element, true));
            }
            foreach (SystemTreeElement t in e.Childs)
            {
                CollectElements(elements, t);
            }
        }

        public SystemTreeElement BuildLineTree(Element eSystem, TreeWalkDirection.Direction direction, bool SelectOnlyInModel, bool DesignPointMode = false)
        {
            // visited and leaves are shared by the whole recursive walk; leaves ends up holding
            // only nodes that gained no child, but it is not returned.
            List<ElementId> visited = new List<ElementId>();
            Dictionary<ElementId, SystemTreeElement> leaves = new Dictionary<ElementId, SystemTreeElement>();
            SystemTreeElement root = new SystemTreeElement(eSystem);
            List<SystemTreeElement> elements = new List<SystemTreeElement>();
            Parameter param = ParameterUtilsAc.GetParameter(eSystem, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);
            SetSystemTypeEnumeration(eSystem);

            bool isSmartFabricationOfOneDirection = false;
            // Without a classification parameter on the start element the walk never filters by
            // classification.
            if (param != null)
            {
                // A classification that contains the return or supply text makes the walk keep to
                // that one direction; an empty classification leaves it off.
                if (!String.IsNullOrEmpty(param.AsString()) && (param.AsString().IndexOf(SystemGlobalParameters.returnDirection) >= 0 || param.AsString().IndexOf(SystemGlobalParameters.supplyDirection) >= 0))
                {
                    isSmartFabricationOfOneDirection = true;
                }
            }
            // elements is filled in visit order and is the only input SetLineDrop uses; the tree
            // shape itself is not needed there.
            BuildSystemTree(new TreeWalkDirection(direction), root, visited, elements, leaves, isSmartFabricationOfOneDirection);
            // Line drops are computed only in full mode, since SetLineDrop builds one extra walk
            // per collected element.
            if (!SelectOnlyInModel && !DesignPointMode)
            {
                SetLineDrop(elements, new TreeWalkDirection(direction));
            }
            return root;
        }

        /// <summary>
        /// Returns true only when the node was accepted, so the caller attaches a child only after
        /// its whole subtree was built. A node is rejected when already visited, when it lacks the
        /// classification parameter, when the one-direction filter applies and its classification
        /// is empty or lacks the walk's direction text, or when no connector manager is found.
        /// </summary>
        private bool BuildSystemTree(TreeWalkDirection d, SystemTreeElement e, List<ElementId> visited, List<SystemTreeElement> elements, Dictionary<ElementId, SystemTreeElement> leaves, bool checkSystemClasification)
        {
            if (visited.Contains(e.Id))
                return false;

            Parameter declarationStatus = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);

            if (declarationStatus == null)
                return false;

            if (checkSystemClasification)
            {
                string status = declarationStatus.AsString();

                if (String.IsNullOrEmpty(status) || (!String.IsNullOrEmpty(status) && status.IndexOf(d.GetDirection()) < 0))
                    return false;
            }
            ConnectorManager m = null;
            // Marking the node visited before descending is what stops loops in the connector
            // graph; it also happens before the connector-manager check, so an element without one
            // is never retried.
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve p = (MEPCurve)e.Element;
                m = p.ConnectorManager;
            }
            if ((e.Element is FamilyInstance))
            {
                FamilyInstance fi = (FamilyInstance)e.Element;
                m = fi.MEPModel.ConnectorManager;
            }
            if (m == null) return false;
            // The element's drop is read once here, using the walk's inflow direction to pick the
            // connector for terminals and similar categories.
            GetElementsPreasureDrop(d, e, m);
            elements.Add(e);
            // Every accepted node starts as a leaf and is removed as soon as one child is
            // attached; visited guarantees the key is not added twice.
            leaves.Add(e.Id, e);

            foreach (Connector c in m.Connectors)
            {
                // Only non-reference HVAC or piping connectors that flow out in the walk direction
                // are followed, and only attached connectors that flow in are taken as children;
                // reference connectors are never followed.
                if (c.ConnectorType != ConnectorType.Reference && (c.Domain == Domain.DomainHvac || c.Domain == Domain.DomainPiping) && c.Direction == d.GetFlowOut())
                {
                    foreach (Connector cref in c.AllRefs)
                    {
                        if (cref.ConnectorType != ConnectorType.Reference && cref.Direction == d.GetFlowIn())
                        {
                            SystemTreeElement child = new SystemTreeElement(cref.Owner);
                            if (BuildSystemTree(d, child, visited, elements, leaves, checkSystemClasification))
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
        /// For each element of the flat list, builds the line that leads to it against the flow and
        /// copies its computed TotalLineDrop onto the element. An element whose root gets neither
        /// connector set, meaning it has no matching inflow connector, keeps its previous
        /// TotalLineDrop.
        /// </summary>
        public void SetLineDrop(List<SystemTreeElement> elements, TreeWalkDirection direction)
        {
            foreach (SystemTreeElement e in elements)
            {
                SystemTreeElement childTreeElement = BuildLine(e.Element, direction);
                if (childTreeElement.ConnectorIn == null && childTreeElement.ConnectorOut == null)
                {

                }
                else
                {

                    // The supply and return calculations receive the same reversed line; only the
                    // walk direction chooses which one runs.
                    if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                    {
                        CalculateSupplyLine(childTreeElement, false);
                    }
                    else
                    {
                        CalculateReturnLine(childTreeElement, false);
                    }
                    e.TotalLineDrop = childTreeElement.TotalLineDrop;
                }
            }
        }

        /// <summary>
        /// Each call starts with a fresh visited list, so lines built for different elements are
        /// independent and may share elements; a list of n elements can therefore lead to up to n
        /// full walks.
        /// </summary>
        public SystemTreeElement BuildLine(Element eSystem, TreeWalkDirection direction)
        {
            List<ElementId> visited = new List<ElementId>();
            SystemTreeElement root = new SystemTreeElement(eSystem);
            BuildLine(root, visited, direction);
            return root;
        }

        /// <summary>
        /// Mirrors BuildSystemTree but walks against the flow: it leaves through the node's inflow
        /// connectors and enters neighbours through their outflow connectors. Unlike the tree walk,
        /// an empty classification is accepted here, and only a non-empty one lacking the direction
        /// text rejects the node.
        /// </summary>
        private bool BuildLine(SystemTreeElement e, List<ElementId> visited, TreeWalkDirection direction)
        {
            if (visited.Contains(e.Id))
                return false;

            Parameter declarationStatus = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM);

            if (declarationStatus == null)
                return false;

            string status = declarationStatus.AsString();
            if (!String.IsNullOrEmpty(status) && status.IndexOf(direction.GetDirection()) < 0)
                return false;

            ConnectorManager m = null;
            visited.Add(e.Id);
            if (e.Element is MEPCurve)
            {
                MEPCurve p = (MEPCurve)e.Element;
                m = p.ConnectorManager;
            }
            if ((e.Element is FamilyInstance))
            {
                FamilyInstance fi = (FamilyInstance)e.Element;
                m = fi.MEPModel.ConnectorManager;
            }
            if (m == null) return false;

            // Pressure drop and then velocity are stored on the node before its neighbours are
            // visited, so each node carries its own values for the line calculation.
            GetElementsPreasureDrop(direction, e, m);

            Parameter v = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_VELOCITY);

            if (v == null)
                v = ParameterUtilsAc.GetParameter(e.Element, BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
            if (v != null)
            {
                e.Velocity = v.AsDouble();
            }
            foreach (Connector c in m.Connectors)
            {
                // With several matching inflow connectors the node's connector field ends up
                // holding the last one, while children are still collected through all of them.
                if (c.ConnectorType != ConnectorType.Reference && (c.Domain == Domain.DomainHvac || c.Domain == Domain.DomainPiping) && c.Direction == direction.GetFlowIn())
                {
                    // On supply the node's inflow connector is its ConnectorIn; on return the same
                    // physical connector is stored as ConnectorOut, keeping the fields in terms of
                    // the line being calculated.
                    if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                    {
                        e.ConnectorIn = c;
                    }
                    else
                    {
                        e.ConnectorOut = c;
                    }

                    foreach (Connector cref in c.AllRefs)
                    {
                        // Unlike the tree walk, the attached connector is also checked for HVAC or
                        // piping domain before it is followed.
                        if (cref.ConnectorType != ConnectorType.Reference && (cref.Domain == Domain.DomainHvac || cref.Domain == Domain.DomainPiping) && cref.Direction == direction.GetFlowOut())
                        {
                            SystemTreeElement child = new SystemTreeElement(cref.Owner);
                            // The child gets the connector on its side of the joint, in the
                            // opposite role to the one the parent received.
                            if (direction.WalkDirection == TreeWalkDirection.Direction.Supply)
                            {
                                child.ConnectorOut = cref;
                            }
                            else
                            {
                                child.ConnectorIn = cref;
                            }

                            if (BuildLine(child, visited, direction))
                            {
                                e.AddChild(child);
                            }

                        }
                    }
                }
            }
            return true;


        }

        /// <summary>
        /// Walks a finished tree top-down and tags nodes: sprinklers, range and non-range pipes,
        /// fittings on a range, and junctions that JunctionCheck classifies. A node whose id is in
        /// sprinklerLeaves is skipped together with its whole subtree. Because parents are handled
        /// before children, marks that JunctionCheck puts on child pipes are already present when
        /// those pipes are visited.
        /// </summary>
        public static void CollectAdditionalInformationForSystemWithInvisiblePoints(ref SystemTreeElement systemTreeElement, Dictionary<string, PipeFixtureInformation> elementsPipeFixtureInformation, ref SystemTreeSpecificElements systemTreeSpecificElements)
        {
            if (systemTreeElement.Element != null && systemTreeSpecificElements.sprinklerLeaves.Contains(systemTreeElement.Id.IntegerValue))
            {
                return;
            }

            // Every node that is not skipped gets an info object here, so the later branches can
            // write to it directly.
            if (systemTreeElement.SystemTreeElementAdditionalInfo == null)
            {
                systemTreeElement.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
            }

            if (systemTreeElement.Element != null)
            {
                if (systemTreeElement.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers)
                {
                    if (systemTreeElement.SystemTreeElementAdditionalInfo == null)
                    {
                        systemTreeElement.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                    }
                    systemTreeElement.SystemTreeElementAdditionalInfo.FittingType = FittingType.Sprinkler;
                    systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType = PipeAssignedType.Sprinkler;
                }
                else if (systemTreeElement.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                {
                    if (systemTreeElement.Element is Autodesk.Revit.DB.FamilyInstance)
                    {
                        Autodesk.Revit.DB.FamilyInstance fi = (Autodesk.Revit.DB.FamilyInstance)systemTreeElement.Element;
                        MechanicalFitting mf = fi.MEPModel as MechanicalFitting;
                        // Crosses, tees and elbows always go to JunctionCheck; transitions and
                        // caps qualify only by the range status of their neighbouring pipes.
                        if (mf.PartType == PartType.Cross || mf.PartType == PartType.Tee || mf.PartType == PartType.Elbow)
                        {
                            JunctionCheck(ref systemTreeElement, elementsPipeFixtureInformation);
                        }
                        else if (mf.PartType == PartType.Transition && systemTreeElement.Parent != null && systemTreeElement.Parent.Element != null && systemTreeElement.Parent.Element is MEPCurve && !IsRangePipe(systemTreeElement.Parent.Element) && systemTreeElement.Childs != null
                            && systemTreeElement.Childs.Count == 1 && systemTreeElement.Childs[0].Element != null && systemTreeElement.Childs[0].Element is MEPCurve && IsRangePipe(systemTreeElement.Childs[0].Element))
                        {
                            JunctionCheck(ref systemTreeElement, elementsPipeFixtureInformation);
                        }
                        else if (mf.PartType == PartType.Transition && systemTreeElement.Parent != null && systemTreeElement.Parent.Element != null && systemTreeElement.Parent.Element is MEPCurve && IsRangePipe(systemTreeElement.Parent.Element) && systemTreeElement.Childs != null
                            && systemTreeElement.Childs.Count == 1 && systemTreeElement.Childs[0].Element != null && systemTreeElement.Childs[0].Element is MEPCurve && IsRangePipe(systemTreeElement.Childs[0].Element))
                        {
                            if (systemTreeElement.SystemTreeElementAdditionalInfo == null)
                            {
                                systemTreeElement.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                            }
                            systemTreeElement.SystemTreeElementAdditionalInfo.FittingType = FittingType.OnRange;
                        }
                        else if (mf.PartType == PartType.Cap && systemTreeElement.Parent != null && systemTreeElement.Parent.Element != null && systemTreeElement.Parent.Element is MEPCurve && IsRangePipe(systemTreeElement.Parent.Element))
                        {
                            if (systemTreeElement.SystemTreeElementAdditionalInfo == null)
                            {
                                systemTreeElement.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                            }
                            systemTreeElement.SystemTreeElementAdditionalInfo.FittingType = FittingType.OnRange;
                        }
                    }
                }
                else if (systemTreeElement.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                {
                    MEPCurve p = systemTreeElement.Element as MEPCurve;
                    if (IsRangePipe(systemTreeElement.Element))
                    {
                        systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType = PipeAssignedType.Range;
                        // Each range pipe id is recorded once, even if the same pipe is reached
                        // twice.
                        if (!systemTreeSpecificElements.rangePipes.Contains(systemTreeElement.Id.IntegerValue))
                            systemTreeSpecificElements.rangePipes.Add(systemTreeElement.Id.IntegerValue);
                    }
                    else if (systemTreeElement.SystemTreeElementAdditionalInfo == null || (systemTreeElement.SystemTreeElementAdditionalInfo != null &&
                        systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType != PipeAssignedType.Sprinkler))
                    {
                        systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType = PipeAssignedType.Distribution;
                    }
                }
            }
            else if (systemTreeElement.InvisiblePoint)
            {
                JunctionCheck(ref systemTreeElement, elementsPipeFixtureInformation);
            }
            if (systemTreeElement.Childs != null && systemTreeElement.Childs.Count > 0)
            {
                foreach (SystemTreeElement child in systemTreeElement.Childs)
                {
                    // A copy is needed because a foreach iteration variable cannot be passed by
                    // ref; the list entry itself is not replaced.
                    SystemTreeElement childTemp = child;
                    CollectAdditionalInformationForSystemWithInvisiblePoints(ref childTemp, elementsPipeFixtureInformation, ref systemTreeSpecificElements);
                }
            }
        }

        /// <summary>
        /// Classifies a node that has children by the range status of its parent and children. The
        /// four counters are filled by CheckIfParentIsRangePipe and CheckChildsForRange through
        /// ref. The result is FittingType Range with a RangeConnectionType and sprinkler count, or
        /// FittingType Sprinkler with the child pipes marked as sprinkler pipes. Nodes without
        /// children are left untouched, and every failure inside is swallowed, so assignments made
        /// before the failure remain.
        /// </summary>
        private static void JunctionCheck(ref SystemTreeElement systemTreeElement, Dictionary<string, PipeFixtureInformation> elementsPipeFixtureInformation)
        {
            try
            {
                if (systemTreeElement != null && systemTreeElement.Childs != null && systemTreeElement.Childs.Count > 0)
                {
                    if (systemTreeElement.SystemTreeElementAdditionalInfo == null)
                    {
                        systemTreeElement.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                    }

                    int noOfTermInChildsWithoutFittings = 0;
                    int numberOfChildrenWithSameDirectionAsParent = 0;
                    bool isConnectionType = false;
                    bool parentIsRangePipe = false;
                    if (systemTreeElement.Parent != null)
                        CheckIfParentIsRangePipe(systemTreeElement.Parent, ref parentIsRangePipe, ref numberOfChildrenWithSameDirectionAsParent, ref noOfTermInChildsWithoutFittings);
                    bool childFittingIsOnRange = false;
                    bool isItTheSameAsMainConnectorTypeForRange = true;
                    int childFittingIsOfTypeOnRange = 0;
                    if (systemTreeElement.Childs != null)
                    {
                        bool rangePipes = false;
                        CheckChildsForRange(systemTreeElement, ref rangePipes, ref childFittingIsOfTypeOnRange, ref numberOfChildrenWithSameDirectionAsParent, ref noOfTermInChildsWithoutFittings);
                        if (childFittingIsOfTypeOnRange > 0)
                        {
                            childFittingIsOnRange = true;
                        }
                        // When the parent is a range pipe and every child is also on a range, the
                        // node lies along a range rather than connecting one, so it is excluded
                        // from being a connection.
                        if ((childFittingIsOnRange && parentIsRangePipe) && childFittingIsOfTypeOnRange == systemTreeElement.Childs.Count)
                        {
                            isConnectionType = false;
                            isItTheSameAsMainConnectorTypeForRange = false;
                        }
                    }

                    // Otherwise, touching a range on either side makes the node a candidate
                    // connection, which the checks below may still cancel.
                    if (isItTheSameAsMainConnectorTypeForRange && (childFittingIsOnRange || parentIsRangePipe))
                    {
                        isConnectionType = true;
                    }

                    bool checkedTypeConnectionType = false;

                    // With a range parent and at least one child on a range, the node stays a
                    // connection only if the counts match one of four patterns and
                    // CheckChildsForDistributionFittings confirms it through the ref flag.
                    if (parentIsRangePipe && systemTreeElement.Childs != null && childFittingIsOfTypeOnRange >= 1)
                    {
                        if ((numberOfChildrenWithSameDirectionAsParent == 1 && noOfTermInChildsWithoutFittings == 2) ||
                        (numberOfChildrenWithSameDirectionAsParent == 1 && noOfTermInChildsWithoutFittings == 1) ||
                        (numberOfChildrenWithSameDirectionAsParent == 2 && noOfTermInChildsWithoutFittings == 1) ||
                        ((numberOfChildrenWithSameDirectionAsParent > 1) && numberOfChildrenWithSameDirectionAsParent == noOfTermInChildsWithoutFittings))
                        {
                            CheckChildsForDistributionFittings(systemTreeElement, ref checkedTypeConnectionType);
                        }

                        if (!checkedTypeConnectionType)
                            isConnectionType = false;
                    }
                    else if (parentIsRangePipe && systemTreeElement.Childs != null && childFittingIsOfTypeOnRange == 0)
                    {
                        int numberTees = 0;

                        // Same four count patterns as above; for example same-direction = 2 with
                        // term = 2 passes through the equality rule, while 1 and 3 passes none.
                        if ((numberOfChildrenWithSameDirectionAsParent == 1 && noOfTermInChildsWithoutFittings == 2) ||
                        (numberOfChildrenWithSameDirectionAsParent == 1 && noOfTermInChildsWithoutFittings == 1) ||
                        (numberOfChildrenWithSameDirectionAsParent == 2 && noOfTermInChildsWithoutFittings == 1) ||
                        ((numberOfChildrenWithSameDirectionAsParent > 1) && numberOfChildrenWithSameDirectionAsParent == noOfTermInChildsWithoutFittings))
                        {
                            CheckChildsForDistributionFittings(systemTreeElement, ref checkedTypeConnectionType);
                        }

                        // With a range parent, no child on a range and no confirmation, the node
                        // itself becomes a sprinkler fitting and its children are marked through
                        // SetChildsForSprinklerPipes.
                        if (!checkedTypeConnectionType)
                        {
                            isConnectionType = false;
                            if (systemTreeElement.SystemTreeElementAdditionalInfo == null)
                            {
                                systemTreeElement.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                            }
                            systemTreeElement.SystemTreeElementAdditionalInfo.FittingType = FittingType.Sprinkler;
                            SetChildsForSprinklerPipes(systemTreeElement);
                        }
                    }

                    if (isConnectionType)
                    {
                        try
                        {
                            systemTreeElement.SystemTreeElementAdditionalInfo.FittingType = FittingType.Range;
                            // Counts (same-direction, term) of (1,2) or (1,1) mean Sided; (2,1),
                            // or any equal pair above 1 such as (3,3), mean Centerd; anything
                            // else, such as (1,3), gives Unknown.
                            if ((numberOfChildrenWithSameDirectionAsParent == 1 && noOfTermInChildsWithoutFittings == 2) ||
                            (numberOfChildrenWithSameDirectionAsParent == 1 && noOfTermInChildsWithoutFittings == 1))
                            {
                                systemTreeElement.SystemTreeElementAdditionalInfo.RangeConnectionType = RangeConnectionType.Sided;
                            }
                            else if ((numberOfChildrenWithSameDirectionAsParent == 2 && noOfTermInChildsWithoutFittings == 1) ||
                            ((numberOfChildrenWithSameDirectionAsParent > 1) && numberOfChildrenWithSameDirectionAsParent == noOfTermInChildsWithoutFittings))
                            {
                                systemTreeElement.SystemTreeElementAdditionalInfo.RangeConnectionType = RangeConnectionType.Centerd;
                            }
                            else
                            {
                                systemTreeElement.SystemTreeElementAdditionalInfo.RangeConnectionType = RangeConnectionType.Unknown;
                            }
                            try
                            {
                                // With a range parent the sprinkler count is copied from the
                                // parent's SK; otherwise it is summed from the children below.
                                if (parentIsRangePipe)
                                {
                                    systemTreeElement.SystemTreeElementAdditionalInfo.RangeSprinklerCount = systemTreeElement.Parent.PipeFixtureInformation.SK;
                                }
                                else
                                {
                                    int numberOfSprinklers = 0;
                                    int numberOfRanges = 0;
                                    int numberOfDistributions = 0;
                                    if (systemTreeElement.Childs != null)
                                    {
                                        foreach (SystemTreeElement child in systemTreeElement.Childs)
                                        {
                                            if (child.Element != null)
                                            {
                                                // Fitting children are counted through
                                                // CountDistributionRange, non-range pipe children
                                                // count as distributions, and range pipe children
                                                // add the SK stored under their element id string
                                                // when the dictionary has it.
                                                if (child.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                                                {
                                                    bool atLeastOneRangePipe = false;
                                                    CountDistributionRange(ref atLeastOneRangePipe, child, ref numberOfDistributions, ref numberOfRanges, ref numberOfSprinklers, ref elementsPipeFixtureInformation);
                                                }
                                                else if (!IsRangePipe(child.Element))
                                                {
                                                    numberOfDistributions++;
                                                }
                                                else
                                                {
                                                    if (elementsPipeFixtureInformation != null && elementsPipeFixtureInformation.ContainsKey(child.Element.Id.IntegerValue.ToString()))
                                                    {
                                                        numberOfSprinklers += elementsPipeFixtureInformation[child.Element.Id.IntegerValue.ToString()].SK;
                                                    }
                                                    numberOfRanges++;
                                                }
                                            }

                                            // A fitting child with exactly one child is checked
                                            // for leading into a range, and is marked OnRange
                                            // itself if it does.
                                            if (child.Element != null && child.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting && child.Childs != null && child.Childs.Count == 1)
                                            {
                                                CheckFittingIfIsOfTypeOnRange(child, child);
                                            }
                                        }
                                    }
                                    // Only the sprinkler total is stored; the range and
                                    // distribution counts stay local to this call.
                                    systemTreeElement.SystemTreeElementAdditionalInfo.RangeSprinklerCount = numberOfSprinklers;
                                }
                            }
                            catch
                            {

                            }
                        }
                        catch
                        {

                        }
                    }
                    try
                    {

                        // A node that ended up not being a Range fitting but has a range parent
                        // and children on a range becomes a sprinkler fitting. Each fitting child
                        // and each non-range pipe child is then marked as a sprinkler pipe with
                        // all leaves below it, and fitting children also get FittingType
                        // Sprinkler.
                        if (systemTreeElement.SystemTreeElementAdditionalInfo.FittingType != FittingType.Range && childFittingIsOnRange && childFittingIsOfTypeOnRange > 0 && parentIsRangePipe)
                        {
                            if (systemTreeElement.SystemTreeElementAdditionalInfo == null)
                            {
                                systemTreeElement.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                            }
                            systemTreeElement.SystemTreeElementAdditionalInfo.FittingType = FittingType.Sprinkler;
                            foreach (SystemTreeElement child in systemTreeElement.Childs)
                            {
                                if (child.Element != null && ((child.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting) || (child.Element is Autodesk.Revit.DB.MEPCurve && !IsRangePipe(child.Element))))
                                {
                                    if (child.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting && child.Childs.Count == 1 && child.Childs[0].Element != null && child.Childs[0].Element is Autodesk.Revit.DB.MEPCurve && !IsRangePipe(child.Childs[0].Element))
                                    {
                                        if (child.SystemTreeElementAdditionalInfo == null)
                                        {
                                            child.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                                        }
                                        child.SystemTreeElementAdditionalInfo.PipeAssignedType = PipeAssignedType.Sprinkler;
                                        SetAsSprinklerTypeAllLeaveas(child);

                                    }
                                    else
                                    {
                                        if (child.SystemTreeElementAdditionalInfo == null)
                                        {
                                            child.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                                        }
                                        child.SystemTreeElementAdditionalInfo.PipeAssignedType = PipeAssignedType.Sprinkler;
                                        SetAsSprinklerTypeAllLeaveas(child);
                                    }

                                    if (child.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                                    {
                                        if (child.SystemTreeElementAdditionalInfo == null)
                                        {
                                            child.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                                        }
                                        child.SystemTreeElementAdditionalInfo.FittingType = FittingType.Sprinkler;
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
            catch
            {

            }
        }

        /// <summary>
        /// Follows a chain of single-child nodes down from child and marks parent OnRange at the
        /// first node that is a range pipe or a fitting whose single child is a range pipe. The
        /// walk stops without marking at any node with no children or several children, so a branch
        /// before the range leaves parent unchanged.
        /// </summary>
        private static void CheckFittingIfIsOfTypeOnRange(SystemTreeElement parent, SystemTreeElement child)
        {
            if (child.Element != null && ((child.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting && child.Childs != null && child.Childs.Count == 1 && child.Childs[0].Element != null && child.Childs[0].Element is Autodesk.Revit.DB.MEPCurve && IsRangePipe(child.Childs[0].Element))
                || (child.Element is Autodesk.Revit.DB.MEPCurve && IsRangePipe(child.Element))))
            {
                if (parent.SystemTreeElementAdditionalInfo == null)
                {
                    parent.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                }
                parent.SystemTreeElementAdditionalInfo.FittingType = FittingType.OnRange;
            }
            else if (child.Childs != null && child.Childs.Count == 1)
            {
                CheckFittingIfIsOfTypeOnRange(parent, child.Childs[0]);
            }
        }
    }
}
