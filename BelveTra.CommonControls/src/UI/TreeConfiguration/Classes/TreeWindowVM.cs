/*
 * Holds the tree's nodes in an observable collection that starts empty and can be swapped through
 * the setter.
 */
using BelveTra.Revit.WPFStyles.ObservableCollections;

namespace BelveTra.CommonControls.UI.TreeConfiguration.Classes
{
    public class TreeWindowVM
    {
        ObservableCollectionEx<TreeViewNodeProvider> treeNodes = new ObservableCollectionEx<TreeViewNodeProvider>();
        public ObservableCollectionEx<TreeViewNodeProvider> TreeNodes
        {
            get { return treeNodes; }
            set { treeNodes = value; }
        }
    }
}
