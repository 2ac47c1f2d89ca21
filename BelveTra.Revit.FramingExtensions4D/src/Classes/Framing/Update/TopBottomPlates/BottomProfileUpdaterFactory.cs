/*
 * Provides static factories for the bottom and top plate profile updaters, each forwarding its
 * arguments to the matching constructor. The bottom factory takes the frame explicitly along with
 * an isBottomPad flag, while the top factory reads the frame from the manager. Both pass on the
 * opening boxes, the T-join split list, the top and bottom plate split list and the flange
 * callback.
 */
using System;
using System.Collections.Generic;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Split;
using Autodesk.Revit.DB;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Geometry;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace  BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates
{
    /// <summary>
    /// Thin factories that forward every argument unchanged to the updater constructors.
    /// </summary>
    public static class BottomProfileUpdaterFactory
    {
        public static BottomProfileUpdater Create(TotalFrame frame, WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes, List<SegmentSplitInfo> neededTJoinSplits, List<SegmentSplitInfo> neededTopBottomPlateSplits, Func<bool, ProfileSegment, double> setMostLeftAndRightFlangeCallback, bool isBottomPad)
        {
            // The argument order must match the constructor parameters. The two split lists share
            // a type, so swapping them would compile but would mix T-join splits with plate
            // splits.
            return new BottomProfileUpdater(frame, frameManager, openingBoxes, neededTJoinSplits, neededTopBottomPlateSplits, setMostLeftAndRightFlangeCallback, isBottomPad);
        }
    }

    public static class TopProfileUpdaterFactory
    {
        /// <summary>
        /// The frame comes from frameManager.Frame rather than a separate argument, unlike the
        /// bottom factory. isTopCover defaults to false, which gives a plain top plate updater.
        /// </summary>
        public static TopProfileUpdater Create(WallFramingManager frameManager, List<OrientedXYZBox> openingBoxes, List<SegmentSplitInfo> neededTJoinSplits, List<SegmentSplitInfo> neededTopBottomPlateSplits, Func<bool, ProfileSegment, double> setMostLeftAndRightFlangeCallback, bool isTopCover = false)
        {
            // frameManager must be non-null, because Frame is read from it before the constructor
            // runs.
            return new TopProfileUpdater(frameManager.Frame, frameManager, openingBoxes, neededTJoinSplits, neededTopBottomPlateSplits, setMostLeftAndRightFlangeCallback, isTopCover);
        }
    }
}
