/*
 * Works out where a header or sill on one side of a frame opening ends, how wide the member it
 * meets is, and whether the joint is a T or an L. Four public wrappers fix the side, and the sill
 * wrappers fix the stud type to SillStud. They all call one private routine. That routine starts
 * from the opening's side offset and adds distances from the king studs, trimmer studs and tool
 * settings. A side cut-out opening replaces the result completely.
 */
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins
{
    public class HorOpeningElementConnectionData
    {
        private double _lengthen;

        public double FinalOffset { get; set; }
        public double Flange { get; set; }
        /// <summary>
        /// The getter ignores the stored field and returns 0.
        /// </summary>
        public double Lengthen { get => 0; set => _lengthen = value; }
        public TwoElementsConnectionType Connection { get; set; }
    }

    public static class HeaderStartEndDataSetter
    {
        public static HorOpeningElementConnectionData GetSideOffsetForHeaderLeft(this FrameOpening fOpening, Document doc, TotalFrame frame, StudType headerType)
        {
            // Header on the left side of the opening, using the header stud type the caller passes
            // in.
            return GetSideOffsetForHeader(fOpening, frame, doc, FrameSide.Left, headerType);
        }

        public static HorOpeningElementConnectionData GetSideOffsetForHeaderRight(this FrameOpening fOpening, Document doc, TotalFrame frame, StudType headerType)
        {
            return GetSideOffsetForHeader(fOpening, frame, doc, FrameSide.Right, headerType);
        }

        public static HorOpeningElementConnectionData GetSideOffsetForSillLeft(this FrameOpening fOpening, Document doc, TotalFrame frame)
        {
            // Sills go through the header routine with StudType.SillStud, so they take the bottom
            // pass-through branches.
            return GetSideOffsetForHeader(fOpening, frame, doc, FrameSide.Left, StudType.SillStud);
        }

        public static HorOpeningElementConnectionData GetSideOffsetForSillRight(this FrameOpening fOpening, Document doc, TotalFrame frame)
        {
            return GetSideOffsetForHeader(fOpening, frame, doc, FrameSide.Right, StudType.SillStud);
        }

        /// <summary>
        /// Builds a fresh data object and fills it step by step. FinalOffset starts as the
        /// opening's side offset and each branch adds its distances. Flange records the width of
        /// the member the header ends against.
        /// </summary>
        private static HorOpeningElementConnectionData GetSideOffsetForHeader(this FrameOpening fOpening, TotalFrame frame, Document doc, FrameSide side, StudType headerStudType)
        {
            HorOpeningElementConnectionData data = new HorOpeningElementConnectionData();

            try
            {
                // Base offset for this side; every branch below adds to this value instead of
                // replacing it.
                double finalHeaderOffset = fOpening.OpeningInfo.OffsetInfo.GetOffsetBySide(side);
                data.FinalOffset = finalHeaderOffset;

                //KingStud
                double trimStudOffsetWidth = fOpening.TrimmerStudsManager.GetOffsetWidth(side);
                // With king beams on this side, the header always gets a T connection, whether or
                // not trimmers are present.
                bool hasKingBeams = fOpening.HasKingBeams(side);

                if(hasKingBeams)
                {
                    double kingPassthrough = fOpening.GetKingPassTrough(doc, side, out double kingBeamWidth, headerStudType, frame);

                    if (fOpening.TrimmerStudsManager.HasTrimmers())
                    {
                        // If headers are not connected to the internal king, the header runs past
                        // the full trimmer width and meets the king beam, which sets the flange.
                        if (!GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(frame.CommonWallFrameInfo.ToolsSettings, headerStudType))
                        {
                            data.Flange = kingBeamWidth;
                            data.FinalOffset += trimStudOffsetWidth + kingPassthrough;
                        }
                        else
                        {
                            bool passthroughIsActive;
                            double pt;
                            double itemDimension;

                            // Headers read the top pass-through of the trimmers and sill-like
                            // studs read the bottom one; both give the distance pt and the trimmer
                            // item size.
                            if(!headerStudType.IsSillLikeStud())
                                passthroughIsActive = fOpening.TrimmerStudsManager.GetPassThroughDistanceTop(doc, out pt, out itemDimension, headerStudType, side);
                            else
                                passthroughIsActive = fOpening.TrimmerStudsManager.GetPassThroughDistanceBottom(doc, out pt, out itemDimension, side);

                            bool isExtendedButThisElementIsDisabledForExtension = OpeningIsExtendedButThisElementIsDisabledForExtension(fOpening, side, headerStudType);

                            // The header runs on to the king beam only if pass-through is active
                            // and this element is not left out of an extended opening. Otherwise
                            // it stops at the centre of the trimmer item.
                            if (passthroughIsActive && !isExtendedButThisElementIsDisabledForExtension)
                            {
                                data.Flange = kingBeamWidth;
                                data.FinalOffset += pt + kingPassthrough;
                            }
                            else
                            {
                                data.Flange = itemDimension;
                                data.FinalOffset += pt + data.Flange / 2;
                            }
                        }

                    }
                    else
                    {
                        // Without trimmers the header goes straight to the king beam.
                        data.Flange = kingBeamWidth;
                        data.FinalOffset += kingPassthrough;
                    }

                    data.Connection = TwoElementsConnectionType.T;
                }
                else
                {
                    //TrimmerStud
                    if (fOpening.TrimmerStudsManager.HasTrimmers())
                    {
                        bool passthoughDistanceIsActive;
                        double pt;
                        double itemDimension;

                        if (!headerStudType.IsSillLikeStud())
                            passthoughDistanceIsActive = fOpening.TrimmerStudsManager.GetPassThroughDistanceTop(doc, out pt, out itemDimension, headerStudType, side);
                        else
                            passthoughDistanceIsActive = fOpening.TrimmerStudsManager.GetPassThroughDistanceBottom(doc, out pt, out itemDimension, side);

                        // s is half the trimmer item size. It is used to place the header end at
                        // the item's centre line.
                        double s = itemDimension / 2;                            
                        data.Flange = itemDimension;

                        // Active pass-through gives an L joint. For example, trimmer offset width
                        // 3 and item size 1.5 add 3 − 0.75 = 2.25 to the offset.
                        if (passthoughDistanceIsActive)
                        {
                            data.FinalOffset += trimStudOffsetWidth - s;
                            data.Lengthen = itemDimension;
                            data.Connection = TwoElementsConnectionType.L;
                        }
                        else
                        {
                            // When connecting to the internal king, the end moves past pt to the
                            // centre of the trimmer item.
                            if (GLOBAL_SETTINGS.IsConnectHeadersToInternalKing(frame.CommonWallFrameInfo.ToolsSettings, headerStudType))
                            {
                                data.FinalOffset += pt + s;
                            }
                            else
                            {
                                // Otherwise the last trimmer item sets the flange, and the end
                                // sits at its centre inside the full trimmer width.
                                data.Flange = fOpening.TrimmerStudsManager.GetLastItemDimension(side);
                                s = data.Flange / 2;    
                                data.FinalOffset += trimStudOffsetWidth - s;
                            }

                            data.Connection = TwoElementsConnectionType.T;
                        }
                    }
                }

                // On a side cut-out side, the earlier results are overwritten: the offset becomes
                // the negated face offset of the cut-out family symbol and the flange becomes its
                // B value.
                if(fOpening.OpeningInfo.IsSideCutOutOpening(side, false))
                {
                    FamilySymbol fs = SideCutOutOpeningManager.GetFamilySymbolOnFrameSide(fOpening, doc, frame);
                    data.FinalOffset = - BeamCreator.GetFaceOffset(fs);
                    data.Flange = fs.GetB();
                }
            }
            catch
            {

            }

            return data;
        }

        /// <summary>
        /// True only when the king studs on this side have a non-zero additional offset and the
        /// custom trimmer type does not require this stud type to be extended on that side.
        /// </summary>
        public static bool OpeningIsExtendedButThisElementIsDisabledForExtension(FrameOpening fOpening, FrameSide side, StudType headerStudType)
        {
            bool openingIsExtended = 
                !DoubleUtilities.IsZero(fOpening.KingStudsManager.GetAdditionalOffset(side));

            bool elementIsDisabledForExtension = 
                !fOpening.TrimmerStudsManager.CustomTrimmerType.IsExtendSillAndHeaderRequired(side, headerStudType); 

            bool isExtendedButThisElementIsDisabledForExtension = openingIsExtended & elementIsDisabledForExtension;

            return isExtendedButThisElementIsDisabledForExtension;
        }
    }
}
