/*
 * Accepts trimmer studs of joined openings, using the cached-frames base with a predicate that
 * searches each frame's trimmer studs by unique id. AllowElement screens by category and stud
 * info, then checks the cache. On the first miss for a host it loads every frame of the stud's
 * host. GetFromCache later returns the host and the frame that holds a picked trimmer, along with
 * its joined opening. GetFromCache sees only hosts cached by earlier AllowElement calls.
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

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters
{
    public class TrimmerInJoinedOpeningSelectionFilter : CachedFramesFilter, ISelectionFilter
    {

        /// <summary>
        /// The flag values passed here (true, false) are the same ones GetFromCache uses, so the
        /// filter and the lookup agree on which studs match.
        /// </summary>
        public TrimmerInJoinedOpeningSelectionFilter() :
            base((frame, element) => (frame.SearchTrimmerStuds(@element.UniqueId, true, false) != null))
        {
        }


        public bool AllowElement(Element element)
        {
            if (element != null)
            {
                if (element.Category == null)
                {
                    return false;
                }

                if (!GLOBAL_PARAMETERS.allowedCategoriesInt.Contains(element.Category.Id.IntegerValue))
                {
                    return false;
                }

                if (element is FamilyInstance)
                {
                    FamilyInstance elemFamInst = element as FamilyInstance;

                    try
                    {
                        StudInfo studInfo = StudInfo.GetStudInfoFromElement(elemFamInst);
                        // Elements without stud info are rejected at once.
                        if (studInfo == null)
                        {
                            return false;
                        }

                        string openingUid = studInfo.OpeningUID;
                        // A blank opening id rejects the element without touching the cache.
                        if (!string.IsNullOrWhiteSpace(openingUid))
                        {
                            if (CheckInCache(element))
                            {
                                return true;
                            }

                            FramingHost host = studInfo.GetFrameHost(element.Document);
                            if (host != null)
                            {
                                // Only a host's first miss loads its frames; once the host is
                                // cached, an element not found in its frames is rejected without
                                // reloading.
                                if (!IsInCache(host.UniqueId))
                                {
                                    // Every frame of the host is cached here, not only the main
                                    // frame.
                                    List<TotalFrame> frames = host.GetTotalFramesFromElement();
                                    // A null frame list leaves the host uncached, so the next
                                    // element from this host tries the load again.
                                    if (frames != null)
                                    {
                                        AddToCache(host.UniqueId, frames);

                                        if (CheckInCache(element))
                                        {
                                            return true;
                                        }
                                    }
                                }

                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // Exceptions from reading stud info or loading frames are swallowed and treated as not
            // selectable.
            return false;
        }

        /// <summary>
        /// Scans cached hosts in order and returns the first frame whose trimmer search finds the
        /// element, wrapped with its host, which is fetched by the cache key; joinedOpening gets
        /// the opening from that search. Returns null when nothing matches or when any step throws.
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
                        if (totalFrame.SearchTrimmerStuds(elem.UniqueId, out joinedOpening, true, false) != null)
                        {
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


        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
