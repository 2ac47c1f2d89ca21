using System;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs
{
    /// <summary>
    /// A stud line pushed sideways (across the frame) no longer ends on plates that are turned by
    /// the roof slope: each end is moved along the stud by the push times the tangent of that
    /// plate's slope.
    /// </summary>
    public class RotateBySlopeAndPushToSideReCalculator
    {
        private readonly WallFramingManager _frameManager;

        public RotateBySlopeAndPushToSideReCalculator(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }

        public Line ReCalculate(Line line, XYZ yTranslation, ProfileSegment joinsToTopSegment, ProfileSegment joinsToBottomSegment)
        {
            if (line == null || yTranslation == null || yTranslation.IsZeroLength()) return line;
            try
            {
                double push = yTranslation.DotProduct(_frameManager.Frame.CommonWallFrameInfo.FrameV.Normal);
                XYZ up = line.Direction;
                XYZ start = line.GetEndPoint(0) + up * (push * Math.Tan(joinsToBottomSegment?.RoofSlope ?? 0));
                XYZ end = line.GetEndPoint(1) + up * (push * Math.Tan(joinsToTopSegment?.RoofSlope ?? 0));
                return Line.CreateBound(start, end);
            }
            catch
            {
                return line;
            }
        }
    }
}
