/*
 * Models one node in a tree of Revit elements that make up a piping system. Each node wraps an
 * Element, its inlet and outlet connectors, a parent link and a list of children. AddChild links a
 * child to this node. Before that, if this node is marked as an invisible point, it records a
 * location point for the child. Per-node hydraulic values are stored here, and velocity is seeded
 * from the element's pipe velocity parameter at construction. Balanced is not held in memory but
 * read from and written to a parameter on the element. Both CollectElements overloads walk the
 * subtree depth-first, visiting a parent before its children.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Utilities;

using BelveTra.Revit.Extentions.MEP.SystemElementsWalker;
namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    public class SystemTreeElement
    {
        /// <summary>
        /// Filled only by SetInvisiblePointOrigin while InvisiblePoint is true, and stays null
        /// until the first point is found.
        /// </summary>
        public List<XYZ> InvisiblePointPoints;
        public XYZ InvisiblePointLocation;

        private Element e;
        private Connector cOut;
        private Connector cIn;

        private PipeFixtureInformation pipeFixtureInformation;

        public bool InvisiblePoint;
        public bool directConnectionToPipe;

        public SystemTreeElementAdditionalInfo SystemTreeElementAdditionalInfo { get; set; }

        private bool optimized;
        private List<SystemTreeElement> childs;

        private SystemTreeElement parent;

        private double pressureDrop;
        private double pressureDropB;
        private double totalLineDrop;
        private double flow;
        private double velocity;

        public bool DesignPoint { get; set; }

        /// <summary>
        /// Chains to the parameterless constructor first so the child list exists. Velocity stays 0
        /// when the element has no pipe velocity parameter.
        /// </summary>
        public SystemTreeElement(Element e) : this()
        {
            this.e = e;
            Parameter p = ParameterUtilsAc.GetParameter(e, BuiltInParameter.RBS_PIPE_VELOCITY_PARAM);
            if (p != null)
            {
                velocity = p.AsDouble();
            }
        }

        /// <summary>
        /// Each instance gets a new random GUID string unless it is assigned later.
        /// </summary>
        public string GUID { get; set; } = Guid.NewGuid().ToString();
        public Guid invisiblePointId { get; set; }
        public int orderNumber = 0;

        public bool Optimized { get { return optimized; } set { optimized = value; } }

        public PipeFixtureInformation PipeFixtureInformation { get => pipeFixtureInformation; set => pipeFixtureInformation = value; }

        /// <summary>
        /// Not cached, so every get and set goes to the element's parameter. It reads false when
        /// the parameter is missing or holds anything but 1. A set is silently dropped when the
        /// parameter is missing, and, like any Revit parameter write, it needs an open transaction.
        /// </summary>
        public bool Balanced
        {
            get
            {
                Parameter balanced = ParameterUtilsAc.GetParameter(e, SystemGlobalParameters.Balanced_ParameterName);
                if (balanced != null)
                {
                    if (balanced.AsInteger() == 1)
                    {
                        return true;
                    }
                }
                return false;
            }
            set
            {
                Parameter balanced = ParameterUtilsAc.GetParameter(e, SystemGlobalParameters.Balanced_ParameterName);
                if (balanced != null)
                {
                    balanced.Set(value ? 1 : 0);
                }
            }
        }

        public Connector ConnectorIn { get => cIn; set => cIn = value; }
        public Connector ConnectorOut { get => cOut; set => cOut = value; }
        public Element Element { get => e; }
        /// <summary>
        /// Dereferences the element, so it throws for a node built with the parameterless
        /// constructor until SetElement is called.
        /// </summary>
        public ElementId Id { get => e.Id; }

        #region Calculate fields

        /// <summary>
        /// Has no setter, so only AddChild assigns it. RemoveChild leaves it unchanged, and
        /// children placed through the Childs setter get no parent.
        /// </summary>
        public SystemTreeElement Parent { get => parent; }
        public List<SystemTreeElement> Childs { get => childs; set => childs = value; }

        public double PressureDrop { get => pressureDrop; set => pressureDrop = value; }
        public double PressureDropB { get => pressureDropB; set => pressureDropB = value; }
        /// <summary>
        /// Sums both drops; for example, PressureDrop 1.5 and PressureDropB 0.5 give 2.0.
        /// </summary>
        public double TotalPressureDrop { get => pressureDropB + pressureDrop; }
        public double TotalLineDrop { get => totalLineDrop; set => totalLineDrop = value; }
        public double Flow { get => flow; set => flow = value; }
        /// <summary>
        /// Pipe velocity. Initialize in the ctor
        /// </summary>
        public double Velocity { get => velocity; set => velocity = value; }

        #endregion

        public SystemTreeElement()
        {
            optimized = false;
            childs = new List<SystemTreeElement>();
        }

        public void AddChild(SystemTreeElement e)
        {
            // Runs before the child's parent link is set; the fallback inside uses this node's own
            // Parent.
            SetInvisiblePointOrigin(e);
            e.parent = this;
            childs.Add(e);
        }

        public void SetInvisiblePointOrigin(SystemTreeElement child)
        {
            try
            {
                if (InvisiblePoint)
                {
                    XYZ point = LocationUtils.GetLocationPointPoint(child.Element);
                    if (point == null)
                    {
                        // When no point is found for the child's element, the point of this node's
                        // parent element is used instead.
                        if (Parent != null)
                        {
                            point = LocationUtils.GetLocationPointPoint(Parent.Element);
                        }
                    }
                    if (point != null)
                    {
                        if (InvisiblePointPoints == null)
                            InvisiblePointPoints = new List<XYZ>();
                        InvisiblePointPoints.Add(point);
                    }
                }
            }
            catch (Exception) { }
        }

        public void RemoveChild(SystemTreeElement e)
        {
            childs.Remove(e);
        }

        /// <summary>
        /// Nodes without an element are skipped, but their children are still visited.
        /// </summary>
        public void CollectElements(ref List<ElementInfoCS> elements, SystemTreeElement systemTreeElement = null)
        {
            if (systemTreeElement == null)
            {
                systemTreeElement = this;
            }

            if (systemTreeElement.Element != null)
                elements.Add(new ElementInfoCS(systemTreeElement.Element, true));

            foreach (var child in systemTreeElement.Childs)
            {
                CollectElements(ref elements, child);
            }
        }

        /// <summary>
        /// Adds every node, including those without an element. For root A with children B (which
        /// has child D) and C, the order is A, B, D, C.
        /// </summary>
        public void CollectElements(ref List<SystemTreeElement> elements, SystemTreeElement systemTreeElement = null)
        {
            if (systemTreeElement == null)
            {
                systemTreeElement = this;
            }

            elements.Add(systemTreeElement);

            foreach (var child in systemTreeElement.Childs)
            {
                CollectElements(ref elements, child);
            }
        }

        public PipeAssignedType GetPipeAssignedType()
        {
            try
            {
                if (this.SystemTreeElementAdditionalInfo != null)
                {
                    return this.SystemTreeElementAdditionalInfo.PipeAssignedType;
                }
            }
            catch (Exception) { }

            // Returned when no additional info is attached.
            return PipeAssignedType.Unknown;
        }

        /// <summary>
        /// Velocity is not re-read here, so it keeps the value taken from the element passed to the
        /// constructor.
        /// </summary>
        public void SetElement(Element element)
        {
            e = element;
        }

        public override string ToString()
        {
            // Invisible points return a fixed label, so Id and the element are not touched for
            // them.
            if (!InvisiblePoint)
                return Id.ToString();
            else
                return "Invisible point";
        }
    }
}
