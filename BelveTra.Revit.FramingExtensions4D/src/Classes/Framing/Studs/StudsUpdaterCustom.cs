using System.Linq;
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
            // The stud lines the frame needs now are found as when framing; each takes over the
            // members of the current line at its index, surplus current lines lose their members.
            Calculator.StudsCalculatorFactory.Create(_frameManager).GetLeftRightStudGroups(out VerticalFrameSegmentGroup left, out VerticalFrameSegmentGroup right);
            var needed = new System.Collections.Generic.List<VerticalFrameSegmentGroup> { left, right };
            for (int g = 0; g < needed.Count; g++)
            {
                var current = _frame.VerticalSegmentGroups?.ElementAtOrDefault(g)?.Segments ?? new System.Collections.Generic.List<VerticalFrameSegment>();
                var segments = needed[g]?.Segments ?? new System.Collections.Generic.List<VerticalFrameSegment>();
                for (int i = 0; i < segments.Count && i < current.Count; i++)
                {
                    segments[i] = segments[i].CloneWithUID(current[i]);
                }
                current.Skip(segments.Count).ToList().ForEach(x => x.RemoveAllBeams(_doc));
            }
            _frame.VerticalSegmentGroups = needed;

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
