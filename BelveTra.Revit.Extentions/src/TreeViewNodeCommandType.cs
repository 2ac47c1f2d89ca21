namespace BelveTra.Revit.Extentions
{
    /// <summary>
    /// What a command kept in a filter tree node's tag does (TreeViewNodeCommand(s) in 010 Common
    /// and in the VB part).
    /// </summary>
    public enum TreeViewNodeCommandType
    {
        Filter,
        GetChildFields,
        GetChildRoomNumbers,
        IsLeaf,
    }
}
