/*
 * Lets the user pick an opening on a framed host and toggles that opening's frame-end intersection
 * rule between deleting the frame end and deleting the opening elements. The frame is then
 * persisted and updated.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Services
{
    public class ReverseOpeningFrameEndIntersectionService
    {
        private UIDocument _uiDoc;

        public ReverseOpeningFrameEndIntersectionService(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }


        public Result PromptToReverseDeleteType()
        {
            Result result = Result.Cancelled;
            try
            {
                string openingUid;
                WallAndFrames wallAndFrames;
                Element element =
                    FramedHostObjectSelectionManager.GetSingleOpeningAndFrame(_uiDoc, out openingUid,
                        out wallAndFrames, true, true, false);

                ElementUtils.SelectionUtils.ClearSelection(_uiDoc);

                if (!string.IsNullOrWhiteSpace(openingUid) && wallAndFrames != null)
                {
                    if (wallAndFrames.FrameHost != null)
                    {
                        // Only the first frame of the selection is searched for the opening.
                        TotalFrame verticalFrame = wallAndFrames.Frames[0];
                        FrameOpening existingFrameOpening =
                            FrameOpeningUtils.FindOpening(verticalFrame, openingUid);

                        if (existingFrameOpening != null)
                        {
                            existingFrameOpening.InstanceSettings.FrameEndIntersectionResolveType =
                                Flip(existingFrameOpening.InstanceSettings.FrameEndIntersectionResolveType);

                            // The flipped setting is stored on the host's main layer before the
                            // updater runs.
                            verticalFrame.PersistOn(wallAndFrames.FrameHost, verticalFrame.LayerInfo.MainLayer);

                            // Succeeded is set only when Update returns false; every other path,
                            // including any exception, returns Cancelled.
                            if (!FramingUpdater.GetUpdaterForFrame(wallAndFrames.FrameHost, verticalFrame)
                                    .Update(verticalFrame))
                                result = Result.Succeeded;
                        }
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// DeleteFrameEnd becomes DeleteOpeningElements, and any other value becomes
        /// DeleteFrameEnd.
        /// </summary>
        private OpeningFrameEndIntersectsResolveType Flip(OpeningFrameEndIntersectsResolveType resolveType)
        {
            if (resolveType == OpeningFrameEndIntersectsResolveType.DeleteFrameEnd)
                return OpeningFrameEndIntersectsResolveType.DeleteOpeningElements;
            return OpeningFrameEndIntersectsResolveType.DeleteFrameEnd;
        }
    }
}
