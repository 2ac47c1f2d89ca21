namespace BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration
{
    /// <summary>What the elements in a wall are distributed by (rule parameter "DistributionBy").</summary>
    public enum DistributionBy
    {
        Curve = 0,
        Room = 1,
        RoomPerimeter = 2,
    }

    /// <summary>The line the elements in a wall are distributed on (rule parameter "DistributionOn").</summary>
    public enum DistributionOn
    {
        AxisLine = 0,
        HostAxisLine = 1,
        CenterLine = 2,
    }
}
