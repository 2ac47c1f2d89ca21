/*
 * Works out how far each end of a wall frame is offset, and runs the coping passes that trim the
 * frame's beams against each other in a Revit document. Offsets come from the left or right end
 * segment's connection settings, scaled by the connection angle, and feed the DGR1 recalculation.
 * CopeBeamsBetweenTopAndBottom gathers beam sets and copes them in a fixed order: noggings and
 * bridging first, then studs, ridge studs, T-join beams, wood frame ends and support studs. Every
 * coping pass goes through CopeBeamsNEW, which builds an exclusion list once and copes each beam
 * alone. Most public entry points swallow exceptions, so a failure leaves the model partly coped
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.FrameCutters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities;
using BelveTra.Revit.SortAndCope.Core;
using BelveTra.Revit.SortAndCope.ExternalCommands;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.OpeningsUpdate.AdditionalElementsUpdate.AdditionalElementsUpdate.Horizontal;
using HostObjectProfileUtilities = BelveTra.CompoundStructureExtensions.Utilities.HostObjectProfileUtilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public partial class TotalFrame
    {
        /// <summary>
        /// Информация о слоях  
        /// </summary>
        [XmlIgnore]
        public HostObjectLayerForConfig LayerInfo;

        private LeftProfileSegmentGroup<BottomProfileSegment> _bottomUnCutProfileSegmentGroup;
        private NoggingManagers           _noggingManagers;

        private NoggingManagers _verticalNoggingManagers;
        
        private NoggingManagers _cutOpeningNoggingManagers;
        [XmlIgnore]
        private DefaultConfig.DefaultFrameInfo _defaultFrameInfo;

        /// <summary>
        /// Returns the end offset for the left or right end segment. Any other side value, and any
        /// exception while the offset is computed, yields 0.
        /// </summary>
        public double GetSideOffset(FrameSide frameSide)
        {
            try
            {
                switch (frameSide)
                {
                    case FrameSide.Left:
                        return GetSideOffsetInternal(GetLeftEndFrameSegment());
                    case FrameSide.Right:
                        return GetSideOffsetInternal(GetRightEndFrameSegment());
                    default: break;
                }
            }
            catch { }

            return 0d;
        }
        /// <summary>
        /// Adds up to three parts from the end segment's connection settings; with no segment or no
        /// settings the result is 0. The first part is FrameHostEndOffset divided by |tan| of the
        /// angle. For example, 100 at 30° gives 100 / 0.577 ≈ 173.2, and at 45° it stays 100. The
        /// second part is FrameHostEndOffsetSecond divided by |sin|, so 50 at 30° gives 100. A
        /// frame that is not the main configuration type may also add the core layer width of the
        /// frame host's parent.
        /// </summary>
        private double GetSideOffsetInternal(EndFrameSegment frameSide)
        {
            if (frameSide?.ConnectionConfig != null)
            {
                var sideOffset = 0d;
                var angleT     = frameSide.GetAngleT();

                // A tangent equal to zero would divide by zero, so the offset is then used
                // unscaled even when angle scaling is enabled.
                if (frameSide.ConnectionConfig.RecalculateEndOffsetByConnectionAngle && !DoubleUtilities.IsDoublesEqual(Math.Tan(angleT), 0))
                {
                    sideOffset += frameSide.ConnectionConfig.FrameHostEndOffset / Math.Abs(Math.Tan(angleT));
                }
                else
                {
                    sideOffset += frameSide.ConnectionConfig.FrameHostEndOffset;
                }

                // The same guard applies to the sine: at a zero angle the second offset is added
                // as is.
                if (frameSide.ConnectionConfig.RecalculateEndOffsetByBisectionAngle && !DoubleUtilities.IsDoublesEqual(Math.Sin(angleT), 0))
                {
                    sideOffset += frameSide.ConnectionConfig.FrameHostEndOffsetSecond / Math.Abs(Math.Sin(angleT));
                }
                else
                {
                    sideOffset += frameSide.ConnectionConfig.FrameHostEndOffsetSecond;
                }

                // The core width is added only when the setting asks for it and this frame's
                // configuration type is not the main frame. A missing frame host or core layer
                // adds nothing.
                if (frameSide.ConnectionConfig.AddCoreThicknessToFrameHostEndOffset && !DefaultConfig.Config.ConfigurationTypeUtils.IsMainFrame(TotalFrameExtensionMethods.GetConfigurationType(this)))
                {
                    var frameHost = CommonWallFrameInfo.GetFrameHost(GLOBAL_SETTINGS.DocumentStatic);

                    if (frameHost != null)
                    {
                        var nonfunctional = HostObjectProfileUtilities.GetCoreLayer(frameHost.ParentHost, true, false);

                        if (nonfunctional != null)
                        {
                            sideOffset += nonfunctional.Layer.Width;
                        }
                    }
                }

                return sideOffset;
            }

            return 0d;
        }

        /// <summary>
        /// Получить торцевой сегмент в зависимости от стороны.
        /// </summary>
        /// <returns>Торец с заданной стороны.</returns>
        public EndFrameSegment GetSideSegment(FrameSide side)
        {
            // Every side other than Right, Left included, resolves to the left end segment.
            if (side == FrameSide.Right)
            {
                return GetRightEndFrameSegment();
            }

            return GetLeftEndFrameSegment();
        }
        /// <summary>
        /// Получить правый торец.
        /// </summary>
        /// <returns>Правый торец.</returns>
        public EndFrameSegment GetRightEndFrameSegment()
        {
             // Returns the first side segment marked Right, or null when there is none.
             // GetSideOffsetInternal and CutFrameEnd both accept that null.
             var rightSideSegment = SideSegments.FirstOrDefault(x => x.Side == FrameSide.Right);
             
            return rightSideSegment;
        }

        /// <summary>
        /// Получить левый торец.
        /// </summary>
        /// <returns>Левый торец.</returns>
        public EndFrameSegment GetLeftEndFrameSegment()
        {
            // Returns the first side segment marked Left, or null when there is none.
            var leftSideSegment = SideSegments.FirstOrDefault(x => x.Side == FrameSide.Left);

            return leftSideSegment;
        }

        /// <summary>
        /// Пересчитать отступы DGR1 в зависимости от ширины фрейма.
        /// </summary>
        /// <param name="doc">Текущий документ.</param>
        /// <param name="sideSegments">Торцевые сегменты фрейма.</param>
        /// <param name="hostProfile">Контур фрейма.</param>
        public void RecalculateDGR1(Document doc, List<EndFrameSegment> sideSegments, HostObjectProfileInLayer hostProfile, TotalFrame frame)
        {
            // If the width lookup or the recalculation throws, the DGR1 values are left as they
            // were and no error reaches the caller.
            try
            {
                var frameWidth = TotalFrameUtils.GetFrameWidth(doc, sideSegments, hostProfile, frame);
                RecalculateDGR1(frameWidth, hostProfile);
            }
            catch { }
        }

        /// <summary>
        /// Пересчитать отступы DGR1 в зависимости от ширины фрейма.
        /// </summary>
        /// <param name="frameWidth">Ширина фрейма.</param>
        /// <param name="hostProfile">Контур фрейма.</param>
        public void RecalculateDGR1(double frameWidth, HostObjectProfileInLayer hostProfile)
        {
            // Passes the frame width and both end offsets from GetSideOffset to the shared
            // recalculation. The tool setting decides whether the first and last spacing may
            // exceed the stud spacing.
            CommonWallFrameInfo.RecalculateDGR1(frameWidth,
                                                GetSideOffset(FrameSide.Left),
                                                GetSideOffset(FrameSide.Right),
                                                hostProfile,
                                                CommonWallFrameInfo.ToolsSettings.AllowFirstLastSpacingBiggerThenStudSpacing);
        }

        /// <summary>
        /// Builds a new OffsetInfo from the current top and bottom offsets and the tool setting, so
        /// later setting changes do not reach an object already returned.
        /// </summary>
        public OffsetInfo GetOffsetInfo() =>
            new OffsetInfo
            {
                TopOffset    = CommonWallFrameInfo.TopOffset,
                BottomOffset = CommonWallFrameInfo.BottomOffset,
                RecalculateOpeningProfileAfterOffset = CommonWallFrameInfo.ToolsSettings.RecalculateOpeningProfileAfterOffset
            };
       

        /// <summary>
        /// Collects the plate beams that studs are coped against. For the top plates and top cover
        /// it takes their lowest beams, and for the bottom plates and bottom pad their highest
        /// beams, so studs meet the inner face of each plate stack. Top beams come first, and
        /// duplicates are not removed.
        /// </summary>
        public List<FamilyInstance> GetTopBottomPlateBeamsForCoping(Document doc, bool bottom = true, bool top = true) 
        {
            var result = new List<FamilyInstance>();

            if (top)
            {
                result.AddRange(GetTopProfileMostBottomBeams(doc, TopLeftProfileSegmentGroup));
                result.AddRange(GetTopProfileMostBottomBeams(doc, TopRightProfileSegmentGroup));
                result.AddRange(GetTopProfileMostBottomBeams(doc, TopCover.LeftSegmentGroup));
                result.AddRange(GetTopProfileMostBottomBeams(doc, TopCover.RightSegmentGroup));
            }

            if (bottom)
            {
                result.AddRange(GetBottomProfileMostTopBeams(doc, BottomLeftProfileSegmentGroup));
                result.AddRange(GetBottomProfileMostTopBeams(doc, BottomRightProfileSegmentGroup));
                result.AddRange(GetBottomProfileMostTopBeams(doc, BottomPad.LeftSegmentGroup));
                result.AddRange(GetBottomProfileMostTopBeams(doc, BottomPad.RightSegmentGroup));
            }

            return result;
        }

        /// <summary>
        /// Fixed coping sequence for the whole frame. Noggings and bridging are cut first, and the
        /// resulting beams become obstacles that the later stud, ridge and T-join passes cut
        /// against. Any exception that the inner handlers do not catch ends the whole sequence
        /// silently.
        /// </summary>
        public void CopeBeamsBetweenTopAndBottom(Document doc)
        {
            try
            {
                // Three beam sets are used below: beams that noggings are cut against, vertical
                // studs to cope, and the plate beams that studs end against.
                var allFrameBeamsParticipatingInNoggingsCut = GetAllFrameBeamsParticipatingInNoggingsCut(doc);
                var allFrameBeamsForCope = GetAllVerticalBeamsForCutting(doc, this);
                var topBottomPlateBeams = GetTopBottomPlateBeamsForCoping(doc);

                // Находим бетоны блокирования и ноггинами
                var allFrameBeamsToCutAgainstNoggings = CopeBridgingAndNogging(doc, allFrameBeamsParticipatingInNoggingsCut);
                // Bracing, bracing group and additional horizontal beams join the coped noggings,
                // so studs are also cut where they cross these elements.
                allFrameBeamsToCutAgainstNoggings.AddRange(GetBracingBeams(doc));
                allFrameBeamsToCutAgainstNoggings.AddRange(GetBracingGroupBeams(doc));
                allFrameBeamsToCutAgainstNoggings.AddRange(GetAdditionalHorizontalBeams(doc, this));
                allFrameBeamsToCutAgainstNoggings.AddRange(GetAdditionalHorizontalBeams(doc, this));

                var inverseEndCutting    = CommonWallFrameInfo.ToolsSettings.InverseTopBottomPlateCut;
                var removeErroCouping   = false;
                var   ridgeRemoveErroCouping = false;
                var boundingBoxOnlyEnds  = false;

                // With inverse plate cutting, the plates are cut by the studs instead. If plate
                // cutting is switched off, the plate list is emptied so nothing is inverted, and
                // the bounding box is taken only from the passed beams.
                if (inverseEndCutting)
                {
                    if (!CommonWallFrameInfo.ToolsSettings.CutTopBottomPlates)
                    {
                        // если не определены настройки для cope пластин, то инвертировать нечего
                        topBottomPlateBeams = new List<FamilyInstance>();
                    }

                    boundingBoxOnlyEnds = true;
                }
                
                var isSteel = GLOBAL_STATE.IsSteelTool();

                // копинг стоек frame
                CopeBeamsNEW(doc, allFrameBeamsForCope, CommonWallFrameInfo.ToolsSettings.CopingDistance, CommonWallFrameInfo.ToolsSettings.CutBeams, topBottomPlateBeams, removeErroCouping, false, allFrameBeamsToCutAgainstNoggings, true, false, boundingBoxOnlyEnds, inverseEndCutting, isSteel);
                
                // копинг коньковых стоек
                var allRidgeBeams = GetAllRidgeBeams(doc, this, RidgeType.Any);
                // Ridge studs are added to the stud set before their own pass, so the later T-join
                // horizontal pass also cuts against them. Their own pass is limited to the ends
                // (onlyEnds true).
                if (allRidgeBeams.Any()) // исправляет баг с вырезом конька для StackWall
                {
                    allFrameBeamsForCope.AddRange(allRidgeBeams);
                    ridgeRemoveErroCouping = true;
                    
                    CopeBeamsNEW(doc, allRidgeBeams, CommonWallFrameInfo.ToolsSettings.CopingDistance, CommonWallFrameInfo.ToolsSettings.CutBeams, topBottomPlateBeams, ridgeRemoveErroCouping, false, allFrameBeamsToCutAgainstNoggings, true, false, boundingBoxOnlyEnds, inverseEndCutting, isSteel);
                }
                
                // копинг для новых Т соединений
                try
                {
                    // The T-join passes sit in their own try block, so a failure there still lets
                    // the wood end cutting and support stud coping run.
                    if (TJoinsManger != null)
                    {
                        var tJoinBeams = TJoinsManger.GetAllBeams(doc);

                        if (tJoinBeams.Count > 0)
                        {
                            // T-join beams are cut only where they meet the plate beams given
                            // here.
                            TotalFrameCutUtils.CopeIntersectingBeams_OnlySpecifiedIntersecting(doc, tJoinBeams, topBottomPlateBeams, CommonWallFrameInfo.ToolsSettings.CopingDistance,
                                                                                               CommonWallFrameInfo.ToolsSettings.CutBeams, isSteel);
                        }

                        try
                        {
                            // The horizontal T-join beams are coped against the studs and ridge
                            // studs, ends only, with no inversion. These locals are overwritten
                            // only for this call.
                            var hBeamsForCope = TJoinsManger.GetAllHorizontalBeams(doc, XYZ.BasisZ);

                            if (hBeamsForCope != null && hBeamsForCope.Count > 0)
                            {
                                removeErroCouping       = true;
                                boundingBoxOnlyEnds  = true;
                                var cutOnlyAtEnds    = false;
                                inverseEndCutting = false;
                                CopeBeamsNEW(doc, hBeamsForCope, CommonWallFrameInfo.ToolsSettings.CopingDistance, CommonWallFrameInfo.ToolsSettings.CutBeams, allFrameBeamsForCope, removeErroCouping, cutOnlyAtEnds, allFrameBeamsToCutAgainstNoggings, true, false, boundingBoxOnlyEnds, inverseEndCutting, isSteel);
                            }
                        }
                        catch { }
                    }
                }
                catch { }

                // End segments are cut against the plates only for the wood tool. The right end is
                // handled before the left.
                if (GLOBAL_STATE.IsWoodTool())
                {
                    CutFrameEnd(doc, GetRightEndFrameSegment(), topBottomPlateBeams, isSteel);
                    CutFrameEnd(doc, GetLeftEndFrameSegment(), topBottomPlateBeams, isSteel);
                }

                // копинг дополнительных вертикальных опорных стоек
                CutSupportStuds(doc, allFrameBeamsParticipatingInNoggingsCut, topBottomPlateBeams);
            }
            catch { }
        }

        /// <summary>
        /// The parameter takes the left end segment as well as the right. Segments that are null or
        /// set in a triangle end are skipped. A plate segment counts as sloped when its curve is
        /// not parallel to the frame's left-to-right direction. The end is cut against every plate
        /// when neither segment is sloped, only against the bottom plates when the top is sloped,
        /// only against the top plates when the bottom is sloped, and not at all when both are
        /// sloped.
        /// </summary>
        private void CutFrameEnd(Document doc, EndFrameSegment rightFrameEnd, List<FamilyInstance> topBottomPlateBeams, bool isSteelFrame)
        {
            if (rightFrameEnd != null && !rightFrameEnd.IsInTriangleEnd)
            {
                var botSegment                = SegmentsInFameExtensions.SearchBottomProfileSegment(this, rightFrameEnd.BottomUID);
                var isBottomCutForCutDg       = botSegment != null && !VectorUtils.IsVectorsEqualAnySide(CommonWallFrameInfo.FrameV.LeftToRight, botSegment.ProfileCurve.GetVector());
                var topSegment                = SegmentsInFameExtensions.SearchTopProfileSegment(this, rightFrameEnd.TopUID);
                var isTopCutForCutDg          = topSegment != null && !VectorUtils.IsVectorsEqualAnySide(CommonWallFrameInfo.FrameV.LeftToRight, topSegment.ProfileCurve.GetVector());
                var resultCutTopBottomPlateBeams = new List<FamilyInstance>();
               
                if (!isBottomCutForCutDg && !isTopCutForCutDg)
                {
                    resultCutTopBottomPlateBeams = topBottomPlateBeams;
                }
                else if (!isBottomCutForCutDg)
                {
                    // Arguments are bottom = true and top = false, so only the bottom plates are
                    // cut against.
                    resultCutTopBottomPlateBeams = GetTopBottomPlateBeamsForCoping(doc, true, false);
                }
                else if (!isTopCutForCutDg)
                {
                    resultCutTopBottomPlateBeams = GetTopBottomPlateBeamsForCoping(doc, false, true);
                }

                // The list stays empty when both plate segments are sloped, so coping is skipped.
                if (resultCutTopBottomPlateBeams.Any())
                {
                    TotalFrameCutUtils.CopeIntersectingBeams_OnlySpecifiedIntersecting(doc, rightFrameEnd.GetAllBeams(doc), resultCutTopBottomPlateBeams, CommonWallFrameInfo.ToolsSettings.CopingDistance, CommonWallFrameInfo.ToolsSettings.CutBeams, isSteelFrame);
                }
            }
        }

        /// <summary>
        /// Copes each additional vertical support stud according to its cut type. Both bridging cut
        /// types cope the stud's beams against the nogging-participating beams, ends only. Any
        /// other cut type copes against the plates, and only when plate cutting is enabled,
        /// honouring the inverse-cut setting.
        /// </summary>
        public void CutSupportStuds(Document doc, List<FamilyInstance> allFrameBeamsParticipatingInNoggingsCut, List<FamilyInstance> topBottomPlateBeams)
        {
            try
            {
                var isSteel = GLOBAL_STATE.IsSteelTool();
                var allVerticalSupportStudForCut = GetAdditionalVerticalSupportBeams(doc, this);

                if (allVerticalSupportStudForCut.Any())
                {
                    foreach (var verticalStud in AdditionalElementsManager.VerticalSupportStuds)
                    {
                        var allBeamsForCut = new List<FamilyInstance>();
                        
                        // A stud with no created segment or curve leaves the list empty, so
                        // CopeBeamsNEW then has no beams to loop over.
                        if (verticalStud.CreatedSegment != null && verticalStud.CreatedSegment.ProfileCurve != null)
                        {
                            allBeamsForCut.AddRange(verticalStud.CreatedSegment.GetAllBeams(doc));
                        }

                        if (verticalStud.CutType == BridgingCutType.OtherElementsCutsBridgingElement)
                        {
                            // вырезаем дополнительный элемент о ногги
                            var cutOnlyAtEnds   = false;
                            var boundingBoxOnlyFromPassedAllBeams = false;
                            var removeErroCouping = true;
                            var inverseEndCutting = false;

                            CopeBeamsNEW(doc, allBeamsForCut, CommonWallFrameInfo.ToolsSettings.CopingDistance, true, allFrameBeamsParticipatingInNoggingsCut, removeErroCouping, cutOnlyAtEnds, null, true, false, boundingBoxOnlyFromPassedAllBeams, inverseEndCutting, isSteel);
                        }
                        else if (verticalStud.CutType == BridgingCutType.BridgingElementCutsOtherElements)
                        {
                            // вырезаем дополнительный вертикальный элемент
                            var cutOnlyAtEnds   = false;
                            var boundingBoxOnlyFromPassedAllBeams = false;
                            var removeErroCouping = true;
                            var inverseEndCutting = false;

                            CopeBeamsNEW(doc, allBeamsForCut, CommonWallFrameInfo.ToolsSettings.CopingDistance, true, allFrameBeamsParticipatingInNoggingsCut, removeErroCouping, cutOnlyAtEnds, null, true, false, boundingBoxOnlyFromPassedAllBeams, inverseEndCutting, isSteel);
                        }
                        else
                        {
                            if (CommonWallFrameInfo.ToolsSettings.CutTopBottomPlates)
                            {
                                // вырезаем дополнительный вертикальный элемент по верхним и нижним пластинам
                                CopeBeamsNEW(doc, allBeamsForCut, CommonWallFrameInfo.ToolsSettings.CopingDistance, true, topBottomPlateBeams, true, false, null, true, false,
                                             false, CommonWallFrameInfo.ToolsSettings.InverseTopBottomPlateCut, isSteel);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Gathers beams from each additional horizontal element that has a created segment with a
        /// curve. If an exception occurs, the beams collected so far are still returned.
        /// </summary>
        public IEnumerable<FamilyInstance> GetAdditionalHorizontalBeams(Document doc, TotalFrame totalWallFrame)
        {
            var result = new List<FamilyInstance>();
            
            try
            {
                var allAdditionalElements = totalWallFrame.AdditionalElementsManager;

                if (allAdditionalElements != null && allAdditionalElements.Horizontal != null)
                {
                    var allHorizontal = allAdditionalElements.GetAllHorizontal();

                    foreach (var addHorizontal in allHorizontal)
                    {
                        if (addHorizontal.CreatedSegment?.ProfileCurve != null)
                        {
                            result.AddRange(addHorizontal.CreatedSegment.GetAllBeams(doc));
                        }
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Вырезать ноггинги и бетоны блокирования.
        /// </summary>
        /// <param name="doc">Текущий документ.</param>
        /// <param name="allFrameBeamsToCutAgainstNoggings">Все участвующие в вырезке элементы фрейма.</param>
        /// <returns>Бетоны блокирования и ноггинги вырезанные по отношению ко всем участвующим элементам фрэйма.</returns>
        public List<FamilyInstance> CopeBridgingAndNogging(Document doc, List<FamilyInstance> allFrameBeamsToCutAgainstNoggings)
        {
            // ноггингов(БЕТОНЫ БЛОКИРОВАНИЯ) вырезание
            var noggingBlockCutter       = new NoggingCutter(this, doc, allFrameBeamsToCutAgainstNoggings);
            // The nogging cutter returns the beams that later passes cut against, and the list is
            // extended below. Because of this, CopeBeamsBetweenTopAndBottom must call this method
            // before the stud passes.
            var allFrameBeamsForCutAgainstNoggings = noggingBlockCutter.Cut();
        
            // вырезание ноггигов из Openings
            var noggingFromOpeningCutter       = new CutOpeningNoggingCutter(this, doc, GetAllFrameBeams(doc, false, false));
            var fromOpeningBesm                = noggingFromOpeningCutter.Cut();
            allFrameBeamsForCutAgainstNoggings.AddRange(fromOpeningBesm);

            // дополнительные горизонтальные вырезания
            var additionalNoggingCutter = new AdditionalHorizontalNoggingsCutter(this, doc);
            // The additional horizontal cutter only modifies the model; its beams are not added to
            // the returned list.
            additionalNoggingCutter.Cut();

            return allFrameBeamsForCutAgainstNoggings;
        }

        /// <summary>
        /// Collects each opening instance of the frame's single openings. Openings that are not
        /// FamilyInstance are skipped, and an exception returns what was collected so far.
        /// </summary>
        public List<FamilyInstance> GetFrameOpeningElements(Document doc)
        {
            var result = new List<FamilyInstance>();
            
            try
            {
                foreach (var frameOpening in FrameOpenings)
                {
                    foreach (var curFrameOpening in frameOpening.GetSingleFrameOpenings(false))
                    {
                        if (curFrameOpening != null && curFrameOpening.OpeningInfo != null)
                        {
                            if (curFrameOpening.OpeningInfo.GetOpening(doc) is FamilyInstance element)
                            {
                                result.Add(element);
                            }
                        }
                    }
                }
            }
            catch { }
            
            return result;
        }
       
        /// <summary>
        /// Shared coping entry point. The exclusion list is built once, then each beam in
        /// beamsForCope is coped alone through TotalFrameCutUtils.CopeNew, which also receives the
        /// whole coped set. A single try block surrounds the loop, so one failing beam stops every
        /// beam after it.
        /// </summary>
        public void CopeBeamsNEW(Document doc,
                                 List<FamilyInstance> beamsForCope,
                                 double copingDistance,
                                 bool useCut,
                                 List<FamilyInstance> allFrameBeams,
                                 
                                 bool onlyEnds = false,
                                 bool onlyBeamsInBBox = false,
                                 List<FamilyInstance> openingElements = null,
                                 bool filterOutColinear = true,
                                 bool cutPassedElementWithBbox = false,
                                
                                 bool boundingBoxOnlyFromPassedAllBeams = false,
                               
                                 bool inverseEndCut = false,
                                 bool isSteelFrame = false,
                                
                                 bool removeFromBoundingBoxBeamsIntersectingAtEnds = false,
                                 bool excludeVerticalSupportStuds = true, 
                                 bool excludeAllHorizontalNoggings = false)
        {
            try
            {
                var allBeamsToExclude = BeamsToExcludeTotaly(doc, beamsForCope, excludeVerticalSupportStuds, excludeAllHorizontalNoggings);
                
                foreach (var coped in beamsForCope)
                {
                    TotalFrameCutUtils.CopeNew(this, CommonWallFrameInfo.ToolsSettings.CutOnlyWithSameFrameBeams, doc, coped, copingDistance,
                                               PlateFrameExtensionUtils.GetCutOnEndsSearchDistance(this, false), useCut, allFrameBeams, onlyEnds, onlyBeamsInBBox, openingElements,
                                               beamsForCope, filterOutColinear, cutPassedElementWithBbox, allBeamsToExclude, boundingBoxOnlyFromPassedAllBeams, inverseEndCut, isSteelFrame, removeFromBoundingBoxBeamsIntersectingAtEnds);
                }
            }
            catch { }
        }

        /// <summary>
        /// The excluded beams are bracing, bracing groups and, by default, vertical support studs.
        /// Any of these that is being coped is taken out again by element Id. Horizontal noggings
        /// are added after that removal, so when requested they stay excluded even if they are also
        /// being coped.
        /// </summary>
        private List<FamilyInstance> BeamsToExcludeTotaly(Document doc, List<FamilyInstance> beamsForCope, bool excludeVerticalSupportStuds = true, bool excludeAllHorizontalNoggings = false)
        {
            var allBeamsToExclude = GetBracingBeams(doc);
            allBeamsToExclude.AddRange(GetBracingGroupBeams(doc));
            
            if (excludeVerticalSupportStuds)
            {
                allBeamsToExclude.AddRange(GetAdditionalVerticalSupportBeams(doc, this));
            }

            allBeamsToExclude.RemoveAll(x => beamsForCope.Any(y => y.Id == x.Id));

            if (excludeAllHorizontalNoggings)
            {
                allBeamsToExclude.AddRange(GetHorizontalNoggingBeams(doc));
            }

            return allBeamsToExclude;
        }

        /// <summary>
        /// Each beam is uncoped in its own try block, so one failure does not stop the rest.
        /// </summary>
        public void UnCopeBeams(Document doc, List<FamilyInstance> beams)
        {
            foreach (var beam in beams)
            {
                try
                {
                    ExternalCommandCopingAlong.UnCope(doc, beam, 0, false);
                }
                catch { }
            }
        }

        /// <summary>
        /// Removes every coping from every frame beam that Core.isBeam accepts. Beams with no
        /// copings list are skipped.
        /// </summary>
        public void UnCopeBeams(Document doc)
        {
            var allFrameBeamsTotal = GetAllFrameBeams(doc);

            foreach (var frameBeam in allFrameBeamsTotal)
            {
                var copings = ElementInfoUtils.GetCopings(frameBeam);

                if (copings != null)
                {
                    foreach (FamilyInstance coped in copings)
                    {
                        // The beam check applies to the frame beam itself, not to the element it
                        // is coped against.
                        if (Core.isBeam(frameBeam))
                        {
                            frameBeam.RemoveCoping(coped);
                        }
                    }
                }
            }
        }

        public List<FamilyInstance> GetAllSeparatelyPlacedElementsForCnc(Document doc)
        {
            // Only top support header studs count as placed separately for CNC.
            return this.GetBeams(doc, new List<StudType> { StudType.TopSupportHeaderStud }, null);
        }
        
        public List<FamilyInstance> GetAllFrameBeamsParticipatingInNoggingsCut(Document doc)
        {
            // Includes details, the same as the instance overload's default.
            return GetAllFrameBeams(doc, this, true);
        }
        
        /// <summary>
        /// Instance shortcut that passes this frame to the static overload with the same flags.
        /// </summary>
        public List<FamilyInstance> GetAllFrameBeams(Document doc, bool includeDetails = true, bool includeAdditionalDetailsOnVerticalFace = false)
        {
            return GetAllFrameBeams(doc, this, includeDetails, includeAdditionalDetailsOnVerticalFace);
        }
    }
}
