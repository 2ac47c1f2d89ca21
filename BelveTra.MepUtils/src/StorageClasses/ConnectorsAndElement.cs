/*
 * A chain node that pairs a connector on the parent side with a connector on a component. It
 * exposes the component as that connector's owner and follows ChildNode links to the connector at
 * the far end of the chain.
 */
using Autodesk.Revit.DB;

namespace BelveTra.MepUtils.StorageClasses
{
    public class ConnectorsAndElement
    {
        public Connector ParentConnector { get; set; }
        public Connector ComponentConnector { get; set; }
        public ConnectorsAndElement ChildNode { get; set; }
        public Element Component
        {
            // Null when no component connector is set.
            get { return ComponentConnector?.Owner; }
        }

        public ConnectorsAndElement()
        { }

        /// <summary>
        /// Follows ChildNode links recursively and returns the last node's ComponentConnector; a
        /// node with no child returns its own. The links must not form a cycle, or the recursion
        /// never ends.
        /// </summary>
        public Connector GetEndElementsConnector()
        {
            if (ChildNode == null)
                return this.ComponentConnector;
            else
                return GetEndElementsConnector(ChildNode);
        }

        public Connector GetEndElementsConnector(ConnectorsAndElement connectorsAndElement)
        {
            if (connectorsAndElement.ChildNode == null)
                return connectorsAndElement.ComponentConnector;
            else
                return GetEndElementsConnector(connectorsAndElement.ChildNode);
        }
    }
}
