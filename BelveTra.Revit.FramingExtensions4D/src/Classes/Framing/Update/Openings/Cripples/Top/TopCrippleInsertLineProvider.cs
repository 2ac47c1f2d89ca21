/*
 * Finds the insertion line of one top cripple stud that rises from an opening header, using the
 * frame's direction vectors and the overlay intersector. GetTopCrippleInsertLineData lifts the
 * header point by the header offset. It looks upward first for a custom element or opening edge,
 * then for a connected top-plate segment, and moves the start through
 * GetStartIntersectionWithHeaderFrameIfNeeded. That static helper can snap the start onto a header
 * frame, an element below, or the opening's top curve, recording the join in the FramingBeam it is
 * given. When neither upward search finds a point, the profile intersection provider supplies the
 * top end.
 */
using System.Linq;

using BelveTra.ElementUtils.Extensions;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

using Document = Autodesk.Revit.DB.Document;



#nullable enable

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    /// <summary>
    ///     Решает задачу создания CrippleInsertLineData согласно результатам разделения на участки.
    /// </summary>
    public class TopCrippleInsertLineProvider : ITopCrippleInsertLineProvider
    {
        private readonly TotalFrame                          _frame;
        private readonly Document                            _doc;
        protected readonly SharedSegmentAndHeader                         _openingHeader;
        protected readonly OpeningOverlayManager                          _overlayManagerSingleton;
        /// <summary>
        /// Used only when neither a custom element nor a top-plate segment gives a top point.
        /// </summary>
        protected readonly IProfileIntersectionProvider                   _intersectManager;
        /// <summary>
        /// Passed to the intersectors together with the stud type.
        /// </summary>
        private readonly   string                            openingUid;

        private readonly FrameOpening _fOpening;
        /// <summary>
        /// Requested offset handed to GetBottomOffsetForTopTrimmer; the value that call returns is
        /// what lifts the start.
        /// </summary>
        private readonly double       _topOffset;

        public TopCrippleInsertLineProvider(TotalFrame                           frame,
                                            Document                             doc,
                                            SharedSegmentAndHeader               openingHeader,
                                            OpeningOverlayManager                overlayManagerSingleton,
                                            IProfileIntersectionProvider         intersectManager,
                                            string                                        openingUid,
                                            FrameOpening                                  fOpening,
                                            double                               topOffset)
        {
            _frame     = frame;
            _doc       = doc;
            _openingHeader   = openingHeader;
            _overlayManagerSingleton = overlayManagerSingleton;
            _intersectManager        = intersectManager;
            this.openingUid          = openingUid;
            _fOpening                = fOpening;
            this._topOffset          = topOffset;
        }

        private Line _nonOffsetHeaderLine;

        /// <summary>
        ///     Рассчитывает CrippleInsertLineData для сегмента профиля.
        /// </summary>
        /// <param name="end"></param>
        /// <returns></returns>
        public CrippleInsertLineData GetTopCrippleInsertLineData(ref XYZ end)
        {
            // end enters as the point on the header profile and, whenever a top point is found,
            // leaves as that top end, so callers can read it back. BottomUID refers to the
            // header's top segment.
            var result = new CrippleInsertLineData
                         {
                             TopUID            = "",
                             BottomUID         = _openingHeader.Header.TopSegment.UID,
                         };

            XYZ? crippleCDWithBlockIntersection = null;
            // BottomFlange receives the header call's out flange. Example: a header point at
            // height 2.1 along BottomToTop with a returned offset of 0.05 gives a start at 2.15.
            var topOffset = _openingHeader.GetBottomOffsetForTopTrimmer(_topOffset, out result.BottomFlange, out var branchIndex, true, true);

            var start = end + _frame.CommonWallFrameInfo.FrameV.BottomToTop * topOffset;


            // 2. Если есть custom элементы
            result.TopIntersectCustom = _overlayManagerSingleton.Intersector.IntersectWithElementOrOpeningEdgeHeader(end,
                                                                                    _frame.CommonWallFrameInfo.FrameV.BottomToTop,
                                                                                    openingUid,
                                                                                    StudType.TopCrippleStud,
                                                                                    _frame.CommonWallFrameInfo.FrameV.Normal,
                                                                                    false);

            // The upward search starts at the unlifted header point, not at start; a hit fixes the
            // top point, and the hit family instance's flange along BottomToTop becomes TopFlange,
            // staying 0 if that lookup throws.
            if (result.TopIntersectCustom != null)
            {
                crippleCDWithBlockIntersection = result.TopIntersectCustom.Point;

                try
                {
                    result.TopFlange = BeamCreator.GetFlange(result.TopIntersectCustom.Element as FamilyInstance, _frame.CommonWallFrameInfo.FrameV.BottomToTop);
                }
                catch
                {
                }
            }

            // 3. Если нет обычных элементов.
            if (crippleCDWithBlockIntersection == null)
            {
                // Without a custom hit, the connected top-profile segment and its contact point
                // are looked up from the same point; TopUID is null when no segment is returned,
                // and TopFlange comes from the plate's last connectable element.
                var topProfileSegment = BelveTra.Revit.FramingExtensions4D.Classes.Utils.ConnectedSegmentsHelpers.ConnectsToTopBottomProfileHelper
                                             .GetFromFrame(_frame, 0)
                                             .GetConnectedTopSegment(end, out crippleCDWithBlockIntersection);

                result.TopUID     = topProfileSegment?.UID;
                result.TopFlange  = BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common.PlateFrameExtensionUtils.GetLastConnectableElementFlangeTopPlate (_frame, topProfileSegment, _doc, true);
            }

            // The FramingBeam only collects the start join written by the static helper.
            var framingBeam = new FramingBeam();

            var intersectionResult = GetStartIntersectionWithHeaderFrameIfNeeded(_doc, _fOpening, start, _frame.CommonWallFrameInfo.FrameV, framingBeam, _openingHeader, openingUid, _frame);

            // The helper's flag and point replace the local values, so the line below starts at
            // the snapped point.
            result.DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes = intersectionResult.DoNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes;

            start = intersectionResult.Point;

            result.JoinsOnStart     = framingBeam.JoinstoOnStart;

            // With a top point from either search, end is overwritten and therefore returned to
            // the caller.
            if (crippleCDWithBlockIntersection != null)
            {
                end            = crippleCDWithBlockIntersection;
                result.InsertLine = LineUtils.NewLineBound(start, end);

                // Only the top-plate path applies the plate's own top offset; a custom element's
                // point is used as found. The offset is negated and applied at the line end
                // through LengthenLine, and a zero offset leaves the line unchanged.
                if (result.TopIntersectCustom == null)
                {
                    var offset = ProfileTopOffsetCalculator.GetTopOffset(_frame, _frame.SearchTopProfileSegment(result.TopUID));
                    if (!offset.IsZero())
                        result.InsertLine = LineUtils.LengthenLine(result.InsertLine, 0, -offset);
                }

                // The line is rebuilt from the snapped start to the possibly moved end point.
                result.InsertLine = LineUtils.NewLineBound(start, result.InsertLine.GetEndPoint(1));
            }
            else
            {
                // With no top point from either search, the intersection provider casts upward
                // from the snapped start; if it finds nothing, end keeps the header point.
                _intersectManager.ProvideIntersection(_doc, start, _frame.CommonWallFrameInfo.FrameV.BottomToTop,  out _, out var pointTop);

                if (pointTop != null)
                {
                    end = pointTop;
                }

                // TopFlange is set to 0 on this path, replacing the value the top-plate branch
                // wrote.
                result.TopFlange  = 0;
                result.InsertLine = LineUtils.NewLineBound(start, end);
            }

            return result;
        }

        /// <summary>
        ///     Возвращает стартовую точку, отредактированную с учетом необходимости
        ///     избежать пересечения с профилем открывания.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="fOpening"></param>
        /// <param name="start"></param>
        /// <param name="fv"></param>
        /// <returns></returns>
        public static InersectionResult GetStartIntersectionWithHeaderFrameIfNeeded(Document               doc,
                                                                                    FrameOpening           fOpening,
                                                                                    XYZ                    start,
                                                                                    FrameVectorBase        fv,
                                                                                    FramingBeam            framingBeam,
                                                                                    SharedSegmentAndHeader header,
                                                                                    string                 openingUid,
                                                                                    TotalFrame             frame)
        {
            // The steps run in order and each may move start: first the header-frame intersection,
            // then a downward intersection with an element or, failing that, with the opening's
            // top curve. The flag comes only from the first step, while the later step can
            // overwrite both the start and the join.
            bool doNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes = false;

            // With no opening, only the downward element intersection can move the start.
            if (fOpening != null)
            {
                if (header.Header.HeaderType == OpeningHeaderType.L0Y0X0Y1Z || !fOpening.OpeningInfo.IsTopValid)
                {
                    var headerFrame = fOpening.HeaderFrame;

                    var startIntersection = headerFrame?.GetIntersection(fOpening, fv, doc, start, true, frame);

                    if (startIntersection != null)
                    {
                        start                   = startIntersection.Point;
                        framingBeam.JoinstoOnStart = startIntersection;

                        if (startIntersection.AdditionalData != null)
                        {
                            // bool.TryParse leaves the flag false when AdditionalData's text is
                            // not a boolean.
                            bool.TryParse(startIntersection.AdditionalData.ToString(),
                                          out doNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes);
                        }
                    }
                }
            }

            // The downward intersection runs for a sloped single-line header, or when the header's
            // top segment is not parallel to LeftToRight in either direction; for example, a top
            // segment running along LeftToRight or its reverse, with no sloped single-line header,
            // skips it.
            var needIntersectionWithOpening = (fOpening != null && fOpening.OpeningInfo.IsHeaderSlopedAndSingleLine(fv))
                                           || !fv.LeftToRight.IsVectorsEqualAnySide (header.Header.TopSegment.ProfileCurve.GetVector ());

             if (needIntersectionWithOpening)
            {
                // Being static, the helper uses the shared OpeningUpdater overlay manager instead
                // of an instance field; the search runs downward from start.
                var openingIntersection = OpeningUpdater.OverlayManagerSingelton.Intersector.IntersectWithElement(start,
                                                                                                                  fv.BottomToTop.Negate(),
                                                                                                                  fv.Normal
                                                                                                                  , openingUid
                                                                                                                  , StudType.TopCrippleStud
                                                                                                                  , false, false, false, true, true, false);

                if (openingIntersection != null)
                {
                    start                   = openingIntersection.Point;
                    framingBeam.JoinstoOnStart = openingIntersection;
                }
                else if (!header.Header.GetAllBeams(doc, true).Any())
                {
                    // When nothing is hit and the header has no beams, an unbounded downward line
                    // from start is cut with the opening's top curve including its offsets; a
                    // found point clears any join set by the header-frame step.
                    if (fOpening != null)
                    {
                        var topLine = fOpening.OpeningInfo.GetTopCurveWithBothOpeningOffsets(fv, fOpening, true, true, true);

                        var line  = LineUtils.NewLineUnbound(start, fv.BottomToTop.Negate());
                        var point = IntersectionUtils.GetCurvesIntersectionPoint((Curve) topLine, line);
                        if (point != null)
                        {
                            start                   = point;
                            framingBeam.JoinstoOnStart = null;
                        }
                    }
                }
            }
            
            // start comes back unchanged when no step moved it.
            return new InersectionResult(start, doNotDeleteElementCreatedInThisPositionByOpeningProtectionBoxes);
        }
    }
}
