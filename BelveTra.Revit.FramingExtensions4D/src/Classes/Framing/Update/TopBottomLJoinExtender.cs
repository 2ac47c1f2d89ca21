/*
 * Sets top-plate lengthening parameters on the beams of two frames that meet in an L join, layer
 * by layer. Both public methods walk layers by list position, up to the largest layer key in the
 * connecting list. On each pass they call a private helper that returns the end parameter name, an
 * end index, and a negative distance equal to one frame's top plate height. Odd positions then get
 * zero for both values. ExtendLFree writes the distance onto the connecting frame's beams and
 * marks them extended, and ExtendL does the same for the current frame. In both methods the other
 * frame receives a positive plate height.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Holds no state; each call works only on its arguments.
    /// </summary>
    public class TopBottomLJoinExtender
    {
        /// <summary>
        /// Beams of the two lists are paired by list position i, not by their Item1 key, so both
        /// lists must share the same layer order. An index past either list's end throws inside the
        /// try, and that layer is skipped.
        /// </summary>
        public void ExtendLFree(Document doc, List<Tuple<int, List<FamilyInstance>>> beamsForExtendingCurrentFrame,
            string lenghtenEndCurrent, string lenghtenEndConnecting,
            List<Tuple<int, List<FamilyInstance>>> beamsForExtendingConnectingFrame,
            TotalFrame currentFrame, TotalFrame connectingFrame)
        {

            // The bound is the largest Item1 key of the connecting list, inclusive, so keys 0..3
            // give i = 0..3. An empty connecting list makes Max throw here, outside the try, so
            // the exception reaches the caller.
            for (int i = 0; i <= beamsForExtendingConnectingFrame.Max(x => x.Item1); i++) //отделка верхнего пояса
            {
                try
                {
                    // h is the connecting frame's top plate height; it is written onto the current
                    // frame's beams below.
                    double h = PlateFrameExtensionUtils.GetTop_Plate_h(connectingFrame);

                    double lenghtenDistance;
                    int end;
                    // Reassigning the parameter name means each later iteration passes in the
                    // string returned by the previous one.
                    lenghtenEndConnecting = CalculateLangthen(doc, lenghtenEndConnecting,
                        beamsForExtendingConnectingFrame, beamsForExtendingCurrentFrame, out lenghtenDistance, out end, currentFrame);

                    // With a current-frame plate height of 0.15, positions 0 and 2 receive -0.15
                    // and positions 1 and 3 receive 0.
                    if (i % 2 == 1)
                    {
                        h = 0;
                        lenghtenDistance = 0;
                    }

                    beamsForExtendingConnectingFrame[i].Item2.ForEach(x => FramingParameterUtils.SetParameterValue(x, lenghtenEndConnecting, lenghtenDistance));
                    // end is 1 when the connecting end name matched BEAM_LENGTHEN_END, otherwise
                    // 0.
                    beamsForExtendingConnectingFrame[i].Item2.ForEach(x => BeamCreator.SetExtended(x, end, true));

                    beamsForExtendingCurrentFrame[i].Item2.ForEach(x => FramingParameterUtils.SetParameterValue(x, lenghtenEndCurrent, h));
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// lenghtenDistance is minus the current frame's top plate height on every branch; only end
        /// and the returned name differ. The name comes back trimmed when it equals
        /// BEAM_LENGTHEN_END, and unchanged otherwise.
        /// </summary>
        private string CalculateLangthen(Document doc, string lenghtenEndConnecting,
            List<Tuple<int, List<FamilyInstance>>> beamsForExtendingConnectingFrame,
            List<Tuple<int, List<FamilyInstance>>> beamsForExtendingCurrentFrame, out double lenghtenDistance, out int end, TotalFrame currentFrame)
        {

            lenghtenDistance = -PlateFrameExtensionUtils.GetTop_Plate_h(currentFrame);

            // Indexing entry 0 throws on an empty list; the caller's try swallows that and skips
            // the iteration.
            Curve curveRight = LocationUtils.GetLocationCurveCurve(beamsForExtendingCurrentFrame[0].Item2.FirstOrDefault());
            Curve curveLeft = LocationUtils.GetLocationCurveCurve(beamsForExtendingConnectingFrame[0].Item2.FirstOrDefault());

            end = 0;
            if (lenghtenEndConnecting == GLOBAL_PARAMETERS.BEAM_LENGTHEN_END)
            {
                end = 1;
                lenghtenDistance = -PlateFrameExtensionUtils.GetTop_Plate_h(currentFrame);
                lenghtenEndConnecting = lenghtenEndConnecting.Trim();
            }
            else
            {
                Line lineTx = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(curveRight, 0), VectorUtils.GetVectorOfCurve(curveRight));
                var res = CurveUtils.GetEndPoint(curveLeft, 0);
                lenghtenDistance = -PlateFrameExtensionUtils.GetTop_Plate_h(currentFrame);
            }
            return lenghtenEndConnecting;
        }

        /// <summary>
        /// Same as ExtendLFree with the roles swapped. Here the current frame's beams receive the
        /// negative distance and are marked extended, and the connecting frame's beams receive the
        /// current frame's plate height. Pairing by position, zeroing on odd positions and the
        /// per-layer try work the same way.
        /// </summary>
        public void ExtendL(Document doc, List<Tuple<int, List<FamilyInstance>>> beamsForExtendingCurrentFrame,
            string lenghtenEndCurrent, string lenghtenEndConnecting,
            List<Tuple<int, List<FamilyInstance>>> beamsForExtendingConnectingFrame,
            TotalFrame currentFrame, TotalFrame connectingFrame)
        {

            for (int i = 0; i <= beamsForExtendingConnectingFrame.Max(x => x.Item1); i++) //отделка верхнего пояса
            {
                try
                {
                    // Here h is the current frame's plate height, written onto the connecting
                    // beams.
                    double h = PlateFrameExtensionUtils.GetTop_Plate_h(currentFrame);

                    double lenghtenDistance;
                    int end;
                    lenghtenEndConnecting = CalculateLengthenL(doc, connectingFrame, lenghtenEndConnecting, lenghtenEndCurrent, beamsForExtendingConnectingFrame,
                        beamsForExtendingCurrentFrame, out lenghtenDistance, out end);

                    if (i % 2 == 1)
                    {
                        h = 0;
                        lenghtenDistance = 0;
                    }

                    beamsForExtendingConnectingFrame[i].Item2.ForEach(x => FramingParameterUtils.SetParameterValue(x, lenghtenEndConnecting, h));

                    beamsForExtendingCurrentFrame[i].Item2.ForEach(x => FramingParameterUtils.SetParameterValue(x, lenghtenEndCurrent, lenghtenDistance));
                    beamsForExtendingCurrentFrame[i].Item2.ForEach(x => BeamCreator.SetExtended(x, end, true));
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Unlike CalculateLangthen, the end index is chosen from the current end name, while the
        /// returned, possibly trimmed, string is the connecting end name. The distance is minus the
        /// connecting frame's top plate height on both branches.
        /// </summary>
        private static string CalculateLengthenL(Document doc, TotalFrame connectingFrame, string lenghtenEndConnecting, string lenghtenEndCurrent,
            List<Tuple<int, List<FamilyInstance>>> beamsForExtendingConnectingFrame, List<Tuple<int, List<FamilyInstance>>> beamsForExtendingCurrentFrame,
            out double lenghtenDistance, out int end)
        {
            lenghtenDistance = -PlateFrameExtensionUtils.GetTop_Plate_h(connectingFrame);

            // Indexing entry 0 of an empty list throws; ExtendL's try then skips that iteration.
            Curve curveRight = LocationUtils.GetLocationCurveCurve(beamsForExtendingConnectingFrame[0].Item2.FirstOrDefault());
            Curve curveLeft = LocationUtils.GetLocationCurveCurve(beamsForExtendingCurrentFrame[0].Item2.FirstOrDefault());

            end = 0;
            if (lenghtenEndCurrent == GLOBAL_PARAMETERS.BEAM_LENGTHEN_END)
            {
                end = 1;
                lenghtenDistance = -PlateFrameExtensionUtils.GetTop_Plate_h(connectingFrame);
                lenghtenEndConnecting = lenghtenEndConnecting.Trim();
            }
            else
            {
                lenghtenDistance = -PlateFrameExtensionUtils.GetTop_Plate_h(connectingFrame);
            }

            return lenghtenEndConnecting;
        }

    }
}
