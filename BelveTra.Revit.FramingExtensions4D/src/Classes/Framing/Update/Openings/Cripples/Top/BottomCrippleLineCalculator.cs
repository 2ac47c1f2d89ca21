/*
 * Computes insertion lines for cripple studs below an opening sill and expands each line into
 * positioned items of a custom connection block. CalculatePlacement picks placement data and hands
 * it to a CrippleSegmentSyncWithNeeded, with this object as the line provider, which fills the
 * manager's stud segments. It then walks the manager's LeftStuds segments. For each segment it
 * derives a line from the profile end point and refreshes the framing beams along the segment.
 * Then, for every block item, it shifts the point, recomputes the line and shifts the line again.
 * GetItemsToPlace gives the per-item offsets and GetBottomCrippleInsertLine the per-point line
 * used by that walk.
 */
using System.Collections.Generic;

using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;

using Autodesk.Revit.DB;

using Document = Autodesk.Revit.DB.Document;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    /// <summary>
    ///     Решает задачу создания CrippleInsertLineData согласно результатам разделения на участки.
    /// </summary>
    public class BottomCrippleLineCalculator : IBottomCrippleInsertLineProvider
    {
        private readonly TotalFrame                             _frame;
        private readonly Document                               _doc;
        private readonly OpeningTrimmerCalculationData                 _openingData;
        /// <summary>
        /// Taken from openingData.Sill in the constructor; its bottom segment UID becomes every
        /// stud's TopUID, and its offset decides where each line stops below the sill.
        /// </summary>
        protected readonly  SharedSegmentAndSill                       _openingSill;
        /// <summary>
        /// Manager whose segments the syncer fills and the loop then reads; its Length is
        /// overwritten with the placement length on every CalculatePlacement call.
        /// </summary>
        protected readonly  CrippleStudManager                         _crippleStudsManager;

        /// <summary>
        /// Public entry for building the calculator, since the constructor is private;
        /// topCrippleStudsManager is stored as the manager whose segments this calculator fills.
        /// </summary>
        public static BottomCrippleLineCalculator GetVirtualCalculator(Document doc,
                                                                       TotalFrame       frame,
                                                                       FrameOpening                    fOpening,
                                                                       OpeningTrimmerCalculationData   openingData,
                                                                       CrippleStudManager              topCrippleStudsManager,
                                                                       CustomConnectionBase                       block)
        {
            return new BottomCrippleLineCalculator(doc, frame, fOpening, openingData , topCrippleStudsManager , block);
        }
        private double _topOffset  = 0;
        /// <summary>
        /// Both are passed unchanged to BottomCrippleSegmentsCalculator; the shown class leaves
        /// them at false and null.
        /// </summary>
        private bool   _useVerticalSegments ;
        private readonly List<VerticalFrameSegment> _verticalSegments = null;


        /// <summary>
        /// Block whose definition gives the beam count per segment and whose items GetItemsToPlace
        /// analyzes.
        /// </summary>
        private CustomConnectionBase _block;
        private FrameOpening         _fOpening;

        private BottomCrippleLineCalculator(Document doc,
                                            TotalFrame       frame,
                                            FrameOpening                    fOpening,
                                            OpeningTrimmerCalculationData                  openingData,
                                            CrippleStudManager              crippleStudsManager,
                                            CustomConnectionBase            block)
        {
            _doc                 = doc;
            _frame               = frame;
            _openingData         = openingData;
            _crippleStudsManager = crippleStudsManager;
            _openingSill         = openingData.Sill;
            _fOpening            = fOpening;
            _block               = block;
        }

        /// <summary>
        ///     Основной вызов
        /// </summary>
        public List<AnalyzedCustomJoinItemWithLine> CalculatePlacement()
        {
            // The length comes from the top cripple helper, the same call the top calculator
            // makes, so both sides build placement data against one length.
            var length        = TopCrippleUpdater.GetTopCrippleLength(_doc, _frame, _fOpening);

            // 1. Base side with segment split;
            CripplePlacementData placementInfo = null;

            // When bottom cripples are aligned with the top ones, the top manager supplies the
            // placement data; otherwise the bottom manager computes its own. Both calls pass true,
            // false, while the top calculator passes false, false.
            if (_fOpening.BottomCrippleStudsManager.AlignBottomCripplesWithTopCripples)
            {
                placementInfo = _fOpening.TopCrippleStudsManager.GetCripplePlacementData(length, _frame, _doc, _fOpening, true, false);
            }
            else
            {
                placementInfo = _fOpening.BottomCrippleStudsManager.GetCripplePlacementData(length, _frame, _doc, _fOpening, true, false);
            }

            return this.CalculatePlacement(placementInfo);
        }

        /// <summary>
        ///     Вызов с центральной передачей данных для расчета.
        /// </summary>
        /// <param name="placementData"></param>
        /// <returns></returns>
        public List<AnalyzedCustomJoinItemWithLine> CalculatePlacement(CripplePlacementData placementData)
        {
            var result = new List<AnalyzedCustomJoinItemWithLine>();

            var provider = this;
            // The segments calculator gets this instance as line provider and the sill's bottom
            // profile line as reference; Sync runs before the loop, which reads the segments it
            // leaves in the manager.
            var syncer = new CrippleSegmentSyncWithNeeded(_crippleStudsManager,
                                                          new BottomCrippleSegmentsCalculator(_frame,
                                                                                              provider,
                                                                                              _openingData.Sill.Sill.BottomSegment.ProfileCurve.GetLine(),
                                                                                              _useVerticalSegments,
                                                                                              _verticalSegments),
                                                          _doc);

            syncer.Sync(placementData);

            var crippleList = new List<VerticalFrameSegment>();

            
            // Any exception inside this block ends the loop without being reported; items already
            // added are still returned.
            try
            {
                _crippleStudsManager.Length = placementData.Length;

                foreach (var frameSegment in _crippleStudsManager.LeftStuds.Segments)
                {
                    // Segments without a profile curve yield no line and no items.
                    if (frameSegment?.ProfileCurve == null)
                        continue;

                    // The stud's top connects to the sill's bottom segment; the bottom reference
                    // is cleared to an empty string.
                    frameSegment.BottomUID = "";
                    frameSegment.TopUID = _openingSill.Sill.BottomSegment.UID;

                    // The profile end point is the segment's anchor; start keeps that unshifted
                    // point so each item's offset is applied to it rather than to an earlier
                    // item's position.
                    var end   = frameSegment.ProfileCurve.GetEndPoint();

                    var start = end;

                    // data is the unshifted line; its TopFlange, the out value of
                    // GetTopOffsetForBottomTrimmer, is reused for every item of this segment.
                    var data = GetBottomCrippleInsertLine(ref end);
                    var crippleInfo = data;

                    // Beams along this segment curve are brought to the block's total beam count
                    // before the items are computed.
                    UtilsWallPlus.RemoveAddSegmentFramingBeams(frameSegment.ProfileCurve, _block.Definition.GetTotalBeamCount(), _doc);


                    // Items are analyzed at the origin, so each carries offsets relative to the
                    // segment point.
                    var joinsItems = this.GetItemsToPlace(_doc);

                    foreach (var joinsItem in joinsItems)
                    {
                        // Example: an item with TranslationFromZeroXAxis (0.15, 0, 0) moves an
                        // anchor at (10, 0, 3) to (10.15, 0, 3); the line is then recomputed at
                        // that point, so its start is the connection found at the shifted position
                        // rather than a translated copy of the original.
                        var m = Transform.CreateTranslation(joinsItem.TranslationFromZeroXAxis);

                        var currentPosition = crippleInfo.Transform(m) as CrippleInsertLineData;

                        var pointTotal = m.OfPoint(start);
                        currentPosition = GetBottomCrippleInsertLine(ref pointTotal);

                        // A null line skips only this item.
                        if (currentPosition == null)
                            continue;

                        // The recomputed line is shifted once more by the item's
                        // TranslationFromXAxisToYAxis before it is stored.
                        currentPosition = currentPosition.Transform(Transform.CreateTranslation(joinsItem.TranslationFromXAxisToYAxis)) as CrippleInsertLineData;

                        // Each result pairs the item with its shifted line, a bottom flange of 0
                        // and the segment's top flange from data.
                        result.Add(new AnalyzedCustomJoinItemWithLine(joinsItem,

                                                                       currentPosition.InsertLine,
                                                                       0,
                                                                       data.TopFlange));
                    }

                    crippleList.Add(new VerticalFrameSegment(crippleInfo.InsertLine, 0, FrameSide.Undefined));
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        ///     Создает массив с элементами для размещения с помощью сборки:
        ///     1) Точка вставки AnalyzedCustomJoinElementPosition.InsertLine
        ///     2) Длина не присутствует, используется AnalyzedCustomJoinItemWithLine.LineLength;
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public List<CustomJoinItemAnalyzed> GetItemsToPlace(Document doc)
        {
            // Analysis runs at the origin with zero offset; the loop in CalculatePlacement places
            // each item by adding its translations to a real segment point.
            var center         = XYZ.Zero;
            var centerOffsetMm = 0d;

            var joinAnalyzer =
                new CustomJoinAnalyzer(_block,
                                        _frame.GetCurrentLayerWidth (),
                                       doc,
                                       null,
                                       null,
                                       _frame.GetIFamilySymbolAndDimensionDataProvider ()
                                      );

            // The frame's LeftToRight vector and its Normal, passed twice, orient the block.
            var joinsItems = joinAnalyzer.AnalyzeT(center,
                                                   _frame.CommonWallFrameInfo.FrameV.LeftToRight,
                                                   _frame.CommonWallFrameInfo.FrameV.Normal,
                                                   _frame.CommonWallFrameInfo.FrameV.Normal,
                                                   centerOffsetMm);
            return joinsItems;
        }

        /// <summary>
        /// start is the connection GetConnectionWithVirtual returns for a bottom stud at the given
        /// point, and end is the point moved against BottomToTop by the offset
        /// GetTopOffsetForBottomTrimmer returns for the opening's bottom offset. Example: a point
        /// at height 3.0 with an offset of 0.1 ends at 2.9. The out bottomOffset becomes the line's
        /// TopFlange, BottomFlange stays 0, and the ref point is not reassigned.
        /// </summary>
        public CrippleInsertLineData GetBottomCrippleInsertLine(ref XYZ startPointOnOpeningProfile )
        {
            var result = new CrippleInsertLineData
                         {
                             TopUID    = _openingSill.Sill.BottomSegment.UID,
                             BottomUID = "",
                         };

            double bottomOffset = 0d;

            var start = _openingData.GetConnectionWithVirtual(startPointOnOpeningProfile, StudType.BottomStud);

            var end = startPointOnOpeningProfile + _frame.CommonWallFrameInfo.FrameV.BottomToTop.Negate() * _openingSill.GetTopOffsetForBottomTrimmer(_openingData.Offsets.BottomOffset , out bottomOffset );

            var crippleInfo = new CrippleInsertLineData(LineUtils.NewLineBound(start, end), 0d, bottomOffset, null, null);

            return crippleInfo;
        }


    }



}
