/*
 * Stores a left and a right segment count and answers whether they amount to exactly one segment
 * on one side with none on the other.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    public class LeftRightManager
    {
        private int _leftSegmentsCount;
        private int _rightSegmentsCount;

        public LeftRightManager(int leftSegmentsCount, int rightSegmentsCount)
        {
            _leftSegmentsCount = leftSegmentsCount;
            _rightSegmentsCount = rightSegmentsCount;
        }

        /// <summary>
        /// Returns true only for the count pairs (1, 0) and (0, 1), so (1, 1) or (2, 0) yields
        /// false.
        /// </summary>
        public bool IsTopOrBottomSegmentSingleOne()
        {
            try
            {
                if (_leftSegmentsCount == 1 && _rightSegmentsCount == 0) { return true; }
                if (_leftSegmentsCount == 0 && _rightSegmentsCount == 1) { return true; }
            }
            catch { }
            return false;
        }

    }
}
