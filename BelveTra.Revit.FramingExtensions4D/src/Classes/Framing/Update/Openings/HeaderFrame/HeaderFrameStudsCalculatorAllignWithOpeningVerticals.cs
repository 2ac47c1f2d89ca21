/*
 * Builds the target group of header-frame studs by projecting the opening's top cripple and top
 * trimmer lines between the header profile's Top and Bottom. Trimmer beams are gathered first as
 * oriented bounding boxes. Any stud line that crosses one of these boxes is dropped. The resulting
 * group is what HeaderFrameStudUpdater.Update aligns the stored group to.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{

    public class HeaderFrameStudsCalculatorAllignWithOpeningVerticals : HeaderFrameStudsCalculatorBase
    {

        public HeaderFrameStudsCalculatorAllignWithOpeningVerticals(WallFramingManager framingManager, FamilySymbol verticalSymbol, MakeshiftHeaderFrameProfile profile) : base(framingManager, verticalSymbol, profile)
        {

        }

        /// <summary>
        /// If anything throws, the group built so far is returned, which may be empty.
        /// </summary>
        public VerticalFrameSegmentGroup GetNeededVerticalGroup(Frame.FrameSide frameSide, FrameOpening fOpening)
        {
            VerticalFrameSegmentGroup vGroup = new VerticalFrameSegmentGroup(frameSide, 0);
            try
            {
                // Each trimmer beam gets its own box, aligned to the datum plane's normal,
                // left-to-right and bottom-to-top axes, which marks space where no stud may go.
                List<OrientedBoundingBoxFromElements> protetionBoxes = new List<OrientedBoundingBoxFromElements>();
                FetchOpeningVerticalLinesAndBeamsSettings fetchBeamsSettings = FetchOpeningVerticalLinesAndBeamsSettings.GetNoneSettings();
                fetchBeamsSettings.Trimmer = true;
                foreach (LineBeamAndSegmentUID framingBeam in TotalFrameUtils.GetOpeningBeamsVerticalLinesAndBeams(_doc, fOpening, fetchBeamsSettings, null, _framingManager.Frame))
                {
                    if (framingBeam.SegmentBeam != null)
                    {
                        OrientedBoundingBoxFromElements boundingBoxForJoinedBeams = new OrientedBoundingBoxFromElements(_framingManager.DatumPlane.Normal, _framingManager.DatumPlane.LeftToRight, _framingManager.DatumPlane.BottomToTop);
                        boundingBoxForJoinedBeams.Add(new List<FamilyInstance>() { framingBeam.SegmentBeam }, true);
                        protetionBoxes.Add(boundingBoxForJoinedBeams);
                    }

                }
                fetchBeamsSettings = FetchOpeningVerticalLinesAndBeamsSettings.GetNoneSettings();
                fetchBeamsSettings.TopCripple = true;
                fetchBeamsSettings.TopTrimmer = true;
                // Second fetch, limited to top cripples and top trimmers; these lines set the x
                // positions of the studs.
                List<LineBeamAndSegmentUID> verticals = TotalFrameUtils.GetOpeningBeamsVerticalLinesAndBeams(_doc, fOpening, fetchBeamsSettings, null, _framingManager.Frame);
                int index = 0;
                foreach (LineBeamAndSegmentUID vertical in verticals)
                {
                    // The vertical is made unbounded so it reaches the profile's Top and Bottom
                    // curves even when its own segment is shorter. The out values carry the UID of
                    // the profile segment that each end hits.
                    Line profileLine = LineUtils.MakeLineUnbound(vertical.SegmentLine);
                    XYZ topPoint = HeaderFrameProfileUtils.GetIntersectionPoint(_profile.Top, profileLine, out LineBeamAndSegmentUID topDummy);
                    XYZ bottomPoint = HeaderFrameProfileUtils.GetIntersectionPoint(_profile.Bottom, profileLine, out LineBeamAndSegmentUID bottomDummy);
                    if (bottomPoint != null && topPoint != null)
                    {
                        Line insertLine = LineUtils.NewLineBound(bottomPoint, topPoint);
                        if (insertLine != null)
                        {
                            // For example, with three top verticals where one lies inside a
                            // trimmer box, two segments are added, indexed 0 and 1. The index only
                            // advances for accepted lines, so indices stay contiguous.
                            if (!protetionBoxes.Any(x => x.IsIntersecting(insertLine, true)))
                            {
                                // The line is pushed onto the datum plane and turned to run bottom
                                // to top. Bottom and top UIDs then match the start and end joins
                                // looked up in the updater.
                                VerticalFrameSegment frameSegment = new VerticalFrameSegment(CurveUtils.MakeCurveGoDirection(_framingManager.DatumPlane.PushCurveOnPlane(insertLine), _framingManager.DatumPlane.BottomToTop) as Line, index++, frameSide);
                                frameSegment.TopUID = topDummy.SegmentUID;
                                frameSegment.BottomUID = bottomDummy.SegmentUID;
                                vGroup.Segments.Add(frameSegment);
                            }

                        }
                    }                    
                }
            }
            catch
            {

            }
            return vGroup;
        }
    }

}
