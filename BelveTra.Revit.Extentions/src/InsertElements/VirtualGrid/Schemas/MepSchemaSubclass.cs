using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Schemas
{
    /// <summary>
    /// The cell of a group member with its binding and grid data, stored as XML in the TypeName
    /// (grouping schema) or ElementInfo (placement-grid schema) field.
    /// </summary>
    public class MepSchemaSubclass
    {
        public int XIndex = -1;
        public int YIndex = -1;
        public bool Locked;
        public VirtualGridInfo GridInfo;
        public LockedGroupExtendInfo ExtendInfo;
        public GroupToGroupBinding binding;

        public MepSchemaSubclass()
        {
        }

        public MepSchemaSubclass(int x, int y, bool locked, VirtualGridInfo gridInfo, LockedGroupExtendInfo extendInfo)
        {
            XIndex = x;
            YIndex = y;
            Locked = locked;
            GridInfo = gridInfo;
            ExtendInfo = extendInfo;
        }
    }
}
