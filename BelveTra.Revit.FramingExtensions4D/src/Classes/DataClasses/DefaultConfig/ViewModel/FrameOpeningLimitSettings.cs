/*
 * Holds per-category minimum opening sizes and drops openings that are too small. Filter picks the
 * limit for each opening from its Revit category and asks PassesMinSize whether both dimensions
 * reach it. Openings with missing data are kept, not dropped.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Utilities;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel
{
    public class FrameOpeningLimitSettings
    {
        public double MinimumWindowSize { get; set; }
        public double MinimumDoorSize { get; set; }
        public double MinimumGenericOpeningSize { get; set; }
        public double MinimumSystemOpeningSize { get; set; }
        public bool EnablePartialOpeningAnalysis { get; set; } = false;

        // process list of frame host openings
        public List<FrameOpening> Filter(List<FrameOpening> singleFrameHostOpenings)
        {
            try
            {
                // RemoveAll edits the caller's list in place, so the returned list is the same
                // object. An opening with null OpeningInfo is kept. Example: a window limit of 0.5
                // with width 0.6 and height 0.4 removes the opening. If the list is null, the
                // exception is swallowed and null is returned.
                _ = singleFrameHostOpenings.RemoveAll(fOpening => fOpening?.OpeningInfo is not null && !PassesMinSize(fOpening, GetMinimumSizeSetting(fOpening.OpeningInfo.CategoryOfOpening)));
            }
            catch { }

            return singleFrameHostOpenings;
        }
        private bool PassesMinSize(FrameOpening fOpening, double minSize)
        {
            try
            {
                if (fOpening?.OpeningInfo is not null)
                {
                    return fOpening.OpeningInfo.Width.IsMoreOrEqual(minSize) && fOpening.OpeningInfo.Height.IsMoreOrEqual(minSize);
                }
            }
            catch { }
            // Reached when OpeningInfo is null or reading a size throws, so such openings count as
            // passing and survive the filter.
            return true;
        }

        private double GetMinimumSizeSetting(BuiltInCategory bic)
        {
            switch (bic)
            {
                case BuiltInCategory.OST_GenericModel: return MinimumGenericOpeningSize;
                case BuiltInCategory.OST_Windows: return MinimumWindowSize;
                case BuiltInCategory.OST_Doors: return MinimumDoorSize;
            }
            // Any category other than generic models, windows and doors uses the system-opening
            // limit.
            return MinimumSystemOpeningSize;
        }
    }
}
