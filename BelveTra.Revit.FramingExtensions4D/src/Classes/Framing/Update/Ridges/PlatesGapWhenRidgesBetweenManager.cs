/*
 * Pulls the plate beams on both sides of a ridge back from it, leaving a gap between the two plate
 * runs. This happens only when the ridge has an even, nonzero number of beams and top plates are
 * not set to connect. The constructor reads the document and the joins flag from the frame
 * manager. CreateUpdateRidgeGap then builds a cut plane at the start of each of the first two
 * ridge beams. It trims the beams of the left and right side segments to those planes and records
 * side and slope parameters on their trimmed ends. Any exception ends the call silently.
 */
using System.Linq;

using Autodesk.Revit.DB;

using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities.NumericalUtils;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    public class PlatesGapWhenRidgesBetweenManager
    {
        private readonly WallFramingManager _frameManager;
        private readonly Document _doc;
        private readonly bool _disallowJoins;

        public PlatesGapWhenRidgesBetweenManager(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
            _doc = _frameManager.FrameHost.Document;

            // When the tools settings leave DissallowJoins unset, _disallowJoins keeps its default
            // false. Either way it is passed to each AssignLocationCurve call below.
            if (_frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.HasValue)
            {
                _disallowJoins = _frameManager.Frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;
            }
        }

        public void CreateUpdateRidgeGap(RidgeGapInfo ridgeGap)
        {
            try
            {
                // A count of 2 or 4 passes this test, while 0 or 3 does not. With
                // TopPlatesConnected set, no gap is made at all.
                if (ridgeGap.CountOfRidgeBeams.IsEven()
                    && ridgeGap.CountOfRidgeBeams != 0
                    && !_frameManager.Frame.DefaultFrameInfo.RidgeSettings.RidgeSettings.TopPlatesConnected
                    )
                {
                    var beams = ridgeGap.Ridge.GetAllBeams(_doc);
                    // Only the first two beams are used: beam 0 anchors the left cut plane and
                    // beam 1 the right one. Any further beams are not read.
                    if (beams.Count >= 2)
                    {

                        var ridgeL = beams[0];
                        var ridgeR = beams[1];

                        var listL = ridgeGap.SegmentOnLeft?.GetAllBeams(_doc);
                        var listR = ridgeGap.SegmentOnRight?.GetAllBeams(_doc);

                        // The two plane normals point opposite ways. The left one points against
                        // LeftToRight at the start of beam 0, and the right one along LeftToRight
                        // at the start of beam 1.
                        Plane leftRidgePlane = PlaneUtils.NewPlane(
                            _frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate(),
                            ridgeL.GetLocationCurveCurve().GetEndPoint(0));

                        Plane rightRidgePlane = PlaneUtils.NewPlane(
                            _frameManager.Frame.CommonWallFrameInfo.FrameV.LeftToRight,
                            ridgeR.GetLocationCurveCurve().GetEndPoint(0));

                        // If a side segment is null, neither side is trimmed. All trimmed lines
                        // are computed before any beam is changed.
                        if (listL == null || listR == null)
                        {
                            return;
                        }

                        // Each trimmed list keeps the order of its beam list, so index i in the
                        // loops below pairs each beam with its own new line.
                        var trimmedL = listL.Select(x => x.GetLocationCurveLine().TrimLineToPlane(leftRidgePlane, false)).ToList();
                        var trimmedR = listR.Select(x => x.GetLocationCurveLine().TrimLineToPlane(rightRidgePlane, false)).ToList();

                        for (int i = 0; i < listL.Count; i++)
                        {
                            var x = listL[i];
                            x.AssignLocationCurve(
                                trimmedL[i], disallowJoins: _disallowJoins);

                            // Left-segment beams now end at the ridge on their right, so
                            // RIGHT_SIDE is set. SLOPE_END is computed after AssignLocationCurve,
                            // so it reflects the trimmed line.
                            FramingParameterUtils.SetParameterValue(
                                x,
                                GLOBAL_PARAMETERS.RIGHT_SIDE,
                                true);

                            FramingParameterUtils.SetParameterValue(
                                x,
                                GLOBAL_PARAMETERS.SLOPE_END,
                                x.GetSlope(_frameManager.Frame.CommonWallFrameInfo.FrameV, true));
                        }

                        for (int i = 0; i < listR.Count; i++)
                        {
                            var x = listR[i];
                            x.AssignLocationCurve(
                                trimmedR[i], disallowJoins: _disallowJoins);

                            // Mirror of the left loop: right-segment beams meet the ridge with
                            // their start, so LEFT_SIDE and SLOPE_START are set, again after the
                            // new curve is assigned.
                            FramingParameterUtils.SetParameterValue(
                                x,
                                GLOBAL_PARAMETERS.LEFT_SIDE,
                                true);

                            FramingParameterUtils.SetParameterValue(
                                x,
                                GLOBAL_PARAMETERS.SLOPE_START,
                                x.GetSlope(_frameManager.Frame.CommonWallFrameInfo.FrameV, true));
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
