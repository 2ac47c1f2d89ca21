namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
{
    /// <summary>
    /// The naming rules of the marked frames, plates, studs, CLT panels and wooden details. A file saved without
    /// the frame's rules gets the default ones when the marking window opens.
    /// </summary>
    public partial class MarkingConfigVM
    {
        public CNCMarkingRuleByParameters FrameMarkingRules { get; set; }

        public CNCMarkingRuleByParameters PlatesMarkingRules { get; set; } = new CNCMarkingRuleByParameters();

        public CNCMarkingRuleByParameters StudsMarkingRules { get; set; } = new CNCMarkingRuleByParameters();

        public CNCMarkingRuleByParameters CltPanelsMarkingRules { get; set; } = new CNCMarkingRuleByParameters();

        public CNCMarkingRuleByParameters WoodenDetailsMarkingRules { get; set; } = new CNCMarkingRuleByParameters();
    }
}
