/*
 * Holds one stud split configuration: array direction, offset, spacing, count, gap, slope flag and
 * a minimal distance for the last split.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit
{
    public class StudSplitSettings
    {
        public ArrayFromTopBottom ArrayDirection { get; set; } = ArrayFromTopBottom.FromBottom;
        public double Offset { get; set; } = 1.96850394;
        public double Spacing { get; set; } = 2.0;
        public int Number { get; set; } = 1;
        public StudSplitSettings()
        {

        }
        /// <summary>
        /// Added to the signed distance to a picked line when StudSplitUiService recomputes Offset.
        /// </summary>
        public double OffsetFromSelectedElement { get; set; }
        public bool SplitBySlope { get; set; }
        public double MinimalDistanceOfLastSplit { get; set; }
        public double Gap { get; set; }
    }
}
