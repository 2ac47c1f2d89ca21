namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Kind of host that a framing configuration frames (GLOBAL_STATE.FRAME_HOST_TYPE).
    /// </summary>
    public enum FrameHostType
    {
        None,
        WallFrame,
        FloorFrame,
        RoofFrame,
        CltFrame,
        TrussFrame,
        RafterFrame,
        FlatFrame,
        OpeningWall,
        ToolWood,
        Invalid,
        TopPlate
    }
}
