/*
 * Computes insertion lines for cripple studs above an opening header and expands each line into
 * positioned items of a custom connection block. It follows the same path as the sill-side
 * calculator. Placement data from the top manager is synced into that manager's segments through
 * CrippleSegmentSyncWithNeeded, with this object as line provider. Each LeftStuds segment then
 * gets a line from its start point and refreshed framing beams, and one result per block item.
 * Lines run from the header point, lifted by the header offset, to the connection
 * GetConnectionWithVirtual returns for a top stud. Unlike the sill side, exceptions in the loop
 * are not caught.
 */
using System.Collections.Generic;

using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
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
    public class TopCrippleLineCalculator : ITopCrippleInsertLineProvider
    {
        private readonly TotalFrame                          _frame;
        private readonly Document                            _doc;
        private readonly OpeningTrimmerCalculationData                _openingData;
        /// <summary>
        /// Taken from openingData.Header; its top segment UID becomes every stud's BottomUID, and
        /// its offset lifts each line's start.
        /// </summary>
        protected readonly  SharedSegmentAndHeader                         _openingHeader;
        protected readonly  CrippleStudManager                             _topCrippleStudsManager;

        /// <summary>
        /// Public entry for building the calculator, since the constructor is private.
        /// </summary>
        public static TopCrippleLineCalculator GetVirtualCalculator(Document doc,
                                                                    TotalFrame                         frame,
                                                                    FrameOpening                       fOpening,
                                                                    OpeningTrimmerCalculationData      openingData,
                                                                    CrippleStudManager                 topCrippleStudsManager,
                                                                     CustomConnectionBase              block)
        {
            return new TopCrippleLineCalculator(doc, frame, fOpening, openingData , topCrippleStudsManager , block);
        }


        /// <summary>
        /// Stays 0 in the shown class and is passed as the requested offset to
        /// GetBottomOffsetForTopTrimmer.
        /// </summary>
        private double _topOffset  = 0;
        /// <summary>
        /// Passed unchanged to TopCrippleSegmentsCalculator; they stay false and null in the shown
        /// class.
        /// </summary>
        private bool   _useVerticalSegments ;
        private readonly List<VerticalFrameSegment> _verticalSegments = null;


        private CustomConnectionBase  _block;
        private FrameOpening          _fOpening;

        private TopCrippleLineCalculator(Document doc,
                                         TotalFrame                    frame,
                                         FrameOpening                  fOpening,
                                         OpeningTrimmerCalculationData openingData,
                                         CrippleStudManager            topCrippleStudsManager,
                                         CustomConnectionBase          block)
        {
            _doc                    = doc;
            _frame                  = frame;
            _openingData            = openingData;
            _topCrippleStudsManager = topCrippleStudsManager;
            _openingHeader          = openingData.Header;
            _fOpening               = fOpening;
            _block                  = block;
        }


        /// <summary>
        ///     Основной вызов
        /// </summary>
        public List<AnalyzedCustomJoinItemWithLine> CalculatePlacement()
        {
            // Placement uses the top cripple length with flags false, false; the sill side passes
            // true as the first flag.
            var length        = TopCrippleUpdater.GetTopCrippleLength(_doc, _frame, _fOpening);

            // 1. Base side with segment split;
            var placementInfo = _topCrippleStudsManager.GetCripplePlacementData(length, _frame, _doc, _fOpening, false, false);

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
            // Unlike the sill side, no reference line is passed; the segments calculator gets the
            // frame, this provider and the vertical-segment settings.
            var syncer = new CrippleSegmentSyncWithNeeded(_topCrippleStudsManager,
                                                          new TopCrippleSegmentsCalculator(_frame,
                                                                                           provider,
                                                                                           _useVerticalSegments,
                                                                                           _verticalSegments),
                                                          _doc);

            // Sync finishes before the loop, which reads the segments it leaves in the manager.
            syncer.Sync(placementData);

            var crippleList = new List<VerticalFrameSegment>();


            _topCrippleStudsManager.Length = placementData.Length;

            foreach (var frameSegment in _topCrippleStudsManager.LeftStuds.Segments)
            {
                // Segments without a profile curve produce no line and no items.
                if (frameSegment?.ProfileCurve == null)
                    continue;

                    
                // The stud stands on the header's top segment, so BottomUID refers to it and
                // TopUID is emptied.
                frameSegment.TopUID    = "";
                frameSegment.BottomUID = _openingHeader.Header.TopSegment.UID;

                // Top studs anchor at the segment's start point; end keeps that unshifted point so
                // each item's offset is applied to it.
                var start   = frameSegment.ProfileCurve.GetStartPoint();

                var end     = start;

                

                // data is the unshifted line; its BottomFlange from the header call is reused for
                // every item of this segment.
                var data     = GetTopCrippleInsertLineData(ref start);
                var crippleInfo = data;

                // Beams along the segment curve are brought to the block definition's total beam
                // count before items are computed.
                UtilsWallPlus.RemoveAddSegmentFramingBeams(frameSegment.ProfileCurve,_block.Definition.GetTotalBeamCount(),  _doc);


                var joinsItems = this.GetItemsToPlace(_doc);

                // Example: an item with TranslationFromZeroXAxis (0.2, 0, 0) moves an anchor at
                // (5, 0, 2.1) to (5.2, 0, 2.1); the line is recomputed there, so its end is the
                // top connection at the shifted position, and only then is it shifted by
                // TranslationFromXAxisToYAxis.
                foreach (var joinsItem in joinsItems)
                {
                    var m =  Transform.CreateTranslation(joinsItem.TranslationFromZeroXAxis);

                    var currentPosition = crippleInfo.Transform (m) as CrippleInsertLineData;

                    var pointTotal      = m.OfPoint(end);
                    currentPosition          = GetTopCrippleInsertLineData(ref pointTotal);

                    if (currentPosition == null)
                        continue;

                    currentPosition =  currentPosition.Transform(Transform.CreateTranslation (joinsItem.TranslationFromXAxisToYAxis )) as CrippleInsertLineData;

                    // Flanges are the header-side bottom flange and a top flange of 0.
                    result.Add(new AnalyzedCustomJoinItemWithLine(joinsItem,  
                                                                   
                                                                   currentPosition.InsertLine, 
                                                                   data.BottomFlange, 
                                                                   0));
                }

                crippleList.Add( new VerticalFrameSegment(crippleInfo.InsertLine, 0, FrameSide.Undefined));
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
            // Same origin-based analysis as the sill side: item translations are relative to the
            // origin and the loop adds them to each segment point.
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

            var joinsItems = joinAnalyzer.AnalyzeT(center,
                                                   _frame.CommonWallFrameInfo.FrameV.LeftToRight,
                                                   _frame.CommonWallFrameInfo.FrameV.Normal,
                                                   _frame.CommonWallFrameInfo.FrameV.Normal,
                                                   centerOffsetMm);
            return joinsItems;
        }

        /// <summary>
        /// start is the given point lifted along BottomToTop by the header offset; for example, 2.1
        /// plus 0.05 gives 2.15. end is the connection GetConnectionWithVirtual finds for a top
        /// stud from that lifted start. The header call writes BottomFlange, which the returned
        /// line keeps, while TopFlange is 0; the ref point is read only.
        /// </summary>
        public CrippleInsertLineData GetTopCrippleInsertLineData(ref XYZ startPointOnOpeningProfile )
        {
            var result = new CrippleInsertLineData
                         {
                             TopUID            = "",
                             BottomUID         = _openingHeader.Header.TopSegment.UID,
                         };

            double topOffset                  = 0d;

            topOffset                         = _openingHeader.GetBottomOffsetForTopTrimmer(_topOffset, out result.BottomFlange, out _, true, true);

            var start = startPointOnOpeningProfile + _frame.CommonWallFrameInfo.FrameV.BottomToTop * topOffset;
            var end   = _openingData.GetConnectionWithVirtual(start, StudType.TopStud);

            var crippleInfo = new CrippleInsertLineData(LineUtils.NewLineBound(start, end), result.BottomFlange, 0d, null, null);

            return crippleInfo;
        }
    }
}
