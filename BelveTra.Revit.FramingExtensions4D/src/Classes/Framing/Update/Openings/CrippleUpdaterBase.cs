/*
 * Holds the shared inputs for cripple updaters and decides how many framing beams a cripple
 * segment gets. The constructor only stores references to the given lists, host, frame, opening,
 * intersection provider and level, and takes the document from the host. The static helpers need
 * none of that state and can be called directly.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings {
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
    using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
    using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
    using System.Collections.Generic;

    public class CrippleUpdaterBase {
        protected readonly List<VerticalFrameSegment> TopCripplesFroBottomCrippleAlign;
        protected readonly List<VerticalFrameSegment> _verticalSegmenstForCripples;
        protected readonly FramingHost _frameHost;
        protected readonly TotalFrame _frame;
        protected readonly Autodesk.Revit.DB.Document _doc;
        protected readonly FrameOpening _fOpening;
        protected readonly BelveTra.Revit.FramingExtensions4D.Classes.Intersect.IProfileIntersectionProvider _intersectManager;
        protected readonly Autodesk.Revit.DB.Level _frameHostLevel;

        /// <summary>
        /// frameHost must be non-null because its Document is read here. Both segment lists are
        /// kept by reference, so callers and subclasses share the same list objects.
        /// </summary>
        public CrippleUpdaterBase(
            List<VerticalFrameSegment> topCripplesFroBottomCrippleAlign, 
            List<VerticalFrameSegment> verticalSegmenstForCripples, 
            FramingHost frameHost, 
            TotalFrame frame, 
            FrameOpening fOpening, 
            BelveTra.Revit.FramingExtensions4D.Classes.Intersect.IProfileIntersectionProvider intersectManager, 
            Autodesk.Revit.DB.Level frameHostLevel) {

            TopCripplesFroBottomCrippleAlign = topCripplesFroBottomCrippleAlign;
            _verticalSegmenstForCripples = verticalSegmenstForCripples;
            _frameHost = frameHost;
            _frame = frame;
            _doc = frameHost.Document;
            _fOpening = fOpening;
            _intersectManager = intersectManager;
            _frameHostLevel = frameHostLevel;
        }
        /// <summary>
        /// For a side cut-out opening with a profile, one extra beam is requested so the side
        /// cripple sits with the main cripples: neededCount 2 asks for 3. For any other opening,
        /// exactly neededCount is requested.
        /// </summary>
        public static void AddRemoveCrippleFramingBeams(int neededCount, FrameOpening fOpening, VerticalFrameSegment segment, Autodesk.Revit.DB.Document doc) {
            if(IsSideProfileOpeningSideCrippleTogetherWithMainCripples(fOpening)) 
                UtilsWallPlus.RemoveAddSegmentFramingBeams(segment, neededCount + 1, doc);
            else 
                UtilsWallPlus.RemoveAddSegmentFramingBeams(segment, neededCount, doc);
        }
        /// <summary>
        /// Null-safe: a null opening or a null OpeningInfo yields false rather than throwing.
        /// </summary>
        public static bool IsSideProfileOpeningSideCrippleTogetherWithMainCripples(FrameOpening fOpening) {
            return fOpening?.OpeningInfo?.HasProfileAndIsSideCutOutOpening() == true;
        }
    }
}
