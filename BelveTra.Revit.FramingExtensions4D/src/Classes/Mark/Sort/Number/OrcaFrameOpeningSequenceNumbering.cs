/*
 * Assigns consecutive mark numbers to the framing members around one opening, in a fixed order.
 * NumberOpening first numbers the left king/trimmer group and then the right group. It then
 * numbers the lowest sill, the members below the sill, the remaining sills and the sill braces,
 * and mirrors that on the header side from the top down. One counter is passed by ref through
 * every step: each step works on a local copy and writes it back, so later steps continue where
 * earlier ones stopped. Horizontals joined to verticals are numbered through the shared
 * OrcaFrameAssemblySequenceNumbering, which also finds the horizontals joined to the opening's
 * right side.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Base;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.ViewModels.Main;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort.Number
{
    /// <summary>
    /// Numberer for FrameOpening
    /// </summary>
    public class OrcaFrameOpeningSequenceNumbering
    {
        /// <summary>
        /// Document
        /// </summary>
        private readonly Document _doc;

        /// <summary>
        /// Opening data
        /// </summary>
        private readonly FrameOpening _fOpening;

        /// <summary>
        /// FrameVector
        /// </summary>
        private readonly BelveTra.GeometryAnalyzer.ValueObjects.FrameVectorBase _fv;

        /// <summary>
        /// All beams
        /// </summary>
        private readonly IEnumerable<FamilyInstance> _allBeams;

        /// <summary>
        /// Frame numberer to have an access to the fields and methods
        /// </summary>
        private readonly OrcaFrameAssemblySequenceNumbering _frameNumberer;

        /// <summary>
        /// Already numbered
        /// </summary>
        private bool _alreadyNumbered = false;

        /// <summary>
        /// Horizontals joined to the right side of the opening
        /// </summary>
        public List<LineBeamAndSegmentUID> JoinedHorizontalsToOpeningRight;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fOpening"></param>
        /// <param name="doc"></param>
        /// <param name="fv"></param>
        /// <param name="frameNumberer"></param>
        public OrcaFrameOpeningSequenceNumbering(FrameOpening fOpening, Document doc, BelveTra.GeometryAnalyzer.ValueObjects.FrameVectorBase fv, OrcaFrameAssemblySequenceNumbering frameNumberer)
        {
            _fOpening = fOpening;
            _doc = doc;
            _fv = fv;
            // The opening's beams are collected once here; IsOpeningElement checks against this
            // list, not against the current document.
            _allBeams = _fOpening.GetAllBeams(doc);
            _frameNumberer = frameNumberer;
        }

        /// <summary>
        /// Number all openwings
        /// </summary>
        /// <param name="currentNumber"></param>
        /// <returns></returns>
        public List<ElementAndNumber> NumberOpening(ref int currentNumber)
        {
            // The caller's counter is updated only at the end, from this local copy.
            var number = currentNumber;
            var res = new List<ElementAndNumber>();
            // A second call returns an empty list and leaves the counter unchanged.
            if (_alreadyNumbered)
                return res;

            try
            {
                // The order matters because each step starts from the number the previous step
                // left. Starting at 10 with two left and two right members, those get 10 to 13 and
                // the sill side starts at 14.
                FamilyInstance lastOpeningElement;
                res.AddRange(NumberKingsTrimmers(ref number, out lastOpeningElement));
                res.AddRange(NumberSill(ref number));
                res.AddRange(NumberHeader(ref number));

                try
                {
                    // The last member of the sorted right group is the start point for looking up
                    // horizontals joined to the opening's right. If there is none, or the lookup
                    // throws, the public list is not assigned.
                    if (lastOpeningElement != null)
                        JoinedHorizontalsToOpeningRight = _frameNumberer
                            .GetJoiningHorizontalsWithStart(
                                new LineBeamAndSegmentUID(lastOpeningElement.GetLocationCurveLine(),
                                    string.Empty, 
                                    lastOpeningElement),
                                false);
                }
                catch { }


            }
            catch { }

            // The flag is set even when a step threw, so the opening is never renumbered by this
            // instance.
            _alreadyNumbered = true;
            currentNumber = number;
            return res;
        }

        /// <summary>
        /// Number sill
        /// </summary>
        /// <param name="currentNumber"></param>
        /// <returns></returns>
        private IEnumerable<ElementAndNumber> NumberSill(ref int currentNumber)
        {
            var numberedElements = new List<ElementAndNumber>();
            var number = currentNumber;

            try
            {
                // Sorting by start point along the bottom-to-top direction puts the lowest sill
                // first.
                var comparerBottomToTop = new XYZ_ByDirectionComparer(_fv.BottomToTop);

                var sills = _fOpening.GetSillAndSillFrameBeams(_doc, false);

                var sillBraces = _fOpening.GetSillBraceBeams(_doc);

                // Zero-volume sills are dropped before sorting, so they get no number.
                sills = sills.Where(x => x.IsNonZeroVolume())
                    .Select(x => new { Element = x, StartPoint = x.GetLocationCurveCurve().GetEndPoint(0) })
                    .OrderBy(x => x.StartPoint, comparerBottomToTop)
                    .Select(x => x.Element)
                    .ToList();

                var particularSill = sills.FirstOrDefault();

                // The lowest sill takes the next number and is removed, so the remaining sills are
                // numbered after the members below it.
                if (particularSill != null && particularSill.IsNonZeroVolume())
                {
                    numberedElements.Add(new ElementAndNumber(particularSill, number++));
                    sills.RemoveAt(0);
                }

                // For a counter of 14, two sills and three members below, the lowest sill gets 14,
                // the members below get 15 to 17 (plus any numbers their joined horizontals use),
                // and the other sill gets the next free number.
                numberedElements.AddRange( NumberElementsUnderSill(ref number)) ;

                sills.ForEach(x => numberedElements.Add(new ElementAndNumber(x, number++)));

                // Sill braces are numbered last on the sill side, skipping zero-volume ones.
                sillBraces.Where(x => x.IsNonZeroVolume())
                    .ForEachExt(x => numberedElements.Add(new ElementAndNumber(x, number++)));

                // The counter is written back only when the whole sill step completes without an
                // exception.
                currentNumber = number;
            }

            catch { }

            return numberedElements;
        }

        /// <summary>
        /// Number opening elements <b>under sill</b> beam
        /// And base on them number all vertical and brace elements below
        /// </summary>
        /// <param name="currentNumber"></param>
        /// <returns></returns>
        private IEnumerable<ElementAndNumber> NumberElementsUnderSill(ref int currentNumber)
        {
            var numberedElements = new List<ElementAndNumber>();
            var number = currentNumber;

            try
            {
                var comparerLeftToRight = new XYZ_ByDirectionComparer(_fv.LeftToRight);

                // Members below the sill are sorted left to right by start point. They are not
                // filtered by volume, so a zero-volume member gets no number but still goes
                // through the joined-horizontal lookup.
                var opening = _fOpening.GetBeamsBelowSillBeams(_doc)
                    .Select(x => new { Element = x, StartPoint = x.GetLocationCurveCurve().GetEndPoint(0) })
                    .OrderBy(x => x.StartPoint, comparerLeftToRight)
                    .Select(x => x.Element)
                    .ToList();

                var joinedHorizontals = new List<LineBeamAndSegmentUID>();

                foreach (var fi in opening)
                {
                    if (fi.IsNonZeroVolume())
                        numberedElements.Add(new ElementAndNumber(fi, number++));

                    // A vertical's joined horizontals are numbered one step late, after the next
                    // vertical's own number. For verticals A and B, A gets n, B gets n+1, and then
                    // A's horizontals are numbered.
                    if (joinedHorizontals.Any())
                    {
                        foreach (var jh in joinedHorizontals)
                        {
                            AddJoinedHorizontal(jh.SegmentBeam, ref number);
                        }
                    }

                    // The lookup receives the counter by ref, so it may advance it as well.
                    joinedHorizontals = OnVerticalAdded(fi, ref number);
                }

                // The last vertical has no successor, so its horizontals are numbered after the
                // loop.
                if (joinedHorizontals.Any())
                {
                    foreach (var jh in joinedHorizontals)
                    {
                        AddJoinedHorizontal(jh.SegmentBeam, ref number);
                    }
                }

                currentNumber = number;
            }

            catch { }

            return numberedElements;
        }

        /// <summary>
        /// Add <seealso cref="ElementAndNumber"/> to the collection
        /// </summary>
        /// <param name="item"></param>
        /// <param name="collection"></param>
        public void Add(ElementAndNumber item, List<ElementAndNumber> collection)
        {
            collection.Add(item);
        }

        /// <summary>
        /// Add joined horizontal to Numbered Elements
        /// </summary>
        /// <param name="item"></param>
        /// <param name="currentNumber"></param>
        public void AddJoinedHorizontal(Element item, ref int currentNumber)
        {
            try
            {
                // The horizontal is recorded and numbered by the frame numberer, not added to this
                // class's returned lists; it still consumes numbers from the shared counter. If
                // the call throws, the exception is swallowed.
                _frameNumberer.Add(new LineBeamAndSegmentUID(item.GetLocationCurveLine(),
                    "", item as FamilyInstance), ref currentNumber, false);
            }

            catch { }
        }

        /// <summary>
        /// Number elements above header beam
        /// </summary>
        /// <param name="currentNumber"></param>
        /// <returns></returns>
        private IEnumerable<ElementAndNumber> NumberElementsAboveHeader(ref int currentNumber)
        {
            var numberedElements = new List<ElementAndNumber>();
            var number = currentNumber;

            try
            {
                var comparerLeftToRight = new XYZ_ByDirectionComparer(_fv.LeftToRight);

                // This mirrors the below-sill pass: members above the header are sorted left to
                // right, and joined horizontals are numbered one vertical late.
                var opening = _fOpening.GetBeamsAboveHeaderBeams(_doc)
                    .Select(x => new { Element = x, StartPoint = x.GetLocationCurveCurve().GetEndPoint(0) })
                    .OrderBy(x => x.StartPoint, comparerLeftToRight)
                    .Select(x => x.Element)
                    .ToList();

                var joinedHorizontals = new List<LineBeamAndSegmentUID>();

                foreach (var fi in opening)
                {
                    if (fi.IsNonZeroVolume())
                        numberedElements.Add(new ElementAndNumber(fi, number++));

                    if (joinedHorizontals.Any())
                    {
                        foreach (var jh in joinedHorizontals)
                        {
                            AddJoinedHorizontal(jh.SegmentBeam, ref number);
                        }
                    }

                    joinedHorizontals = OnVerticalAdded(fi, ref number);
                }

                if (joinedHorizontals.Any())
                {
                    foreach (var jh in joinedHorizontals)
                    {
                        AddJoinedHorizontal(jh.SegmentBeam, ref number);
                    }
                }

                // The counter is written back only if the whole pass completes.
                currentNumber = number;
            }

            catch { }

            return numberedElements;
        }

        /// <summary>
        /// Number header
        /// </summary>
        /// <param name="currentNumber"></param>
        /// <returns></returns>
        private IEnumerable<ElementAndNumber> NumberHeader(ref int currentNumber)
        {
            var numberedElements = new List<ElementAndNumber>();
            var number = currentNumber;

            try
            {
                // The bottom-to-top direction is negated so the topmost header sorts first.
                var comparerTopToBottom = new XYZ_ByDirectionComparer(_fv.BottomToTop.Negate());

                var header = _fOpening.GetHeaderAndHeaderFrameBeams(_doc, false);

                var headerBraces = _fOpening.GetHeaderBraceBeams(_doc);

                header = header.Where(x => x.IsNonZeroVolume())
                    .Select(x => new { Element = x, StartPoint = x.GetLocationCurveCurve().GetEndPoint(0) })
                    .OrderBy(x => x.StartPoint, comparerTopToBottom)
                    .Select(x => x.Element)
                    .ToList();

                // The topmost header is numbered before the members above it; the rest follow
                // after them.
                var particularHeader = header.FirstOrDefault();

                if (particularHeader != null && particularHeader.IsNonZeroVolume())
                {
                    numberedElements.Add(new ElementAndNumber(particularHeader, number++));
                    header.RemoveAt(0);
                }

                // Members above the header are numbered between the first header and the remaining
                // headers.
                numberedElements.AddRange(NumberElementsAboveHeader(ref number));

                header.ForEach(x => numberedElements.Add(new ElementAndNumber(x, number++)));
                // Header braces come last on the header side, skipping zero-volume ones.
                headerBraces.Where(x => x.IsNonZeroVolume())
                    .ForEachExt(x => numberedElements.Add(new ElementAndNumber(x, number++)));
            }

            catch { }

            // Unlike the sill step, the counter is written back here even after an exception, so
            // numbers already handed out are not reused.
            currentNumber = number;
            return numberedElements;
        }

        /// <summary>
        /// Number kings and trimmers
        /// </summary>
        /// <param name="currentNumber"></param>
        /// <param name="lastOpeningElement"></param>
        /// <returns></returns>
        private List<ElementAndNumber> NumberKingsTrimmers(ref int currentNumber, out FamilyInstance lastOpeningElement)
        {
            lastOpeningElement = null;
            var numberedElements = new List<ElementAndNumber>();
            var number = currentNumber;

            try
            {
                // Members are ordered by start point using the left-to-right direction first and
                // the bottom-to-top direction second.
                var xyzComparer = new XYZ_ByMultipleDirectionComparer(_fv.LeftToRight, _fv.BottomToTop, null);

                var kingTrimmersLeft = _fOpening.GetLeftKingAndTrimmers(_doc);

                var kingTrimmersRight = _fOpening.GetRightKingAndTrimmers(_doc);

                var kings = kingTrimmersLeft
                    .Select(x => new { Element = x, StartPoint = x.GetLocationCurveCurve().GetEndPoint(0) })
                    .OrderBy(x => x.StartPoint, xyzComparer)
                    .Select(x => x.Element)
                    .ToList();

                var trimmersRight = kingTrimmersRight
                    .Select(x => new { Element = x, StartPoint = x.GetLocationCurveCurve().GetEndPoint(0) })
                    .OrderBy(x => x.StartPoint, xyzComparer)
                    .Select(x => x.Element)
                    .ToList();

                // The whole left group is numbered before any member of the right group;
                // zero-volume members are skipped but keep their place in the order.
                foreach (var item in kings)
                {
                    if (item.IsNonZeroVolume())
                        numberedElements.Add(new ElementAndNumber(item, number++));
                }

                foreach (var item in trimmersRight)
                {
                    if (item.IsNonZeroVolume())
                        numberedElements.Add(new ElementAndNumber(item, number++));
                }

                // This is the last right-side member after sorting, taken whether or not it
                // received a number.
                lastOpeningElement = trimmersRight.LastOrDefault();
            }

            catch { }

            // The counter is written back even after an exception, so numbers already given out
            // are kept.
            currentNumber = number;
            return numberedElements;
        }

        /// <summary>
        /// Check if element is an opening member element
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool IsOpeningElement(Element element)
        {
            // The element is matched by Id against the beams collected at construction. The result
            // is false when that list or the element is null.
            return _allBeams?.Any(x => x.Id == element?.Id) ?? false;
        }

        /// <summary>
        /// Hands the vertical to the frame numberer with the shared counter and returns the
        /// horizontals it reports as joined to that vertical.
        /// </summary>
        private List<LineBeamAndSegmentUID> OnVerticalAdded(Element current, ref int currentNumber)
        {
            var res = _frameNumberer.OnVerticalAddedFroExternalApps(current, ref currentNumber, false);

            return res;
        }
    }
}
