namespace BelveTra.Revit.Extentions.MEP.CompleteSystemElementsWalker
{
    /// <summary>What a pipe of a sprinkler system feeds.</summary>
    public enum PipeAssignedType
    {
        Unknown,
        Distribution,
        Range,
        Sprinkler
    }

    /// <summary>What a fitting of a sprinkler system connects.</summary>
    public enum FittingType
    {
        Unknown,
        Distribution,
        Range,
        OnRange,
        Sprinkler
    }

    /// <summary>How a range is fed from its distribution fitting.</summary>
    public enum RangeConnectionType
    {
        Unknown,
        Centerd,
        Sided
    }

    /// <summary>
    /// Sprinkler-system data found for a node of the system tree.
    /// </summary>
    public class SystemTreeElementAdditionalInfo
    {
        public PipeAssignedType PipeAssignedType { get; set; } = PipeAssignedType.Unknown;
        public FittingType FittingType { get; set; } = FittingType.Unknown;
        public RangeConnectionType RangeConnectionType { get; set; } = RangeConnectionType.Unknown;
        public int RangeNumber { get; set; }
        public bool RNCounted { get; set; }
        public int RangeSprinklerCount { get; set; }
    }
}
