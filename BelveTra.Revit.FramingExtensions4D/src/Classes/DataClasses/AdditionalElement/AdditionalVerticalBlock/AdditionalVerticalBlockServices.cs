using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Forms;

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
    

        /// <summary>
        /// Edits the block's settings in the framing window. On OK the settings are taken over,
        /// the frame data is stored and the frame updated. True when the block was changed and the
        /// update ran to its end.
        /// </summary>
        public static bool Modify(AdditionalVerticalBlock block, WallAndFrames selectedFrame, BeamTypesCahce beamCache, Document doc, string caption)
        {
            if (block == null || selectedFrame?.Frames == null || selectedFrame.Frames.Count == 0)
            {
                return false;
            }
            var frame = selectedFrame.Frames[0];
            var window = new MainWindow(GLOBAL_STATE.FRAME_HOST_TYPE);
            window.InitDocumentAndBeams(doc, beamCache);
            window.WPF = new DefaultFrameInfoWPF(block.Settings, frame, doc, 99, window, beamCache, GLOBAL_STATE.FRAME_HOST_TYPE,
                GLOBAL_STATE.GetCurrentStructuralMaterialType(), caption, out AdditionalVerticalBlockVm settingsVm);
            window.SetTitle(caption, doc, frame);
            window.configGrid.Visibility = System.Windows.Visibility.Collapsed;
            window.configBorder.Visibility = System.Windows.Visibility.Collapsed;
            window.ShowDialog();
            if (window.DialogResult != true)
            {
                return false;
            }

            settingsVm.UpdateCustomJoinParameters();
            var updater = FramingUpdater.GetUpdaterForFrame(selectedFrame.FrameHost, frame);
            frame.PersistOn(selectedFrame.FrameHost, updater.MainLayer);
            return !updater.UpdateFrame(frame, true, null, false);
        }
    }
}
