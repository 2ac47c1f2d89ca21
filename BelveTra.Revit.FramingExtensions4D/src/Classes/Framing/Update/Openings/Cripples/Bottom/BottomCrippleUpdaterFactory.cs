/*
 * Builds the bottom cripple updater for custom connections. Every call returns a
 * BottomCrippleUpdaterCustom wired to OpeningUpdater's overlay manager and its shared list of top
 * cripples to align with. The other arguments are passed through, with block placed ahead of the
 * vertical segments.
 */
#region Namespaces

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using Autodesk.Revit.DB;
using System.Collections.Generic;

#endregion

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom
{
    public static class BottomCrippleUpdaterFactory
    {
        public static IBottomCrippleUpdater Create(
            WallFramingManager frameManager,
            FrameOpening fOpening,
            IProfileIntersectionProvider intersectManager,
            SharedSegmentAndSill openingSill,
            CrippleStudManager bottomCrippleStudsManager,
            string openingUid,
            double openingBottomOffset,
            bool useVerticalSegments,
            List<VerticalFrameSegment> verticalSegments,
            CustomConnectionBase block)
        {
            return new BottomCrippleUpdaterCustom(
                frameManager,
                OpeningUpdater.OverlayManagerSingelton,
                fOpening,
                intersectManager,
                openingSill,
                bottomCrippleStudsManager,
                openingUid,
                openingBottomOffset,
                block,
                verticalSegments,
                useVerticalSegments,
                OpeningUpdater._topCripplesFroBottomCrippleAllign);
        }

        /// <summary>
        /// Returns true for any argument, null included; the manager is not read.
        /// </summary>
        public static bool IsNewCustomCripples(CrippleStudManager bottomCrippleStudsManager)
        {
            return true;
        }
    }
}
