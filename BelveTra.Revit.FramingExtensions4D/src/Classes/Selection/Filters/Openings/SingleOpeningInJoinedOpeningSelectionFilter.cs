/*
 * Picks a single opening out of a joined opening. The base opening filter accepts the outermost
 * trimmer studs and king studs of joined openings. An OpeningSelectionFilter that allows joined
 * openings accepts the openings themselves. Both paths fill the shared frame cache.
 * GetSelectedOpeningAndFrame and GetFromCache search that cache and read its keys back as element
 * unique ids, so they see only hosts cached by earlier AllowElement calls.
 */
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Openings
{
    /// <summary>
    /// Selects the opening starter stud, opening end stud and trimers of joined openings 
    /// </summary>
    public class SingleOpeningInJoinedOpeningSelectionFilter : ElementHasOpeningInfoBase
    {
        /// <summary>
        /// DontAllowJoinedOpeninings is turned off so that openings belonging to a joined group are
        /// accepted too.
        /// </summary>
        private readonly OpeningSelectionFilter _openingFilter = new OpeningSelectionFilter() { DontAllowJoinedOpeninings = false };

        public SingleOpeningInJoinedOpeningSelectionFilter() :
            base(IsMostLeftOrRightVerticalElementOfJoinedOpening)
        {
        }

        public override bool AllowElement(Element element)
        {
            if (base.AllowElement(element))
            {
                return true;
            }
            else
            {
                // Fallback for elements the stud path rejects: the pick is tested as an opening
                // itself.
                if (_openingFilter.AllowElement(element))
                {
                    HostObject hostOpening = element.GetHostObjectFromOpening();
                    if (hostOpening != null)
                    {
                        if (!IsInCache(hostOpening.UniqueId))
                        {
                            // This path caches only the host's main frame; a host with no main
                            // frame is not cached, and the opening is rejected.
                            var totalFrame = hostOpening.GetTotalFramesFromElement().FirstOrDefault(x => x.GetConfigurationType().IsMainFrame());
                            if (totalFrame != null)
                            {
                                AddToCache(hostOpening.UniqueId, new List<TotalFrame>() { totalFrame });
                            }
                        }

                        // Acceptance here depends only on the host being in the cache, not on the
                        // opening being found in the cached frame.
                        if (IsInCache(hostOpening.UniqueId))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public WallAndFrames GetSelectedOpeningAndFrame(Element selectedElement, out string openingUid)
        {
            // Stud picks are tried first, and the overload with the out parameter below then
            // recovers the opening uid for the frame found.
            TotalFrame frame = this.Cache.SelectMany(x => x.Value).FirstOrDefault(x => IsMostLeftOrRightVerticalElementOfJoinedOpening(x, selectedElement));
            if (frame == null)
            {
                // When no stud matches, the pick is treated as the opening itself: its own unique
                // id is reported, and the frames are searched for it as an opening.
                openingUid = selectedElement.UniqueId;
                frame = this.Cache.SelectMany(x => x.Value).FirstOrDefault(x => x.SearchOpening(selectedElement.UniqueId, null, true) != null);
            }
            else
            {
                IsMostLeftOrRightVerticalElementOfJoinedOpening(frame, selectedElement, out openingUid);
            }

            if (frame != null)
            {
                // The result holds only the matching frame, and its host comes from the frame's
                // common wall info rather than from the cache key.
                return new WallAndFrames(frame.CommonWallFrameInfo.GetFrameHost(selectedElement.Document)) { Frames = new List<TotalFrame>() { frame } };
            }
            return null;
        }

        /// <summary>
        /// Returns the host and the first cached frame in which the element is an outermost trimmer
        /// stud of a joined opening, with joinedOpening set from that search; returns null if
        /// nothing matches or if any lookup throws.
        /// </summary>
        public WallAndFrames GetFromCache(Element elem, out FrameOpening joinedOpening)
        {
            joinedOpening = null;
            try
            {
                foreach (var item in Cache)
                {
                    foreach (var totalFrame in item.Value)
                    {
                        if (totalFrame.SearchJoinedOpeningMostLeftRightTrimmerStuds(elem.UniqueId, out joinedOpening) != null)
                        {
                            // The host element is fetched from the document by the cache key.
                            WallAndFrames wallAndFrames = new WallAndFrames(new FramingHost(CollectorUtils.GetElement(elem.Document, item.Key)));
                            wallAndFrames.AddFrame(totalFrame);
                            return wallAndFrames;
                        }
                    }
                }
            }
            catch
            { }
            return null;
        }


        /// <summary>
        /// Predicate form handed to the base constructor; it discards the opening uid.
        /// </summary>
        private static bool IsMostLeftOrRightVerticalElementOfJoinedOpening(TotalFrame frame, Element element)
        {
            return IsMostLeftOrRightVerticalElementOfJoinedOpening(frame, element, out _);
        }

        /// <summary>
        /// True when the element is an outermost trimmer stud of a joined opening or a king stud
        /// found by beam uid. Because || short-circuits, the king-stud search runs only when the
        /// trimmer search fails. If both openings are set, the king-stud one wins because it is
        /// assigned last.
        /// </summary>
        private static bool IsMostLeftOrRightVerticalElementOfJoinedOpening(TotalFrame frame, Element element, out string openingUid)
        {
            FrameOpening foundedOpening = null;
            FrameOpening foundedOpening1 = null;
            var result = frame.SearchJoinedOpeningMostLeftRightTrimmerStuds(element.UniqueId, out foundedOpening) != null ||
            frame.SearchKingStudsByBeamUid(element.UniqueId, out foundedOpening1, true) != null;


            // openingUid stays null when neither search reports an opening, even if result is
            // true.
            openingUid = null;
            if (foundedOpening != null)
            {
                openingUid = foundedOpening.OpeningInfo.OpeningUID;
            }
            if (foundedOpening1 != null)
            {
                openingUid = foundedOpening1.OpeningInfo.OpeningUID;
            }
            return result;
        }
    }
}
