/*
 * Extension methods that turn a NailingLineOffsetType into text for the configuration UI.
 * GetCaption returns a label by passing FramingLocalizationUtils.GetString a resource key together
 * with an English caption. GetPossition returns the position number shown beside that label, as a
 * string. CncNailingConfigItem exposes both through its NailingOffsetTypeCaption and
 * NailingOffsetTypePosition properties. Neither method throws for a value it does not list; each
 * falls through to a fixed default string.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing
{
    public static class NailingLineOffsetTypeUtils
    {
        /// <summary>
        /// Each case pairs one resource key with one English caption. Horizontal, vertical and stud
        /// variants of the same line get separate captions, even where GetPossition gives them the
        /// same number.
        /// </summary>
        public static string GetCaption(this NailingLineOffsetType offsetType)
        {
            switch (offsetType)
            {
                case NailingLineOffsetType.FromSideEdge_Nr1:
                    return FramingLocalizationUtils.GetString("globalCaptionCncNailingFromSideEdge_Nr1_Horizontal", "NL Axis - Horizontal Side Edge");

                case NailingLineOffsetType.FromSideEdge_Nr1_Vertical:
                    return FramingLocalizationUtils.GetString("globalCaptionCncNailingFromSideEdge_Nr1_Vertical", "NL Axis - Vertical Side Edge");

                case NailingLineOffsetType.FromParallelSplitEdge_Nr2:
                    return FramingLocalizationUtils.GetString("globalCaptionCncFromParallelSplitEdge_Nr2", "NL Axis - Sheathing Split on Element Axis");

                case NailingLineOffsetType.FromSelf_Nr3:
                    return FramingLocalizationUtils.GetString("globalCaptionCncFromSelf_Nr3", "NL Axis - Element Axis");

                case NailingLineOffsetType.FromSelfEnd_Nr4:

                    return FramingLocalizationUtils.GetString("globalCaptionCncFromSelfEnd_Nr4", "NL End - Framing Element End");

                case NailingLineOffsetType.FromSelfEnd_Nr4Studs:
                    return FramingLocalizationUtils.GetString("globalCaptionCncFromSelfEnd_Nr4Studs", "NL End - Stud Framing Element End");

                case NailingLineOffsetType.FromSplitingEdge_Nr5:
                    return FramingLocalizationUtils.GetString("globalCaptionCncFromSplitingEdge_Nr5", "NL Horizontal End - Sheathing Split Line");

                case NailingLineOffsetType.FromSplitingEdgeVertical_Nr5:
                    return FramingLocalizationUtils.GetString("globalCaptionCncFromSplitingEdgeVertical_Nr5", "NL Vertical End - Sheathing Split Line");

                case NailingLineOffsetType.MinimalFromSideEdge_Nr6:
                    return FramingLocalizationUtils.GetString("globalCaptionCncMinimalFromSideEdge_Nr6", "Minimal NL offset from Side Edge");

                case NailingLineOffsetType.NailingSpacing:
                    return FramingLocalizationUtils.GetString("globalCaptionCncNailingSpacing", "Nailing Spacing");

                case NailingLineOffsetType.NailingSpacingInterior:
                    return FramingLocalizationUtils.GetString("globalCaptionCncNailingSpacingInterior", "Nailing Interior Spacing");

                case NailingLineOffsetType.NailingSpacingExterior:
                    return FramingLocalizationUtils.GetString("globalCaptionCncNailingSpacingContour", "Nailing Contour Spacing");

                case NailingLineOffsetType.NailingDeviceIndex:
                    return FramingLocalizationUtils.GetString("globalCaptionCncNailingDeviceIndex", "Nailing Type/Device Index");

                case NailingLineOffsetType.NailToStuds:
                    return FramingLocalizationUtils.GetString("globalCaptionNailToStuds", "Nail to Studs");

                case NailingLineOffsetType.VerticalCenterNailingbyWidth:
                    return FramingLocalizationUtils.GetString("globalCaptionVerticalCenterNailingbyWidth", "Vertical Center Nailing by Width");

                case NailingLineOffsetType.HorizontalCenterNailingbyLength:
                    return FramingLocalizationUtils.GetString("globalCaptionHorizontalCenterNailingbyLength", "Horizontal Center Nailing by Length");

                case NailingLineOffsetType.TopHeaderNailedWithStuds:
                    return FramingLocalizationUtils.GetString("globalCaptionTopHeaderNailedWithStuds", "Top Header Nailed with Studs");

                case NailingLineOffsetType.NailersFilteringRules:
                    return FramingLocalizationUtils.GetString(";abelNailersFilter", "Nailers' Filter");
                // An enum value without a case gets this fixed marker text, which is not passed
                // through localization.
                default:
                    return "--No Translation--";
            }
        }

        /// <summary>
        /// Variants share a number: both FromSideEdge_Nr1 values give "1", both Nr4 values give "4"
        /// and both Nr5 values give "5". The number is the same for these variants, and only the
        /// caption from GetCaption tells them apart.
        /// </summary>
        public static string GetPossition(this NailingLineOffsetType offsetType)
        {
            switch (offsetType)
            {
                case NailingLineOffsetType.FromSideEdge_Nr1:
                    return "1";

                case NailingLineOffsetType.FromSideEdge_Nr1_Vertical:
                    return "1";

                case NailingLineOffsetType.FromParallelSplitEdge_Nr2:
                    return "2";

                case NailingLineOffsetType.FromSelf_Nr3:
                    return "3";

                case NailingLineOffsetType.FromSelfEnd_Nr4:
                // FromSelfEnd_Nr4 falls through to this case, so both Nr4 values share one return.
                case NailingLineOffsetType.FromSelfEnd_Nr4Studs:
                    return "4";

                case NailingLineOffsetType.FromSplitingEdge_Nr5:

                    return "5";

                case NailingLineOffsetType.FromSplitingEdgeVertical_Nr5:
                    return "5";

                case NailingLineOffsetType.MinimalFromSideEdge_Nr6:
                    return "6";

                case NailingLineOffsetType.VerticalCenterNailingbyWidth:
                    return "7";

                case NailingLineOffsetType.HorizontalCenterNailingbyLength:
                    return "8";
                // Spacing, interior and contour spacing, device index, NailToStuds,
                // TopHeaderNailedWithStuds and NailersFilteringRules have no case and return "-".
                default:
                    return "-";
            }
        }
    }
}
