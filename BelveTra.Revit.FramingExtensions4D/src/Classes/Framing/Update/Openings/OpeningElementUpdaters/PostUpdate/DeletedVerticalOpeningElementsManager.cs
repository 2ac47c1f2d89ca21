/*
 * Repairs an opening's horizontal members after vertical members were deleted. For every side that
 * no longer has king beams, the header, top support header and sill are handed to
 * KingDeletedReconnectSillHeaders. This covers a single opening, or each opening in a joined
 * opening. Both manager classes share the one static Fix, so single and joined openings follow the
 * same rules and report success as a bool.
 */
using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters.PostUpdate
{
    /// <summary>
    /// On a side of the opening whose king studs are gone, the header, top support header and sill
    /// are trimmed back to the outermost vertical member that remains (KingDeletedReconnectSillHeaders).
    /// </summary>
    public class DeletedVerticalOpeningElementsManager : IDeletedVerticalOpeningElementsManager
    {
        /// <summary>
        /// One static list is shared by every call and passed to Reconnect unchanged, so its
        /// contents set which horizontal members are trimmed.
        /// </summary>
        private static readonly List<StudType> HorizontalTypes = new List<StudType> { StudType.HeaderStud, StudType.TopSupportHeaderStud, StudType.SillStud };
        private readonly WallFramingManager _frameManager;
        private readonly FrameOpening _fOpening;

        public DeletedVerticalOpeningElementsManager(WallFramingManager frameManager, FrameOpening fOpening)
        {
            _frameManager = frameManager;
            _fOpening = fOpening;
        }

        public bool FixHorizontalElements() => Fix(_frameManager, _fOpening);

        internal static bool Fix(WallFramingManager frameManager, FrameOpening fOpening)
        {
            try
            {
                // One reconnector serves both sides of the opening. Any exception here or in
                // either Reconnect call makes Fix return false, and a side already reconnected
                // before the failure stays changed.
                var reconnector = new KingDeletedReconnectSillHeaders(fOpening, frameManager.FrameHost.Document, frameManager.Frame.CommonWallFrameInfo.FrameV);
                foreach (var side in new[] { FrameSide.Left, FrameSide.Right })
                {
                    // A side that still has king beams is left untouched, so an opening with both
                    // kings present does nothing and returns true.
                    if (!fOpening.HasKingBeams(side))
                    {
                        reconnector.Reconnect(side, HorizontalTypes);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The same for each opening of a joined opening.
    /// </summary>
    public class DeletedVerticalJoinedOpeningElementsManager : IDeletedVerticalOpeningElementsManager
    {
        private readonly WallFramingManager _frameManager;
        private readonly JoinedFrameOpening _jOpening;

        public DeletedVerticalJoinedOpeningElementsManager(WallFramingManager frameManager, JoinedFrameOpening jOpening)
        {
            _frameManager = frameManager;
            _jOpening = jOpening;
        }

        public bool FixHorizontalElements()
        {
            bool allFine = true;
            // A null joined opening is treated as empty, which gives true. The &= operator
            // evaluates its right side every time, so every opening is fixed even after an earlier
            // one failed, and the result is false if any failed.
            foreach (var opening in _jOpening?.OpeningsInJoin ?? new List<FrameOpening>())
            {
                allFine &= DeletedVerticalOpeningElementsManager.Fix(_frameManager, opening);
            }
            return allFine;
        }
    }
}
