namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Which settings a T or V join type has: blocking (with length and offset), distances, and whether it is a V join.
    /// </summary>
    public class JoinTypeInfo
    {
        public bool IsBlocking { get; set; }

        public bool IsBlockingLength { get; set; }

        public bool IsBlockingOffset { get; set; }

        public bool IsDistance { get; set; }

        public bool IsDistanceSecond { get; set; }

        public bool IsVJoin { get; set; }
    }
}
