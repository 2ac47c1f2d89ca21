using Ac.ProgressBar;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs
{
    /// <summary>
    /// Updates the studs of a frame from its stud block (see StudCreatorUpdaterBase).
    /// </summary>
    public class StudsUpdaterCustom : StudCreatorUpdaterBase, IStudsUpdater
    {
        public StudsUpdaterCustom(WallFramingManager frameManager, FrameBoxes frameBoxes, CustomConnectionBase block)
            : base(frameManager, frameBoxes, block)
        {
        }

        public void UpdateStuds()
        {
            var updater = new StudCustomUpdater(this, _frameManager, _block);
            foreach (VerticalFrameSegmentGroup group in _frame.VerticalSegmentGroups ?? new System.Collections.Generic.List<VerticalFrameSegmentGroup>())
            {
                foreach (var segment in group?.Segments ?? new System.Collections.Generic.List<VerticalFrameSegment>())
                {
                    if (Progress.IsShown && Progress.WasTerminatedByUser) return;
                    updater.UpdateVertical(segment);
                }
            }
        }
    }
}
