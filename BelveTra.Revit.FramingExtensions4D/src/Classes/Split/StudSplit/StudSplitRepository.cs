/*
 * Holds a frame's split-stud records plus default settings, and finds records by original segment
 * UID and beam index string. Matching uses ordinal string equality, so the index must match
 * exactly, e.g. "0" but not "00". Null entries never match.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit
{
    using System.Collections.Generic;
    using System.Linq;

    public class StudSplitRepository
    {
        public List<StudSplitInstance> Splits { get; set; } = new List<StudSplitInstance>();

        public StudSplitSettings DefaultSplitSettings { get; set; } = new StudSplitSettings();

        #region Call methods
        /// <summary>
        /// Removes every record for that pair, not only the first one.
        /// </summary>
        public void RemoveAllSplitsForOriginalStud(string originalStudSegmentUid, string beamIndexInSegment)
        {
            Splits.RemoveAll(x => IsEqual(x, originalStudSegmentUid, beamIndexInSegment));
        }

        /// <summary>
        /// The split selection filter uses this to decide whether a stud counts as a product of the
        /// split command.
        /// </summary>
        public bool IsOriginalStudSplitBySplitStudCommand(string originalStudSegmentUid, string beamIndexInSegment)
        {
            return Splits.Any(x => IsEqual(x, originalStudSegmentUid, beamIndexInSegment));
        }

        #endregion

        #region privates

        private bool IsEqual(StudSplitInstance studSplitInstance, string originalStudSegmentUid, string beamIndexInSegment)
        {
            if (studSplitInstance != null)
            {
                return studSplitInstance.GetOriginalSegmentUid() == originalStudSegmentUid
                    && studSplitInstance.GetOriginalBeamNumberInOriginalSegment() == beamIndexInSegment;
            }
            return false;
        }
        #endregion
    }
}
