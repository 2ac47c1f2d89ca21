using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Schemas;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid
{
    /// <summary>The grid a manager places, as the rule parameters dialog uses it.</summary>
    public interface IVirtualGrid
    {
        VirtualGridInfo GridInfo { get; }
        void SetInfo(VirtualGridInfo info);
    }

    /// <summary>Manager of one virtual grid in a space; the rule parameters dialog recalculates through it.</summary>
    public interface IVirtualGridManager
    {
        VirtualGridInfo GridInfo { get; }
        IVirtualGrid VGrid { get; }
        SpatialElement Space { get; }
        bool IsLocked { get; set; }
        LockedGroupExtendInfo ExtendedInfo { get; }
    }
}
