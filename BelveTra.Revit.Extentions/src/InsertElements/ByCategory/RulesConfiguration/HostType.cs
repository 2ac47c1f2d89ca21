namespace BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration
{
    /// <summary>
    /// The kind of host a rule places its family on (the rules use the first group, the framing
    /// tools the upper-case group); the suffix of the child host names is their value.
    /// </summary>
    public enum HostType
    {
        StructuralFraming_0 = 0,
        StructuralColumn_1 = 1,
        ChildFloor_2 = 2,
        ChildWall_3 = 3,
        Railing_5 = 5,
        LocationPoint = 10,
        Line,
        Ceiling,
        Wall,
        Face,
        AreaPlan,
        OneSide,
        WindowsOpenings,
        Direction,
        Global,
        WallInside,
        floor,
        wall,
        point,
        beam,
        Floor,
        Roof,
        SummTopFromFloor,
        SummTopFromRoof,
        JointDetailItemHost,
        WALL,
        ROOF,
        FLOOR,
        TRUSS,
        RAFTER,
        CLT_WALL,
        NURBS_SURFACE_WALL,
        NURBS_SURFACE_CEILING,
        NURBS_SURFACE_ROOF,
    }
}
