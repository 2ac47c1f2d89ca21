using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.MepUtils.TraverseMep
{
    /// <summary>
    /// One element of an MEP run, kept by id, with the node it was reached from and the nodes
    /// reached from it. A node made with a parent is added to that parent's children.
    /// </summary>
    public class MepTreeNode : IMepTreeNode
    {
        private readonly ElementId _elementId;

        public MepTreeNode(ElementId elementId, MepTreeNode parent = null)
        {
            _elementId = elementId;
            Parent = parent;
            parent?.ChildNodes.Add(this);
        }

        public MepTreeNode Parent { get; set; }
        public List<MepTreeNode> ChildNodes { get; set; } = new List<MepTreeNode>();

        public Element GetNodeElement(Document doc)
        {
            return doc?.GetElement(_elementId);
        }
    }
}
