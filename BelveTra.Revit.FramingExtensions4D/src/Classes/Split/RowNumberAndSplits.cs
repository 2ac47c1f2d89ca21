namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// The splits of one plate row of a segment, keyed by the plate row number.
    /// </summary>
    public class RowNumberAndSplits<TNumber, TSplits>
    {
        public TNumber PlateRowNumer;
        public TSplits Splits;

        public RowNumberAndSplits(TNumber plateRowNumer, TSplits splits)
        {
            PlateRowNumer = plateRowNumer;
            Splits = splits;
        }
    }
}
