/*
 * Chooses the top cripple updater for an opening. Diagonal placement, as flagged on the cripple
 * stud manager, goes through TopCrippleUpdater.GetTopCrippleUpdater with the frame host, frame and
 * host level. Every other case builds a TopCrippleUpdaterCustom, which also gets the opening UID,
 * top offset, vertical segments, and settings taken from the opening and from OpeningUpdater's
 * static members.
 */
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    public static class TopCrippleUpdaterFactory
    {
        public static ITopCrippleUpdater Create(WallFramingManager frameManager, FrameOpening fOpening, IProfileIntersectionProvider intersectManager,
            FamilySymbol topCrippleSymbol, SharedSegmentAndHeader openingHeader, 
            CrippleStudManager topCrippleStudsManager, string openingUid,
            double topOffset, bool useVerticalSegments, System.Collections.Generic.List<VerticalFrameSegment> verticalSegments)
        {
            // This branch does not use openingUid, topOffset, verticalSegments or
            // useVerticalSegments.
            if (topCrippleStudsManager.DiagonalPlacingCripple)
            {
                    return TopCrippleUpdater.GetTopCrippleUpdater(frameManager.FrameHost, frameManager.Frame, fOpening, intersectManager,
                        frameManager.FrameHostLevel, topCrippleSymbol, openingHeader, topCrippleStudsManager);
            }

            // fOpening and its OpeningSettings must be non-null, since TopCrippleBlock is read
            // without null checks; the last argument becomes null when the left custom top trimmer
            // type has no definition or items.
            return new TopCrippleUpdaterCustom(frameManager, OpeningUpdater.OverlayManagerSingelton, fOpening, intersectManager, openingHeader, topCrippleStudsManager, openingUid, topOffset,
                fOpening.OpeningSettings.TopCrippleBlock.CustomConnection, verticalSegments, useVerticalSegments, OpeningUpdater._topCripplesFroBottomCrippleAllign, fOpening?.OpeningSettings?.CustomTopTrimmerType?.Left?.Definition?.Items?.FirstOrDefault()?.TypeDefinition);
        }

    }
}
