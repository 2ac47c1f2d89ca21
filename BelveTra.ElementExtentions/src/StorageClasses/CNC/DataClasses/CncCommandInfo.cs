namespace BelveTra.ElementExtentions.StorageClasses.CNC.DataClasses
{
    /// <summary>
    /// One entry of a CNC export configuration: the machine code written for a command, the tool
    /// length and tolerance used when the command is placed along a member, and the fixed distance
    /// from the member's start or end for commands placed there. Lengths in Revit internal units.
    /// </summary>
    public class CncCommandInfo
    {
        public CncCommand Command { get; set; }
        public string CommandCode { get; set; }
        public double CommandLength { get; set; }
        public double CommandTolerance { get; set; }
        public double DimensionFromStartEnd { get; set; }
    }
}
