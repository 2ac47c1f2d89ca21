/*
 * Holds the split record for one end of a wall. It keeps the unique ids of the original wall, of
 * this wall and of the wall across the gap, plus the gap width. All are plain get/set properties
 * with no checks. WallSplitPersitInformation stores one record per WallEndType and reads and
 * updates them when gaps change.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Utilities.SerializationUtils;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils.WallUtils;

namespace BelveTra.Revit.Extentions.BID.WallSplits
{
    public class WallSplitPersitInfo
    {
        private string _originalWallUID;

        private string _wallUID;

        private double _gapDistance;

        private string _splittedWallAfterGapUID;

        public WallSplitPersitInfo()
        {
        }

        public string OriginalWallUID
        {
            get
            {
                return _originalWallUID;
            }

            set
            {
                _originalWallUID = value;
            }
        }

        public string WallUID
        {
            get
            {
                return _wallUID;
            }

            set
            {
                _wallUID = value;
            }
        }

        /// <summary>
        /// Updated by WallSplitPersitInformation only after a wall end has actually been moved. For
        /// a start with no wall across the gap, it is set directly.
        /// </summary>
        public double GapDistance
        {
            get
            {
                return _gapDistance;
            }

            set
            {
                _gapDistance = value;
            }
        }

        /// <summary>
        /// When null or whitespace, gap changes move no wall for this end. Only a WallStart record
        /// then gets its GapDistance overwritten.
        /// </summary>
        public string SplittedWallAfterGapUID
        {
            get
            {
                return _splittedWallAfterGapUID;
            }

            set
            {
                _splittedWallAfterGapUID = value;
            }
        }
    }
}
