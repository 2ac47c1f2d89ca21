/*
 * Pairs the V-join data for a member's start and end, and builds a new VJoinsData whenever one is
 * copied or set.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VJoin
{
    public class DoubleVJoinData
    {
        public VJoinsData Start = new VJoinsData();
        public VJoinsData End = new VJoinsData();

        public DoubleVJoinData()
        {
        }

        /// <summary>
        /// A null source leaves both ends as new default instances.
        /// </summary>
        public DoubleVJoinData(DoubleVJoinData other)
        {
            if (other == null) return;
            Start = new VJoinsData(other.Start);
            End = new VJoinsData(other.End);
        }

        /// <summary>
        /// Start becomes a new VJoinsData built from the argument, not the argument object itself.
        /// </summary>
        public void SetStart(VJoinsData other)
        {
            Start = new VJoinsData(other);
        }

        public void SetEnd(VJoinsData other)
        {
            End = new VJoinsData(other);
        }
    }
}
