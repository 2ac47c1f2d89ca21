/*
 * Turns stud type values into localized captions and sorts them into fixed groups used by the
 * framing code. GetEnumName picks a resource key from the stud type and passes it to
 * FramingLocalizationUtils.GetString. The configuration type, a tab tag string and the frame host
 * type read from GLOBAL_STATE can refine that choice. So the same stud type can give different
 * text depending on global state at the time of the call. GetStudType maps a wall join type to its
 * end stud type, and the remaining members are predicates that test membership in fixed sets of
 * stud types.
 */
using System;

using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark
{
    /// <summary>
    /// Has only static members and no fields, so every result depends on the arguments, plus
    /// GLOBAL_STATE.FRAME_HOST_TYPE where GetEnumName reads it.
    /// </summary>
    public static class StudTypeUtilities
    {
        /// <summary>
        /// Builds the caption in two stages: the switch handles most stud types, and the if chain
        /// after it handles the rest. The tab tag is compared with exact, case-sensitive strings
        /// such as "SlopedPlate" or "LInternal", or parsed as a WallJoinType name. A stud type
        /// matched by neither stage returns a single space, not null.
        /// </summary>
        public static string GetEnumName(this StudType studType, ConfigurationType ct,
            StructuralMaterialType mt = StructuralMaterialType.Wood, string tabTag = "")
        {
            switch (studType)
            {
                case StudType.TopCover:
                    // The sloped and non-sloped captions apply only on an exact tag match; any
                    // other tag, including null or empty, falls through to the generic top cover
                    // caption.
                    if (tabTag == "NonSlopedPlate")
                        return FramingLocalizationUtils.GetString("globalCaptionNonSlopedTopCover");
                    else if (tabTag == "SlopedPlate")
                        return FramingLocalizationUtils.GetString("globalCaptionSlopedTopCover");

                    return FramingLocalizationUtils.GetString("globalCaptionTopCover");



                case StudType.BottomPad:
                    if (tabTag == "NonSlopedPlate")
                        return FramingLocalizationUtils.GetString("globalCaptionNonSlopedBottomPad");
                    else if (tabTag == "SlopedPlate")
                        return FramingLocalizationUtils.GetString("globalCaptionSlopedBottomPad");

                    return FramingLocalizationUtils.GetString("globalCaptionBottomPad");


                // MainFramePart takes the insulation caption, which varies with neither
                // configuration nor tag.
                case StudType.MainFramePart:
                    return FramingLocalizationUtils.GetString("globalCaptionInsulation");


                case StudType.BottomStud:
                    if (tabTag == "NonSlopedPlate")
                        return FramingLocalizationUtils.GetString("globalCaptionNonSlopedBottomPlate");
                    else if (tabTag == "SlopedPlate")
                        return FramingLocalizationUtils.GetString("globalCaptionSlopedBottomPlate");
                    // Reached only when the tab tag names neither plate variant, so the
                    // configuration type chooses between the plain, log and batting captions.
                    switch (ct)
                    {
                        case ConfigurationType.Wood:
                        case ConfigurationType.Steel:
                        case ConfigurationType.WoodNailer:
                        case ConfigurationType.SecondaryFrame:
                            return FramingLocalizationUtils.GetString("globalCaptionBottomPlate");
                        case ConfigurationType.WoodLog:
                            return FramingLocalizationUtils.GetString("globalCaptionBottomPlateLog");
                        case ConfigurationType.Siding:
                        case ConfigurationType.VerticalSiding:
                            return FramingLocalizationUtils.GetString("globalCaptionBottomPlate");
                        case ConfigurationType.Batting:
                            // Batting under a floor frame host calls the bottom plate a rim
                            // batten; any other host value, such as a wall frame, gets the plain
                            // bottom plate caption.
                            if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.FloorFrame)
                                return FramingLocalizationUtils.GetString("globalCaptionRimBatten");
                            else
                                return FramingLocalizationUtils.GetString("globalCaptionBottomPlate");
                    }
                    // A configuration type not listed above leaves the outer switch here. The if
                    // chain below has no branch for BottomStud, so the method then returns the
                    // single-space result.
                    break;


                case StudType.TopStud:
                    if (tabTag == "NonSlopedPlate")
                        return FramingLocalizationUtils.GetString("globalCaptionNonSlopedTopPlate");
                    else if (tabTag == "SlopedPlate")
                        return FramingLocalizationUtils.GetString("globalCaptionSlopedTopPlate");
                    switch (ct)
                    {
                        case ConfigurationType.Wood:
                        case ConfigurationType.Steel:
                        case ConfigurationType.WoodNailer:
                        case ConfigurationType.SecondaryFrame:
                            return FramingLocalizationUtils.GetString("globalCaptionTopPlate");
                        case ConfigurationType.WoodLog:
                            return FramingLocalizationUtils.GetString("globalCaptionTopPlateLog");
                        case ConfigurationType.Siding:
                        case ConfigurationType.VerticalSiding:
                            return FramingLocalizationUtils.GetString("globalCaptionTopPlate");
                        case ConfigurationType.Batting:
                            // Under floor batting the top plate reuses the rim batten caption with
                            // " II" appended, which keeps it apart from the bottom rim batten of
                            // the same configuration.
                            if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.FloorFrame)
                                return FramingLocalizationUtils.GetString("globalCaptionRimBatten") + " II";
                            else
                                return FramingLocalizationUtils.GetString("globalCaptionTopPlate");
                    }
                    // As with BottomStud, an unlisted configuration type ends in the single-space
                    // result.
                    break;


                case StudType.WallEndLEnd:
                    // Only the exact tag "LInternal" selects the inner caption; any other tag,
                    // including null, gives the outer one.
                    if (tabTag == "LInternal")
                        return FramingLocalizationUtils.GetString("globalCaptionLConnectionInner");
                    else
                        return FramingLocalizationUtils.GetString("globalCaptionLConnectionOuter");


                case StudType.WallEndFEnd:
                    // The tab tag is read as a WallJoinType name, and a successful parse hands the
                    // caption to WallJoinTypeUtils.GetFreeJoinCaption. The catch discards any
                    // exception from parsing or lookup, so a failure falls back to the generic F
                    // connection caption instead of propagating.
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(tabTag))
                        {
                            WallJoinType wjt = WallJoinType.F;
                            // Enum.TryParse without the ignore-case flag is case-sensitive. A tag
                            // of "f" therefore does not match the member F and takes the fallback
                            // below.
                            if (Enum.TryParse(tabTag, out wjt))
                                return WallJoinTypeUtils.GetFreeJoinCaption(wjt);
                        }
                    }
                    catch { }
                    return FramingLocalizationUtils.GetString("globalCaptionFConnection");


                case StudType.WallEndStud:
                    return FramingLocalizationUtils.GetString("globalCaptionEndConnectionStud");


                // WallEndStud and WallEndSegmentStud share the end connection caption, while the
                // start segment stud has a caption of its own.
                case StudType.WallStartSegmentStud:
                    return FramingLocalizationUtils.GetString("globalCaptionWallStartSegmentStud");

                case StudType.WallEndSegmentStud:
                    return FramingLocalizationUtils.GetString("globalCaptionEndConnectionStud");


                case StudType.TJoinStud:
                    return FramingLocalizationUtils.GetString("globalCaptionTConnection");


                case StudType.VJoinStud:
                    // Follows the same parse-and-fallback pattern as the F end, but the caption
                    // comes from WallJoinTypeUtils.GetVJoinCaption and the default is the V
                    // connection caption.
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(tabTag))
                        {
                            WallJoinType wjt = WallJoinType.F;
                            if (Enum.TryParse(tabTag, out wjt))
                                return WallJoinTypeUtils.GetVJoinCaption(wjt);
                        }
                    }
                    catch { }
                    
                    return FramingLocalizationUtils.GetString("globalCaptionVConnectionTree");


                case StudType.VerticalStud:
                    // Only a wall frame host gets the wall caption; any other host value reads the
                    // floor variant.
                    if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                        return FramingLocalizationUtils.GetString("globalCaptionVerticalStud");
                    else
                        return FramingLocalizationUtils.GetString("globalCaptionVerticalStudFloor");


                case StudType.KingStud:
                    return FramingLocalizationUtils.GetString("globalCaptionKingStud");


                case StudType.TrimmerStud:
                    return FramingLocalizationUtils.GetString("globalCaptionTrimmer");


                case StudType.TopTrimmerStud:
                    return FramingLocalizationUtils.GetString("globalCaptionTopTrimmer");


                case StudType.BottomTrimmerStud:
                    return FramingLocalizationUtils.GetString("globalCaptionBottomTrimmer");


                case StudType.TopCrippleStud:
                    return FramingLocalizationUtils.GetString("globalCaptionTopCripple"); ;


                case StudType.BottomCripleStud:
                    return FramingLocalizationUtils.GetString("globalCaptionBottomCripple"); ;

                
                case StudType.SillStud:
                    return FramingLocalizationUtils.GetString("globalCaptionSillPlate");


                case StudType.HeaderStud:
                    return FramingLocalizationUtils.GetString("globalCaptionHeader");


                case StudType.TopSupportHeaderStud:
                    return FramingLocalizationUtils.GetString("globalCaptionTopSupportHeader");


                case StudType.RidgeStud:
                    return FramingLocalizationUtils.GetString("globalCaptionRidgeStud");


                case StudType.NoggingStud:
                case StudType.NoggingStud2:
                    // Both horizontal nogging kinds share these captions, chosen by configuration
                    // type and, for siding and batting, by the frame host. Every branch returns,
                    // so these cases never reach the if chain after the switch.
                    switch (ct)
                    {
                        case ConfigurationType.WoodLog:
                            return FramingLocalizationUtils.GetString("globalCaptionLog");
                        case ConfigurationType.Siding:
                        case ConfigurationType.VerticalSiding:
                            // Outside a wall frame, siding is labeled as flooring: VerticalSiding
                            // becomes longitudinal and Siding becomes transverse. Example: ct =
                            // VerticalSiding with a floor frame host returns the longitudinal
                            // flooring caption.
                            if(GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                            {
                                if (ct== ConfigurationType.VerticalSiding)
                                    return FramingLocalizationUtils.GetString("glocalCaptionLongitudinalFlooring");
                                else
                                    return FramingLocalizationUtils.GetString("glocalCaptionTransverseFlooring");
                            }
                            return FramingLocalizationUtils.GetString("globalCaptionSiding");
                        case ConfigurationType.Batting:
                            if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                                return FramingLocalizationUtils.GetString("globalCaptionBatten");
                            else
                                return FramingLocalizationUtils.GetString("globalCaptionHorizontalNailer");
                        // Any configuration not listed, for example Wood or Steel, uses the
                        // generic nogging caption.
                        default:
                            return FramingLocalizationUtils.GetString("globalCaptionNogging2");
                    }


                case StudType.VerticalNoggingStud:
                    // Which configurations count as siding is decided by
                    // ConfigurationTypeUtils.IsSidingConfiguration, not by a list here. Outside a
                    // wall frame, vertical siding is shown with the longitudinal flooring caption.
                    if (ConfigurationTypeUtils.IsSidingConfiguration(ct))
                    {
                        if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
                            return FramingLocalizationUtils.GetString("glocalCaptionLongitudinalFlooring");
                        return FramingLocalizationUtils.GetString("globalCaptionVerticalSiding");
                    }
                    else
                        return FramingLocalizationUtils.GetString("globalCaptionVerticalNogging");


                case StudType.VerticalFreeNoggingStud:
                    return FramingLocalizationUtils.GetString("globalCaptionVerticalFreeNoggingSecondaryFrame");


                case StudType.VerAdditionalElementSupportStud:
                    return FramingLocalizationUtils.GetString("globalCaptionVerticalSupportStud");


                case StudType.PreassembledOpening:
                    return FramingLocalizationUtils.GetString("globalCaptionPreassembledOpening");


                case StudType.BracingStud:
                    // Only the exact tag "CornerBrace" selects the corner brace caption; any other
                    // tag gives plain bracing.
                    if (tabTag == "CornerBrace")
                        return FramingLocalizationUtils.GetString("globalCaptionCornerBrace");
                    else
                        return FramingLocalizationUtils.GetString("globalCaptionBracing");


                case StudType.BracingGroupStud:
                    return FramingLocalizationUtils.GetString("globalCaptionBracingGroup");


                case StudType.SheetingWallOrPart:
                    return FramingLocalizationUtils.GetString("globalCaptionFramingSheeting");


                case StudType.Sheeting2:
                    return FramingLocalizationUtils.GetString("globalCaptionFramingSheeting2");


                case StudType.Assembly:
                    return FramingLocalizationUtils.GetString("globalCaptionAssembly");


                case StudType.BlockStud:
                    return FramingLocalizationUtils.GetString("globalCaptionBlock");
            }
            // Resolves stud types with no case above, plus BottomStud and TopStud whose
            // configuration switch found no match. Several of these use tab-style resource keys
            // rather than global captions. Anything else, for example INVALID, gets the single
            // space at the end.
            if (studType == StudType.CutOpeningStud)
                return FramingLocalizationUtils.GetString("tabHorizontalServiceHoles");

            else if (studType == StudType.HorAdditionalElementStud)
                return FramingLocalizationUtils.GetString("tabHorizontalAdditionalElements");

            else if (studType == StudType.VerAdditionalElementStud)
                return FramingLocalizationUtils.GetString("globalCaptionAdditionalStud");

            else if (studType == StudType.VerHoleElement)
                return FramingLocalizationUtils.GetString("tabVerticalServiceHoles");

            else if (studType == StudType.DetailsOnHorizontal)
                return FramingLocalizationUtils.GetString("tabDetailsOnHorizontal");

            else if (studType == StudType.DetailsOnStud)
                return FramingLocalizationUtils.GetString("tabDetailsOnStud");

            else if (studType == StudType.DetailsOnVerticalFace)
                return FramingLocalizationUtils.GetString("tabDetailsOnVerticalFaces");

            else return " ";
        }


        /// <summary>
        /// Maps a join type to the stud type that forms the wall end. The order matters when a join
        /// type passes more than one WallJoinTypeUtils test: F wins, then L, then an exact T match,
        /// then V. A join type that matches none of these, or that makes a test throw, gives the
        /// plain WallEndStud.
        /// </summary>
        public static StudType GetStudType(this WallJoinType joinType)
        {
            try
            {
                if (WallJoinTypeUtils.IsFJoin(joinType))
                    return StudType.WallEndFEnd;
                else if (WallJoinTypeUtils.IsLJoin(joinType))
                    return StudType.WallEndLEnd;
                else if (joinType == WallJoinType.T)
                    return StudType.TJoinStud;
                else if (WallJoinTypeUtils.IsVJoin(joinType))
                    return StudType.VJoinStud;
            }
            catch { }

            return StudType.WallEndStud;
        }

        /// <summary>
        /// True for the top and bottom cripples and for VerticalStud. Unlike most predicates here
        /// it is not an extension method, so it is called through the class name.
        /// </summary>
        public static bool IsStudTypeValidForRotateElementsLikeKings(StudType studType) =>
            studType == StudType.BottomCripleStud || studType == StudType.TopCrippleStud ||
            studType == StudType.VerticalStud;

        /// <summary>
        /// Both parts must hold. The horizontal piece must be a top or bottom plate, a top cover or
        /// a bottom pad. The vertical piece must be a king, a trimmer or a bottom trimmer. For
        /// example, TopCover with TrimmerStud gives true, while TopStud with TopTrimmerStud gives
        /// false because top trimmers are not in the vertical set.
        /// </summary>
        public static bool IsStudTypeValidForTopBottomPlateAndOpeningRecalculation(StudType horizontralStudType, StudType verticStudType)
        {
            if (horizontralStudType == StudType.TopStud ||
                horizontralStudType == StudType.BottomStud || IsTopCoverOrBottomPad(horizontralStudType))
                return verticStudType == StudType.KingStud ||
                    verticStudType == StudType.TrimmerStud ||
                    verticStudType == StudType.BottomTrimmerStud;
            return false;
        }

        /// <summary>
        /// Uses the same horizontal set as the opening check above, but the only vertical type
        /// accepted is RidgeStud.
        /// </summary>
        public static bool IsStudTypeValidForRidgeAndTopBottomPlateRecalculation(StudType horizontralStudType, StudType verticStudType)
        {
            return (IsTopBottomPlate(horizontralStudType) || IsTopCoverOrBottomPad(horizontralStudType)) &&
                verticStudType == StudType.RidgeStud;
        }

        /// <summary>
        /// Makes the same comparison as IsTopOrBottomPlate below, written as a plain static method
        /// rather than an extension.
        /// </summary>
        public static bool IsTopBottomPlate(StudType horizontralStudType) =>
            horizontralStudType == StudType.TopStud || horizontralStudType == StudType.BottomStud;

        /// <summary>
        /// Matches both vertical nogging kinds; the next two methods each test one of them alone.
        /// </summary>
        public static bool IsVerticalNogging(this StudType studType) => studType == StudType.VerticalNoggingStud ||
            studType == StudType.VerticalFreeNoggingStud;

        public static bool IsVerticalFreeNogging(this StudType studType) => studType == StudType.VerticalFreeNoggingStud;

        public static bool IsVerticalNoggingSingle(this StudType studType) => studType == StudType.VerticalNoggingStud;

        /// <summary>
        /// Internal, so callable only inside this assembly, unlike the public vertical nogging
        /// tests.
        /// </summary>
        internal static bool IsHorizontalNogging(this StudType studType) => studType == StudType.NoggingStud ||
            studType == StudType.NoggingStud2;

        /// <summary>
        /// Matches only the top cripple and the top trimmer.
        /// </summary>
        public static bool IsOnTopOfHeader(StudType studType) =>
            studType == StudType.TopCrippleStud || studType == StudType.TopTrimmerStud;

        /// <summary>
        /// Only the two sheeting layer kinds have a stud type. Every other layer returns
        /// StudType.INVALID, which a caller has to check before using the result as a real stud
        /// type.
        /// </summary>
        public static StudType FramingLayerTypeToStudType(FrameLayerType frameLayerType)
        {
            if (frameLayerType == FrameLayerType.Sheeting)
                return StudType.SheetingWallOrPart;
            else if (frameLayerType == FrameLayerType.Sheeting2)
                return StudType.Sheeting2;
            return StudType.INVALID;
        }

        /// <summary>
        /// Covers the vertical and horizontal additional elements but not
        /// VerAdditionalElementSupportStud.
        /// </summary>
        public static bool IsAdditionalStud(StudType studsType) =>
            studsType == StudType.VerAdditionalElementStud || studsType == StudType.HorAdditionalElementStud;

        /// <summary>
        /// Includes HeaderFrameBottom and SillFrameBottom but not HeaderFrameStud, SillFrameStud or
        /// TopSupportHeaderStud, so its set differs from the header-like and sill-like tests below.
        /// </summary>
        public static bool IsOpeningElement(this StudType studType) => studType == StudType.BottomCripleStud ||
            studType == StudType.HeaderStud || studType == StudType.KingStud ||
            studType == StudType.BottomTrimmerStud || studType == StudType.SillStud ||
            studType == StudType.TopCrippleStud || studType == StudType.TopTrimmerStud ||
            studType == StudType.TrimmerStud || studType == StudType.HeaderFrameBottom ||
            studType == StudType.SillFrameBottom;

        /// <summary>
        /// Unites the two predicates below: it is true for top and bottom cripples and for top and
        /// bottom trimmers.
        /// </summary>
        public static bool IsTopBottomCripplesAntTrimmers(this StudType studType) => 
            IsTopBottomCripples(studType) || IsTopBottomTrimmers(studType);

        public static bool IsTopBottomCripples(this StudType studType) => studType == StudType.BottomCripleStud ||
            studType == StudType.TopCrippleStud;

        public static bool IsTopBottomTrimmers(this StudType studType) => studType == StudType.BottomTrimmerStud ||
            studType == StudType.TopTrimmerStud;

        public static bool IsKingTrimmer(this StudType studType) => studType == StudType.KingStud ||
            studType == StudType.TrimmerStud;

        public static bool IsTopSupportHeader(this StudType studType) => studType == StudType.TopSupportHeaderStud;

        /// <summary>
        /// The header-like and sill-like sets each add the frame bottom and frame stud kinds to the
        /// plain header or sill stud.
        /// </summary>
        public static bool IsHeaderLikeStud(this StudType studType) => studType == StudType.HeaderStud ||
            studType == StudType.HeaderFrameBottom ||
            studType == StudType.HeaderFrameStud;

        public static bool IsSillLikeStud(this StudType studType) => studType == StudType.SillStud ||
            studType == StudType.SillFrameBottom ||
            studType == StudType.SillFrameStud;

        public static bool IsTopCoverOrBottomPad(this StudType studType) =>
            studType == StudType.TopCover || studType == StudType.BottomPad;

        public static bool IsTopOrBottomPlate(this StudType studType) =>
            studType == StudType.TopStud || studType == StudType.BottomStud;

        /// <summary>
        /// Groups the bottom-side plate with the bottom pad, so a caller can treat both the same
        /// way without two separate checks.
        /// </summary>
        public static bool IsBottomPlateOrBottomPad(this StudType studType) =>
            studType == StudType.BottomStud || studType == StudType.BottomPad;

        /// <summary>
        /// Converts a cover or pad to the plate it pairs with: TopCover gives TopStud and BottomPad
        /// gives BottomStud. Any other input, including a plate itself, returns INVALID.
        /// </summary>
        public static StudType GetTopBottomPlateFromPadCover(this StudType plateType)
        {
            switch (plateType)
            {
                case StudType.TopCover:
                    return StudType.TopStud;
                case StudType.BottomPad:
                    return StudType.BottomStud;
            }
            return StudType.INVALID;
        }

        public static bool IsAnyKindOfBracing(this StudType studType) => 
            studType == StudType.BracingGroupStud || studType == StudType.BracingStud;

        /// <summary>
        /// A fixed set of join, nogging, bracing, sheeting, block, additional-element, detail and
        /// hole types, plus MainFramePart. Values are matched exactly, so a new stud type is
        /// excluded until it is added to this list.
        /// </summary>
        public static bool IsDisabledInConcrete(this StudType studType) => studType == StudType.WallEndLEnd ||
            studType == StudType.TJoinStud || studType == StudType.NoggingStud || studType == StudType.NoggingStud2 ||
            studType == StudType.BracingStud || studType == StudType.BracingGroupStud ||
            studType == StudType.Sheeting2 || studType == StudType.SheetingWallOrPart ||
            studType == StudType.VJoinStud || studType == StudType.BlockStud ||
            studType == StudType.AdditionalVerticalBlock ||
            studType == StudType.VerAdditionalElementStud ||
            studType == StudType.HorAdditionalElementStud || studType == StudType.VerAdditionalElementSupportStud ||
            studType == StudType.DetailsOnHorizontal || studType == StudType.DetailsOnStud ||
            studType == StudType.VerHoleElement || studType == StudType.VerticalFreeNoggingStud ||
            studType == StudType.MainFramePart || studType == StudType.DetailsOnVerticalFace;

        /// <summary>
        /// Classifies a stud type as vertical through an explicit true list and an explicit false
        /// list. Values in neither list fall through to a range test on the underlying integer, so
        /// for those the answer depends on the enum's numbering.
        /// </summary>
        public static bool IsVerticalElement(this StudType studType)
        {
            switch (studType)
            {
                case StudType.WallEndStud:
                case StudType.VerticalStud:
                case StudType.KingStud:
                case StudType.TrimmerStud:
                case StudType.TopTrimmerStud:
                case StudType.BottomTrimmerStud:
                case StudType.TopCrippleStud:
                case StudType.BottomCripleStud:
                case StudType.TJoinStud:
                case StudType.RidgeStud:
                case StudType.WallEndLEnd:
                case StudType.WallEndFEnd:
                case StudType.VJoinStud:
                case StudType.BlockStud:
                case StudType.VerAdditionalElementStud:
                case StudType.VerticalNoggingStud:
                case StudType.AdditionalSupportStudFromCurtainWall:
                case StudType.VerticalFreeNoggingStud:
                case StudType.TopCrippleRidgeStud:
                    return true;
                case StudType.SillStud:
                case StudType.HeaderStud:
                case StudType.NoggingStud:
                case StudType.BracingStud:
                case StudType.SheetingWallOrPart:
                case StudType.Assembly:
                // INVALID is listed so that it is rejected here and never reaches the range test
                // below.
                case StudType.INVALID:
                case StudType.CutOpeningStud:
                case StudType.HorAdditionalElementStud:
                case StudType.VerHoleElement:
                case StudType.DetailsOnHorizontal:
                case StudType.DetailsOnVerticalFace:
                case StudType.NoggingStud2:
                case StudType.DetailsOnStud:
                case StudType.Sheeting2:
                case StudType.HeaderFrameBottom:
                    return false;
            }
            // An unlisted value counts as vertical only if its integer is from 46 to 50 inclusive;
            // 45 or 51 gives false. Renumbering StudType members changes which values pass this
            // test.
            return (int)studType >= 46 && (int)studType <= 50;
        }
    }
}
