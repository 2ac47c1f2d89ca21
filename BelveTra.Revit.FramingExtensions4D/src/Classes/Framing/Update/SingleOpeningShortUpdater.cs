using System.Collections.Generic;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Updates the framing of one opening (header, sill, trimmers, kings, cripples) without
    /// updating the rest of the frame.
    /// </summary>
    public class SingleOpeningShortUpdater
    {
        private readonly FramingUpdater _updater;

        public SingleOpeningShortUpdater(FramingUpdater updater)
        {
            _updater = updater;
        }

        /// <summary>
        /// Cancelled when the user stops the update, otherwise Succeeded.
        /// </summary>
        public Result UpdateSingleOpening(FrameOpening fOpening)
        {
            var frameManager = _updater._frameManager;
            bool wasTerminatedByUser = OpeningUpdater.UpdateOpenings(frameManager.FrameHost, frameManager.FrameHost.Document, new List<FrameOpening>() { fOpening },
                frameManager.FramingSymbols.VerticalStudSymbol.Symbol, frameManager.FrameHostLevel, _updater._frame, _updater, frameManager.FrameHostProfile, frameManager);
            return wasTerminatedByUser ? Result.Cancelled : Result.Succeeded;
        }
    }
}
