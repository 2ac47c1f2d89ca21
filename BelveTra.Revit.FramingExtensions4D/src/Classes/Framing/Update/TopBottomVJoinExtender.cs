/*
 * Sets lengthening and cut-angle parameters on the plate beams of two frames that meet in a V
 * join. ExtendV halves the angle between the walls and converts it with RecalculateJoinAngleT. It
 * picks an even or odd layer test for each frame, swapping them when wall 0 has an FV join type.
 * For each layer of each frame, it asks the join data for a lengthening value per beam and writes
 * it to the end parameter. The direction passed is the frame's left-to-right vector, flipped at
 * the start end. SetVJoinAngle then writes the cut angle or 0. CalculateVMoveDelta separately
 * turns half a height and the join angle's sine into an offset.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// Holds no state; the static helpers need no instance.
    /// </summary>
    public class TopBottomVJoinExtender
    {
        public void ExtendV(WallJoinInfo connectionInfo, List<Tuple<int, List<FamilyInstance>>> beamsForExtendingCurrentFrame, string lenghtenEndCurrent, 
            string lenghtenEndConnecting, List<Tuple<int, List<FamilyInstance>>> beamsForExtendingConnectingFrame, double h, double connectingH,
            TotalFrame currentFrame, TotalFrame connectingFrame)
        {
            // Both halves are equal, so the start and end cut angles get the same value. For
            // example, walls at 3π/2 give 3π/4, which RecalculateJoinAngleT turns into π/2.
            var angle = connectionInfo.AngleBetweenWalls / 2.0;
            var angle2 = connectionInfo.AngleBetweenWalls / 2.0;

            double joinAngleStartT = RecalculateJoinAngleT(angle);
            double joinAngleEndT = RecalculateJoinAngleT(angle2);

            // By default connecting layers use the even test and current layers the odd test; an
            // FV join on wall 0 swaps them. Each loop below evaluates the other frame's predicate:
            // connecting beams use prCurrent and current beams use prConnecting.
            Predicate<int> prSY = i => i % 2 == 0;
            Predicate<int> prNY = i => i % 2 == 1;

            Predicate<int> prConnecting = prSY; 
            Predicate<int> prCurrent = prNY;

            if (WallJoinTypeUtils.IsFVJoin(connectionInfo._wall0JoinType))
            {
                prConnecting = prNY;
                prCurrent = prSY;
            }

            // The parity comes from each entry's layer key.
            foreach (var layerBeams in beamsForExtendingConnectingFrame) //отделка верхнего пояса
            {
                // An exception anywhere in a layer stops that layer's remaining beams and its
                // angle write, and the loop moves on to the next layer.
                try
                {
                    var leftToRight = connectingFrame.CommonWallFrameInfo.FrameV.LeftToRight;
                    // The direction is reversed when the start end is lengthened; SetVJoinAngle
                    // likewise pairs the start end with the frame's left end segment.
                    if (lenghtenEndConnecting == GLOBAL_PARAMETERS.BEAM_LENGTHEN_START)
                        leftToRight = leftToRight.Negate();

                    foreach (var item in layerBeams.Item2)
                    {
                        // Connecting-frame beams use the join data seen from wall 1, while
                        // current-frame beams below use VJoinData.
                        double curVal = connectionInfo.VJoinDataFromWall1Perspective.GetLengthenVSolidValue(LocationUtils.GetLocationCurveCurve(item), leftToRight,
                            prCurrent(layerBeams.Item1));



                        FramingParameterUtils.SetParameterValue(item, lenghtenEndConnecting, curVal);
                    }


                     SetVJoinAngle(connectingFrame, lenghtenEndConnecting, layerBeams, joinAngleStartT, joinAngleEndT);
                }
                catch
                {

                }
            }

              // Repeats the steps above for the current frame, with its own direction, end name
              // and predicate.
              foreach (var layerBeams in beamsForExtendingCurrentFrame) //отделка верхнего пояса
            {
                try
                {                   
                    var leftToRight = currentFrame.CommonWallFrameInfo.FrameV.LeftToRight;
                    if (lenghtenEndCurrent == GLOBAL_PARAMETERS.BEAM_LENGTHEN_START)
                        leftToRight = leftToRight.Negate();

                    foreach (var item in layerBeams.Item2)
                    {
                        double curVal = connectionInfo.VJoinData.GetLengthenVSolidValue(LocationUtils.GetLocationCurveCurve(item), leftToRight,
                            prConnecting(layerBeams.Item1));

                        FramingParameterUtils.SetParameterValue(item, lenghtenEndCurrent, curVal);
                    }

                    SetVJoinAngle(currentFrame, lenghtenEndCurrent, layerBeams, joinAngleStartT, joinAngleEndT);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Any end name other than BEAM_LENGTHEN_START takes the end branch. The computed angle is
        /// written only when that side's segment is set to cut by the connection angle; otherwise 0
        /// is written. Errors here are swallowed as well.
        /// </summary>
        private void SetVJoinAngle(TotalFrame currentFrame, string lenghtenEndCurrent, 
            Tuple<int, List<FamilyInstance>> beamsForExtendingCurrentFrame, double joinAngleStartT, double joinAngleEndT)
        {
            try
            {
                var leftEnd = currentFrame.GetLeftEndFrameSegment();
                var rightEnd = currentFrame.GetRightEndFrameSegment();

                if (lenghtenEndCurrent == GLOBAL_PARAMETERS.BEAM_LENGTHEN_START)
                {
                    if (leftEnd.ConnectionConfig.PlatesSplitInfo.CutEndByConnectionAngle)
                        beamsForExtendingCurrentFrame.Item2.ForEach(x => FramingParameterUtils.SetParameterValue(x, GLOBAL_PARAMETERS.V_JOIN_ANGLE_START, joinAngleStartT));
                    else
                        beamsForExtendingCurrentFrame.Item2.ForEach(x => FramingParameterUtils.SetParameterValue(x, GLOBAL_PARAMETERS.V_JOIN_ANGLE_START, 0));
                }
                else
                {
                    if (rightEnd.ConnectionConfig.PlatesSplitInfo.CutEndByConnectionAngle)
                        beamsForExtendingCurrentFrame.Item2.ForEach(x => FramingParameterUtils.SetParameterValue(x, GLOBAL_PARAMETERS.V_JOIN_ANGLE_END, joinAngleEndT));
                    else
                        beamsForExtendingCurrentFrame.Item2.ForEach(x => FramingParameterUtils.SetParameterValue(x, GLOBAL_PARAMETERS.V_JOIN_ANGLE_END, 0));
                }
            }
            catch { }
        }

        /// <summary>
        /// Divides half of h by the sine of the join angle, or by 1 when the angle equals 0 within
        /// DoubleUtilities tolerance, which avoids division by zero. With h = 0.2, an angle of π/2
        /// gives 0.1 and π/6 gives 0.2. The sign flips only for a VL join type, whatever opposite
        /// is.
        /// </summary>
        public static double CalculateVMoveDelta(double joinAngleStartT, double h, WallJoinType joinType, bool opposite = false)
        {
            double hMove = (h / 2) / AutoFormulaManagerBase.Iif(DoubleUtilities.IsDoublesEqual(joinAngleStartT, 0), 1, Math.Sin(joinAngleStartT));
			if (WallJoinTypeUtils.IsVLJoin(joinType)
                || (opposite && WallJoinTypeUtils.IsVLJoin(joinType)))
		    { 
                hMove = -hMove;
            }

            return hMove;
        }

        /// <summary>
        /// Maps a half angle x to 2x − π when x exceeds π/2, and to |2x| otherwise. So x = 3π/4
        /// gives π/2, x = π/4 gives π/2, and x = π/2 falls in the second branch and gives π.
        /// </summary>
        public static double RecalculateJoinAngleT(double joinAngleStart)
        {
            double result = 0;
            if (joinAngleStart > Math.PI / 2)
                result = Math.PI - (Math.PI * 2 - joinAngleStart * 2);
            else
                result = Math.Abs(joinAngleStart * 2);
            return result;
        }
    }
}
