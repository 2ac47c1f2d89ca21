using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.TagOverlap
{
    /// <summary>
    /// A placed tag as the smart tags handle it, whatever its Revit class (element tags, room tags):
    /// its element, leader, head position, orientation (as the number of its enum), type and box.
    /// </summary>
    public interface ITagElement
    {
        Element GetElement();
        bool HasLeader { get; set; }
        LeaderEndCondition LeaderEndCondition { get; set; }
        XYZ TagHeadPosition { get; set; }
        int TagOrientation { get; set; }
        ElementId ChangeTypeId(ElementId typeId);
        BoundingBoxXYZ get_BoundingBox(View v);
    }
}
