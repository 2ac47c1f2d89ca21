using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock
{
    /// <summary>
    /// Services on the additional vertical blocks of a frame.
    /// </summary>
    public static class AdditionalVerticalBlockServices
    {
        /// <summary>
        /// Removes the block and its members from the frame, then updates the frame (or, without
        /// an update, only stores the changed frame data).
        /// </summary>
        public static void Delete(AdditionalVerticalBlock block, TotalFrame frame, FramingHost frameHost, bool updateFrame)
        {
            if (block == null || frame == null)
            {
                return;
            }
            var doc = frameHost.Document;
            var beams = block.CreatedSegment?.GetAllBeams(doc);
            if (beams != null)
            {
                DocumentUtils.Delete(beams, doc);
            }
            frame.AdditionalElementsManager?.AdditionalVerticalBlocksManager?.Blocks?.Remove(block);
            var updater = FramingUpdater.GetUpdaterForFrame(frameHost, frame);
            if (updateFrame)
            {
                updater.UpdateFrame(frame, true, null, false);
            }
            else
            {
                frame.PersistOn(frameHost, updater.MainLayer);
            }
        }
    }
}
