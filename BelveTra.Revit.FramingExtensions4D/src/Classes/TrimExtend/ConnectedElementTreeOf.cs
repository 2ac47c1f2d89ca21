namespace BelveTra.Revit.FramingExtensions4D.Classes.TrimExtend
{
    /// <summary>
    /// Elements connected end to end, as a tree from the element the search started at.
    /// </summary>
    public class ConnectedElementTree<T>
    {
        public ConnectedElementsNode<T> RootNode { get; set; }
    }
}
