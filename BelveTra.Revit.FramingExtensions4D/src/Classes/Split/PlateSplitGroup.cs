namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// The splits of one plate of a segment, keyed by the plate number (-99: all plates).
    /// </summary>
    public class PlateSplitGroup<TNumber, TSplits>
    {
        public TNumber PlateNumer;
        public TSplits Splits;

        public PlateSplitGroup(TNumber plateNumer, TSplits splits)
        {
            PlateNumer = plateNumer;
            Splits = splits;
        }
    }
}
