namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding
{
    public enum GroupToGroupBindingType
    {
        ObjectToPalceHolder,
        PlaceHolderToObject
    }

    /// <summary>
    /// Ties a group to the group it is bound to (an object group to its placeholder grid, or the
    /// reverse); kept as XML inside MepSchemaSubclass.
    /// </summary>
    public class GroupToGroupBinding
    {
        public GroupToGroupBindingType BindingType { get; set; }
        public string BindsToGroup { get; set; }

        public GroupToGroupBinding()
        {
        }

        public GroupToGroupBinding(GroupToGroupBindingType bindingType, string bindsToGroup)
        {
            BindingType = bindingType;
            BindsToGroup = bindsToGroup;
        }
    }
}
