/*
 * Aligns an opening's top cripple studs with the nearest existing stud that carries beams.
 * Distances are measured from the top cripple start point to the start of each stud or additional
 * stud segment, along the frame's end-to-start direction. The closest segment that lies strictly
 * ahead sets a start offset on the cripple manager, which it changes in place. If no such segment
 * is found, the spacing type set first, Centered, stays.
 */
using System;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Geometry;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Allign
{
    public class OpeningCripplesFreeAlligner
    {
        private readonly TotalFrame _frame;
        private readonly Document _doc;

        public OpeningCripplesFreeAlligner(TotalFrame frame, Document doc)
        {
            _frame = frame;
            _doc = doc;
        }

        /// <summary>
        /// A null crippleManager is ignored. If an exception is thrown, the method ends quietly,
        /// and any settings already assigned are kept.
        /// </summary>
        public void Allign(CrippleStudManager crippleManager, FrameOpening fOpening)
        {
            try
            {
                if (crippleManager != null)
                {
                    crippleManager.SpacingType = CrippleSpacingType.Centered;

                    var rightToLeft = _frame.CommonWallFrameInfo.EndToStartDirection.GetXYZ();

                    var topCrippleStartPoint = crippleManager.GetCrippleStartPoint(_frame, _doc, false, fOpening);

                    var tuples = _frame.GetStudAndAdditionalStudSegmentsSortedFromStart(_doc);


                    // With a single segment or none, nothing further is done, so the layout stays
                    // Centered.
                    if (tuples.Count > 1)
                    {
                        var ordered = tuples.Select(x => new
                        {
                            Segment = x, Spacing = x.Item2, Distance = topCrippleStartPoint.GetDistanceInVerctorWithSign(x.Item1.ProfileCurve.GetStartPoint(), rightToLeft)
                        }).ToList();

                        // Only segments whose start lies ahead of the start point are kept; a
                        // distance equal to zero within tolerance is dropped too.
                        ordered.RemoveAll(x => x.Distance < 0 || x.Distance.IsDoublesEqual(0.0) );


                        ordered.RemoveAll(x => !x.Segment.Item1.ProfileCurve.HasBeams(_doc));

                        ordered = ordered.OrderBy(x=>x.Distance).ToList();

                        var selected = ordered.FirstOrDefault();

                        if (selected != null)
                        {
                            var firstBearingDim = crippleManager.TopCrippleStudSpacing;

                            // Example: spacing 16 and distance 40 give diff 8 and offset 8. A
                            // distance of 48 gives diff 0 and offset 16, a full spacing, not 0.
                            var diff = Math.Abs(selected.Distance) % firstBearingDim;

                            var offsetToStart = firstBearingDim - diff;

                            crippleManager.StartOffset = offsetToStart;

                            crippleManager.SpacingType = CrippleSpacingType.OffsetFromStart;
                            crippleManager.DistributeBySpacing = true;


                        }
                    }
                }
            }
            catch
            {
               
            }
        }
    }
}
