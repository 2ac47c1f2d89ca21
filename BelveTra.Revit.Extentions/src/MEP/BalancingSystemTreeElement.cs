/*
 * Represents one element as a node of a balancing tree, linking it to its parent and children and
 * carrying the connectors, pressure drops, velocity and flags that the balancing code fills in.
 * Parent can't be set from outside and is assigned only by AddChild, so children must be attached
 * through AddChild for both links to agree.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.MEP
{
    /// <summary>
    /// A node of the balancing tree: one element with its connectors, its own and line pressure
    /// drops and the extra drop ("Pressure Drop B") the balancer gives it.
    /// </summary>
    public class BalancingSystemTreeElement
    {
        private Element e;
        private BalancingSystemTreeElement parent;
        private List<BalancingSystemTreeElement> childs = new List<BalancingSystemTreeElement>();

        public BalancingSystemTreeElement(Element e)
        {
            this.e = e;
        }

        public Element Element { get => e; }
        public ElementId Id { get => e.Id; }
        public BalancingSystemTreeElement Parent { get => parent; }
        /// <summary>
        /// Assigning a new list does not set Parent on its entries.
        /// </summary>
        public List<BalancingSystemTreeElement> Childs { get => childs; set => childs = value; }

        public Connector ConnectorIn { get; set; }
        public Connector ConnectorOut { get; set; }

        public bool Balanced { get; set; }
        public bool Optimized { get; set; }

        public double PressureDrop { get; set; }
        public double PressureDropB { get; set; }
        /// <summary>
        /// Own drop plus the added drop, e.g. 20 + 15 = 35.
        /// </summary>
        public double TotalPressureDrop { get => PressureDrop + PressureDropB; }
        public double TotalLineDrop { get; set; }
        public double Velocity { get; set; }

        public void AddChild(BalancingSystemTreeElement child)
        {
            child.parent = this;
            childs.Add(child);
        }

        /// <summary>
        /// Only the list entry is removed; the child's Parent still points to this node.
        /// </summary>
        public void RemoveChild(BalancingSystemTreeElement child)
        {
            childs.Remove(child);
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
