/*
 * Builds header-frame studs by lining them up with the wall frame's existing vertical segments.
 * The constructor only hands the manager, stud symbol and makeshift profile to the base class,
 * whose _doc, _framingManager and _profile fields the calculation reads. Each wall vertical is
 * tested against the profile's Top and Bottom lines, and one group holds every stud found.
 */
using BelveTra.ElementUtils.StorageClasses;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    public class HeaderFrameStudsCalculatorAllignWithFrameStuds : HeaderFrameStudsCalculatorBase
    {

        public HeaderFrameStudsCalculatorAllignWithFrameStuds(WallFramingManager framingManager,
                                                            FamilySymbol verticalSymbol,
                                                            MakeshiftHeaderFrameProfile profile) :
                                                                base(framingManager, verticalSymbol, profile)
        {
        }

        /// <summary>
        /// Places one stud per existing wall vertical segment that crosses both the profile top and
        /// bottom, spanning from the bottom crossing up to the top crossing.
        /// </summary>
        public VerticalFrameSegmentGroup GetNeededVerticalGroup(FrameSide frameSide)
        {
            // The group starts empty with count 0, so a wall with no vertical crossing both
            // profile edges yields no studs.
            var group = new VerticalFrameSegmentGroup(frameSide, 0);
            // Any exception is swallowed, and the group is returned holding whatever studs were
            // added before it.
            try
            {
                var segments = OpeningUpdater.GetVerticalSegments(_doc, _framingManager.Frame, _framingManager);

                int segmentIndex = 0;
                foreach (var segment_i in segments)
                {
                    LineBeamAndSegmentUID topSegment, bottomSegment;
                    Line targetLine = segment_i.ProfileCurve.GetLine();
                    // Only the first crossing in list order counts, so when several Top or Bottom
                    // entries cross one vertical, the earliest listed entry's UID is the one
                    // recorded.
                    var topIntrPoint = HeaderFrameProfileUtils.GetIntersectionPoint(_profile.Top, targetLine, out topSegment);
                    var bottomIntrPoint = HeaderFrameProfileUtils.GetIntersectionPoint(_profile.Bottom, targetLine, out bottomSegment);
                    if (bottomIntrPoint != null && topIntrPoint != null)
                    {
                        var line = bottomIntrPoint.NewLineBound(topIntrPoint);
                        if (line != null)
                        {
                            // The stud line is projected onto the datum plane and turned to point
                            // bottom-to-top. Indices count only the studs actually added, so they
                            // stay consecutive.
                            var newSegment = new VerticalFrameSegment(_framingManager.DatumPlane.PushCurveOnPlane(line, false)
                                                                                        .MakeCurveGoDirection(_framingManager.DatumPlane.BottomToTop) as Line,
                                                                      segmentIndex++, frameSide);
                            // Both out segments are non-null here, because GetIntersectionPoint
                            // fills its out value whenever it returns a point.
                            newSegment.TopUID = topSegment.SegmentUID;
                            newSegment.BottomUID = bottomSegment.SegmentUID;
                            group.Segments.Add(newSegment);
                        }
                    }
                }
            }
            catch
            {
            }
            return group;
        }
    }
}
