using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags.Enums
{
    /// <summary>Whether a tag has a leader and how the leader ends.</summary>
    public class Leader
    {
        public bool TagWithLeader { get; set; }
        public LeaderEndCondition LeaderEndCondition { get; set; } = LeaderEndCondition.Free;
    }
}
