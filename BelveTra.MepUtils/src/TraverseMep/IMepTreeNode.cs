/*
 * A contract for a traversal tree node: parent and child links, plus resolution of the node's
 * Revit element from a given document.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.MepUtils.TraverseMep
{
    public interface IMepTreeNode
    {
        MepTreeNode Parent { get; set; }
        List<MepTreeNode> ChildNodes { get; set; }
        Element GetNodeElement(Document doc);
    }
}
