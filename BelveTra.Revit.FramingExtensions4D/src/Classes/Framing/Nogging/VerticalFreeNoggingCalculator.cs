/*
 * Holds the limits of a nogging array and sizes such arrays. ArrayNoggingsLimits stores a start
 * point, a far point, two directions and a flag. CalculateNumberOfElements reads only the distance
 * between its StartPoint and MaxPoint to fit elements no closer than a minimum spacing.
 * ContainerOfNoggings pairs two vertical segments and orders their first end points along a given
 * direction. VerticalFreeNoggingCalculator fetches vertical lines and beams from either the
 * current frame or the host's main frame, and in both cases uses the current frame's vertical free
 * nogging settings.
 */
using System;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging
{

    public class ArrayNoggingsLimits
    {
        public XYZ StartPoint;
        public XYZ MaxPoint;
        public XYZ ArrayDirection;
        public XYZ NoggingLeftToRightDirection;
        public bool LimitIsFromStartToEnd;

        public ArrayNoggingsLimits()
        {

        }
        public ArrayNoggingsLimits(XYZ startPoint, XYZ maxPoint, XYZ arrayDirection, XYZ noggingLeftToRightDirection, bool limitIsFromStartToEnd)
        {
            StartPoint = startPoint;
            MaxPoint = maxPoint;
            ArrayDirection = arrayDirection;
            NoggingLeftToRightDirection = noggingLeftToRightDirection;
            LimitIsFromStartToEnd = limitIsFromStartToEnd;
        }
    }

    public class VerticalFreeNoggingCalculator
    {

        private readonly FramingHost _frameHost;
        private readonly TotalFrame _frame;
        private TwoArrayNoggingsManager _twoArrayManager;

        public VerticalFreeNoggingCalculator(FramingHost frameHost, TotalFrame frame)
        {
            _frameHost = frameHost;
            _frame = frame;
        }

        /// <summary>
        /// Gives an empty list when the chosen frame is null, when the current frame's settings are
        /// not a VerticalFreeNogingInfo, or when any step throws, because the exception is caught
        /// and ignored.
        /// </summary>
        public List<LineBeamAndSegmentUID> GetMainFrameLines(bool isByCurrentFrame)
        {
            List<LineBeamAndSegmentUID> res = new List<LineBeamAndSegmentUID>();

            try
            {
                TotalFrame frame;

                if (isByCurrentFrame)
                {
                    frame = _frame;
                }
                else
                {
                    frame = TotalFrameUtils.GetMainFrame(_frameHost);
                }

                if (frame != null)
                {


                    // The settings always come from _frame, even when frame is the main frame, so
                    // _frame and its VerticalFreeNoggingManager must be set; if they are null the
                    // call throws and the empty result is returned.
                    if (_frame.VerticalFreeNoggingManager.Settings.Settings is VerticalFreeNogingInfo settingsByCommonFrame)
                    {
                        FetchVerticalLinesAndBeamsSettings setting = settingsByCommonFrame.Settings;

                        setting.OpeningSettings.DontTakeBuildInPlace = false;

                        res = TotalFrameUtils.GetVerticalLinesAndBeams(frame, _frameHost.Document, null, setting, true);
                    }
                }

            }
            catch (Exception e)
            {
            }


            return res;
        }

    }


    public class ContainerOfNoggings
    {
        /// <summary>
        /// Left side of Container. Normally this is segment of stud
        /// </summary>
        public CurveAndVerticalSegment SideOneOfContainer;
        /// <summary>
        /// Right Side of Container. Normally this is segment of stud
        /// </summary>
        public CurveAndVerticalSegment SideTwoOfContainer;

        public ContainerOfNoggings()
        {
        }

        /// <summary>
        /// Uses the first end point of each side. If the vector from side one to side two points
        /// along minToMaxDirection, side one is the minimum. For example, with direction +X, side
        /// one at x=0 and side two at x=400, side one is the minimum, and if the two are swapped
        /// the result swaps too. A zero dot product also makes side two the minimum.
        /// FixLowestHighest then gets both points by reference with the two planes and may adjust
        /// them.
        /// </summary>
        internal void GetMinMaxOfContainer(XYZ minToMaxDirection, Plane tspPlane, Plane tspPlane2,
            out XYZ minOfContainer, out XYZ maxOfContainer)
        {
            XYZ start = SideOneOfContainer.C.GetEndPoint(0);
            XYZ end = SideTwoOfContainer.C.GetEndPoint(0);

            if (start.GetVector(end).DotProduct(minToMaxDirection) > 0)
            {
                minOfContainer = start;
                maxOfContainer = end;

            }
            else
            {
                minOfContainer = end;
                maxOfContainer = start;
            }

            DistanceToPlaneUtils.FixLowestHighest(minToMaxDirection, ref minOfContainer, ref maxOfContainer, tspPlane, tspPlane2);
        }

        /// <summary>
        /// Subtracts the array Offset at both ends from the StartPoint–MaxPoint distance, fits
        /// whole spaces of minSpacing, then spreads the leftover evenly so containersSpacing ends
        /// up no less than minSpacing. Example: width 3000, offset 100, minSpacing 600 gives
        /// 2800/600 = 4.67, floored to 4 spaces; 4×600+200 = 2600 leaves 400, or 100 per space, so
        /// the spacing becomes 700 and 5 is returned. With minSpacing zero, the array's own Number
        /// comes back and containersSpacing is left unchanged.
        /// </summary>
        public static int CalculateNumberOfElements(ArrayNoggings currentArray, ArrayNoggingsLimits containersLimits, ref double containersSpacing, double minSpacing)
        {
            int res = currentArray.Number;

            try
            {
                if (!minSpacing.IsDoublesEqual(0))
                {
                    double universalContainerWidth = containersLimits.StartPoint.DistanceTo(containersLimits.MaxPoint);

                    double arrayWidth = universalContainerWidth - currentArray.Offset - currentArray.Offset;
                    double elementsInContainer = arrayWidth / minSpacing;

                    res = (int)Math.Floor(elementsInContainer);
                    double occupiedBySpacing = res * minSpacing;
                    double occupiedByElements = occupiedBySpacing + currentArray.Offset + currentArray.Offset;
                    double leftSpace = universalContainerWidth - occupiedByElements;
                    double distributedLeftSpaceFromOneSpaceToElement = leftSpace / res;

                    containersSpacing = minSpacing + distributedLeftSpaceFromOneSpaceToElement;

                    // N spaces are bounded by N+1 elements, so the count is one more than the
                    // number of spaces.
                    res++;
                }
            }
            catch (Exception e)
            {
            }

            return res;
        }


    }
}
