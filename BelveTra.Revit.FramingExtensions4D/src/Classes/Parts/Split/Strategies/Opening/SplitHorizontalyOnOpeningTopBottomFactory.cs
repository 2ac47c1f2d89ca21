/*
 * Picks the opening split strategy. No frames gives the empty strategy. If the nearest-element
 * setting is required and horizontal splitting on the opening side is on, the lines are snapped to
 * neighbouring studs. Otherwise the lines are simply lengthened. The document is passed only to
 * the snapping variant.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.Opening
{
    public static class SplitHorizontalyOnOpeningTopBottomFactory
    {
        public static ISplitHorizontalyOnOpeningTopBottom Create(SheathingLayout sheathingLayout, IEnumerable<SplitByFrame> splitByFrames, Document doc, OpeningOffsets additionalOffsets = null)
        {
            if (splitByFrames.Any())
            {
                if (sheathingLayout.SplitVerticalyNearOpeningType.IsNearestElementRequired() && sheathingLayout.HorizontalSplitOnOpeningSide)
                {
                    return new SplitHorizontallyOnOpeningAttachToNearestStud(splitByFrames, doc, sheathingLayout.SplitVerticalyNearOpeningType, additionalOffsets);
                }
                return new SplitHorizontalyOnOpeningTopBottom(splitByFrames, additionalOffsets);
            }

            return new EmptySplitHorizontalyOnOpeningTopBottom();
        }
    }
}
