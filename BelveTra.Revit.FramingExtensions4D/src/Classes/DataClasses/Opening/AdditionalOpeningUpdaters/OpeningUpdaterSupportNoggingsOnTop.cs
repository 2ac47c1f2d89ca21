/*
 * Cuts each top cripple of an opening back to the lowest horizontal nogging that crosses it
 * between its ends, and hands all horizontal noggings to the overlay intersector as support
 * noggings. It reads the nogging beams already in the document, so it only has an effect after the
 * noggings are placed. The frame's bottom-to-top vector orders points by height, so the result
 * does not depend on which end a cripple's line starts from.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.AdditionalOpeningUpdaters
{
    /// <summary>
    /// Once the noggings exist, a horizontal nogging that crosses a top cripple of an opening
    /// supports it: the cripple is cut back to end on that nogging. The noggings are also handed
    /// to the opening intersector as its support noggings.
    /// </summary>
    public class OpeningUpdaterSupportNoggingsOnTop
    {
        private readonly TotalFrame _frame;
        private readonly FramingHost _frameHost;
        private readonly WallFramingManager _frameManager;

        public OpeningUpdaterSupportNoggingsOnTop(TotalFrame frame, FramingHost frameHost, WallFramingManager frameManager)
        {
            _frame = frame;
            _frameHost = frameHost;
            _frameManager = frameManager;
        }

        public void UpdateTopCripplesIfHasSupportNoggingsAbove(List<FrameOpening> frameOpenings)
        {
            Document doc = _frameHost.Document;
            List<FamilyInstance> noggings = _frame.GetHorizontalNoggingBeams(doc);
            // With no noggings, it returns before the intersector is updated, so the intersector
            // keeps whatever support list it had before.
            if (!noggings.Any() || frameOpenings == null)
                return;

            if (OpeningUpdater.OverlayManagerSingelton != null)
            {
                // Every beam is tagged NoggingStud, whatever list it came from.
                OpeningUpdater.OverlayManagerSingelton.Intersector.SupportNoggings =
                    noggings.Select(x => new LineAndFamilyInstance(x, StudType.NoggingStud)).ToList();
            }

            XYZ up = _frame.CommonWallFrameInfo.FrameV.BottomToTop;
            foreach (FrameOpening fOpening in frameOpenings)
            {
                foreach (FamilyInstance cripple in fOpening.GetTopCrippleBeams(doc))
                {
                    Line line = cripple.GetLocationCurveLineAsCopy();
                    if (line == null)
                        continue;

                    XYZ bottom = line.GetEndPoint(0);
                    XYZ top = line.GetEndPoint(1);
                    // The ends are swapped when the line runs downward, so bottom is always the
                    // lower end along up.
                    if ((top - bottom).DotProduct(up) < 0)
                    {
                        XYZ tmp = bottom; bottom = top; top = tmp;
                    }

                    // The lowest nogging crossing the cripple between its ends supports it.
                    XYZ support = null;
                    FamilyInstance supportNogging = null;
                    foreach (FamilyInstance nogging in noggings)
                    {
                        Line noggingLine = nogging.GetLocationCurveLineAsCopy();
                        XYZ point = noggingLine == null ? null : IntersectionUtils.GetCurvesIntersectionPoint(noggingLine, line);
                        // Crossings at either end of the cripple are ignored; a nogging that
                        // already sits at an end does not shorten the cripple.
                        if (point == null || point.IsAlmostEqualTo(bottom) || point.IsAlmostEqualTo(top))
                            continue;

                        // Points are compared by their height above bottom, and the smallest wins:
                        // with crossings at 0.4 and 0.9 above bottom, 0.4 is chosen.
                        if (support == null || (point - bottom).DotProduct(up) < (support - bottom).DotProduct(up))
                        {
                            support = point;
                            supportNogging = nogging;
                        }
                    }

                    if (support != null)
                    {
                        // The bottom end stays where it is and the top end moves to the support
                        // point; a cripple with no crossing nogging is left unchanged.
                        cripple.SetLocationCurveCurve(LineUtils.NewLineBound(bottom, support));
                        BeamCreator.SetTopData(cripple, supportNogging);
                    }
                }
            }
        }
    }
}
