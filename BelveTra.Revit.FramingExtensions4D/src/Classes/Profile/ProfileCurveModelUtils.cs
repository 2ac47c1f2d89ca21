/*
 * Builds a profile curve model for a layer profile by delegating to WallsProfileManager, and
 * measures a set of frame curves in the frame's own left-right and bottom-top directions.
 */
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using System.Collections.Generic;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    public static class ProfileCurveModelUtils
    {
        public static ProfileCurveModel GetProfileCurveModel(
            FramingHost frameHost,
            HostObjectProfileInLayer hostObjectProfileInLayer,
            XYZ frameLeftDirection)
        {
            ProfileCurveModel pcm = WallsProfileManager.GetProfileCurveModel(
                hostObjectProfileInLayer,
             frameLeftDirection);

            return pcm;
        }

        /// <summary>
        /// Collects the curves' points, finds the extreme points along LeftToRight and BottomToTop,
        /// and measures each pair's separation along that same direction. Width is therefore the
        /// extent along BottomToTop and length the extent along LeftToRight.
        /// </summary>
        public static void GetProfileLengthAndWidth(List<Curve> frameCurves, FrameVectors frameVectors, out double length, out double width, bool isFrontFaceNegate = false)
        {
            width = 0;
            length = 0;

            List<XYZ> points = LineUtils.GetPointsOfCurves(frameCurves);
            MostDistantPointsInView mdp = ElementGeometryBoundaryUtils.GetMostDistantPoints(points, frameVectors.LeftToRight, frameVectors.BottomToTop);

            width = PointUtils.GetDistance(mdp.Bottom, mdp.Top, frameVectors.BottomToTop);
            length = PointUtils.GetDistance(mdp.Left, mdp.Right, frameVectors.LeftToRight);
        }
    }
}
